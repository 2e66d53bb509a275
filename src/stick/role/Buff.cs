using stick.dao;

namespace stick.role
{
    /// <summary>
    /// A helpful effect: value is the added fraction (1 doubles), duration is in seconds.
    /// </summary>
    public class Buff
    {
        public BuffType buffType;
        public float value;
        public float duration;
    }
}
