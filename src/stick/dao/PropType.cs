/*
 * Enumerates prop kinds numbered 0 through 9 in declared order.
 */
namespace stick.dao
{
    public enum PropType
    {
        Miner = 0,
        Swrod,
        Arrow,

        WarriorAnger,
        Castle,
        WarriorStrong,
        WarriorArcher,
        Giant,
        Diamond,
        Upgrade,
    }
}
