// Stands in for Unity: its objects, components and the frame loop that runs the scripts, with only the members the game calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = original.Copy(parent, copies);
            foreach (Object made in copies.Values)
                PointAtCopies(made, copies);
            copy.Awaken();
            return copy;
        }

        // References inside the copied objects that point into the original now point at its copy.
        static void PointAtCopies(object target, Dictionary<Object, Object> copies)
        {
            for (System.Type type = target.GetType(); type != typeof(object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(target);
                    if (value is Object reference && copies.TryGetValue(reference, out Object copy))
                        field.SetValue(target, copy);
                    else if (value is Object[] references)
                    {
                        var array = (Object[])references.Clone();
                        for (int i = 0; i < array.Length; i++)
                            if (array[i] != null && copies.TryGetValue(array[i], out copy))
                                array[i] = copy;
                        field.SetValue(target, array);
                    }
                }
        }

        /// <summary>
        /// Destroyed objects here are only taken out of Engine's lists and stay non-null, unlike
        /// Unity, where a destroyed object compares equal to null.
        /// </summary>
        public static void Destroy(GameObject obj, float t = 0) => Engine.doomed.Add((obj, Time.realtimeSinceStartup + t));

        public static void DestroyImmediate(GameObject obj) => obj.Remove();
    }

    public sealed class GameObject : Object
    {
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            Attach(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is sent here; Unity also sends OnEnable and OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            Awaken();
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            Awaken();
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        // Unity calls Awake once, when the object is or becomes active.
        internal void Awaken()
        {
            if (!activeInHierarchy)
                return;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Engine.Call(behaviour, "Awake");
                }
            foreach (Transform child in transform.children.ToList())
                child.gameObject.Awaken();
        }

        internal GameObject Copy(Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name) { active = active };
            copies[this] = copy;
            copies[transform] = copy.transform;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.rotation = transform.rotation;
            foreach (Component component in components.Skip(1))
            {
                Component made = component.Clone();
                copy.Attach(made);
                copies[component] = made;
            }
            foreach (Transform child in transform.children)
                child.gameObject.Copy(copy.transform, copies);
            return copy;
        }

        /// <summary>
        /// No OnDestroy or OnDisable is called here, unlike Unity.
        /// </summary>
        internal void Remove()
        {
            active = false;
            transform.SetParent(null);
            Engine.objects.Remove(this);
            foreach (Transform child in transform.children.ToList())
                child.gameObject.Remove();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal Component Clone()
        {
            // MemberwiseClone copies every field, private and non-serialized ones too, where
            // Unity's Instantiate leaves those at their initial values.
            var copy = (Component)MemberwiseClone();
            if (copy is MonoBehaviour behaviour)
                behaviour.awoken = behaviour.started = false;
            return copy;
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation = Quaternion.Euler(0, 0, 0);
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Vector3 position
        {
            // Only parent positions are added here; Unity's position also applies parent rotation
            // and scale.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Transform GetChild(int index) => children[index];
        public int childCount => children.Count;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (coroutine.Step())
                Engine.coroutines.Add(coroutine);
        }
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float until;
        public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartup + time;
    }

    class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;

        // Resumes the routine unless it waits; false once it has ended. A null yield waits a frame.
        internal bool Step() => routine.Current is WaitForSecondsRealtime wait && Time.realtimeSinceStartup < wait.until || routine.MoveNext();
    }

    // Plays Unity's part in running the scene: the example and the tests call Frame as Unity's player loop would.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(GameObject obj, float at)> doomed = new List<(GameObject, float)>();

        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            doomed.Clear();
            Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0;
            Input.Clear();
        }

        public static void Frame(float step = 1 / 60f)
        {
            Time.Advance(step);
            foreach (MonoBehaviour behaviour in Behaviours())
                if (!behaviour.started && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            foreach (MonoBehaviour behaviour in Behaviours())
                Call(behaviour, "Update");
            // A coroutine whose object is inactive only pauses here and resumes later; Unity stops
            // coroutines when their object is deactivated.
            foreach (Coroutine coroutine in coroutines.ToList())
                if (coroutine.owner.gameObject.activeInHierarchy && !coroutine.Step())
                    coroutines.Remove(coroutine);
            foreach (MonoBehaviour behaviour in Behaviours())
                Call(behaviour, "LateUpdate");
            foreach (var doom in doomed.ToList())
                if (doom.at <= Time.realtimeSinceStartup)
                {
                    doomed.Remove(doom);
                    doom.obj.Remove();
                }
            Input.EndFrame();
        }

        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in Behaviours())
                Call(behaviour, "OnApplicationQuit");
        }

        static List<MonoBehaviour> Behaviours() => objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        internal static IEnumerable<T> Active<T>() where T : Component =>
            objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null);

        // Unity finds a script's messages by name, private or not, and logs what they throw.
        internal static void Call(MonoBehaviour behaviour, string message)
        {
            if (!behaviour.gameObject.activeInHierarchy)
                return;
            try
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException error)
            {
                Debug.LogError(error.InnerException);
            }
        }
    }
}
