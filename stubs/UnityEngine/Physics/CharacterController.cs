// Plain stand-in for Unity's CharacterController: an upright capsule that walks on the floor below it.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override ColliderShape GetShape() { return Capsule(center, radius, height, 1); }

        /// Moves along x/z by speed * deltaTime and sets the capsule's bottom on the first solid
        /// collider below its top (other controllers and triggers are not floors); y stays when none.
        public bool SimpleMove(Vector3 speed)
        {
            Vector3 p = transform.position;
            p.x += speed.x * Time.deltaTime;
            p.z += speed.z * Time.deltaTime;
            transform.position = p;
            ColliderShape s = GetShape();
            float bottom = Mathf.Min(s.a.y, s.b.y) - s.r;
            float top = Mathf.Max(s.a.y, s.b.y) + s.r;
            int layer = gameObject.layer;
            RaycastHit hit;
            if (Physics.Cast(new Vector3(s.c.x, top, s.c.z), Vector3.down, out hit, float.PositiveInfinity,
                c => c != this && !c.isTrigger && !(c is CharacterController) && !Physics.GetIgnoreLayerCollision(layer, c.gameObject.layer)))
            {
                p.y += hit.point.y - bottom;
                transform.position = p;
            }
            return true;
        }

        public void Move(Vector3 motion)
        {
            transform.position = transform.position + motion;
        }
    }
}
