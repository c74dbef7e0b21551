using UnityEngine;

public class BGManager : MonoBehaviour
{
    public AudioSource Music;
    public Transform Rays;
    public Transform Sun, SunFace;
    public float RaySpinSpeed = 10;
    public float MusicBPM = 132;
    public float SyncDelay = 0;
    public float lastAspect;

    /// <summary>
    /// OutQuint mirrors InQuint (1 - In(1 - t)), so it rises fast and settles slowly. OutQuint(0.5)
    /// = 1 - 0.5^5 ≈ 0.97.
    /// </summary>
    public static float InQuint(float t)
    {
        return t*t*t*t*t;
    }

    public static float OutQuint(float t)
    {
        return 1 - InQuint(1 - t);
    }

    /// <summary>
    /// InExpo(0) is 2^-10 ≈ 0.001, not 0. So OutExpo goes from exactly 0 at t=0 to about 0.999 at
    /// t=1.
    /// </summary>
    static float InExpo(float t)
    {
        return Mathf.Pow(2, 10 * (t - 1));
    }

    static float OutExpo(float t)
    {
        return 1 - InExpo(1 - t);
    }

    void Update()
    {
        float aspectRatio = (float)Camera.main.pixelWidth / Camera.main.pixelHeight;

        // The sun is placed again only when the window shape changes. lastAspect holds the ratio
        // it was last placed for.
        if (aspectRatio != lastAspect)
        {
            lastAspect = aspectRatio;
            aspectRatio--; //Normalize around the middle. either side will be half a unit out. as expected.
            //Aspect ratio = width / height. Change in Y is linear (not including corrections) so that needs no recalculations.
            //Changes between aspect ratios > 1 are change in X. we want to know how wide it is (1:1 = 0)
            //Once we know whether or not it's wide, we can determine the limit representing where it exits the camera.
            float vert = Camera.main.orthographicSize * aspectRatio / 2;

            Sun.localPosition = new Vector3(vert * 2 + 2.5f, 2.5f, 10);
            // The rays copy the sun's world position, so this must come after the sun moves.
            Rays.position = Sun.position;
        }
        
        //rotate rays
        Vector3 rot = Rays.eulerAngles;
        // Unscaled time keeps the rays spinning while timeScale is 0. The modulo keeps the angle
        // inside (-360, 360).
        Rays.rotation = Quaternion.Euler(rot.x, rot.y, (rot.z - Time.unscaledDeltaTime * RaySpinSpeed)%360);

        //Sun pulsing
        //Offset by SyncDelay to sync sun with beat, BPM / 60 sec/min
        float songTime = Music.time-SyncDelay;

        // At 132 BPM, songTime * 2.2 wraps once per beat, so the face jumps at each beat and eases
        // back. armsSin wraps once every two beats and is shifted by half its cycle.
        float slowSin = OutQuint((songTime * (MusicBPM / 60)) % 1);
        float armsSin = OutExpo(((songTime * (MusicBPM / 120))+0.5f) % 1);
        SunFace.localPosition = new Vector2(0, -0.05f + 0.1f * (slowSin));
        Sun.localScale = new Vector3(.85f, .85f) - (new Vector3(.05f, .05f) * (armsSin)); //proper would be .75f/0.15f but the animation's disposition is inverted by default.
    }
}
