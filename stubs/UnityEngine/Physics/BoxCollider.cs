// Plain stand-in for Unity's BoxCollider (an oriented box in world space).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override ColliderShape GetShape()
        {
            Quaternion q = transform.rotation;
            Vector3 h = ColliderShape.Abs(Vector3.Scale(size * 0.5f, transform.lossyScale));
            return new ColliderShape { kind = 2, c = transform.TransformPoint(center), ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward, h = h };
        }
    }
}
