// Plain stand-in for DOTween's Ease: the easing curves the game uses (OutQuad is the default).
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, OutBack }

    internal static class EaseCurve
    {
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                default: return -t * (t - 2f);
            }
        }
    }
}
