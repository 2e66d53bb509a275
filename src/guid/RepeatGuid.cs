/*
 * Declares three enums whose members count up from zero in declared order.
 */
namespace guid
{
    public enum EFGuidIndex
    {
        TrainGuid = 0,
        MapGuid,
    }

    public enum ESTrain
    {
        TrainOneMiner = 0,
        TrainTwoMiner,
        TrainOneSword,
        Attack,
        Defense,
    }

    public enum ESMap
    {
        OpenUpgrade = 0,
        OpenShop,
    }
}
