// Plain stand-in for the Unity engine: Object, the base of everything the engine owns
// (destroyed objects compare equal to null; Instantiate copies; Destroy now or later).
using System;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;

        [NonSerialized] internal bool destroyed;
        [NonSerialized] readonly int _instanceId = ++_nextId;
        [NonSerialized] string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value ?? ""; }
        }

        public int GetInstanceID() { return _instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
        public override int GetHashCode() { return _instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // --- Instantiate: a fresh copy (a GameObject's whole tree, see Cloner) ---

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, null, null); }

        // --- Destroy: at the end of the current frame (at once outside a frame), or after t seconds ---

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t); }

        /// <summary>Keeps a root object (and its tree) alive across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.dontDestroyOnLoad = true;
        }
    }
}
