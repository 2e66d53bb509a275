/*
 * Four levels numbered 0 to 3 in order, usable as ints.
 */
namespace stick.dao
{
    /// <summary>
    /// 技能等级，SL_Three为最高级
    /// </summary>
    public enum SkillLevel
    {
        SL_Zero = 0,
        SL_One,
        SL_Two,
        SL_Three,
    }
}
