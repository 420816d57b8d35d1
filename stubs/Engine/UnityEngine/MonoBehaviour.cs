// Stand-in for Unity's MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enabledState;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(c);
            c.Advance();
            return c;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine((IEnumerator)Messages.Find(GetType(), methodName).Invoke(this, null));
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineLoop.coroutines) if (c.owner == this && c.root == routine) c.done = true;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in EngineLoop.coroutines)
                if (c.owner == this && c.root.GetType().Name.StartsWith("<" + methodName + ">")) c.done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.coroutines) if (c.owner == this) c.done = true;
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, due = Time.time + time });
        }
        public void CancelInvoke() { EngineLoop.invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string methodName) { EngineLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
        public bool IsInvoking() { return EngineLoop.invokes.Exists(i => i.owner == this); }
        public bool IsInvoking(string methodName) { return EngineLoop.invokes.Exists(i => i.owner == this && i.method == methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>Finds Unity messages by name on a script's class and its bases, any access.</summary>
    static class Messages
    {
        static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + "." + name;
            MethodInfo m;
            if (cache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name) { m = mi; break; }
            cache[key] = m;
            return m;
        }

        public static void Send(Component target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
                if (r is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)r);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Unlike Unity's CustomYieldInstruction, this class does not implement IEnumerator;
    /// Coroutine.Ready polls keepWaiting directly instead.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int resumeFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal enum Phase { Fixed, Update, End }

        /// <summary>True when the coroutine may resume in this phase of the current frame.</summary>
        internal bool Ready(Phase phase)
        {
            object w = waitFor;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (w is WaitForEndOfFrame) return phase == Phase.End;
            if (phase != Phase.Update) return false;
            if (w is WaitForSeconds) return Time.time >= resumeAt;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return Time.frameCount >= resumeFrame;
        }

        internal void Advance()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is IEnumerator) { stack.Push((IEnumerator)cur); continue; }
                // A local file is read when its WWW is made: nothing to wait for.
                if (cur is WWW) continue;
                waitFor = cur;
                if (cur is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)cur).seconds;
                resumeFrame = Time.frameCount + 1;
                return;
            }
            done = true;
        }
    }
}
