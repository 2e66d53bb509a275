using stick.dao;

namespace stick.role
{
    /// <summary>
    /// One upgrade attached to a unit's attributes, at the level the save (or the level data) gives.
    /// </summary>
    public class upgrade_bind
    {
        public int level;
        public upgrade_info info;
    }
}
