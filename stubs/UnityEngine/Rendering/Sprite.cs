// Plain stand-in for Unity's Sprite: a named, blank image asset (the player registers placeholders).
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }
}
