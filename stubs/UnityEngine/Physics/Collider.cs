// Plain stand-in for Unity's Collider: a convex shape (point, segment or box core plus a radius) in world space.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal bool Live { get { return this != null && enabled && gameObject.activeInHierarchy; } }

        internal abstract ColliderShape GetShape();

        // Capsule shape shared by CapsuleCollider and CharacterController; dir 0 = x, 1 = y, 2 = z.
        internal ColliderShape Capsule(Vector3 center, float radius, float height, int dir)
        {
            Vector3 s = ColliderShape.Abs(transform.lossyScale);
            Vector3 axis = dir == 0 ? Vector3.right : dir == 2 ? Vector3.forward : Vector3.up;
            float along = dir == 0 ? s.x : dir == 2 ? s.z : s.y;
            float across = dir == 0 ? Mathf.Max(s.y, s.z) : dir == 2 ? Mathf.Max(s.x, s.y) : Mathf.Max(s.x, s.z);
            float r = radius * across;
            float half = Mathf.Max(height * 0.5f * along - r, 0f);
            Vector3 c = transform.TransformPoint(center);
            Vector3 w = transform.rotation * axis;
            return new ColliderShape { kind = 1, c = c, a = c - w * half, b = c + w * half, r = r };
        }
    }

    // World-space shape: kind 0 point core (sphere), 1 segment core (capsule), 2 box core; r is added around the core.
    internal struct ColliderShape
    {
        public int kind;
        public Vector3 c, a, b, ax, ay, az, h;
        public float r;

        public static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }

        // Closest point of the core to p.
        public Vector3 Project(Vector3 p)
        {
            if (kind == 0) return c;
            if (kind == 1)
            {
                Vector3 ab = b - a;
                float len = Vector3.Dot(ab, ab);
                float t = len <= 0f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
                return a + ab * t;
            }
            Vector3 d = p - c;
            return c + ax * Mathf.Clamp(Vector3.Dot(d, ax), -h.x, h.x)
                     + ay * Mathf.Clamp(Vector3.Dot(d, ay), -h.y, h.y)
                     + az * Mathf.Clamp(Vector3.Dot(d, az), -h.z, h.z);
        }

        public float Distance(Vector3 p) { return Vector3.Distance(p, Project(p)) - r; }

        // Alternating projections between the two convex cores give their closest pair.
        public bool Overlaps(ColliderShape o)
        {
            Vector3 p = c, q = p;
            for (int i = 0; i < 12; ++i)
            {
                q = o.Project(p);
                Vector3 np = Project(q);
                if ((np - p).sqrMagnitude < 1e-10f) { p = np; break; }
                p = np;
            }
            return Vector3.Distance(p, q) <= r + o.r + 1e-4f;
        }

        // Sphere tracing along the ray; a ray starting inside the shape does not hit it.
        public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float distance)
        {
            distance = 0f;
            float t = 0f;
            for (int i = 0; i < 64 && t <= maxDistance && t < 1e6f; ++i)
            {
                float d = Distance(origin + dir * t);
                if (d < 1e-4f)
                {
                    if (i == 0) return false;
                    distance = t;
                    return true;
                }
                t += d;
            }
            return false;
        }
    }
}
