// Stand-in for the Unity engine, which can't be had here. Not Unity: a plain world of GameObjects
// and components with only the members that src/ and the example call. The example does the
// engine's part through Engine: it steps the frames, sets the input and sends OnApplicationPause.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Copies the object with its components, as they stand, at the root.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.SetActive(false);
            copy.transform.position = original.transform.position;
            copy.transform.localScale = original.transform.localScale;
            // Only this object's components are copied here, not its children, unlike Unity, which
            // clones the whole hierarchy.
            foreach (Component item in original.components)
                copy.add(item.copy());
            copy.SetActive(original.activeSelf);
            return copy;
        }

        /// <summary>Only one scene is ever loaded here, so nothing is unloaded and this has nothing to do.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            all.Add(this);
            foreach (Type type in components.Where(t => t != typeof(RectTransform)))
                AddComponent(type);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)add(new T());
        }

        public Component AddComponent(Type componentType)
        {
            return add((Component)Activator.CreateInstance(componentType));
        }

        internal Component add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && component is Behaviour behaviour)
                behaviour.wake();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Components of this object and its children that are active, parents first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            collect(found);
            return found.ToArray();
        }

        void collect<T>(List<T> found)
        {
            if (!activeInHierarchy)
                return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.collect(found);
        }

        public void SetActive(bool value)
        {
            bool was_live = activeInHierarchy;
            activeSelf = value;
            if (activeInHierarchy != was_live)
                set_live(!was_live);
        }

        /// <summary>Awake and OnEnable, or OnDisable, for the subtree that has just come alive or died.</summary>
        void set_live(bool live)
        {
            foreach (Behaviour item in components.OfType<Behaviour>().ToArray())
            {
                if (live)
                    item.wake();
                else if (item.enabled)
                    Engine.send(item, "OnDisable");
            }
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    child.gameObject.set_live(live);
        }

        internal void unload()
        {
            activeSelf = false;
        }

        public static GameObject Find(string name)
        {
            return all.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        internal static IEnumerable<T> live<T>()
        {
            return all.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        internal virtual Component copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Transform : Component
    {
        Transform parent_transform;
        internal readonly List<Transform> children = new List<Transform>();
        // World values: parents here carry their children, but don't move, scale or turn them.
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 eulerAngles;

        public Transform parent
        {
            get => parent_transform;
            set
            {
                parent_transform?.children.Remove(this);
                parent_transform = value;
                value?.children.Add(this);
            }
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        bool is_enabled = true;
        internal bool awoken, started;

        public bool enabled
        {
            get => is_enabled;
            set
            {
                if (is_enabled == value)
                    return;
                is_enabled = value;
                if (gameObject.activeInHierarchy)
                    Engine.send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;

        internal void wake()
        {
            if (!awoken)
            {
                awoken = true;
                Engine.send(this, "Awake");
            }
            if (enabled)
                Engine.send(this, "OnEnable");
        }

        internal override Component copy()
        {
            var behaviour = (Behaviour)base.copy();
            behaviour.awoken = behaviour.started = false;
            return behaviour;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once, and on from there as the frames pass.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.resume(this, routine);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// The engine's own loop, which the example drives: one frame at a time, with the messages
    /// found by name on each behaviour, in the engine's order. A message that throws is logged.
    /// </summary>
    public static class Engine
    {
        static int frame;
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> routines =
            new List<(MonoBehaviour, IEnumerator, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static float time => frame / 60f;

        public static void Frame()
        {
            List<Behaviour> live = GameObject.live<Behaviour>().Where(b => b.enabled).ToList();
            foreach (Behaviour item in live.Where(b => !b.started))
            {
                item.started = true;
                send(item, "Start");
            }
            foreach (Behaviour item in live.Where(b => b.isActiveAndEnabled))
                send(item, "Update");
            foreach (var item in routines.ToArray())
            {
                // A routine whose object is inactive just waits here and resumes later; Unity
                // stops a GameObject's coroutines when it is deactivated.
                if (item.due <= time && item.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(item);
                    resume(item.owner, item.routine);
                }
            }
            foreach (Behaviour item in live.Where(b => b.isActiveAndEnabled))
                send(item, "LateUpdate");
            frame++;
        }

        /// <summary>Sends a message, such as OnApplicationPause, to every live behaviour.</summary>
        public static void SendToAll(string message)
        {
            foreach (Behaviour item in GameObject.live<Behaviour>())
                send(item, message);
        }

        /// <summary>Unloads everything, as a new start of the program would find it.</summary>
        public static void Reset()
        {
            foreach (GameObject item in GameObject.all)
                item.unload();
            GameObject.all.Clear();
            routines.Clear();
            frame = 0;
            Input.touches = new Touch[0];
            Input.KeysUp.Clear();
            Resources.table.Clear();
            Application.HasQuit = false;
        }

        internal static void resume(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                    routines.Add((owner, routine, time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0)));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void send(Behaviour target, string message)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
                messages[key] = method = key.Item1.GetMethod(message,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at one sixtieth of a second here; Unity's deltaTime is the measured length of the
        /// last frame.
        /// </summary>
        public const float deltaTime = 1f / 60;

        /// <summary>The frames' own clock, so that a run prints the same times each time.</summary>
        public static float realtimeSinceStartup => Engine.time;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 0 ? new Vector2(x / magnitude, y / magnitude) : this;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    /// <summary>Only the alpha is read or set here; nothing is drawn.</summary>
    public struct Color
    {
        public float a;
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("log: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("error: " + exception.Message);
    }

    public static class Application
    {
        /// <summary>Set by Quit; the example ends when it sees it.</summary>
        public static bool HasQuit;

        public static void Quit() => HasQuit = true;
    }

    public enum KeyCode
    {
        Escape,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>The example sets the touches and the keys let go for each frame.</summary>
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();

        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyUp(KeyCode key) => KeysUp.Contains(key);
    }

    /// <summary>An orthographic camera on a 1080 x 1920 px screen.</summary>
    public class Camera : Behaviour
    {
        const float width = 1080, height = 1920;
        public float orthographicSize = 5;

        /// <summary>
        /// Any enabled live camera counts here; Unity's Camera.main returns the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.live<Camera>().FirstOrDefault(c => c.enabled);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unit = 2 * orthographicSize / height;
            return new Vector3(transform.position.x + (position.x - width / 2) * unit,
                transform.position.y + (position.y - height / 2) * unit, 0);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float unit = 2 * orthographicSize / height;
            return new Vector3((position.x - transform.position.x) / unit + width / 2,
                (position.y - transform.position.y) / unit + height / 2, 0);
        }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public Color color = new Color { a = 1 };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Material material;
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public struct RaycastHit2D
    {
        public Transform transform;

        public static implicit operator bool(RaycastHit2D hit) => hit.transform != null;
    }

    public static class Physics2D
    {
        /// <summary>Hits the live box that holds the origin, on a layer in the mask.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            // Direction and distance are ignored here, and the box's scale and offset too; only
            // whether the origin lies inside a box is tested. Unity casts a ray from the origin
            // along the direction up to the given distance.
            BoxCollider2D hit = GameObject.live<BoxCollider2D>().FirstOrDefault(box =>
                box.enabled && ((1 << box.gameObject.layer) & layerMask) != 0
                && Math.Abs(origin.x - box.transform.position.x) <= box.size.x / 2
                && Math.Abs(origin.y - box.transform.position.y) <= box.size.y / 2);
            return new RaycastHit2D { transform = hit?.transform };
        }
    }

    /// <summary>A table of assets by path, which the example fills.</summary>
    public static class Resources
    {
        internal static readonly List<(string path, Object asset)> table = new List<(string, Object)>();

        public static void Add(string path, Object asset) => table.Add((path, asset));

        public static T Load<T>(string path) where T : Object =>
            table.Where(e => e.path == path).Select(e => e.asset).OfType<T>().FirstOrDefault();

        public static T[] LoadAll<T>(string path) where T : Object =>
            table.Where(e => e.path.StartsWith(path + "/")).Select(e => e.asset).OfType<T>().ToArray();
    }

    /// <summary>Saved values, kept in a file beside the program so that they outlive it.</summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, int> values;

        static Dictionary<string, int> saved => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) =>
            saved.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value) => saved[key] = value;

        public static void Save() => File.WriteAllLines(file, saved.Select(p => p.Key + "=" + p.Value));

        public static void DeleteAll()
        {
            saved.Clear();
            Save();
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = new Color { a = 1 };
    }

    public class Slider : Behaviour
    {
        public float value;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public readonly UnityEvent onClick = new UnityEvent();

        /// <summary>Clickable when it and every CanvasGroup above it let it be.</summary>
        public bool IsInteractable()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && !group.interactable)
                    return false;
            return interactable;
        }
    }
}
