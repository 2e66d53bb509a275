// Plain stand-in for Unity's Canvas (a UI root; only its enabled flag is used).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}
