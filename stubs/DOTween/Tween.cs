// Stand-in for DG.Tweening.Tween and Tweener: a value animated over a duration, advanced by the runner each frame.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float duration;
        internal Ease easeType = Ease.OutQuad;
        internal bool active = true;

        private readonly UnityEngine.Object target;
        private readonly bool hasTarget;
        private bool started;
        private float elapsed;

        protected Tween(UnityEngine.Object target, float duration)
        {
            this.target = target;
            this.hasTarget = !ReferenceEquals(target, null);
            this.duration = duration;
        }

        // Reads the start values; DOTween does it on the tween's first update, not at creation.
        protected abstract void Startup();

        // Writes the value at the eased progress (0 = start, 1 = end).
        protected abstract void Apply(float easedProgress);

        /// <summary>
        /// Stops the tween. With complete, the value first jumps to its end.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            if (complete && !TargetDestroyed())
            {
                if (!started)
                {
                    Startup();
                    started = true;
                }
                Apply(1f);
            }
            active = false;
            TweenManager.Remove(this);
        }

        private bool TargetDestroyed()
        {
            // UnityEngine.Object's == says a destroyed object equals null.
            return hasTarget && target == null;
        }

        // Advances by dt seconds; returns false once the tween is over (completed or killed).
        internal bool Advance(float dt)
        {
            if (!active)
            {
                return false;
            }
            if (TargetDestroyed())
            {
                active = false;
                return false;
            }
            if (!started)
            {
                Startup();
                started = true;
            }
            elapsed += dt;
            float t = duration <= 0f ? 1f : elapsed / duration;
            if (t >= 1f)
            {
                Apply(1f);
                active = false;
                return false;
            }
            Apply(EaseCurves.Evaluate(easeType, t < 0f ? 0f : t));
            return true;
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener(UnityEngine.Object target, float duration) : base(target, duration)
        {
        }
    }

    // A tweener built from a start-reading and a value-writing function.
    internal sealed class DelegateTweener : Tweener
    {
        private readonly Action startup;
        private readonly Action<float> apply;

        internal DelegateTweener(UnityEngine.Object target, float duration, Action startup, Action<float> apply) : base(target, duration)
        {
            this.startup = startup;
            this.apply = apply;
        }

        protected override void Startup()
        {
            startup();
        }

        protected override void Apply(float easedProgress)
        {
            apply(easedProgress);
        }
    }
}
