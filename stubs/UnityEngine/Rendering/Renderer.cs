// Plain stand-in for Unity's Renderer (nothing is drawn; only the enabled flag is kept).
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
    }
}
