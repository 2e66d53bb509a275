/// <summary>
/// A rewarded video request: uuid names the listener that gets the answer, count is the amount
/// granted, and the two prompts are toasted on success or failure.
/// </summary>
public class AdReward
{
    public string uuid;
    public int source;          // stick.dao.EventSource
    public int rewardSource;    // AdRewardSource
    public int count;
    public string promptSucc;
    public string promptFail;

    public AdReward(string uuid, int source, int rewardSource, int count, string promptSucc, string promptFail)
    {
        this.uuid = uuid;
        this.source = source;
        this.rewardSource = rewardSource;
        this.count = count;
        this.promptSucc = promptSucc;
        this.promptFail = promptFail;
    }
}
