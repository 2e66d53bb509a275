// Plain stand-in for the Unity engine: LayerMask, layer names from Engine.LayerNames.
namespace UnityEngine
{
    public struct LayerMask
    {
        int _mask;

        public int value { get { return _mask; } set { _mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { _mask = mask }; }

        /// <summary>The layer index of the name, or -1 when no layer has it.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < Engine.LayerNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(layerName) && Engine.LayerNames[i] == layerName) return i;
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < Engine.LayerNames.Length ? Engine.LayerNames[layer] ?? "" : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
