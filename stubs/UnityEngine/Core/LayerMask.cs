// Plain stand-in for the Unity engine: LayerMask, layer names from Engine.LayerNames.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>The layer index of the name, or -1 when no layer has it.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < Engine.LayerNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(layerName) && Engine.LayerNames[i] == layerName) return i;
            }
            return -1;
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
