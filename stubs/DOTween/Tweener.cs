// Plain stand-in for DOTween's Tweener: eases one value from where it is when it starts to its end value.
using System;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly Action start;
        readonly Action<float> apply;
        bool started;

        /// start captures the start value; apply sets the value for an eased progress 0..1.
        internal Tweener(UnityEngine.Object target, float duration, Action start, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.start = start;
            this.apply = apply;
            TweenRunner.Add(this);
        }

        internal override bool GoTo(float time)
        {
            if (!ReferenceEquals(target, null) && target == null) return false;
            if (!started)
            {
                started = true;
                start();
            }
            apply(time >= duration ? 1f : EaseCurve.Evaluate(ease, time / duration));
            return true;
        }
    }
}
