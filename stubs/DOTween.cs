// Stand-in for DOTween (DG.Tweening): tweens that run over their duration on the engine's frame loop
// (EngineHost.FrameTick), end on their end value and then call OnComplete; sequences; kill by target.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InBack,
        OutBack,
        OutQuart
    }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        /// <summary>
        /// New tweens default to Linear in this stub, while DOTween's default ease is OutQuad.
        /// </summary>
        internal Ease ease = Ease.Linear;
        internal TweenCallback onComplete;
        internal float duration;
        internal float elapsed;
        internal bool started;
        internal bool completed;
        internal bool killed;

        // Sets the state at time t (0..duration), starting the tween first if it has not started.
        internal abstract void Goto(float t);

        // Moves on by dt; true once the tween has reached its end (OnComplete called).
        internal bool Advance(float dt)
        {
            return GotoAndComplete(elapsed + dt);
        }

        internal bool GotoAndComplete(float t)
        {
            elapsed = Math.Min(t, duration);
            Goto(elapsed);
            if (elapsed >= duration && !completed)
            {
                completed = true;
                DOTween.Call(onComplete);
            }
            return completed;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutQuart: t -= 1f; return 1f - t * t * t * t;
                default: return t;
            }
        }

        // True when the target is a destroyed Unity object: the tween then dies quietly (DOTween's safe mode).
        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;
    }

    public class Tweener : Tween
    {
        private readonly Action start;
        private readonly Action<float> apply;

        internal Tweener(object target, float duration, Action start, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.start = start;
            this.apply = apply;
        }

        internal override void Goto(float t)
        {
            if (!started)
            {
                started = true;
                start();
            }
            float p = duration > 0f ? t / duration : 1f;
            apply(p >= 1f ? 1f : Evaluate(ease, p));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween)> items = new List<(float at, Tween tween)>();
        private float lastInsertTime;

        internal override void Goto(float t)
        {
            foreach (var (at, tween) in items)
            {
                if (t < at || tween.completed || tween.TargetDestroyed) continue;
                tween.GotoAndComplete(t - at);
            }
        }

        public Sequence Append(Tween t)
        {
            lastInsertTime = duration;
            return Insert(duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(lastInsertTime, t);
        }

        public Sequence AppendInterval(float interval)
        {
            lastInsertTime = duration;
            duration += interval;
            return this;
        }

        private Sequence Insert(float at, Tween t)
        {
            DOTween.active.Remove(t);
            items.Add((at, t));
            duration = Math.Max(duration, at + t.duration);
            return this;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();
        private static bool hooked;

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        // Kills the running tweens whose target is targetOrId; with complete they first jump to their end.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in active.ToArray())
            {
                if (!ReferenceEquals(t.target, targetOrId)) continue;
                if (complete && !t.completed && !t.TargetDestroyed)
                {
                    t.GotoAndComplete(t.duration);
                }
                t.killed = true;
                active.Remove(t);
                count++;
            }
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.FrameTick += Update;
                EngineHost.ResetHandlers += () => active.Clear();
            }
            active.Add(tween);
            return tween;
        }

        private static void Update(float deltaTime)
        {
            foreach (Tween t in active.ToArray())
            {
                if (t.killed) continue;
                if (t.TargetDestroyed)
                {
                    active.Remove(t);
                    continue;
                }
                if (t.Advance(deltaTime))
                {
                    active.Remove(t);
                }
            }
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Add(new Tweener(target, duration,
                () => from = target.alpha,
                p => target.alpha = from + (endValue - from) * p));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            Vector3 to = new Vector3(endValue, endValue, endValue);
            return DOTween.Add(new Tweener(target, duration,
                () => from = target.localScale,
                p => target.localScale = from + (to - from) * p));
        }

        // Scale swings around its start value, fading out, and ends back on it.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 from = Vector3.zero;
            return DOTween.Add(new Tweener(target, duration,
                () => from = target.localScale,
                p => target.localScale = from + punch * (Mathf.Sin(p * vibrato * Mathf.PI) * (1f - p))));
        }

        // Local position shakes randomly around its start value, fading out, and ends back on it.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 from = Vector3.zero;
            System.Random random = new System.Random();
            return DOTween.Add(new Tweener(target, duration,
                () => from = target.localPosition,
                p =>
                {
                    float amount = p >= 1f ? 0f : strength * (fadeOut ? 1f - p : 1f);
                    Vector3 offset = new Vector3((float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f, 0f) * amount;
                    target.localPosition = from + offset;
                }));
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
