// Stand-in for the Unity engine's core (UnityEngine): objects, components, transforms, the frame loop that calls
// Awake, OnEnable, Start, Update and LateUpdate, time, logging, animator, audio, resources, camera and input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Runs the engine core in memory: objects sit in a static list of scene roots, Instantiate
    /// copies a whole tree and its serialized fields, and EngineLoop.RunFrame runs one frame of
    /// Start, Update, awaited routines, posted async continuations and LateUpdate over the active
    /// behaviours. Reset clears all of this shared static state. Awake and OnEnable run when an
    /// object becomes active; no OnDisable or OnDestroy is ever called.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public Type type; public RequireComponent(Type type) { this.type = type; } }

    public class Object
    {
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, (Transform)null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original, (Transform)null);
            GameObjectOf(copy).transform.SetPositionAndRotation(position, rotation);
            return copy;
        }

        // Copies the object with its children and components; references inside the copied tree point at the copies.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = GameObjectOf(original);
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.prefabName = source.prefabName ?? source.name;
            copy.transform.SetParent(parent, false);
            EngineLoop.Activate(copy);
            return (T)map[original];
        }

        static GameObject GameObjectOf(Object o) => o as GameObject ?? ((Component)o).gameObject;

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { tag = source.tag, activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            ((RectTransform)copy.transform).CopyFrom((RectTransform)source.transform);
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var added = (Component)Activator.CreateInstance(c.GetType());
                added.gameObject = copy;
                copy.components.Add(added);
                map[c] = added;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.Attach(copy.transform);
            return copy;
        }

        // Copies the fields that the engine serializes: public or [SerializeField], not readonly.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    object value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) value = mapped;
                    f.SetValue(to, value);
                }
        }

        /// <summary>
        /// Destruction happens at once here, where Unity defers it to the end of the frame. The
        /// destroyed object also never compares equal to null, which Unity's objects do.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go)
            {
                go.transform.Attach(null);
                EngineLoop.roots.Remove(go);
                go.MarkDestroyed();
            }
            else if (o is Component c) c.gameObject.components.Remove(c);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject root in EngineLoop.roots.ToList())
            {
                T found = root.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }

        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal string prefabName;
        bool destroyed;
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object") : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            if (inScene) EngineLoop.roots.Add(this);
        }

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (Transform child in transform.children) child.gameObject.MarkDestroyed();
        }

        /// <summary>
        /// Deactivating calls no OnDisable in this stub, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (value) EngineLoop.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }

        /// <summary>
        /// Unity's SendMessage logs an error when no component has the method; here nothing happens
        /// in that case.
        /// </summary>
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        // Self first, then the children depth first in sibling order; active objects only unless asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children.ToList()) child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject root in EngineLoop.roots.ToList())
            {
                GameObject found = root.GetComponentsInChildren<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
                if (found != null) return found;
            }
            return null;
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in components.ToList())
            {
                MethodInfo m = EngineLoop.FindMethod(c.GetType(), methodName);
                if (m != null) EngineLoop.Invoke(() => m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }));
            }
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it calls neither OnEnable nor OnDisable, as Unity's
        /// property does.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public Vector3 position
        {
            // Only parent positions are added up here; Unity also applies the parents' rotation
            // and scale.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            Attach(newParent);
            if (newParent == null) { if (!EngineLoop.roots.Contains(gameObject)) EngineLoop.roots.Add(gameObject); }
            else EngineLoop.roots.Remove(gameObject);
            if (worldPositionStays) position = world;
        }

        internal void Attach(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Only direct children are matched by name; Unity also accepts a path such as "a/b".
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        public int GetSiblingIndex() => parent == null ? EngineLoop.roots.IndexOf(gameObject) : parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // Root objects keep their order here; Unity reorders them in the scene.
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Clamp(index, 0, parent.children.Count), this);
        }

        /// <summary>
        /// Ignores rotation and scale, which Unity applies.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + point;
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;

        public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
        {
            position = newPosition;
            rotation = newRotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        // The rect is centred on the transform's position.
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        /// <summary>
        /// Equals the local position here; Unity measures it from the anchors.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        internal void CopyFrom(RectTransform t)
        {
            localPosition = t.localPosition;
            localScale = t.localScale;
            rotation = t.rotation;
            sizeDelta = t.sizeDelta;
            pivot = t.pivot;
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    // Logs go to standard error, so that standard output is the screen.
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Log("Warning: " + message);
        public static void LogError(object message) => Log("Error: " + message);
        public static void LogException(Exception e) => Log("Exception: " + e);
    }

    public struct AnimatorStateInfo { }

    public class StateMachineBehaviour
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // Keeps its parameters; the scene may attach an action to them, as the animation controller and its events would.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public Action<string> parameterSet;

        void Set(string name, object value)
        {
            parameters[name] = value;
            parameterSet?.Invoke(name);
        }

        public void SetTrigger(string name) => Set(name, true);
        public void SetBool(string name, bool value) => Set(name, value);
        public void SetInteger(string name, int value) => Set(name, value);
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) ? (int)v : 0;
    }

    public class AudioClip : Object { }
    public class Sprite : Object { }
    public class MeshCollider : Component { }

    // A plain stand-in for the sound device: it keeps the mute state and the clips that it was asked to play.
    public class AudioSource : Behaviour
    {
        public bool mute;
        public readonly List<AudioClip> played = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) { if (!mute) played.Add(clip); }
    }

    public static class Resources
    {
        // The Resources folder: what the scene registered under each name.
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static Object Load(string path) => assets.TryGetValue(path, out Object o) ? o : null;
    }

    // Screen and world coordinates are the same.
    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first camera found in the scene; Unity returns the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Input
    {
        /// <summary>
        /// Settable here, while Unity's is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
    }

    // Editor drawing: nothing is drawn here.
    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Lets `await` run an IEnumerator the way a coroutine runs: it resumes inside a later frame.
    public static class EnumeratorAwaitExtensions
    {
        public static EnumeratorAwaiter GetAwaiter(this IEnumerator routine) => new EnumeratorAwaiter(routine);
    }

    public class EnumeratorAwaiter : INotifyCompletion
    {
        readonly IEnumerator routine;
        Action continuation;
        float resumeAt;
        public EnumeratorAwaiter(IEnumerator routine) { this.routine = routine; }
        public bool IsCompleted => false;
        public void GetResult() { }

        public void OnCompleted(Action continuation)
        {
            this.continuation = continuation;
            EngineLoop.waiting.Add(this);
        }

        // Runs in each frame; true once the routine is over and the awaiting code has resumed.
        internal bool Step()
        {
            if (Time.time < resumeAt) return false;
            if (routine.MoveNext())
            {
                if (routine.Current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                return false;
            }
            EngineLoop.Invoke(continuation);
            return true;
        }
    }

    // The engine's player loop: one call runs one frame.
    public static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<EnumeratorAwaiter> waiting = new List<EnumeratorAwaiter>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameContext context = new FrameContext();
        public static readonly List<Exception> errors = new List<Exception>();

        // Posts of async methods (and their exceptions) run inside the frame loop.
        class FrameContext : SynchronizationContext
        {
            internal readonly List<(SendOrPostCallback, object)> posted = new List<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Add((d, state)); }
        }

        // Empties the scene and the engine's static state.
        public static void Reset()
        {
            roots.Clear();
            waiting.Clear();
            errors.Clear();
            lock (context.posted) context.posted.Clear();
            Resources.assets.Clear();
            Time.frameCount = 0;
            Time.time = Time.fixedTime = Time.deltaTime = 0;
            Input.mousePosition = Vector3.zero;
            UnityEngine.EventSystems.EventSystem.current = null;
            Mirror.NetworkServer.Reset();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Tied to the frame time here; Unity advances it in fixed steps.
            Time.fixedTime = Time.time;
            List<MonoBehaviour> behaviours = roots.ToList().SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours)
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in behaviours) if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (EnumeratorAwaiter w in waiting.ToList()) if (w.Step()) waiting.Remove(w);
            List<(SendOrPostCallback, object)> posts;
            lock (context.posted) { posts = context.posted.ToList(); context.posted.Clear(); }
            foreach (var (d, state) in posts) Invoke(() => d(state));
            foreach (MonoBehaviour b in behaviours) if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
        }

        // Awake (once) and OnEnable for each component of the object's tree that is now active.
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList()) Wake(c);
            foreach (Transform child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            if (!(c is Behaviour b) || b.enabled) Call(c, "OnEnable");
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        static void Call(Component c, string name)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m != null && m.GetParameters().Length == 0) Invoke(() => m.Invoke(c, null));
        }

        // As the engine does, an exception in a script is logged and the frame goes on.
        internal static void Invoke(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException t ? t.InnerException : e;
                errors.Add(inner);
                Debug.LogException(inner);
            }
        }
    }
}
