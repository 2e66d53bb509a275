/*
 * Starting stats of one role, held as plain fields; AIAttribute.updateAttribute copies hp, damage,
 * rate, speed, ranges, sonLimit, bagCapacity, armor and block as the base before upgrades and
 * buffs apply.
 */
namespace stick.dao
{
    /// <summary>
    /// 角色的初始属性(role_info表的一行)
    /// </summary>
    public class RoleBaseInfo
    {
        public int hp;
        public int damage;
        public float crit;
        public float rate;          //攻击间隔(秒)
        public int armor;
        public int block;
        public float speed;
        public int attackRange;
        public int chaseRange;
        public int arriveRange;
        public int sonLimit;        //巫师的召唤上限；城堡的每秒金币
        public int bagCapacity;
        public string role_desc;
        public int[] skills_id;     //该角色所有强化的id
    }
}
