// Stand-in for Unity's player loop (stand-in only API, for the start program and the tests): sends the MonoBehaviour
// messages in Unity's order, resumes coroutines, destroys objects at the end of the frame. Not Unity's code; written for this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Holds every scene component and behaviour in creation order, the running coroutines and a
    /// queue of objects to destroy; Step drives one frame over them, Run repeats Step in real time,
    /// and Quit and Reset tear the scene down, with or without messages. GameObject, Object and
    /// Transform call Register, ActiveChanged and QueueDestroy to keep these lists and the Awake,
    /// OnEnable and OnDisable messages in step.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Component> all = new List<Component>();   // scene components, in creation order
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static bool purge, quitDone;
        static volatile bool quitRequested;
        internal const double Epsilon = 1e-6;
        const float MaxDelta = 1f / 3f;

        internal const int AwakeMsg = 0, OnEnableMsg = 1, StartMsg = 2, UpdateMsg = 3, LateUpdateMsg = 4, OnDisableMsg = 5, OnDestroyMsg = 6, QuitMsg = 7;
        static readonly string[] names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit" };
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();

        public static void RequestQuit() { quitRequested = true; }

        // One frame: Start (pending), Update, physics, coroutines, LateUpdate, then the destroyed objects go.
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTimeD += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.timeD += Time.deltaTime;
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled) { b.started = true; Send(b, StartMsg); }
            }
            foreach (MonoBehaviour b in behaviours.ToArray()) if (Runs(b)) Send(b, UpdateMsg);
            // Physics runs once a frame by deltaTime, after Update; Unity steps it at its fixed
            // timestep, zero or more times a frame before Update, and sends FixedUpdate, which
            // nothing here sends.
            Physics2D.Simulate(Time.deltaTime);
            for (int i = 0; i < routines.Count; i++)
                if (!routines[i].done && Ready(routines[i])) Advance(routines[i]);
            routines.RemoveAll(c => c.done);
            foreach (MonoBehaviour b in behaviours.ToArray()) if (Runs(b)) Send(b, LateUpdateMsg);
            DestroyQueued();
        }

        // Real time, paced at Application.targetFrameRate (60 when unset), until a quit is asked for; then Quit().
        public static void Run(Action betweenFrames = null)
        {
            var clock = Stopwatch.StartNew();
            double last = -1;
            while (!quitRequested)
            {
                if (betweenFrames != null)
                {
                    try { betweenFrames(); } catch (Exception e) { Debug.LogError(e); }
                    if (quitRequested) break;
                }
                // With targetFrameRate unset, Unity on desktop runs as fast as it can, or at the
                // vsync rate, rather than at 60.
                double frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double now = clock.Elapsed.TotalSeconds;
                Step((float)Math.Min(last < 0 ? frame : now - last, MaxDelta));
                last = now;
                double rest = now + frame - clock.Elapsed.TotalSeconds;
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            Quit();
        }

        // As Unity quits: OnApplicationQuit to every live behaviour (once), PlayerPrefs saved, then the scene torn down.
        public static void Quit()
        {
            if (quitDone) return;
            quitDone = quitRequested = true;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.awoken && !b.destroyed && b.go.activeInHierarchy) Send(b, QuitMsg);
            PlayerPrefs.Save();
            foreach (Component c in all.ToArray())
                if (c is Transform t && t.parentT == null) DestroyNow(t.gameObject);
            DestroyQueued();
        }

        // Between tests: everything goes without messages, time starts at 0, caches are forgotten.
        public static void Reset()
        {
            foreach (Component c in all) { c.destroyed = true; c.go.destroyed = true; }
            foreach (Object o in destroyQueue) o.destroyed = true;
            foreach (Coroutine c in routines) c.done = true;
            all.Clear(); behaviours.Clear(); routines.Clear(); destroyQueue.Clear();
            purge = quitDone = quitRequested = false;
            Time.timeD = Time.unscaledTimeD = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Application.targetFrameRate = -1;
            Resources.Clear();
            PlayerPrefs.Forget();
            EventSystems.EventSystem.current = null;
        }

        internal static void Register(Component c)
        {
            all.Add(c);
            if (c is MonoBehaviour b) behaviours.Add(b);
        }

        static bool Runs(MonoBehaviour b) { return b.started && !b.destroyed && b.isActiveAndEnabled; }

        // Messages are found by name: instance, any visibility, no parameters, the most derived declaration.
        internal static void Send(MonoBehaviour b, int msg)
        {
            if (!messages.TryGetValue(b.GetType(), out MethodInfo[] found))
            {
                found = new MethodInfo[names.Length];
                for (int i = 0; i < names.Length; i++)
                    for (Type t = b.GetType(); t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
                        found[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                            null, Type.EmptyTypes, null);
                messages[b.GetType()] = found;
            }
            MethodInfo m = found[msg];
            if (m == null) return;
            try
            {
                object result = m.Invoke(b, null);
                if (msg == StartMsg && result is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        // Awake once, then OnEnable when enabled: at AddComponent on an active object, or when it first becomes active.
        internal static void Activate(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, AwakeMsg); }
            if (b.enabledFlag && !b.destroyed && b.go.activeInHierarchy) Send(b, OnEnableMsg);
        }

        // The object and its children (those active themselves) became active or inactive in the hierarchy.
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.comps.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                if (nowActive) Activate(b);
                else
                {
                    if (b.awoken && b.enabledFlag) Send(b, OnDisableMsg);
                    b.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.active) ActiveChanged(child.gameObject, nowActive);
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            owner.routines.Add(co);
            routines.Add(co);
            Advance(co);
            return co;
        }

        // Runs the routine to its next wait; a nested IEnumerator (or CustomYieldInstruction) runs first, to its end.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.waitUntil = Time.timeD + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            co.owner.routines.Remove(co);
        }

        static bool Ready(Coroutine co)
        {
            if (co.waitFrame >= Time.frameCount) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.timeD + Epsilon >= co.waitUntil;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                // Any other yield value, WaitForEndOfFrame included, resumes on the next frame
                // after Update, while Unity resumes WaitForEndOfFrame at the end of the same
                // frame.
                default: return true;
            }
        }

        internal static void QueueDestroy(Object o) { destroyQueue.Add(o); }

        static void DestroyQueued()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            if (!purge) return;
            all.RemoveAll(c => c.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            purge = false;
        }

        // OnDisable (if it was active and enabled) and OnDestroy (if it was awoken), then it compares equal to null.
        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            purge = true;
            if (o is GameObject go)
            {
                var tree = new List<GameObject>();
                Gather(go, tree);
                foreach (GameObject g in tree)
                    if (g.activeInHierarchy)
                        foreach (Component c in g.comps.ToArray())
                            if (c is MonoBehaviour b && b.awoken && b.enabledFlag && !b.destroyed) Send(b, OnDisableMsg);
                foreach (GameObject g in tree)
                    foreach (Component c in g.comps.ToArray())
                        if (c is MonoBehaviour b && b.awoken && !b.destroyed) Send(b, OnDestroyMsg);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.comps)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour b) b.StopAllCoroutines();
                    }
                    g.destroyed = true;
                }
                go.transform.Attach(null);
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (o is Component comp)
            {
                if (comp is MonoBehaviour b)
                {
                    if (b.awoken && b.enabledFlag && b.go.activeInHierarchy) Send(b, OnDisableMsg);
                    if (b.awoken) Send(b, OnDestroyMsg);
                    b.StopAllCoroutines();
                }
                comp.destroyed = true;
                comp.go.comps.Remove(comp);
            }
            else o.destroyed = true;
        }

        static void Gather(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children) Gather(child.gameObject, tree);
        }
    }
}
