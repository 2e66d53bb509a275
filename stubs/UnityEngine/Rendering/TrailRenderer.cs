// Plain stand-in for Unity's TrailRenderer: nothing is drawn; the trail is the count of frames drawn since Clear.
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
        [System.NonSerialized] internal int points;

        public void Clear() { points = 0; }

        void LateUpdate()
        {
            if (enabled) ++points;
        }
    }
}
