/*
 * Easing curves map a progress value t, normally 0 to 1, to an eased value, and ColorFromHSV turns
 * a hue in degrees plus saturation and value into a Color. Every Out curve mirrors its In curve as
 * 1 - In(1 - t). Every InOut curve runs the In curve on the first half at double speed and the
 * mirrored curve on the second half, each scaled to half height.
 */
using UnityEngine;

public static class Essentials
{
    public static class Easing
    {
        #region Simple

        public static float Linear(float t)
        {
            return t;
        }

        public static float InQuad(float t)
        {
            return t * t;
        }

        public static float OutQuad(float t)
        {
            return 1 - InQuad(1 - t);
        }

        /// <summary>
        /// Example: t 0.25 gives InQuad(0.5)/2 = 0.125, and t 0.75 gives 1 - InQuad(0.5)/2 = 0.875.
        /// </summary>
        public static float InOutQuad(float t)
        {
            if (t < 0.5)
                return InQuad(t * 2) / 2;

            return 1 - InQuad((1 - t) * 2) / 2;
        }

        public static float InCubic(float t)
        {
            return t * t * t;
        }

        public static float OutCubic(float t)
        {
            return 1 - InCubic(1 - t);
        }

        public static float InOutCubic(float t)
        {
            if (t < 0.5)
                return InCubic(t * 2) / 2;

            return 1 - InCubic((1 - t) * 2) / 2;
        }

        public static float InQuart(float t)
        {
            return t * t * t * t;
        }

        public static float OutQuart(float t)
        {
            return 1 - InQuart(1 - t);
        }

        public static float InOutQuart(float t)
        {
            if (t < 0.5)
                return InQuart(t * 2) / 2;

            return 1 - InQuart((1 - t) * 2) / 2;
        }

        public static float InQuint(float t)
        {
            return t * t * t * t * t;
        }

        public static float OutQuint(float t)
        {
            return 1 - InQuint(1 - t);
        }

        public static float InOutQuint(float t)
        {
            if (t < 0.5)
                return InQuint(t * 2) / 2;

            return 1 - InQuint((1 - t) * 2) / 2;
        }
        #endregion
        #region MathF required

        public static float InSine(float t)
        {
            return 1 - Mathf.Cos((t * Mathf.PI) / 2);
        }

        public static float OutSine(float t)
        {
            return Mathf.Sin((t * Mathf.PI) / 2);
        }

        public static float InOutSine(float t)
        {
            return (Mathf.Cos(t * Mathf.PI) - 1) / -2;
        }

        /// <summary>
        /// This is not exactly zero at t 0, where 2^-10 is about 0.00098; t 1 gives exactly 1.
        /// </summary>
        public static float InExpo(float t)
        {
            return Mathf.Pow(2, 10 * (t - 1));
        }

        public static float OutExpo(float t)
        {
            return 1 - InExpo(1 - t);
        }

        public static float InOutExpo(float t)
        {
            if (t < 0.5)
                return InExpo(t * 2) / 2;

            return 1 - InExpo((1 - t) * 2) / 2;
        }

        /// <summary>
        /// This is only defined for t between -1 and 1; outside that range the square root is of a
        /// negative number and the result is NaN.
        /// </summary>
        public static float InCirc(float t)
        {
            return -(Mathf.Sqrt(1f - t * t) - 1f);
        }

        public static float OutCirc(float t)
        {
            return 1 - InCirc(1 - t);
        }

        public static float InOutCirc(float t)
        {
            if (t < 0.5)
                return InCirc(t * 2) / 2;

            return 1 - InCirc((1 - t) * 2) / 2;
        }

        public static float InElastic(float t)
        {
            return 1 - OutElastic(1 - t);
        }

        /// <summary>
        /// The sine term is damped by 2^(-10t), so the wobble around 1 shrinks quickly; at t 1 it
        /// is scaled by less than 0.001.
        /// </summary>
        public static float OutElastic(float t)
        {
            float amplitude = 0.30f;
            return (Mathf.Pow(2, -10 * t) * (Mathf.Sin((t - amplitude / 4) * 6.28318548f / amplitude))) + 1;
        }

        public static float InOutElastic(float t)
        {
            if (t < 0.5)
                return InElastic(t * 2) / 2;

            return 1 - InElastic((1 - t) * 2) / 2;
        }

        /// <summary>
        /// The constant s sets the undershoot: t 0.5 gives 0.25 * (1.35079 - 1.70158), about
        /// -0.088, while t 1 still gives exactly 1.
        /// </summary>
        public static float InBack(float t)
        {
            float s = 1.70158f;
            return t * t * ((s + 1) * t - s);
        }

        public static float OutBack(float t)
        {
            return 1 - InBack(1 - t);
        }

        public static float InOutBack(float t)
        {
            if (t < 0.5)
                return InBack(t * 2) / 2;

            return 1 - InBack((1 - t) * 2) / 2;
        }

        public static float InBounce(float t)
        {
            return 1 - OutBounce(1 - t);
        }

        /// <summary>
        /// The curve is four parabolas with the same multiplier, split at 1, 2 and 2.5 over
        /// divisor, and each later arc is shifted to its centre and lifted closer to 1. At t 1 the
        /// last branch gives 7.5625 * (1/22)^2 + 0.984375 = 1.
        /// </summary>
        public static float OutBounce(float t)
        {
            float divisor = 2.75f;
            float multiplier = 7.5625f;

            if (t < 1 / divisor)
                return multiplier * t * t;

            if (t < 2 / divisor)
            {
                t -= 1.5f / divisor;
                return multiplier * t * t + 0.75f;
            }

            if (t < 2.5 / divisor)
            {
                t -= 2.25f / divisor;
                return multiplier * t * t + 0.9375f;
            }

            t -= 2.625f / divisor;
            return multiplier * t * t + 0.984375f;
        }

        public static float InOutBounce(float t)
        {
            if (t < 0.5)
                return InBounce(t * 2) / 2;

            return 1 - InBounce((1 - t) * 2) / 2;
        }
        #endregion
    }



    /// <summary>
    /// Hue is in degrees and picks one of six 60-degree sectors, while s and v are expected in 0 to
    /// 1, and zero saturation returns gray at level v. Example: h 90, s 1, v 1 gives i 1, f 0.5, p
    /// 0 and q 0.5, so the colour is r 0.5, g 1, b 0.
    /// </summary>
    public static Color ColorFromHSV(float h, float s, float v, float a = 1)
    {
        if (s == 0)
            return new Color(v, v, v, a);
        float hi = h / 60; //hue has 6 intervals. i is the interval ID.
        int i = (int)hi;
        float f = hi - i; //f is the tone in the interval.
        float p = v * (1 - s);
        float q = v * (1 - s * f);
        float t = v * (1 - s * (1 - f));
        Color output = new Color(0, 0, 0, a);
        switch (i)
        {
            case 0:
                output.r = v;
                output.g = t;
                output.b = p;
                break;
            case 1:
                output.r = q;
                output.g = v;
                output.b = p;
                break;
            case 2:
                output.r = p;
                output.g = v;
                output.b = t;
                break;
            case 3:
                output.r = p;
                output.g = q;
                output.b = v;
                break;
            case 4:
                output.r = t;
                output.g = p;
                output.b = v;
                break;
            // This case covers sector 5 and any sector number past it, so a hue of 360 or more
            // lands here.
            default:
                output.r = v;
                output.g = p;
                output.b = q;
                break;
        }

        return output;
    }
}
