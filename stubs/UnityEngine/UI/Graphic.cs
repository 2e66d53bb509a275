// Plain stand-in for UnityEngine.UI.Graphic: a UI element's colour.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }
}
