/*
 * Declares zero-based enums for damage, debuff, buff and role kinds. RoleType is marked
 * Serializable, runs 0 to 6 from Miner to Kite, then jumps to explicit values 500 to 502 for its
 * last three members.
 */
using System;
using utils;


namespace stick.dao
{
    public enum DamageType
    {
        Node = 0,
        Physical,
        Magic,
        Toxic,
    }

    public enum DebuffType
    {
        Slow = 0,
        Stun,
        Dot,
        AdditionalHarm,
    }


    public enum BuffType
    {
        Miner = 0,
        SpeedAdd,
        AttackRate,
        Damage,
        LifeSteal,
        DamageReduction
    }


    [Serializable]
    public enum RoleType
    {
        Miner = 0,
        Swordsman,
        Archer,
        Warrior,
        Wizard,
        Giant,
        Kite,

        Wizard_son = 500,
        Archer_Castle = 501,
        Castle = 502,
    }
}
