// Plain stand-in for Unity's Physics: layer collision matrix, raycasts, sphere overlaps and trigger events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);

        class Contact { public Collider a, b; }

        static readonly int[] ignored = new int[32];
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        static Physics()
        {
            Engine.OnReset += () => { Array.Clear(ignored, 0, ignored.Length); contacts.Clear(); };
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                ignored[layer1] |= 1 << layer2;
                ignored[layer2] |= 1 << layer1;
            }
            else
            {
                ignored[layer1] &= ~(1 << layer2);
                ignored[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (ignored[layer1] & (1 << layer2)) != 0;
        }

        static List<Collider> LiveColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Component c in Engine.LiveComponents())
            {
                Collider col = c as Collider;
                if (col != null && col.Live) list.Add(col);
            }
            return list;
        }

        /// <summary>
        /// This stub takes no QueryTriggerInteraction argument; trigger colliders are hit, as under
        /// Unity's default setting.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, out hitInfo, maxDistance, c => ((1 << c.gameObject.layer) & layerMask) != 0);
        }

        internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, Func<Collider, bool> accept)
        {
            hit = default(RaycastHit);
            if (direction.sqrMagnitude <= 0f) return false;
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (Collider c in LiveColliders())
            {
                float d;
                if (accept(c) && c.GetShape().Raycast(origin, dir, maxDistance, out d) && (!found || d < hit.distance))
                {
                    found = true;
                    hit.distance = d;
                    hit.point = origin + dir * d;
                    hit.collider = c;
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            ColliderShape sphere = new ColliderShape { kind = 0, c = position, r = radius };
            List<Collider> result = new List<Collider>();
            foreach (Collider c in LiveColliders())
            {
                if (((1 << c.gameObject.layer) & layerMask) != 0 && c.GetShape().Overlaps(sphere)) result.Add(c);
            }
            return result.ToArray();
        }

        /// Called by the frame loop after each fixed step: pairs with a trigger that overlap get
        /// OnTriggerEnter, then OnTriggerStay each step, then OnTriggerExit when they part.
        internal static void Simulate()
        {
            List<Collider> all = LiveColliders();
            ColliderShape[] shapes = new ColliderShape[all.Count];
            for (int i = 0; i < all.Count; ++i) shapes[i] = all[i].GetShape();
            Dictionary<long, Contact> now = new Dictionary<long, Contact>();
            List<Contact> enter = new List<Contact>(), stay = new List<Contact>(), exit = new List<Contact>();
            for (int i = 0; i < all.Count; ++i)
            {
                for (int j = i + 1; j < all.Count; ++j)
                {
                    Collider a = all[i], b = all[j];
                    // Here no Rigidbody is needed, whereas Unity sends trigger messages only when
                    // one of the pair has a Rigidbody.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    if (!shapes[i].Overlaps(shapes[j])) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    long key = ((long)Math.Min(ia, ib) << 32) | (uint)Math.Max(ia, ib);
                    Contact old;
                    if (contacts.TryGetValue(key, out old))
                    {
                        stay.Add(old);
                        now[key] = old;
                    }
                    else
                    {
                        Contact c = new Contact { a = a, b = b };
                        enter.Add(c);
                        now[key] = c;
                    }
                }
            }
            foreach (KeyValuePair<long, Contact> kv in contacts)
            {
                if (!now.ContainsKey(kv.Key) && kv.Value.a.Live && kv.Value.b.Live) exit.Add(kv.Value);
            }
            contacts = now;
            Dispatch(enter, "OnTriggerEnter");
            Dispatch(stay, "OnTriggerStay");
            Dispatch(exit, "OnTriggerExit");
        }

        static void Dispatch(List<Contact> list, string message)
        {
            foreach (Contact c in list)
            {
                Send(c.a, message, c.b);
                Send(c.b, message, c.a);
            }
        }

        static void Send(Collider to, string message, Collider other)
        {
            if (to != null && other != null && to.gameObject.activeInHierarchy)
            {
                to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
