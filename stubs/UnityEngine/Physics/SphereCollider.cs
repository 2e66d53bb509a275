// Plain stand-in for Unity's SphereCollider.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override ColliderShape GetShape()
        {
            Vector3 s = ColliderShape.Abs(transform.lossyScale);
            return new ColliderShape { kind = 0, c = transform.TransformPoint(center), r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)) };
        }
    }
}
