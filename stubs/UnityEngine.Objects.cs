/*
 * Stand-in for UnityEngine (objects and their life): a plain object tree of GameObjects and
 * Transforms with components, Instantiate as a deep copy of a tree, Destroy, MonoBehaviour
 * messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), coroutines, Invoke, a frame
 * runner that the host calls (PlayerLoop), and scenes loaded by name. Not the engine: nothing is
 * drawn, and only the members that the mod calls are here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's objects, components, message calls, coroutines and scene loading in plain
    /// C#, with these departures from Unity: Destroy and LoadScene finish within the call instead
    /// of at the frame's end or in the next frame, transforms have no rotation, and a parent's
    /// scale does not change a child's position.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        private string _name = "";
        internal bool destroyed;

        public string name { get => this is Component c ? c.gameObject.name : _name; set { if (this is Component c) c.gameObject.name = value; else _name = value; } }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null);
        /// <summary>
        /// The rotation is ignored and only the position is set, unlike Unity, which gives the copy
        /// that rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position);

        /// <summary>Copies the whole tree of the original's GameObject, as Unity does: each component's
        /// serialized fields (public or [SerializeField]) are copied, and references into the copied
        /// tree point at the copies.</summary>
        private static T Clone<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            // An original that is neither a GameObject nor a Component, such as a
            // ScriptableObject, throws InvalidCastException here, unlike Unity, which clones it.
            GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (var (from, to) in map.ToList())
                if (from is Component && from is not Transform)
                    Serialization.CopyFields(from, to, map);
            copy.name = source.name + "(Clone)";
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
                copy.transform.localPosition = source.transform.localPosition;
            }
            else
            {
                copy.transform.SetParent(null);
                copy.transform.position = position ?? source.transform.position;
            }
            PlayerLoop.Activate(copy);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { layer = source.layer, activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Where(c => c is not Transform))
            {
                var made = (Component)Activator.CreateInstance(component.GetType(), true);
                if (made is Behaviour b) b.enabledSelf = ((Behaviour)component).enabledSelf;
                copy.Attach(made);
                map[component] = made;
            }
            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>
        /// Destroys at once, as DestroyImmediate does, whereas Unity's Destroy waits until the end
        /// of the current frame, so in Unity the object is still usable until then.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) PlayerLoop.Deactivate(go);
                foreach (var component in go.GetComponentsInChildren<Component>(true)) DestroyImmediate(component);
                foreach (var child in go.transform.Cast<Transform>().ToList()) DestroyImmediate(child.gameObject);
                go.transform.SetParent(null);
                go.root?.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component c and not Transform)
            {
                if (c is MonoBehaviour mb) PlayerLoop.Destroyed(mb);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is GameObject g ? g : ((Component)target).gameObject;
            if (go.transform.parent != null) return;
            go.root?.Remove(go);
            go.root = SceneManager.dontDestroyOnLoad;
            go.root.Add(go);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal List<GameObject> root;
        public readonly Transform transform;
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        /// <summary>An object outside every scene (a prefab) is never active in the hierarchy.</summary>
        public bool activeInHierarchy => activeSelf && (transform.parent == null ? root != null : transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            if (!inScene) return;
            root = SceneManager.activeRoots;
            root.Add(this);
        }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components) AddComponent(type);
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            if (!value && wasActive) PlayerLoop.Deactivate(this);
            activeSelf = value;
            if (value && activeInHierarchy) PlayerLoop.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour mb && activeInHierarchy) PlayerLoop.Wake(mb);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// <summary>Searches inactive children too.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(true).FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is { } found) return found;
            return default;
        }

        public List<T> GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (!includeInactive && !activeInHierarchy) return found;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found;
        }

        /// <summary>Finds an active object by name, or by path when the name holds a '/'.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (var go in SceneManager.activeRoots.Concat(SceneManager.dontDestroyOnLoad).SelectMany(Descendants))
            {
                if (!go.activeInHierarchy || go.name != path[0]) continue;
                var found = path.Length == 1 ? go.transform : go.transform.Find(string.Join("/", path.Skip(1)));
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        internal static IEnumerable<GameObject> Descendants(GameObject go) =>
            new[] { go }.Concat(go.transform.Cast<Transform>().SelectMany(t => Descendants(t.gameObject)));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public List<T> GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new();
        private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        public Vector3 position
        {
            // Only the parent's position is added, so a child of a scaled parent lands somewhere
            // other than it would in Unity, where the parent's scale and rotation also apply.
            // SetParent likewise keeps only the world position, not the world scale.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            GameObject go = gameObject;
            _parent?._children.Remove(this);
            go.root?.Remove(go);
            go.root = null;
            _parent = newParent;
            if (newParent != null) newParent._children.Add(this);
            else (go.root = SceneManager.activeRoots).Add(go);
            if (worldPositionStays) position = world;
        }

        /// <summary>Finds a child by name, or a descendant by a path such as "Map Key/Keys/Key".</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var step in path.Split('/'))
            {
                current = current._children.FirstOrDefault(c => c.gameObject.name == step);
                if (current == null) return null;
            }
            return current;
        }

        public void Translate(float x, float y, float z) => position += new Vector3(x, y, z);
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true;
        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                    PlayerLoop.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledSelf && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => PlayerLoop.Stop(routine);
        public void StopAllCoroutines() => PlayerLoop.StopAll(this);
        public void Invoke(string methodName, float time) => PlayerLoop.Invoke(this, methodName, time);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unlike Unity, this calls no Awake or OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new();
        internal MonoBehaviour owner;
        internal Func<bool> resumeWhen;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) => this.seconds = seconds;
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public static class Time
    {
        internal static double now, unscaledNow;
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
        public static float time => (float)now;
        public static float unscaledTime => (float)unscaledNow;
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        /// <summary>Raised for each line logged through Debug, as Unity does.</summary>
        public static event Action<string, string, LogType> logMessageReceived;
        /// <summary>
        /// The stack trace argument is always an empty string, whereas Unity passes a trace for
        /// errors and exceptions.
        /// </summary>
        internal static void Log(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>What the game shows goes out here: one line on standard output, with the game time.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            Console.WriteLine($"[{Time.time,7:0.00}] {message}");
            Application.Log(message?.ToString(), type);
        }
    }

    /// <summary>The frame runner. The host advances the game with RunFrames or RunSeconds; each frame
    /// calls Start where due, then Update, then resumes coroutines and due Invokes.</summary>
    public static class PlayerLoop
    {
        /// <summary>
        /// Each frame is a fixed sixtieth of a second of unscaled time, whereas Unity's frame time
        /// varies from frame to frame.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        private static readonly List<MonoBehaviour> Behaviours = new();
        private static readonly List<Coroutine> Coroutines = new();
        private static readonly List<(MonoBehaviour owner, string method, double at)> Invokes = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();
        private static long _frame;

        public static void RunSeconds(float seconds)
        {
            double end = Time.unscaledNow + seconds - 1e-6;
            while (Time.unscaledNow < end) RunFrames(1);
        }

        public static void RunFrames(int frames)
        {
            for (var i = 0; i < frames; i++)
            {
                _frame++;
                Time.frameCount++;
                Time.deltaTime = FrameTime * Time.timeScale;
                Time.now += Time.deltaTime;
                Time.unscaledNow += FrameTime;
                foreach (var mb in Behaviours.ToList().Where(mb => mb && !mb.started && mb.isActiveAndEnabled))
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
                foreach (var mb in Behaviours.ToList().Where(mb => mb && mb.started && mb.isActiveAndEnabled))
                    Send(mb, "Update");
                foreach (var routine in Coroutines.ToList().Where(c => !c.done && c.resumeWhen()))
                    Step(routine);
                foreach (var due in Invokes.Where(i => i.at <= Time.now + 1e-9).ToList())
                {
                    Invokes.Remove(due);
                    if (due.owner) Send(due.owner, due.method);
                }
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Behaviours.Add(mb);
                Send(mb, "Awake");
            }
            if (mb && mb.isActiveAndEnabled) Send(mb, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>()) Wake(mb);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>().Where(mb => mb.awoken))
            {
                StopAll(mb);
                if (mb.enabledSelf) Send(mb, "OnDisable");
            }
        }

        internal static void Destroyed(MonoBehaviour mb)
        {
            StopAll(mb);
            if (!mb.awoken) return;
            if (mb.isActiveAndEnabled) Send(mb, "OnDisable");
            Send(mb, "OnDestroy");
            Behaviours.Remove(mb);
        }

        /// <summary>Calls a message method by name, as Unity does: the most derived one of that name,
        /// whatever its access. An exception is logged and the game goes on.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var t = mb.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = method;
            }
            try { method?.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine.done = true;
            Coroutines.Remove(coroutine);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in Coroutines.Where(c => c.owner == (object)owner).ToList()) Stop(c);
            Invokes.RemoveAll(i => i.owner == (object)owner);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => Invokes.Add((owner, method, Time.now + delay));

        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; c.stack.Clear(); }
                if (!more)
                {
                    if (c.stack.Count > 0) c.stack.Pop();
                    if (c.stack.Count == 0) Stop(c);
                    continue;
                }
                long frame = _frame;
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSeconds w: { double at = Time.now + w.seconds - 1e-6; c.resumeWhen = () => Time.now >= at; break; }
                    case WaitForSecondsRealtime w: { double at = Time.unscaledNow + w.seconds - 1e-6; c.resumeWhen = () => Time.unscaledNow >= at; break; }
                    case WaitUntil w: c.resumeWhen = w.predicate; break;
                    case Coroutine other: c.resumeWhen = () => other.done; break;
                    default: c.resumeWhen = () => _frame > frame; break;
                }
                return;
            }
        }
    }

    /// <summary>Copies serialized fields the way Unity's Instantiate does.</summary>
    internal static class Serialization
    {
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Copy(f.GetValue(from), map));
        }

        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType()!, array.Length);
                    for (var i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Copy(item, map));
                    return newList;
            }
            var type = value.GetType();
            // A field of a class type that is not marked Serializable ends up shared with the
            // original here. Unity does not serialize such a field, so in Unity the clone keeps
            // the value its field initializer gives.
            if (type.IsPrimitive || type.IsEnum || !type.IsSerializable && !type.IsValueType) return value;
            object made = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, made, map);
            return made;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        /// <summary>
        /// Returns the current scene's root objects whatever Scene value it is called on, unlike
        /// Unity, which returns the roots of that particular scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() => SceneManager.activeRoots.ToArray();
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static List<GameObject> activeRoots = new();
        internal static readonly List<GameObject> dontDestroyOnLoad = new();
        private static Scene _active = new() { name = "" };

        /// <summary>The scenes that can be loaded: name → what builds the scene's objects.</summary>
        public static readonly Dictionary<string, Action> scenes = new();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;
        internal static IEnumerable<GameObject> AllObjects() => activeRoots.Concat(dontDestroyOnLoad).ToList();

        /// <summary>Unloads the active scene's objects (not those kept by DontDestroyOnLoad), builds
        /// the named scene and raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName)
        {
            // The old scene is unloaded and the new one built within the call, whereas Unity's
            // LoadScene completes in the next frame.
            foreach (var go in activeRoots.ToList()) Object.DestroyImmediate(go);
            activeRoots = new List<GameObject>();
            _active = new Scene { name = sceneName };
            // A name missing from scenes still gives a new, empty active scene and raises
            // sceneLoaded, where Unity logs an error and loads nothing.
            if (scenes.TryGetValue(sceneName, out var build)) build();
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
    }
}
