// Stand-in for the Unity player loop: not Unity. The host calls Frame once a frame; it runs
// FixedUpdate (50 Hz, each step followed by the physics step of Physics.cs), Start, Update,
// coroutines, LateUpdate, end-of-frame coroutines, then destroys what Destroy queued (or what a
// delayed Destroy has come due for) and loads a scene that LoadScene asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Frame moves time on and runs fixed steps from a clock that carries its remainder over. It
    /// then sends Start to newly enabled scripts and the per-frame messages, which Send finds by
    /// reflection and caches by type, name and argument type. Refresh brings Awake, OnEnable and
    /// OnDisable in line with the active state, but does nothing while Build or Instantiate holds
    /// the suspended count. Each coroutine keeps a stack of nested enumerators and is stepped until
    /// it yields a wait, which Ready checks on later frames.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal float resumeAt;
        internal int resumeFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool finished;
        public bool isDone => finished;
        internal void Complete() => finished = true;
    }

    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<(Object target, float at)> delayedDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, Type), MethodInfo> messages = new Dictionary<(Type, string, Type), MethodInfo>();
        private static int suspended;
        private static float fixedClock;

        /// <summary>Active scene objects, DontDestroyOnLoad ones included.</summary>
        public static IEnumerable<GameObject> Objects => objects.Where(g => g.Live).ToList();

        /// <summary>A prefab: it lives outside the scene and gets no lifecycle calls until instantiated.</summary>
        public static GameObject Prefab(string name) => new GameObject(name) { isPrefab = true };

        /// <summary>Ends the running game as quitting does: every object gets OnDisable and OnDestroy.</summary>
        public static void Reset()
        {
            // No OnApplicationQuit is sent first here. Unity sends it to every object before
            // OnDisable and OnDestroy.
            foreach (var go in objects.ToList())
            {
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.destroyed = true;
            }
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            delayedDestroys.Clear();
            Physics.Reset();
            SceneManager.Reset();
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            // Unity caps the time fed to fixed steps by maximumDeltaTime, but here a long frame
            // runs every step that fits. For example, a 0.05 frame with fixedDeltaTime 0.02 runs
            // two steps and carries 0.01 over to the next frame.
            for (fixedClock += deltaTime; fixedClock >= Time.fixedDeltaTime; fixedClock -= Time.fixedDeltaTime)
            {
                Time.FixedStep(true);
                Broadcast("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.FixedStep(false);
            }
            foreach (var b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            Broadcast("Update");
            RunCoroutines(false);
            Broadcast("LateUpdate");
            RunCoroutines(true);
            FlushDestroyed();
            SceneManager.LoadPending();
            Input.EndFrame();
        }

        private static List<Behaviour> Behaviours() =>
            objects.Where(g => g.Live).SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.on).ToList();

        private static void Broadcast(string message)
        {
            foreach (var b in Behaviours().Where(b => b.started)) Send(b, message);
        }

        /// <summary>Calls the named method, if the script has one: without arguments, or with one that takes arg.</summary>
        internal static void Send(Behaviour target, string message, object arg = null)
        {
            var key = (target.GetType(), message, arg?.GetType());
            if (!messages.TryGetValue(key, out var method))
            {
                var parameters = arg == null ? Type.EmptyTypes : new[] { arg.GetType() };
                for (var t = target.GetType(); method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                messages[key] = method;
            }
            if (method == null || target.destroyed) return;
            try { method.Invoke(target, arg == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.ToList().SelectMany(c => Subtree(c.gameObject)));

        /// <summary>Brings Awake, OnEnable and OnDisable in line with each object's active state.</summary>
        internal static void Refresh(GameObject root)
        {
            if (suspended > 0) return;
            foreach (var go in Subtree(root).ToList())
            {
                bool live = go.Live;
                foreach (var b in go.components.OfType<Behaviour>().ToList())
                {
                    if (live && !b.awoken)
                    {
                        b.awoken = true;
                        Send(b, "Awake");
                    }
                    bool on = live && b.enabled && !b.destroyed;
                    if (on == b.on) continue;
                    b.on = on;
                    Send(b, on ? "OnEnable" : "OnDisable");
                }
            }
        }

        /// <summary>Runs build with lifecycle calls held back, as Unity deserializes a scene before Awake.</summary>
        internal static void Build(Action build)
        {
            suspended++;
            var before = new HashSet<GameObject>(objects);
            try { build(); }
            finally { suspended--; }
            foreach (var go in objects.Where(g => !before.Contains(g) && g.transform.parent == null).ToList()) Refresh(go);
        }

        internal static void UnloadScene()
        {
            foreach (var go in objects.Where(g => !g.transform.root.gameObject.dontDestroy).ToList())
            {
                if (go.transform.parent == null && !go.isPrefab) DestroyNow(go);
                objects.Remove(go);
            }
        }

        internal static T Find<T>() where T : Object =>
            objects.Where(g => g.Live).SelectMany(g => typeof(T) == typeof(GameObject) ? new Object[] { g } : g.components.ToArray())
                .OfType<T>().FirstOrDefault();

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner)) co.done = true;
        }

        private static void Step(Coroutine co)
        {
            while (co.stack.Count > 0 && !co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = yielded;
                co.resumeFrame = Time.frameCount + 1;
                if (yielded is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            co.done = true;
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount >= co.resumeFrame;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.owner == null || !co.owner.gameObject.Live) co.done = true;
                if (!co.done && Ready(co, endOfFrame)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            if (delay > 0f) delayedDestroys.Add((obj, Time.time + delay));
            else destroyQueue.Add(obj);
        }

        private static void FlushDestroyed()
        {
            destroyQueue.AddRange(delayedDestroys.Where(d => d.at <= Time.time).Select(d => d.target));
            delayedDestroys.RemoveAll(d => d.at <= Time.time);
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var obj in queue) DestroyNow(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            // Destroying a Transform falls through to the code below and destroys its whole
            // GameObject. Unity refuses to destroy a Transform at all.
            if (obj is Component c && !(obj is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
                return;
            }
            var root = obj as GameObject ?? ((Component)obj).gameObject;
            foreach (var go in Subtree(root).ToList())
            {
                foreach (var comp in go.components.ToList()) DestroyComponent(comp);
                go.destroyed = true;
                objects.Remove(go);
            }
            root.transform.parent?.children.Remove(root.transform);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.on)
                {
                    b.on = false;
                    Send(b, "OnDisable");
                }
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static T Instantiate<T>(T original, Transform parent, Vector3? position = null, Quaternion? rotation = null) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            suspended++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in map.Where(p => p.Key is Component).ToList())
                    SerializedFields.CopyFields(pair.Key, pair.Value, map);
                clone.transform.SetParent(parent, false);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally { suspended--; }
            Refresh(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name) { active = source.active, tag = source.tag, layer = source.layer };
            if (source.transform is RectTransform) clone.AddComponent(typeof(RectTransform));
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(clone);
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }
    }

    /// <summary>Unity's rules for which fields it serializes: used by Instantiate and JsonUtility.</summary>
    internal static class SerializedFields
    {
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))));
        }

        internal static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        /// <summary>[Serializable] types of the game or of this stand-in; the framework's own are not Unity-serializable.</summary>
        internal static bool IsSerializableType(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && t != typeof(string)
            && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System");

        /// <summary>An array or List of the given type holding the items.</summary>
        internal static object Collection(Type type, Type element, List<object> items)
        {
            if (!type.IsArray)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var array = Array.CreateInstance(element, items.Count);
            for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
            return array;
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map, int depth = 0)
        {
            foreach (var f in Fields(source.GetType()))
                if (TryClone(f.GetValue(source), f.FieldType, map, depth, out var value)) f.SetValue(target, value);
        }

        private static bool TryClone(object value, Type type, Dictionary<object, object> map, int depth, out object clone)
        {
            clone = value;
            // A null field stays null in the clone. Unity fills a null field of a serializable
            // class with a new instance.
            if (value == null || type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            if (value is Object unityObject)
            {
                clone = map.TryGetValue(unityObject, out var mapped) ? mapped : value;
                return true;
            }
            if (depth > 10) return false;
            var element = ElementType(type);
            // Arrays or Lists nested inside other arrays or Lists are copied here too, although
            // Unity does not serialize them.
            if (element != null)
            {
                var items = new List<object>();
                foreach (var item in (IEnumerable)value)
                    items.Add(TryClone(item, element, map, depth + 1, out var copy) ? copy : null);
                clone = Collection(type, element, items);
                return true;
            }
            // Any struct is copied whole, including its private fields and any references to the
            // source's objects. Unity copies only a struct's serialized fields.
            if (type.IsValueType) return true;
            if (!IsSerializableType(value.GetType())) return false;
            clone = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, clone, map, depth + 1);
            return true;
        }
    }
}
