using UnityEngine;
using stick.dao;

namespace stick.role
{
    /// <summary>
    /// A harmful effect a hit carries. serial_number is the unit that made it; a stun knocks the
    /// target back from centerPos by radius. duration is in seconds.
    /// </summary>
    public class Debuff
    {
        public int serial_number;
        public Vector3 centerPos;
        public float radius;
        public DamageType damageType;
        public DebuffType debuffType;
        public float value;
        public float duration;
    }
}
