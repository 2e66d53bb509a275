// Plain stand-in for Unity's LineRenderer: keeps the line's points, widths and colours.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's LineRenderer, this stub has no GetPosition or SetPositions.
    /// </summary>
    public class LineRenderer : Renderer
    {
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool useWorldSpace = true;

        Vector3[] _positions = new Vector3[0];
        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
    }
}
