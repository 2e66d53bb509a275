// Plain stand-in for Unity's Mesh: a named, blank mesh asset.
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Mesh(string name) { this.name = name; }
    }
}
