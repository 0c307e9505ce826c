// Stand-in for the Unity engine's player loop and scene loading (UnityEngine.SceneManagement).
// Engine is the stand-in's own driver: the start registers scene builders and steps fixed frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        internal static string activeScene, pendingScene;
        internal static int frame;
        internal static double clock;
        internal static bool quit, stepping;

        public static bool Quitting => quit;
        public static IEnumerable<GameObject> Live() => objects.Where(o => !o.destroyed && !o.isPrefab).ToList();

        public static void AddScene(string name, Action build) => scenes[name] = build;

        // A prefab: an object outside every scene that never wakes or updates, only copied.
        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

        // Destroys everything, kept objects too, and sets the clock back: a fresh start.
        public static void Reset()
        {
            foreach (GameObject o in objects.ToList()) DestroyNow(o);
            coroutines.Clear();
            destroyQueue.Clear();
            pendingScene = activeScene = null;
            frame = 0;
            clock = 0;
            quit = false;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }

        public static void Load(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject o in objects.ToList())
                if (!o.transform.root.gameObject.keep) DestroyNow(o);
            activeScene = name;
            building = true;
            try { build(); }
            finally { building = false; }
            Wake();
            Flush();
        }

        // Awake for every behaviour on an active scene object that has not woken yet.
        internal static void Wake()
        {
            if (building) return;
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.awoken))
            {
                if (!b || !b.gameObject.activeInHierarchy) continue;
                b.awoken = true;
                Send(b, "Awake");
            }
        }

        static List<MonoBehaviour> Behaviours() =>
            Live().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        static void Send(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
                messages[(type, message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try { method?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        static bool Running(MonoBehaviour b) => b && b.awoken && b.gameObject.activeInHierarchy;

        // One frame: Start for new behaviours, Update, coroutines, then destruction and scene loads.
        public static void Step()
        {
            stepping = true;
            // Only Awake, Start and Update are sent here; Unity also sends OnEnable, FixedUpdate,
            // LateUpdate, OnDisable and OnDestroy.
            foreach (MonoBehaviour b in Behaviours())
                if (Running(b) && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in Behaviours())
                if (Running(b) && b.started) Send(b, "Update");
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && Running(c.owner) && c.frame != frame && c.Ready)
                {
                    try { c.Advance(); }
                    catch (Exception e) { c.done = true; Debug.LogError(e); }
                }
                if (c.done || !Running(c.owner)) coroutines.Remove(c);
            }
            Keyboard.current.EndFrame();
            Mouse.current.scroll.value = Vector2.zero;
            Flush();
            stepping = false;
            frame++;
            // Time moves a fixed 1/60 s each frame, so frame 90 gives clock 1.5, unlike Unity,
            // where a frame lasts as long as it really takes.
            clock = frame / 60.0;
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                Load(name);
            }
        }

        static void Flush()
        {
            foreach (Object o in destroyQueue.ToList())
            {
                if (o is GameObject g) DestroyNow(g);
                else if (o is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
            }
            destroyQueue.Clear();
        }

        static void DestroyNow(GameObject o)
        {
            foreach (Transform child in o.transform) DestroyNow(child.gameObject);
            o.transform.SetParent(null);
            o.destroyed = true;
            foreach (Component c in o.components) c.destroyed = true;
            objects.Remove(o);
        }

        // Instantiate: copies the objects, their components and fields; references inside the
        // original, listeners included, point at the copy's own parts. The copy wakes at once.
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject source = (original as Component)?.gameObject ?? original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                for (Type t = pair.Key.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType) || typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                            f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
            copy.transform.SetParent(parent);
            Wake();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.position = source.transform.position;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.rotation = source.transform.rotation;
            if (!source.activeSelf) copy.SetActive(false);
            foreach (Component c in source.components.Where(c => !(c is Transform)))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object mapped)) return mapped;
            if (value is UnityEventBase e) return e.Copy(d => d.Target is Object t && map.TryGetValue(t, out Object m)
                ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d);
            return value;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        // As in Unity, the load takes effect at the end of the frame.
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
