/*
 * Pairs one unit type with how many a wave sends.
 */
namespace stick.dao
{
    /// <summary>
    /// 一波出兵中的一项：兵种和数量
    /// </summary>
    public class StageItem
    {
        public RoleType type;
        public int count;
    }
}
