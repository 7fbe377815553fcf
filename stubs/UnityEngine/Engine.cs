// Stands in for the Unity player loop: frames of 1/30 s game time running Start, Update,
// coroutines, end-of-frame coroutines and deferred Destroy; actions posted from other threads;
// work run on a thread of its own (the device's UI thread), where the engine's API refuses calls
// as Unity's does off its main thread; Reset for tests. The Player paces frames to the wall clock;
// tests step them directly.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Holds the static lists of root objects, behaviours, coroutines and pending destroys that
    /// Core's objects register in, and steps them frame by frame through Frame, with Refresh and
    /// AwakeOf called from Core when an object's activity changes.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1.0f / 30.0f;
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_destroy = new List<Object>();
        private static readonly ConcurrentQueue<Action> s_actions = new ConcurrentQueue<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int s_suspendAwake;
        internal static long s_frame;
        private static long s_serial;
        private static bool s_inFrame, s_inEof;
        private static volatile bool s_quit;
        [ThreadStatic] private static bool t_offMain;

        public static float time { get { return (float)(s_frame * (double)FrameTime); } }
        internal static double Now { get { return s_frame * (double)FrameTime; } }
        public static bool QuitRequested { get { return s_quit; } internal set { s_quit = value; } }
        /// <summary>Set by the start: gives each object made from a prefab template what its prefab holds
        /// beyond the filler (data no code can infer), before its Awake.</summary>
        public static Action<GameObject> PrefabMade;
        internal static long NextSerial() { return Interlocked.Increment(ref s_serial); }

        public static void Reset()
        {
            foreach (GameObject go in s_roots.ToArray()) { DestroyNow(go); }
            s_roots.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_destroy.Clear();
            while (s_actions.TryDequeue(out _)) { }
            s_suspendAwake = 0;
            s_frame = 0;
            s_inFrame = s_inEof = false;
            s_quit = false;
            Input.Reset();
            EngineConsole.ResetState();
        }

        public static void RunOnMainThread(Action a) { s_actions.Enqueue(a); }

        /// <summary>Runs a at the next frame on a thread of its own, which the frame waits for; what it
        /// throws is logged.</summary>
        public static void RunOffMainThread(Action a)
        {
            RunOnMainThread(() =>
            {
                Thread t = new Thread(() => { t_offMain = true; Safe(a); });
                t.Start();
                t.Join();
            });
        }

        /// <summary>
        /// Unlike Unity, which refuses most engine calls off the main thread, calls that skip this
        /// check, such as AddComponent or Destroy, run on any thread here.
        /// </summary>
        internal static void MainThreadOnly(string api)
        {
            if (t_offMain) { throw new UnityException(api + " can only be called from the main thread."); }
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) { Frame(); }
        }

        public static bool RunUntil(Func<bool> cond, float maxGameSeconds = 30)
        {
            long end = s_frame + (long)Math.Ceiling(maxGameSeconds / FrameTime);
            while (!cond())
            {
                if (s_frame >= end) { return false; }
                Frame();
            }
            return true;
        }

        private static void Frame()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Unity never holds a frame for web requests; here a frame waits up to 10 s of wall
            // time while any request is in flight.
            while (Networking.UnityWebRequest.InFlight > 0 && sw.ElapsedMilliseconds < 10000) { Thread.Sleep(1); }
            s_frame++;
            s_inFrame = true;
            try
            {
                for (int n = s_actions.Count; n > 0 && s_actions.TryDequeue(out Action a); n--) { Safe(a); }
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_awoken && !mb.m_started && mb.isActiveAndEnabled)
                    {
                        mb.m_started = true;
                        object r = Call(mb, "Start");
                        if (r is IEnumerator e) { mb.StartCoroutine(e); }
                    }
                }
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_started && mb.isActiveAndEnabled) { Call(mb, "Update"); }
                }
                foreach (Coroutine c in s_coroutines.ToArray()) { if (!c.m_done && Ready(c)) { Advance(c); } }
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_started && mb.isActiveAndEnabled) { Call(mb, "LateUpdate"); }
                }
                // As in Unity, objects destroyed this frame are gone before the end-of-frame coroutines run.
                Object[] dead = s_destroy.ToArray();
                s_destroy.Clear();
                foreach (Object o in dead) { DestroyNow(o); }
                s_behaviours.RemoveAll(mb => mb.m_destroyed);
                s_inEof = true;
                foreach (Coroutine c in s_coroutines.ToArray())
                {
                    if (!c.m_done && c.m_wait is WaitForEndOfFrame && c.m_frame <= s_frame) { Advance(c); }
                }
                s_inEof = false;
            }
            finally
            {
                s_inFrame = s_inEof = false;
                Input.EndFrame();
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.m_wait)
            {
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Now + 1e-6 >= c.m_until;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.m_done;
                default: return s_frame >= c.m_frame;
            }
        }

        internal static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator e = c.m_stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(c); return; }
                if (c.m_done) { return; }
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Stop(c); return; }
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator inner) { c.m_stack.Push(inner); continue; }
                c.m_wait = y;
                c.m_frame = y is WaitForEndOfFrame && s_inFrame && !s_inEof ? s_frame : s_frame + 1;
                if (y is WaitForSeconds w) { c.m_until = Now + w.m_seconds; }
                return;
            }
        }

        internal static void Stop(Coroutine c)
        {
            c.m_done = true;
            s_coroutines.Remove(c);
        }

        // Runs Awake for what became active in the hierarchy, stops coroutines of what became inactive.
        internal static void Refresh(GameObject go)
        {
            if (go.m_destroyed) { return; }
            if (!go.activeInHierarchy) { StopTree(go); }
            else if (s_suspendAwake == 0) { AwakeTree(go); }
        }

        private static void AwakeTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy) { return; }
                AwakeOf(c);
            }
            foreach (Transform t in go.transform.m_children.ToArray())
            {
                if (go.activeInHierarchy && t.gameObject.activeInHierarchy) { AwakeTree(t.gameObject); }
            }
        }

        private static void StopTree(GameObject go)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_owner.transform.IsChildOf(go.transform)) { Stop(c); }
            }
        }

        internal static void AwakeOf(Component c)
        {
            if (c is MonoBehaviour mb && !mb.m_awoken && !mb.m_destroyed)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
            }
        }

        /// <summary>
        /// The engine looks up only Awake, Start, Update and LateUpdate through this method; it
        /// never calls OnEnable, OnDisable or OnDestroy, which Unity calls.
        /// </summary>
        private static object Call(MonoBehaviour mb, string method)
        {
            MethodInfo m;
            lock (s_methods)
            {
                if (!s_methods.TryGetValue((mb.GetType(), method), out m))
                {
                    for (Type t = mb.GetType(); t != null && m == null; t = t.BaseType)
                    {
                        m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                    s_methods[(mb.GetType(), method)] = m;
                }
            }
            if (m == null) { return null; }
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
        }

        private static void Safe(Action a)
        {
            try { a(); } catch (Exception ex) { Debug.LogException(ex); }
        }

        internal static void QueueDestroy(Object o) { if (!s_destroy.Contains(o)) { s_destroy.Add(o); } }

        internal static void DestroyNow(Object o)
        {
            if (o.m_destroyed) { return; }
            if (o is GameObject go)
            {
                StopTree(go);
                if (go.transform.m_parent != null) { go.transform.m_parent.m_children.Remove(go.transform); }
                else { s_roots.Remove(go); }
                MarkDead(go);
            }
            else if (o is Component c)
            {
                // Unity refuses to destroy a Transform on its own; here it destroys the whole
                // object.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                foreach (Coroutine co in s_coroutines.ToArray()) { if ((object)co.m_owner == c) { Stop(co); } }
                c.gameObject.m_components.Remove(c);
                c.m_destroyed = true;
            }
            else { o.m_destroyed = true; }
        }

        private static void MarkDead(GameObject go)
        {
            go.m_destroyed = true;
            foreach (Component c in go.m_components) { c.m_destroyed = true; }
            foreach (Transform t in go.transform.m_children) { MarkDead(t.gameObject); }
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            var stack = new Stack<Transform>(s_roots.ToArray().Reverse().Select(g => g.transform));
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.m_children.Count - 1; i >= 0; i--) { stack.Push(t.m_children[i]); }
            }
        }

        internal static string PathOf(GameObject go)
        {
            string p = go.name;
            for (Transform t = go.transform.m_parent; t != null; t = t.m_parent) { p = t.name + "/" + p; }
            return p;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
