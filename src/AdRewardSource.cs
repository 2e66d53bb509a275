/// <summary>
/// What a rewarded video pays for; DialogResult passes ARSResultDouble as the plain number 8.
/// </summary>
public enum AdRewardSource
{
    ARSLottery = 0,
    ARSSignDouble,
    ARSResultDouble = 8,
}
