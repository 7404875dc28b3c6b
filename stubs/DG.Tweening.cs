// A small working replacement for DOTween (DG.Tweening), not the real library: transform scale and
// local-y tweens, sequences with loops, InQuad and OutQuad eases and completion callbacks. The
// engine stand-in advances the tweens each step; a tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens move a transform's scale or local y, under a quadratic ease, from the value found
    /// when they begin to an end value; sequences place tweens on a shared timeline and can loop.
    /// DOTween.Step advances every playing tween and drops any that finish or lose a target.
    /// </summary>
    public delegate void TweenCallback();

    public enum Ease
    {
        InQuad,
        OutQuad
    }

    public abstract class Tween
    {
        internal float Duration;
        internal Ease Easing = Ease.OutQuad;
        internal TweenCallback Completed;
        internal int Loops = 1;
        internal bool Begun, Done;
        private float _elapsed;
        private int _loopsDone;

        internal abstract bool Alive { get; }

        /// <summary>
        /// Takes the value the tween finds as its start.
        /// </summary>
        internal abstract void Begin();

        internal abstract void Apply(float elapsed);

        /// <summary>
        /// Moves a playing tween on by dt; true once its last loop is done.
        /// </summary>
        internal bool Advance(float dt)
        {
            if (!Begun)
            {
                Begun = true;
                Begin();
            }
            _elapsed += dt;
            while (_elapsed >= Duration)
            {
                Apply(Duration);
                _loopsDone++;
                if (Duration <= 0 || (Loops >= 0 && _loopsDone >= Loops))
                {
                    Completed?.Invoke();
                    return true;
                }
                _elapsed -= Duration;
                Begin();
            }
            Apply(_elapsed);
            return false;
        }
    }

    public sealed class Tweener : Tween
    {
        private readonly Transform _target;
        private readonly Func<Vector3> _getter;
        private readonly Action<Vector3> _setter;
        private readonly Vector3 _end;
        private Vector3 _start;

        internal Tweener(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            _target = target;
            _getter = getter;
            _setter = setter;
            _end = end;
            Duration = duration;
            DOTween.Play(this);
        }

        internal override bool Alive => _target != null;
        internal override void Begin() => _start = _getter();

        internal override void Apply(float elapsed)
        {
            float k = Duration > 0 ? Mathf.Clamp01(elapsed / Duration) : 1;
            k = Easing == Ease.InQuad ? k * k : k * (2 - k);
            _setter(_start + (_end - _start) * k);
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float At, Tween Tween)> _items = new List<(float, Tween)>();
        private float _lastAt;

        /// <summary>
        /// Places the tween after everything already in the sequence.
        /// </summary>
        public Sequence Append(Tween tween)
        {
            _lastAt = Duration;
            return Join(tween);
        }

        /// <summary>
        /// Places the tween beside the one appended last.
        /// </summary>
        public Sequence Join(Tween tween)
        {
            DOTween.Take(tween);
            _items.Add((_lastAt, tween));
            Duration = Math.Max(Duration, _lastAt + tween.Duration);
            return this;
        }

        /// <summary>
        /// -1 loops forever.
        /// </summary>
        public Sequence SetLoops(int loops)
        {
            Loops = loops;
            return this;
        }

        internal override bool Alive => _items.All(item => item.Tween.Alive);

        /// <summary>
        /// Each new loop clears the members' Begun flags, so each member reads its start again from
        /// the current value when the sequence reaches it; DOTween instead returns a restarted loop
        /// to the start values recorded when the tween first began.
        /// </summary>
        internal override void Begin()
        {
            foreach (var item in _items) item.Tween.Begun = item.Tween.Done = false;
        }

        /// <summary>
        /// Each tween begins when the sequence reaches it and is applied until it is done.
        /// </summary>
        internal override void Apply(float elapsed)
        {
            foreach (var (at, tween) in _items)
            {
                if (elapsed < at || tween.Done) continue;
                if (!tween.Begun)
                {
                    tween.Begun = true;
                    tween.Begin();
                }
                tween.Apply(elapsed - at);
                tween.Done = elapsed >= at + tween.Duration;
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> _playing = new List<Tween>();

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            Play(sequence);
            return sequence;
        }

        internal static void Play(Tween tween) => _playing.Add(tween);
        internal static void Take(Tween tween) => _playing.Remove(tween);
        internal static void Clear() => _playing.Clear();

        internal static void Step(float dt)
        {
            foreach (var tween in _playing.ToArray())
                if (!tween.Alive || tween.Advance(dt)) _playing.Remove(tween);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, () => target.localScale, value => target.localScale = value, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            new Tweener(target, () => target.localPosition,
                value => target.localPosition = new Vector3(target.localPosition.x, value.y, target.localPosition.z),
                new Vector3(0, endValue, 0), duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.Easing = ease;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.Completed = action;
            return tween;
        }
    }
}
