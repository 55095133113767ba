// Stand-in for the Unity engine's player loop, which the game runs and a host steps here: Awake and
// OnEnable when a component wakes, Start before its first Update, Update then LateUpdate each frame,
// FixedUpdate and physics each fixed step, and delayed calls (Invoke). An exception in one call is
// logged and the loop goes on, as in the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Stubs
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<Component> awake = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly List<(float time, Action action)> later = new List<(float, Action)>();
        private static float fixedTimeLeft;

        internal static void Later(float delay, Action action) => later.Add((Time.time + delay, action));

        internal static void Created(Component c)
        {
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (Component c in go.transform.SelfAndDescendants(true).SelectMany(t => t.gameObject.components).ToList())
            {
                if (!c.gameObject.activeInHierarchy && active) continue;
                if (active) Wake(c);
                else if (c is Behaviour b && b.enabled && awake.Contains(c)) Call(c, "OnDisable");
            }
        }

        private static void Wake(Component c)
        {
            if (!(c is MonoBehaviour) || !objects.Contains(c.gameObject)) return;
            if (awake.Add(c)) Call(c, "Awake");
            if (c && ((Behaviour)c).enabled && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        /// <summary>Calls a message method (Awake, Update, ...) on a component if its type has one.</summary>
        public static void Call(Component c, string message, params object[] args)
        {
            MethodInfo m = Find(c.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static MethodInfo Find(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= args);
            return methods[(type, name, args)] = found;
        }

        private static List<MonoBehaviour> Running() => objects.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled && awake.Contains(b)).ToList();

        /// <summary>One frame: due delayed calls, fixed steps for the time passed, Start, Update, LateUpdate.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var due in later.Where(l => l.time <= Time.time).ToList())
            {
                later.Remove(due);
                try { due.action(); }
                catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
            }
            // Each frame runs as many fixed steps as the time passed calls for, with no cap. For
            // example, Frame(1f) at the default fixedDeltaTime of 0.02 runs 50 steps, where Unity
            // limits the time fed to fixed steps by Time.maximumDeltaTime.
            for (fixedTimeLeft += deltaTime; fixedTimeLeft >= Time.fixedDeltaTime; fixedTimeLeft -= Time.fixedDeltaTime) FixedStep();
            // Start runs here, after this frame's fixed steps. So a behaviour woken since the last
            // frame can get FixedUpdate before Start, unlike Unity, which calls Start before a
            // behaviour's first FixedUpdate.
            foreach (MonoBehaviour b in Running())
            {
                if (started.Add(b)) Call(b, "Start");
            }
            foreach (MonoBehaviour b in Running()) if (b) Call(b, "Update");
            foreach (MonoBehaviour b in Running()) if (b) Call(b, "LateUpdate");
        }

        /// <summary>One fixed step: every running FixedUpdate, then the physics step.</summary>
        public static void FixedStep()
        {
            foreach (MonoBehaviour b in Running()) if (b) Call(b, "FixedUpdate");
            Physics.Step(Time.fixedDeltaTime);
            Time.fixedTime += Time.fixedDeltaTime;
        }

        /// <summary>A new scene: destroys every root object but those kept by DontDestroyOnLoad or HideFlags.</summary>
        public static void LoadScene()
        {
            foreach (GameObject g in objects.Where(g => g.transform.parent is null && (g.hideFlags & HideFlags.DontSave) != HideFlags.DontSave).ToList())
                UnityEngine.Object.Destroy(g);
        }

        /// <summary>Destroys every object and clears time, as a new scene (used between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) UnityEngine.Object.Destroy(g);
            objects.Clear();
            awake.Clear();
            started.Clear();
            later.Clear();
            Time.time = 0f;
            fixedTimeLeft = 0f;
        }
    }

    /// <summary>Copies an object as Instantiate does: a GameObject with its children and components, and
    /// references inside the copied hierarchy pointed at their copies.</summary>
    internal static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent) where T : UnityEngine.Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source is null)
            {
                var copy = (T)MemberwiseCopy(original);
                copy.destroyed = false;
                return copy;
            }
            var map = new Dictionary<object, object>();
            GameObject root = CopyTree(source, map);
            foreach (object copied in map.Values.OfType<Component>()) Remap(copied, map);
            if (parent is object) root.transform.SetParent(parent, false);
            foreach (var pair in map.Where(p => p.Key is GameObject && p.Value != root)) ((GameObject)pair.Value).SetActive(((GameObject)pair.Key).activeSelf);
            root.SetActive(source.activeSelf);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name + (map.Count == 0 ? "(Clone)" : "")) { layer = source.layer, tag = source.tag };
            map[source] = go;
            if (source.transform is RectTransform) go.transform.BecomeRect();
            var t = go.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source.transform] = t;
            go.SetActive(false);
            foreach (Component comp in source.components.Where(x => !(x is Transform)))
            {
                // MemberwiseCopy copies every field as it stands, so lists and arrays are shared
                // by the original and the copy, and private state is carried over, unlike
                // Instantiate, which copies serialized fields into new lists and arrays.
                var copy = (Component)MemberwiseCopy(comp);
                copy.gameObject = go;
                go.components.Add(copy);
                map[comp] = copy;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(t, false);
            return go;
        }

        private static void Remap(object copy, Dictionary<object, object> map)
        {
            for (Type type = copy.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(copy);
                    if (value != null && map.TryGetValue(value, out object mapped)) f.SetValue(copy, mapped);
                }
        }

        private static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static object MemberwiseCopy(object o) => memberwise.Invoke(o, null);
    }
}
