// Plain stand-in for Unity's AnimatorStateInfo: which state a layer plays and how far it is.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
    }
}
