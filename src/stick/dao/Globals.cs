namespace stick.dao
{
    /// <summary>
    /// 全局常量
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// 七种可训练角色(RoleType 0..6)的解锁条件：存档的currLevel大于该值时可用
        /// </summary>
        public static readonly int[] roleUnLockCondition = new int[] { -1, -1, 0, 1, 3, 5, 6 };

        /// <summary>
        /// RoleType的成员个数
        /// </summary>
        public static readonly int RoleCount = System.Enum.GetValues(typeof(RoleType)).Length;
    }
}
