// Plain stand-in for Unity's AudioClip: a named, silent clip of a given length (the player registers placeholders).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public AudioClip(string name, float length = 1f)
        {
            this.name = name;
            this.length = length;
        }
    }
}
