/*
 * Per-level increments for one upgrade: AIAttribute.updateAttribute adds each numeric field times
 * the upgrade_bind's level to the base, so hp 50 at level 3 adds 150 to TotalHP.
 */
namespace stick.dao
{
    /// <summary>
    /// 一项强化的配置(upgrade_info表的一行)，每升一级加一次这些数值
    /// </summary>
    public class upgrade_info
    {
        public int id;
        public int role_type;   //所属角色 RoleType
        public int hp;
        public int damage;
        public float crit;
        public float rate;      //攻击间隔的变化(秒)，负数表示攻击更快
        public int armor;
        public int block;
        public float speed;
        public int limit;       //巫师的召唤上限，城堡的金币速度
        public int bagCapacity;
        public string desc;
        public string name;
    }
}
