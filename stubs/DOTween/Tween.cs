// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Sequence and their settings, run on the engine stand-in's game clock.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, Flash }

    public enum RotateMode { Fast, FastBeyond360 }

    /// <summary>A timed animation. Its time runs from 0: first the delay, then the loops of its duration.</summary>
    public abstract class Tween
    {
        internal TweenCallback onComplete, onKill, onUpdate;
        internal Ease ease = Ease.OutQuad;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal bool speedBased;
        internal bool alive = true;   // false once completed or killed
        internal bool inSequence;     // driven by its sequence, not by the frame loop
        internal bool started;
        internal float position;      // local time, delay included

        /// <summary>Time from start to completion, delay included (one loop for endless tweens).</summary>
        internal float Length => delay + duration * Math.Max(loops, 1);

        /// <summary>Moves the tween to its local time, which only grows.</summary>
        internal abstract void Goto(float time);

        internal void Complete()
        {
            alive = false;
            onComplete?.Invoke();
            onKill?.Invoke();
        }

        /// <summary>Stops the tween where it is, without completing it.</summary>
        public void Kill()
        {
            if (!alive) return;
            alive = false;
            onKill?.Invoke();
        }

        /// <summary>Coroutine wait that lasts until the tween is completed or killed.</summary>
        public CustomYieldInstruction WaitForCompletion() => new WaitForTween(this);

        private class WaitForTween : CustomYieldInstruction
        {
            private readonly Tween tween;
            public WaitForTween(Tween tween) { this.tween = tween; }
            public override bool keepWaiting => tween.alive;
        }

        internal static float Evaluate(Ease ease, float t) => ease == Ease.OutQuad ? t * (2 - t) : t;
    }

    /// <summary>A tween of one value. The start function reads the start value when the tween
    /// starts and returns the setter (taking the eased fraction 0..1) and the distance to cover
    /// (used by speed-based tweens).</summary>
    public class Tweener : Tween
    {
        private readonly UnityEngine.Object target;
        private readonly Func<(Action<float> apply, float distance)> start;
        private Action<float> apply;

        internal Tweener(UnityEngine.Object target, float duration, Func<(Action<float>, float)> start)
        {
            this.target = target;
            this.duration = duration;
            this.start = start;
            DOTween.Add(this);
        }

        internal override void Goto(float time)
        {
            if (!alive) return;
            position = time;
            if (position < delay) return;
            if ((object)target != null && target == null)
            {
                alive = false; // target destroyed: the tween just stops
                return;
            }
            if (!started)
            {
                started = true;
                var (setter, distance) = start();
                apply = setter;
                if (speedBased) duration = duration > 0 ? distance / duration : 0;
            }

            float t = position - delay;
            bool done = loops >= 0 && t >= duration * Math.Max(loops, 1);
            float fraction = done || duration <= 0 ? 1 : (t % duration) / duration;
            apply(Evaluate(ease, fraction));
            onUpdate?.Invoke();
            if (done) Complete();
        }
    }

    /// <summary>Plays its children on one timeline: Append after everything so far, Join at the
    /// start of the last appended item.</summary>
    public class Sequence : Tween
    {
        private class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastStart;

        internal Sequence() { DOTween.Add(this); }

        public Sequence Append(Tween tween) => Insert(lastStart = duration, tween);

        public Sequence Join(Tween tween) => Insert(lastStart, tween);

        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            items.Add(new Item { at = duration, callback = callback });
            return this;
        }

        private Sequence Insert(float at, Tween tween)
        {
            tween.inSequence = true;
            items.Add(new Item { at = at, tween = tween });
            duration = Math.Max(duration, at + tween.Length);
            return this;
        }

        internal override void Goto(float time)
        {
            if (!alive) return;
            position = time;
            if (position < delay) return;
            started = true;
            float t = position - delay;
            bool done = t >= duration;
            foreach (var item in items.ToArray())
            {
                if (!alive) return;
                if (t < item.at) continue;
                if (item.tween != null)
                    item.tween.Goto(done ? float.MaxValue : t - item.at); // at the end every child ends too
                else if (item.callback != null)
                {
                    var callback = item.callback;
                    item.callback = null; // called once
                    callback();
                }
            }
            if (!alive) return;
            onUpdate?.Invoke();
            if (done) Complete();
        }
    }

    /// <summary>Settings chained on any tween; each returns the tween itself.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>-1 loops forever; each loop restarts from the start value.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        /// <summary>The duration given becomes a speed in units per second.</summary>
        public static T SetSpeedBased<T>(this T t) where T : Tween { t.speedBased = true; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
    }
}
