// Stand-in for the Unity engine (UnityEngine): the host's loop (frames, fixed steps, lifecycle messages, coroutines,
// destruction, scene loading). Public so the host program and the tests can drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the game in place of Unity's player loop, over scene records that list each object
    /// under the scene it belongs to: the active one, the persistent one, or none for prefabs. Each
    /// Frame advances the clocks and starts new behaviours, then runs as many fixed steps as game
    /// time allows (FixedUpdate, physics, WaitForFixedUpdate coroutines). After that come Update,
    /// ready coroutines, animator root motion, Tick and LateUpdate, and last the due destructions
    /// and any requested scene load. Lifecycle messages are found by name through reflection and
    /// cached per type, and an exception inside one is logged rather than thrown. Objects made
    /// while a scene is being built are awakened only once the whole scene exists, in
    /// DefaultExecutionOrder order.
    /// </summary>
    internal sealed class SceneRecord
    {
        public readonly int buildIndex;
        public readonly string name;
        public readonly List<GameObject> objects = new List<GameObject>();
        public SceneRecord(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
    }

    public static class Engine
    {
        /// <summary>Raised once per frame after every Update and the coroutines, before LateUpdate.</summary>
        public static event Action Tick;
        /// <summary>Where Debug output goes; the host prints it.</summary>
        public static Action<string> Log = Console.WriteLine;
        /// <summary>The build scenes: name and the code that composes the scene's objects.</summary>
        public static readonly List<(string name, Action build)> BuildScenes = new List<(string, Action)>();

        internal static SceneRecord active = new SceneRecord(-1, "Untitled"), loading;
        internal static readonly SceneRecord persistent = new SceneRecord(-1, "DontDestroyOnLoad");
        internal static double time, unscaledTime, fixedTime;
        internal static float deltaTime, timeScale = 1;
        internal static int frameCount;
        internal static bool inFixedStep;
        /// <summary>
        /// Unlike Unity, where delta time follows how long the frame really took, every frame here
        /// advances game time by exactly this amount times timeScale. At timeScale 0.5, for
        /// example, a frame adds 1/120 s.
        /// </summary>
        internal const float FrameSeconds = 1 / 60f;

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int pendingLoad = -1;
        static AsyncOperation pendingOperation;

        internal static SceneRecord CreationScene => loading ?? active;

        // ---------- host ----------

        /// <summary>Loads the build scene and runs its first frame.</summary>
        public static void Boot(int buildIndex)
        {
            Load(buildIndex);
            Step();
        }

        public static void Step(int frames = 1)
        {
            for (var i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs frames until the given seconds of game time have passed.</summary>
        public static void Wait(float seconds)
        {
            var end = time + seconds - 1e-6;
            for (var guard = 0; time < end && guard < 36000; guard++) Frame();
        }

        /// <summary>Takes every object of every scene away, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in persistent.objects.Concat(active.objects).Where(g => g.transform.parent == null).ToList())
                DestroyNow(go);
            active = new SceneRecord(-1, "Untitled");
            coroutines.Clear();
            destroyQueue.Clear();
            pendingLoad = -1;
            timeScale = 1;
            Physics.Clear();
        }

        public static T Prefab<T>(T asset) where T : Object
        {
            var root = RootOf(asset);
            foreach (var go in Tree(root))
            {
                go.record?.objects.Remove(go);
                go.record = null;
            }
            return asset;
        }

        // ---------- objects ----------

        internal static GameObject RootOf(Object o) => o as GameObject ?? (o as Component)?.gameObject;

        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var g in Tree(child.gameObject))
                    yield return g;
        }

        internal static IEnumerable<GameObject> LiveObjects() =>
            persistent.objects.Concat(active.objects).Where(g => g.activeInHierarchy).ToList();

        static IEnumerable<MonoBehaviour> LiveBehaviours() =>
            LiveObjects().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

        internal static void Reparent(GameObject go, Transform parent)
        {
            var record = parent?.gameObject.record;
            if (parent == null || record == go.record) return;
            foreach (var g in Tree(go))
            {
                g.record?.objects.Remove(g);
                g.record = record;
                record?.objects.Add(g);
            }
        }

        internal static void DontDestroy(Object target)
        {
            var go = RootOf(target);
            if (go == null) return;
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            foreach (var g in Tree(go))
            {
                g.record?.objects.Remove(g);
                g.record = persistent;
                persistent.objects.Add(g);
            }
        }

        public static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Serializer.Clone(original, parent, worldPositionStays);

        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var copy = Clone(original, parent, worldPositionStays);
            AwakenIfLive(RootOf(copy));
            return copy;
        }

        internal static void AwakenIfLive(GameObject go)
        {
            if (go != null && go.record != null && loading == null) Awaken(go);
        }

        // ---------- lifecycle ----------

        /// <summary>Runs Awake then OnEnable on the not yet awakened components of the active part of the tree.</summary>
        public static void Awaken(GameObject root)
        {
            var list = Tree(root).Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList();
            foreach (var c in list.OrderBy(ExecutionOrder))
                if (!c.destroyed && c.gameObject.activeInHierarchy) Enable(c);
        }

        static int ExecutionOrder(Component c) => c.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        static readonly HashSet<Component> enabledNow = new HashSet<Component>();

        static void Enable(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.destroyed && enabledNow.Add(c)) Send(c, "OnEnable");
        }

        static void Disable(Component c)
        {
            if (enabledNow.Remove(c)) Send(c, "OnDisable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.record != null && loading == null && c.gameObject.activeInHierarchy) Enable(c);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.record == null || loading != null) return;
            var now = go.activeInHierarchy;
            if (now && !wasActive) Awaken(go);
            if (!now && wasActive)
                foreach (var c in Tree(go).SelectMany(g => g.components).ToList())
                {
                    Disable(c);
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
                }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject.record == null || loading != null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Enable(b);
            else Disable(b);
        }

        internal static object Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return null;
            var type = c.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length && !m.IsGenericMethod);
                messages[(type, message)] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj) destroyQueue.Add((obj, time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var g in Tree(go).Reverse().ToList())
                {
                    foreach (var c in g.components.ToList()) DestroyComponent(c);
                    g.record?.objects.Remove(g);
                    g.destroyed = true;
                }
                go.transform.m_parent?.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            Disable(c);
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (c.awoken) Send(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---------- coroutines ----------

        /// <summary>A coroutine on an engine-owned host that lives across scene loads.</summary>
        public static Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        internal static Coroutine StartCoroutine(IEnumerator routine, MonoBehaviour owner)
        {
            var co = new Coroutine { routine = routine, owner = owner };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        public static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.stopped = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner).ToList()) StopCoroutine(co);
        }

        static void Advance(Coroutine co)
        {
            while (!co.stopped)
            {
                bool more;
                try
                {
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (co.stopped) return;
                if (!more)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                co.wait = co.routine.Current;
                co.frame = frameCount;
                switch (co.wait)
                {
                    case WaitForSeconds w:
                        co.resumeTime = time + w.seconds;
                        return;
                    case IEnumerator nested:
                        co.wait = StartCoroutine(nested, co.owner);
                        if (((Coroutine)co.wait).done) continue;
                        return;
                    case Coroutine child when child.done:
                        continue;
                    default:
                        return;
                }
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case null: return frameCount > co.frame;
                case WaitForSeconds _: return time >= co.resumeTime - 1e-6;
                case WaitForFixedUpdate _: return false;
                case Coroutine child: return child.done;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return frameCount > co.frame;
            }
        }

        static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.stopped) continue;
                if (co.owner != null && (!co.owner || !co.owner.gameObject.activeInHierarchy))
                {
                    StopCoroutine(co);
                    continue;
                }
                if (ready(co)) Advance(co);
            }
        }

        // ---------- frames ----------

        static void Frame()
        {
            frameCount++;
            unscaledTime += FrameSeconds;
            deltaTime = FrameSeconds * timeScale;
            time += deltaTime;

            foreach (var mb in LiveBehaviours()) StartIfNeeded(mb);

            while (fixedTime + Time.fixedDeltaTime <= time + 1e-7)
            {
                fixedTime += Time.fixedDeltaTime;
                inFixedStep = true;
                foreach (var mb in LiveBehaviours()) if (mb.enabled && mb.started) Send(mb, "FixedUpdate");
                Physics.Step();
                RunCoroutines(co => co.wait is WaitForFixedUpdate);
                inFixedStep = false;
            }

            foreach (var mb in LiveBehaviours()) StartIfNeeded(mb);
            foreach (var mb in LiveBehaviours()) if (mb.enabled && mb.started && !mb.destroyed) Send(mb, "Update");
            RunCoroutines(Ready);
            foreach (var animator in LiveObjects().SelectMany(g => g.components).OfType<Animator>().ToList())
                if (animator.enabled) animator.MoveRoot(deltaTime);
            Tick?.Invoke();
            foreach (var mb in LiveBehaviours()) if (mb.enabled && mb.started && !mb.destroyed) Send(mb, "LateUpdate");

            foreach (var item in destroyQueue.Where(d => d.due <= time + 1e-7).ToList())
            {
                destroyQueue.Remove(item);
                DestroyNow(item.obj);
            }
            // Unlike Unity, where progress follows the real loading work, an asynchronous load
            // here climbs 0.05 each frame. The scene is swapped in during the frame in which
            // progress reaches 0.9, and then progress jumps to 1 and the operation is done.
            if (pendingOperation != null) pendingOperation.progress = Math.Min(0.9f, pendingOperation.progress + 0.05f);
            if (pendingLoad >= 0 && (pendingOperation == null || pendingOperation.progress >= 0.9f))
            {
                var index = pendingLoad;
                pendingLoad = -1;
                Load(index);
                if (pendingOperation != null)
                {
                    pendingOperation.progress = 1;
                    pendingOperation.isDone = true;
                    pendingOperation = null;
                }
            }
            Input.EndFrame();
        }

        static void StartIfNeeded(MonoBehaviour mb)
        {
            if (mb.started || !mb.awoken || !mb.enabled || mb.destroyed) return;
            mb.started = true;
            if (Send(mb, "Start") is IEnumerator routine) StartCoroutine(routine, mb);
        }

        // ---------- scenes ----------

        internal static void RequestLoad(int buildIndex, AsyncOperation operation)
        {
            if (buildIndex < 0 || buildIndex >= BuildScenes.Count)
                throw new ArgumentException($"Scene with build index {buildIndex} is not in the build scenes");
            pendingLoad = buildIndex;
            pendingOperation = operation;
        }

        static void Load(int buildIndex)
        {
            foreach (var go in active.objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            Physics.Clear();
            var record = new SceneRecord(buildIndex, BuildScenes[buildIndex].name);
            active = loading = record;
            try
            {
                BuildScenes[buildIndex].build();
            }
            finally
            {
                loading = null;
            }
            foreach (var c in record.objects.SelectMany(g => g.components).ToList()) Serializer.Normalize(c);
            foreach (var c in record.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OrderBy(ExecutionOrder).ToList())
                if (!c.destroyed && c.gameObject.activeInHierarchy) Enable(c);
            SceneManager.RaiseLoaded(new Scene(record));
        }
    }
}
