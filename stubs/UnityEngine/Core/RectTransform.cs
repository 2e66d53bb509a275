// Plain stand-in for the Unity engine: RectTransform, a UI object's rectangle: size, pivot and
// anchored position (taken here as the x/y of its local position, anchors at the parent's centre).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 _sizeDelta = new Vector2(100f, 100f);
        Vector2 _pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }
        public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>The rectangle in local space: sizeDelta wide and high, placed by the pivot.</summary>
        public Rect rect { get { return new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y); } }

        /// <summary>Gives the object a RectTransform in place of its plain Transform.</summary>
        internal static RectTransform Upgrade(GameObject go)
        {
            if (go.transform is RectTransform existing) return existing;
            RectTransform rt = new RectTransform();
            rt._gameObject = go;
            rt.TakeOver(go.transform);
            go.ReplaceTransform(rt);
            return rt;
        }
    }
}
