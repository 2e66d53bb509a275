/*
 * Training time and price for one role, keyed by int role_type.
 */
namespace stick.dao
{
    /// <summary>
    /// 训练一个角色的时间和价格
    /// </summary>
    public class train_info
    {
        public int role_type;
        public float time;
        public int price;
    }
}
