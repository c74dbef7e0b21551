// Stands in for Unity's built-in components and services, with only the members the game calls: no rendering, audio or physics beyond them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Advanced by Engine.Frame, one step a frame.
    public static class Time
    {
        public static float deltaTime, unscaledDeltaTime, realtimeSinceStartup;

        /// <summary>
        /// Real time here moves by the frame step alone, unlike Unity's realtimeSinceStartup, which
        /// follows the clock.
        /// </summary>
        internal static void Advance(float step)
        {
            deltaTime = unscaledDeltaTime = step;
            realtimeSinceStartup += step;
        }
    }

    // The example or a test holds axes and presses buttons, as a player would on the keyboard.
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> pressed = new HashSet<string>();

        /// <summary>
        /// Axes take the set value at once and unknown names give 0 here; Unity smooths keyboard
        /// axes and throws for an unknown axis.
        /// </summary>
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
        public static bool GetButtonDown(string buttonName) => pressed.Contains(buttonName);

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void PressButton(string buttonName) => pressed.Add(buttonName);

        internal static void EndFrame() => pressed.Clear();

        internal static void Clear()
        {
            axes.Clear();
            pressed.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogWarning(object message) => System.Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => System.Console.WriteLine("Error: " + message);
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class MinAttribute : System.Attribute
    {
        public readonly float min;
        public MinAttribute(float min) => this.min = min;
    }

    public class Camera : Component
    {
        public int pixelWidth = 1920, pixelHeight = 1080;
        public float orthographicSize = 5;

        /// <summary>
        /// Any active camera counts here; Unity's Camera.main is the first enabled one tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => Engine.Active<Camera>().FirstOrDefault();
    }

    public class AudioSource : Component
    {
        public bool isPlaying;
        float playedAt;

        public float time => isPlaying ? Time.realtimeSinceStartup - playedAt : 0;

        public void Play()
        {
            isPlaying = true;
            playedAt = Time.realtimeSinceStartup;
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1, 1, 1);
    }

    public class ParticleSystem : Component
    {
        Color startColor = new Color(1, 1, 1);

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;

            public Color startColor
            {
                get => system.startColor;
                set => system.startColor = value;
            }
        }
    }

    public class BoxCollider2D : Component
    {
        public Vector2 size = new Vector2(1, 1), offset;
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public float distance;
        public BoxCollider2D collider;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        // The nearest active box that the ray meets within distance (a ray starting inside a box meets it at once).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            RaycastHit2D nearest = default;
            foreach (BoxCollider2D box in Engine.Active<BoxCollider2D>())
            {
                // Boxes here ignore their transform's rotation and scale, which Unity's colliders
                // follow.
                Vector2 min = (Vector2)box.transform.position + box.offset - box.size / 2, max = min + box.size;
                float enter = 0, exit = distance;
                if (Slab(origin.x, direction.x, min.x, max.x, ref enter, ref exit) && Slab(origin.y, direction.y, min.y, max.y, ref enter, ref exit)
                    && (!nearest || enter < nearest.distance))
                    nearest = new RaycastHit2D { point = origin + direction * enter, distance = enter, collider = box };
            }
            return nearest;
        }

        static bool Slab(float start, float direction, float min, float max, ref float enter, ref float exit)
        {
            if (direction == 0)
                return start >= min && start <= max;
            float a = (min - start) / direction, b = (max - start) / direction;
            enter = Mathf.Max(enter, Mathf.Min(a, b));
            exit = Mathf.Min(exit, Mathf.Max(a, b));
            return enter <= exit;
        }
    }
}
