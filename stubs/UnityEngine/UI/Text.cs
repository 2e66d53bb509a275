// Plain stand-in for UnityEngine.UI.Text.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text = "";
    }
}
