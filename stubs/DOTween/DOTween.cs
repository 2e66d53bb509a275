// Plain stand-in for DOTween's DOTween class: makes sequences and generic alpha tweens.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static DG.Tweening.Sequence Sequence()
        {
            return new DG.Tweening.Sequence();
        }

        /// Tweens the alpha of the colour the getter reads, from its value at start to endValue.
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(null, duration, () => from = getter().a, p =>
            {
                Color c = getter();
                c.a = from + (endValue - from) * p;
                setter(c);
            });
        }
    }
}
