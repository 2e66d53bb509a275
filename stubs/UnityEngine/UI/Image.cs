// Plain stand-in for UnityEngine.UI.Image: sprite and fill amount.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite;

        float _fillAmount = 1f;
        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }
}
