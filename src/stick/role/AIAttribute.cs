using System.Collections.Generic;
using stick.dao;

namespace stick.role
{
    /// <summary>
    /// Working attributes of a unit or castle: the role's base values, plus each upgrade's values
    /// times its level, then scaled by the active buffs.
    /// </summary>
    public class AIAttribute
    {
        public RoleBaseInfo baseInfo;
        public List<upgrade_bind> upgrades = new List<upgrade_bind>();

        public int TotalHP { get; private set; }
        public float Damage { get; private set; }
        /// <summary>
        /// Seconds between two attacks. An upgrade's rate is added to it, so a faster attack has a
        /// negative rate; an AttackRate buff of value v divides it by 1 + v.
        /// </summary>
        public float AttackRate { get; private set; }
        public float MoveSpeed { get; private set; }
        public int AttackRange { get; private set; }
        public int ArriveRange { get; private set; }
        public int BagCapacity { get; private set; }
        /// <summary>
        /// Most sons a wizard keeps alive; for the castle, its gold rate.
        /// </summary>
        public int SonLimit { get; private set; }
        public int Armor { get; private set; }
        public int Block { get; private set; }

        public void updateAttribute(List<Buff> buffs, List<Debuff> debuffs)
        {
            TotalHP = baseInfo.hp;
            Damage = baseInfo.damage;
            AttackRate = baseInfo.rate;
            MoveSpeed = baseInfo.speed;
            AttackRange = baseInfo.attackRange;
            ArriveRange = baseInfo.arriveRange;
            BagCapacity = baseInfo.bagCapacity;
            SonLimit = baseInfo.sonLimit;
            Armor = baseInfo.armor;
            Block = baseInfo.block;
            foreach (upgrade_bind bind in upgrades)
            {
                upgrade_info info = bind.info;
                TotalHP += info.hp * bind.level;
                Damage += info.damage * bind.level;
                AttackRate += info.rate * bind.level;
                MoveSpeed += info.speed * bind.level;
                BagCapacity += info.bagCapacity * bind.level;
                SonLimit += info.limit * bind.level;
                Armor += info.armor * bind.level;
                Block += info.block * bind.level;
            }
            if (null != buffs)
            {
                foreach (Buff buff in buffs)
                {
                    switch (buff.buffType)
                    {
                        // A miner digs and walks faster.
                        case BuffType.Miner: Damage *= 1 + buff.value; MoveSpeed *= 1 + buff.value; break;
                        case BuffType.AttackRate: AttackRate /= 1 + buff.value; break;
                        case BuffType.Damage: Damage *= 1 + buff.value; break;
                        // LifeSteal changes no attribute.
                        default: break;
                    }
                }
            }
        }
    }
}
