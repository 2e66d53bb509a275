/// <summary>
/// What a rewarded video pays for.
/// </summary>
public enum AdRewardSource
{
    ARSLottery = 0,
    ARSSignDouble,
    ARSResultDouble = 8,
}
