// Plain stand-in for Unity's TrailRenderer: nothing is drawn, so there is no trail to clear.
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }
}
