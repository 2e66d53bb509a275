using UnityEngine;

namespace stick.tool
{
    /// <summary>
    /// A gold mine (tag GoldMine). Miners dig totalGold away and count themselves in lookCount while
    /// they hold it as their aim.
    /// </summary>
    public class GoldMine : MonoBehaviour
    {
        public float totalGold = 2000f;
        [HideInInspector]
        public int lookCount;
    }
}
