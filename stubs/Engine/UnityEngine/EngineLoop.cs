// Stand-in for Unity's player loop: one frame of simulated time per Step, stepped by the host; and Time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every frame lasts exactly this long in simulated time, so Time.deltaTime is this value
        /// times timeScale; in Unity the frame length follows the real clock and varies.
        /// </summary>
        public const float FrameTime = 1f / 30f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static bool buildingAsset;
        /// <summary>Set by Application.Quit: the host stops stepping.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Runs each frame before the scripts (the host's input, the physics step).</summary>
        public static event Action BeforeUpdate;
        /// <summary>Plug-ins that advance with the frame (tweens, skeleton animations) run after Update.</summary>
        internal static event Action AfterUpdate;

        internal class Invocation { public MonoBehaviour owner; public string method; public float due; }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, invokes and coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            Time.Advance();
            SceneManagement.SceneManager.ProcessPending();
            RunStarts();
            // FixedUpdate, the physics step and fixed-phase coroutines run exactly once per Step
            // here, whereas Unity runs them zero or more times a frame, as many fixedDeltaTime
            // steps as fit in the elapsed time.
            Send("FixedUpdate");
            Physics2D.Step();
            RunCoroutines(Coroutine.Phase.Fixed);
            if (BeforeUpdate != null) BeforeUpdate();
            RunStarts();
            Send("Update");
            RunInvokes();
            RunCoroutines(Coroutine.Phase.Update);
            if (AfterUpdate != null) AfterUpdate();
            Send("LateUpdate");
            RunCoroutines(Coroutine.Phase.End);
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Steps frames for the given simulated seconds.</summary>
        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f && !QuitRequested; t += FrameTime) Step();
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || !mb.enabledState || mb.destroyed) continue;
                mb.started = true;
                Messages.Send(mb, "Start");
            }
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.enabledState && !mb.destroyed) Messages.Send(mb, message);
        }

        internal static void SendTo(MonoBehaviour mb, string message, params object[] args)
        {
            if (mb.enabledState && !mb.destroyed) Messages.Send(mb, message, args);
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (Time.time < i.due || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                if (i.owner) Messages.Send(i.owner, i.method);
            }
        }

        static void RunCoroutines(Coroutine.Phase phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || !c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                if (c.Ready(phase)) c.Advance();
                if (c.done) coroutines.Remove(c);
            }
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void RunDestroys()
        {
            foreach (var kv in destroyQueue.ToArray())
            {
                if (Time.time < kv.Value) continue;
                destroyQueue.Remove(kv);
                if (kv.Key) DestroyNow(kv.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform is silently ignored here; Unity also keeps the Transform but
            // logs an error.
            if (obj is Transform) return;
            if (obj is Component)
            {
                var c = (Component)obj;
                var mb = c as MonoBehaviour;
                if (mb != null && mb.enabledState) { mb.enabledState = false; Messages.Send(mb, "OnDisable"); }
                if (mb != null && mb.awoken) Messages.Send(mb, "OnDestroy");
                Forget(c);
                c.gameObject.components.Remove(c);
                return;
            }
            var go = obj as GameObject;
            if (go == null) { obj.destroyed = true; return; }
            var all = go.GetComponentsInChildren<MonoBehaviour>(true);
            go.leaving = true;
            foreach (MonoBehaviour mb in all)
                if (mb.enabledState) { mb.enabledState = false; Messages.Send(mb, "OnDisable"); }
            foreach (MonoBehaviour mb in all)
                if (mb.awoken) Messages.Send(mb, "OnDestroy");
            go.transform.AttachTo(null);
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component c in go.components.ToArray()) Forget(c);
            foreach (Transform child in go.transform.children.ToArray()) MarkDestroyed(child.gameObject);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            behaviours.Remove(mb);
            invokes.RemoveAll(i => i.owner == mb);
            foreach (Coroutine co in coroutines) if (co.owner == mb) co.done = true;
        }

        /// <summary>Sends Awake, OnEnable and OnDisable where a change of active or enabled state calls for them.</summary>
        internal static void RefreshActivation(GameObject go, Component only = null)
        {
            if (go.isAsset) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed || (only != null && c != only)) continue;
                if (active && !mb.awoken)
                {
                    mb.awoken = true;
                    Messages.Send(mb, "Awake");
                }
                // Awake may deactivate the object; then there is no OnEnable, as in Unity.
                bool shouldRun = active && go.activeInHierarchy && mb.enabled && mb.awoken && !mb.destroyed;
                if (shouldRun && !mb.enabledState) { mb.enabledState = true; Messages.Send(mb, "OnEnable"); }
                else if (!shouldRun && mb.enabledState) { mb.enabledState = false; Messages.Send(mb, "OnDisable"); }
            }
            if (only != null) return;
            foreach (Transform child in go.transform.children.ToArray()) RefreshActivation(child.gameObject);
        }

        /// <summary>Destroys the scene's root objects that are not kept with DontDestroyOnLoad.</summary>
        internal static void ClearScene()
        {
            foreach (GameObject go in objects.ToArray())
                if (go && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
        }
    }

    public static class Time
    {
        static float timeScaleValue = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get { return EngineLoop.FrameTime; } }
        /// <summary>
        /// Fixed to the frame length and read-only, unlike Unity, where fixedDeltaTime defaults to
        /// 0.02 seconds and can be set.
        /// </summary>
        public static float fixedDeltaTime { get { return EngineLoop.FrameTime; } }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get { return timeScaleValue; } set { timeScaleValue = value; } }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = EngineLoop.FrameTime * timeScaleValue;
            time += deltaTime;
            // Grows by one frame length per Step, ignoring timeScale, rather than reading the real
            // clock as Unity does.
            realtimeSinceStartup += EngineLoop.FrameTime;
        }
    }
}
