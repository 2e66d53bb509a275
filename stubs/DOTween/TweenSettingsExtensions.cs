// Plain stand-in for DOTween's settings extensions (chained on a tween).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// true: the tween runs on unscaled time, so it also plays while Time.timeScale is 0.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// Tweens play on their own once made; this puts back a tween that is not running,
        /// unless it has ended or belongs to a sequence.
        public static T Play<T>(this T t) where T : Tween
        {
            if (!t.inSequence && !t.killed) TweenRunner.Add(t);
            return t;
        }
    }
}
