// Plain stand-in for Unity's AnimatorStateInfo: which state a layer plays and how far it is.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string name;

        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }

        public bool IsName(string name) { return this.name != null && this.name == name; }
    }
}
