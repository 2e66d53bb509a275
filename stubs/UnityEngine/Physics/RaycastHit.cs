// Plain stand-in for Unity's RaycastHit.
namespace UnityEngine
{
    /// <summary>
    /// Only point, distance and collider are kept; Unity's RaycastHit also has a normal and more.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }
}
