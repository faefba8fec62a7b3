// A stand-in for the Unity engine, not Unity itself: only the members that the game's scripts and its
// console host call, doing what the scripts rely on. The scene is static; Engine.Frame runs one frame.
// Rotation is about the vertical axis only, and a parent's rotation does not carry to its children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new();
        internal static List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new();
        static HashSet<(BoxCollider, BoxCollider)> touching = new();
        static HashSet<MonoBehaviour> started = new();

        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            touching.Clear();
            started.Clear();
            Input.axes.Clear();
            Time.timeScale = 1;
        }

        public static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;

            var colliders = Live<BoxCollider>();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            foreach (var a in colliders)
                foreach (var b in colliders)
                    if (a != b && (a.isTrigger || b.isTrigger) && a.Overlaps(b) && now.Add((a, b)) && !touching.Contains((a, b)))
                        a.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(m => Call(m, "OnTriggerEnter", b));
            touching = now;

            foreach (var behaviour in Live<MonoBehaviour>().Where(m => m.gameObject.activeInHierarchy))
            {
                if (started.Add(behaviour))
                    Call(behaviour, "Start");
                Call(behaviour, "Update");
            }

            // Unlike Unity, a coroutine started during this frame's Update is also resumed here,
            // so it can pass its first yield in the frame it began; any yield other than WaitUntil
            // waits one frame.
            foreach (var c in coroutines.ToList())
                if (!c.owner.gameObject.activeInHierarchy || (!(c.routine.Current is WaitUntil w) || w.predicate()) && !c.routine.MoveNext())
                    coroutines.Remove(c);

            foreach (var g in objects.Where(g => g.destroyed).ToList())
            {
                g.transform.parent = null;
                objects.Remove(g);
            }
            Input.axes.Clear();
        }

        internal static List<T> Live<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        static void Call(MonoBehaviour behaviour, string method, params object[] args) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
    }

    public class Object
    {
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Clone();
            copy.transform.parent = parent;
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = original.Clone();
            copy.transform.position = position;
            // Only the y angle is kept, read as degrees, unlike Unity's Quaternion, whose y is a
            // component of a unit quaternion.
            copy.transform.eulerAngles = new Vector3(0, rotation.y, 0);
            return copy;
        }

        // The object and its children leave frames and physics at once, and their parent at the end
        // of the frame.
        public static void Destroy(Object obj)
        {
            var g = (GameObject)obj;
            g.destroyed = true;
            foreach (Transform child in g.transform.children)
                Destroy(child.gameObject);
        }
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        internal bool destroyed;
        internal List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.objects.Add(this);
            AddComponent(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public bool activeSelf { get; private set; } = true;
        internal bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => GetComponent<Transform>();

        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string tag) => this.tag == tag;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // A copy with its components (field values copied) and children.
        internal GameObject Clone()
        {
            // Unlike Unity, the copy keeps the original's name, with no (Clone) suffix, and its
            // active state.
            var copy = (GameObject)MemberwiseClone();
            Engine.objects.Add(copy);
            copy.components = components.Select(c => c.Clone(copy)).ToList();
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();

        internal virtual Component Clone(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine up to its first yield; Engine.Frame resumes it when its WaitUntil holds.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                Engine.coroutines.Add((this, routine));
        }
    }

    public class WaitUntil
    {
        internal Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        float yaw;
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // Keeps the local position.
        public Transform parent
        {
            get => parentTransform;
            // Unlike Unity, where setting parent keeps the world position, here the object moves
            // with its new parent.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        // Reads back in 0-360; yaw 90 faces +x.
        public Vector3 eulerAngles
        {
            get => new Vector3(0, (yaw % 360 + 360) % 360, 0);
            set => yaw = value.y;
        }

        public Vector3 forward => TransformDirection(new Vector3(0, 0, 1));

        public Vector3 TransformDirection(Vector3 direction)
        {
            double angle = yaw * Math.PI / 180;
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            return new Vector3(direction.x * cos + direction.z * sin, direction.y, direction.z * cos - direction.x * sin);
        }

        public void Rotate(Vector3 axis, float angle) => yaw += axis.y * angle;

        internal override Component Clone(GameObject owner)
        {
            var copy = (Transform)base.Clone(owner);
            copy.parentTransform = null;
            copy.children = new List<Transform>();
            foreach (Transform child in children)
                child.gameObject.Clone().transform.parent = copy;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale = 1;
    }

    public static class Input
    {
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;

        // Stand-in only: the host sets an axis for the next frame.
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static event Action quitting;

        /// <summary>
        /// Unlike Unity, Quit doesn't end the process; it only raises quitting, which the console
        /// host uses to leave its loop.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public class SpaceAttribute : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
