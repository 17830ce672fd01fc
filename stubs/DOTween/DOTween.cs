// Replacement for DOTween (DG.Tweening): tweens run over the engine's frame loop (EngineLoop.OnFrame, scaled Time.deltaTime).
// A tween starts on the frame after it is made, waits its delay, captures its start value, eases to the end value and then
// calls OnComplete; a Sequence plays its nested tweens and callbacks at their positions, in order. Tweens whose target was
// destroyed are killed (DOTween's safe mode).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, OutQuad, OutCubic }

    public abstract class Tween
    {
        public object target;
        internal float duration, delay;
        internal Ease ease = Ease.OutQuad;
        internal float position, elapsedDelay;
        internal bool started, completed, killed, delayDone, autoKill = true, playing = true;
        internal Sequence parent;
        internal TweenCallback onStart, onUpdate, onComplete;

        /// <summary>Captures start values; runs once, when the tween first starts.</summary>
        protected abstract void Startup();
        /// <summary>Sets the values for the tween's time moving from..to.</summary>
        protected abstract void Render(float from, float to);
        /// <summary>Puts the values back to the start (nested items too).</summary>
        internal abstract void Rewind();

        internal void Advance(float dt)
        {
            if (!playing || killed || completed) return;
            if (!delayDone)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                delayDone = true;
            }
            GoTo(position + dt);
        }

        /// <summary>Moves to the given time (clamped to the duration); fires OnStart, OnUpdate and, at the end, OnComplete.</summary>
        internal void GoTo(float to)
        {
            if (killed || completed) return;
            if (!started) { started = true; Startup(); onStart?.Invoke(); }
            float from = position;
            position = Math.Min(Math.Max(to, 0f), duration);
            Render(from, position);
            onUpdate?.Invoke();
            if (position >= duration)
            {
                completed = true;
                onComplete?.Invoke();
                if (autoKill && parent == null) Kill();
            }
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) { delayDone = true; GoTo(duration); }
            killed = true;
            DOTween.active.Remove(this);
        }

        public void Complete() { delayDone = true; GoTo(duration); }

        /// <summary>Plays again from the start (waiting the delay again if includeDelay).</summary>
        public void Restart(bool includeDelay = true)
        {
            if (killed) return;
            Rewind();
            elapsedDelay = 0f;
            delayDone = !includeDelay || delay <= 0f;
            playing = true;
        }

        internal bool TargetGone() => target is UnityEngine.Object o && o == null;
    }

    /// <summary>Tween of one value from its start (read when the tween starts) to an end value.</summary>
    public class Tweener : Tween
    {
        readonly Func<Action<float>> setup;
        Action<float> apply;

        /// <param name="setup">Reads the start value and returns the setter of the value at eased time 0..1.</param>
        internal Tweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target; this.duration = duration; this.setup = setup;
            DOTween.Add(this);
        }

        protected override void Startup() { apply = setup(); }
        protected override void Render(float from, float to) { apply(duration > 0f ? DOTween.Evaluate(ease, to / duration) : 1f); }
        internal override void Rewind() { if (apply != null) apply(0f); position = 0f; completed = false; }
    }

    public class Sequence : Tween
    {
        class Step { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Step> steps = new List<Step>();
        float lastInsert;

        internal Sequence() { ease = Ease.Linear; DOTween.Add(this); }

        public Sequence Append(Tween t) => Insert(duration, t);
        /// <summary>Starts t together with the tween added last.</summary>
        public Sequence Join(Tween t) => Insert(lastInsert, t);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { steps.Add(new Step { at = duration, callback = callback }); return this; }

        /// <summary>Nests t at the given time (plus t's own delay); it then runs only as part of this sequence.</summary>
        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.active.Remove(t);
            t.parent = this;
            atPosition += t.delay;
            t.delay = 0f; t.delayDone = true; t.autoKill = false;
            lastInsert = atPosition;
            int i = steps.FindLastIndex(s => s.at <= atPosition) + 1;
            steps.Insert(i, new Step { at = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.duration);
            return this;
        }

        protected override void Startup() { }

        protected override void Render(float from, float to)
        {
            foreach (var s in steps.ToArray())
            {
                if (s.at > to || killed) break;
                if (s.tween != null) s.tween.GoTo(to - s.at);
                else if (!s.fired) { s.fired = true; s.callback(); }
            }
        }

        internal override void Rewind()
        {
            for (int i = steps.Count - 1; i >= 0; i--) { steps[i].fired = false; steps[i].tween?.Rewind(); }
            position = 0f; completed = false;
        }

        internal bool AnyTargetGone() => TargetGone() || steps.Exists(s => s.tween != null && (s.tween is Sequence q ? q.AnyTargetGone() : s.tween.TargetGone()));
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        public static Sequence Sequence() => new Sequence();

        internal static void Add(Tween t)
        {
            EngineLoop.OnFrame -= Update;
            EngineLoop.OnFrame += Update;
            active.Add(t);
        }

        /// <summary>One frame: every running top-level tween advances by the scaled frame time; one whose callback throws is logged and killed (safe mode).</summary>
        static void Update()
        {
            foreach (var t in active.ToArray())
            {
                if (t.killed || !active.Contains(t)) continue;
                if (t is Sequence s ? s.AnyTargetGone() : t.TargetGone()) { t.Kill(); continue; }
                try { t.Advance(Time.deltaTime); }
                catch (Exception e) { Debug.LogWarning("DOTween: a tween's callback failed, the tween is killed: " + e); t.Kill(); }
            }
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in active.ToArray()) if (t.target == target && !t.killed) { t.Kill(complete); n++; }
            return n;
        }

        internal static int CompleteTarget(object target)
        {
            int n = 0;
            foreach (var t in active.ToArray()) if (t.target == target && !t.completed && !t.killed) { t.Complete(); n++; }
            return n;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) { t.delay = delay; t.delayDone = delay <= 0f; } return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
