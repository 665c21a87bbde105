// Stand-in for the Unity 4 player loop: scenes, prefabs, the lifecycle (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke and Destroy, on a simulated clock driven from outside.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal struct Pending
        {
            public MonoBehaviour owner;
            public string method;
            public Object target;
            public float at;
        }

        /// <summary>
        /// Every frame advances the clock by this fixed 0.05 s, unlike Unity, whose frame time
        /// varies.
        /// </summary>
        internal const float step = 0.05f;
        public static bool creatingPrefabs;
        internal static bool loading;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<Pending> destroys = new List<Pending>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static object pendingLevel;

        public static void AddScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        /// <summary>Forgets every object, scene, resource and timer (a fresh player).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) { go.destroyed = true; go.components.ForEach(c => c.destroyed = true); }   // statics still holding one see null
            objects.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); scenes.Clear();
            Resources.registry.Clear();
            pendingLevel = null;
            loading = creatingPrefabs = false;
            Time.Reset();
        }

        public static void LoadScene(object level)
        {
            int index = level is int i ? i : scenes.FindIndex(s => s.Key == (string)level);
            if (index < 0 || index >= scenes.Count) { Debug.LogError("Level '" + level + "' couldn't be loaded"); return; }
            UnloadScene();
            loading = true;
            try { scenes[index].Value(); }
            finally { loading = false; }
            Time.levelLoadTime = Time.time;
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList()) Refresh(go);
        }

        /// <summary>Destroys the running scene's objects (OnDisable, OnDestroy), as a level change or quitting does.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject go in objects.Where(o => !o.isPrefab && o.transform.parent == null).ToList()) DestroyNow(go);
            coroutines.Clear(); invokes.Clear(); destroys.Clear();
        }

        internal static void RequestLevel(object level) { pendingLevel = level; }

        /// <summary>Runs frames for the given simulated seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / step - 0.0001f));
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Frame()
        {
            Time.Advance(step);
            Coroutine[] due = coroutines.ToArray();   // those started during this frame wait for the next
            MonoBehaviour[] live = Live().ToArray();
            foreach (MonoBehaviour mb in live)
                if (mb.running && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            // FixedUpdate runs exactly once per frame here, before Update, unlike Unity, which
            // runs it zero or more times per frame on its own fixed timestep.
            foreach (string phase in new[] { "FixedUpdate", "Update" })
                foreach (MonoBehaviour mb in live)
                    if (mb.running && mb.started && !mb.destroyed) Call(mb, phase);
            foreach (Pending p in invokes.Where(p => p.at <= Time.time).ToList())
            {
                invokes.Remove(p);
                if (p.owner && p.owner.gameObject.activeInHierarchy && !p.owner.gameObject.isPrefab) Call(p.owner, p.method);
            }
            foreach (Coroutine c in due) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour mb in live)
                if (mb.running && mb.started && !mb.destroyed) Call(mb, "LateUpdate");
            foreach (Pending p in destroys.Where(p => p.at <= Time.time).ToList())
            {
                destroys.Remove(p);
                DestroyNow(p.target);
            }
            Input.EndFrame();
            // PlayerPrefs are saved at the end of every frame here, whereas Unity writes them only
            // on PlayerPrefs.Save or on quitting.
            PlayerPrefs.Save();
            if (pendingLevel != null)
            {
                object level = pendingLevel;
                pendingLevel = null;
                LoadScene(level);
            }
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.isPrefab)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb) yield return mb;
        }

        /// <summary>Brings every behaviour below go in line with its activity: Awake, OnEnable, OnDisable.</summary>
        internal static void Refresh(GameObject root)
        {
            if (loading || root.isPrefab || root.destroyed) return;
            foreach (GameObject go in root.Hierarchy().ToList())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    bool active = go.activeInHierarchy;
                    if (active && !mb.awoken)
                    {
                        mb.awoken = true;
                        Call(mb, "Awake");
                    }
                    bool should = go.activeInHierarchy && mb.enabled && !mb.destroyed;
                    if (should && !mb.running)
                    {
                        mb.running = true;
                        Call(mb, "OnEnable");
                    }
                    else if (!should && mb.running)
                    {
                        mb.running = false;
                        Call(mb, "OnDisable");
                    }
                    if (!go.activeInHierarchy) Stop(mb);
                }
            }
        }

        static void Stop(MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            mb.CancelInvoke();
        }

        internal static object Call(Component c, string method)
        {
            MethodInfo m = Reflect.FindMethod(c.GetType(), method);
            return m == null || m.GetParameters().Length > 0 ? null : Call(c, m, null);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj) destroys.Add(new Pending { target = obj, at = Time.time + t });
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                // As Unity does: OnDisable for the whole hierarchy, then OnDestroy, then the objects go
                List<Component> all = go.Hierarchy().SelectMany(g => g.components).ToList();
                foreach (MonoBehaviour mb in all.OfType<MonoBehaviour>().Where(mb => mb.running))
                {
                    mb.running = false;
                    Call(mb, "OnDisable");
                }
                foreach (Component c in all) DestroyComponent(c, false);
                foreach (Component c in all) c.destroyed = true;
                foreach (GameObject g in go.Hierarchy().ToList())
                {
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, true);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool now)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.running) { mb.running = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
                Stop(mb);
            }
            c.destroyed |= now;
        }
    }

    static class Reflect
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(Any).Where(m => m.Name == name && m.GetParameters().Length <= 1)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = found;
        }

        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, value);
            try { return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception) { return value; }
        }
    }
}
