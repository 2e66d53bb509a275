using UnityEngine;

namespace stick.weapon
{
    /// <summary>
    /// Empty behaviour with no logic yet.
    /// </summary>
    public class EnergyBall : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
