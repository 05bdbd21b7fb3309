// Replacement for DOTween (DG.Tweening): tweens, tweeners and sequences ticked on Engine.Updated by Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object Target;
        internal float Duration;
        internal float Elapsed;
        internal bool Started;
        internal bool Active = true;

        internal bool TargetGone => Target is UnityEngine.Object obj && obj == null;

        internal abstract void Begin();
        internal abstract void Goto(float time);

        internal void Tick(float deltaTime)
        {
            if (TargetGone)
            {
                Active = false;
                return;
            }
            if (!Started)
            {
                Started = true;
                Begin();
            }
            Elapsed += deltaTime;
            Goto(Math.Min(Elapsed, Duration));
            if (Elapsed >= Duration)
            {
                Active = false;
            }
        }

        internal void Kill(bool complete = false)
        {
            if (Active && complete && !TargetGone)
            {
                Elapsed = 0f;
                Tick(Duration);
            }
            Active = false;
        }

        public CustomYieldInstruction WaitForCompletion() => new TweenWait(this);

        private sealed class TweenWait : CustomYieldInstruction
        {
            private readonly Tween _tween;
            public TweenWait(Tween tween) { _tween = tween; }
            public override bool keepWaiting => _tween.Active;
        }
    }

    public sealed class Tweener : Tween
    {
        private readonly Action _begin;
        private readonly Action<float> _apply;

        internal Tweener(object target, float duration, Action begin, Action<float> apply)
        {
            Target = target;
            Duration = Math.Max(0f, duration);
            _begin = begin;
            _apply = apply;
            DOTween.Add(this);
        }

        internal override void Begin() => _begin();
        internal override void Goto(float time) => _apply(time >= Duration ? 1f : time / Duration);
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(Tween Tween, float At)> _items = new List<(Tween, float)>();
        private float _lastAt;

        internal Sequence()
        {
            DOTween.Add(this);
        }

        public Sequence Append(Tween tween)
        {
            _lastAt = Duration;
            return Insert(tween);
        }

        public Sequence Join(Tween tween) => Insert(tween);

        private Sequence Insert(Tween tween)
        {
            DOTween.Remove(tween);
            _items.Add((tween, _lastAt));
            Duration = Math.Max(Duration, _lastAt + tween.Duration);
            return this;
        }

        internal override void Begin() { }

        internal override void Goto(float time)
        {
            foreach (var (tween, at) in _items)
            {
                if (tween.Active && time >= at)
                {
                    tween.Elapsed = 0f;
                    tween.Tick(Math.Min(time - at, tween.Duration));
                }
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            Engine.Updated += Update;
            Engine.Resetting += _tweens.Clear;
        }

        public static Sequence Sequence() => new Sequence();

        public static void Clear(bool destroy = false)
        {
            foreach (var tween in _tweens)
            {
                tween.Active = false;
            }
            _tweens.Clear();
        }

        public static int Kill(object target, bool complete = false)
        {
            int count = 0;
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.Active && ReferenceEquals(tween.Target, target))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            _tweens.RemoveAll(t => !t.Active);
            return count;
        }

        internal static void Add(Tween tween) => _tweens.Add(tween);
        internal static void Remove(Tween tween) => _tweens.Remove(tween);

        private static void Update()
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.Active)
                {
                    tween.Tick(Time.deltaTime);
                }
            }
            _tweens.RemoveAll(t => !t.Active);
        }
    }
}
