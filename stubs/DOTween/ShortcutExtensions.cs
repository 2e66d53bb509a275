// Plain stand-in for DOTween's shortcut extensions on Unity objects.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// Tweens localScale from its value at start to (endValue, endValue, endValue).
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            Vector3 to = new Vector3(endValue, endValue, endValue);
            return new Tweener(target, duration, () => from = target.localScale, p => target.localScale = from + (to - from) * p);
        }
    }
}
