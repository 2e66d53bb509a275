/// <summary>
/// Receives the answer to a rewarded video whose AdReward carries this listener's uuid.
/// </summary>
public interface IAdverListener
{
    string uuid { get; }

    void onAdverResult(AdCallbackType a_Result, AdReward a_Reward);
}
