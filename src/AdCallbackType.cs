/// <summary>
/// Outcome of an ad request. DialogResult reads the AdCallbackType* names, LotteryUI and SignUI the
/// ACT_/AT_ names; the same outcome under two names shares one value.
/// </summary>
public enum AdCallbackType
{
    AdCallbackTypeFail = 0,
    AdCallbackTypeShow,
    AdCallbackTypeReward,
    AdCallbackTypeBreak,
    AdCallbackTypeNoReward,
    AdCallbackTypeGetReward,

    ACT_Failed = AdCallbackTypeFail,
    ACT_NotFinished = AdCallbackTypeBreak,
    ACT_NoAdvert = 6,
    AT_NotCompleted = AdCallbackTypeNoReward,
    AT_Finished = AdCallbackTypeReward,
    AT_AuthFailed = 7,
    AT_Succeed = AdCallbackTypeGetReward,
}
