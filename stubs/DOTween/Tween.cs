// Plain stand-in for DOTween's Tween: something that runs over a duration in the frame loop.
namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal bool isIndependentUpdate;
        internal Ease ease = Ease.OutQuad;
        internal bool inSequence;
        internal bool killed;

        /// Moves the tween to `time` seconds from its start; false when it must stop (target gone).
        internal abstract bool GoTo(float time);

        /// Advances by dt; true when the tween has ended (completed or stopped).
        internal bool Step(float dt)
        {
            if (killed) return true;
            elapsed = System.Math.Min(elapsed + dt, duration);
            if (!GoTo(elapsed)) killed = true;
            return killed || elapsed >= duration;
        }
    }
}
