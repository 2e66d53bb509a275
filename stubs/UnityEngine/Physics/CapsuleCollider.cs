// Plain stand-in for Unity's CapsuleCollider.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override ColliderShape GetShape() { return Capsule(center, radius, height, direction); }
    }
}
