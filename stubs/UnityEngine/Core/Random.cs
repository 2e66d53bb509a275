// Plain stand-in for the Unity engine: Random, seedable (Engine.Reset seeds it so runs repeat).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random _random = new System.Random(Engine.RandomSeed);

        public static void InitState(int seed) { _random = new System.Random(seed); }

        /// <summary>A float in [0, 1].</summary>
        public static float value { get { return (float)(_random.Next(0, 16777217) / 16777216.0); } }

        /// <summary>A float in [min, max] (both ends included).</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int in [min, max) (max excluded); min when the range is empty.</summary>
        public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
    }
}
