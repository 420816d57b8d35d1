// Stand-in for the DOTween plug-in: tweens advance with the frame loop (scaled time) and call OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, OutQuad }

    public class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal Action start;
        internal Action<float> apply;
        internal TweenCallback onComplete;
        internal bool killed, started;

        static readonly List<Tween> running = new List<Tween>();
        static bool hooked;

        internal static T Run<T>(T t) where T : Tween
        {
            if (!hooked) { EngineLoop.AfterUpdate += Tick; hooked = true; }
            running.Add(t);
            return t;
        }

        static void Tick()
        {
            foreach (Tween t in running.ToArray())
            {
                if (t.killed) { running.Remove(t); continue; }
                t.elapsed += Time.deltaTime;
                if (t.elapsed < t.delay) continue;
                if (!t.started) { t.started = true; t.start(); }
                float p = t.duration <= 0 ? 1 : Mathf.Clamp01((t.elapsed - t.delay) / t.duration);
                t.apply(p);
                if (p < 1) continue;
                t.killed = true;
                running.Remove(t);
                if (t.onComplete != null) t.onComplete();
            }
        }

        internal static void Kill(object target, bool complete)
        {
            foreach (Tween t in running.ToArray())
            {
                if (t.target != target || t.killed) continue;
                if (complete) { if (!t.started) t.start(); t.apply(1); }
                t.killed = true;
                running.Remove(t);
                if (complete && t.onComplete != null) t.onComplete();
            }
        }

        internal void Replay()
        {
            elapsed = 0;
            started = false;
            if (!running.Contains(this)) running.Add(this);
        }
    }

    public class Tweener : Tween
    {
        internal static Tweener To(object target, float duration, Func<float> get, Action<float> set, float to)
        {
            var t = new Tweener { target = target, duration = duration };
            float from = 0;
            t.start = () => from = get();
            t.apply = p => set(from + (to - from) * p);
            return Run(t);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored in this stub, here and in DOLocalMoveX and DOValue,
        /// while DOTween rounds the tweened values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = new Tweener { target = target, duration = duration };
            Vector3 from = Vector3.zero;
            t.start = () => from = target.localPosition;
            t.apply = p => { if (target) target.localPosition = from + (endValue - from) * p; };
            return Tween.Run(t);
        }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tweener.To(target, duration, () => target.localPosition.x, x =>
            {
                if (target) target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z);
            }, endValue);
        }
        /// <summary>
        /// Always returns 0 in this stub, whereas DOTween's DOKill returns the number of tweens it
        /// killed.
        /// </summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            Tween.Kill(target, complete);
            return 0;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Tweener.To(target, duration, () => target.alpha, a => { if (target) target.alpha = a; }, endValue);
        }
        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Tweener.To(target, duration, () => target.value, v => { if (target) target.value = v; }, endValue);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>Every ease runs linearly here; the end values are the same.</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { return t; }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) { return t != null && !t.killed; }
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t.IsActive()) t.Replay();
        }
    }
}
