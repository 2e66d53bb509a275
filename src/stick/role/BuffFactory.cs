/*
 * Builds new Buff and Debuff objects from their arguments. Each call gives a distinct object, and
 * CouldAttack.addDebuff refreshes only the same reference, so reuse one Debuff to refresh its time
 * instead of stacking.
 */
using stick.dao;

namespace stick.role
{
    public static class BuffFactory
    {
        public static Buff buildBuff(BuffType a_Type, float a_Value, float a_Duration)
        {
            Buff buff = new Buff();
            buff.buffType = a_Type;
            buff.value = a_Value;
            buff.duration = a_Duration;
            return buff;
        }

        public static Debuff buildDebuff(DebuffType a_Type, DamageType a_DamageType, float a_Value, float a_Duration)
        {
            Debuff debuff = new Debuff();
            debuff.debuffType = a_Type;
            debuff.damageType = a_DamageType;
            debuff.value = a_Value;
            debuff.duration = a_Duration;
            return debuff;
        }
    }
}
