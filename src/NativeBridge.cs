using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bridge to the Android host activity and its ad SDK. It lives on a DontDestroyOnLoad object named
/// "NativeBridge", so the host can answer through UnitySendMessage("NativeBridge", ...).
/// </summary>
public class NativeBridge : MonoBehaviour
{
    private static NativeBridge _instance;

    public static NativeBridge Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("NativeBridge");
                // Awake runs inside AddComponent and sets _instance.
                _instance = go.AddComponent<NativeBridge>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    public string gameVersion { get; private set; }

    /// <summary>
    /// Ad setting from the host; 0 turns interstitials and rewarded offers off.
    /// </summary>
    public int adverStrategy { get; private set; }

    private List<IAdverListener> _listeners = new List<IAdverListener>();

    // Rewarded videos waiting for the host's answer, by the uuid they carry.
    private Dictionary<string, AdReward> _rewards = new Dictionary<string, AdReward>();

    void Awake()
    {
        _instance = this;
        gameVersion = callHost<string>("getGameVersion");
        adverStrategy = callHost<int>("getAdverStrategy");
    }

    private static void callHost(string method, params object[] args)
    {
        using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = up.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call(method, args);
            }
        }
    }

    private static T callHost<T>(string method)
    {
        using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = up.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                return activity.Call<T>(method);
            }
        }
    }

    public void addListener(IAdverListener listener)
    {
        if (!_listeners.Contains(listener))
            _listeners.Add(listener);
    }

    public void removeListener(IAdverListener listener)
    {
        _listeners.Remove(listener);
    }

    /// <summary>
    /// Preloads an interstitial.
    /// </summary>
    public void loadShiPing()
    {
        callHost("loadShiPing");
    }

    /// <summary>
    /// Shows an interstitial; the host gives no answer for it.
    /// </summary>
    public void showInsertAd(AdReward reward = null)
    {
        callHost("showInsertAd", null == reward ? string.Empty : reward.uuid);
    }

    /// <summary>
    /// Shows a rewarded video. The reward is stored first, because the host may answer before
    /// its call returns.
    /// </summary>
    public void showVideoAd(AdReward reward)
    {
        _rewards[reward.uuid] = reward;
        callHost("showVideoAd", reward.uuid);
    }

    public void toastShow(string text, bool longTime = false)
    {
        callHost("toastShow", text, longTime);
    }

    public void exitGame()
    {
        callHost("exitGame");
    }

    /// <summary>
    /// The host's answer, "answer|uuid", goes to the listener with that uuid with the reward it
    /// asked for. "noAdvert" comes as ACT_NoAdvert, which DialogResult passes to its default.
    /// </summary>
    public void onVideoAdResult(string message)
    {
        int split = message.IndexOf('|');
        string answer = split < 0 ? message : message.Substring(0, split);
        string uuid = split < 0 ? string.Empty : message.Substring(split + 1);

        AdCallbackType result;
        switch (answer)
        {
            case "completed": result = AdCallbackType.AT_Succeed; break;
            case "notCompleted": result = AdCallbackType.AT_NotCompleted; break;
            case "notFinished": result = AdCallbackType.ACT_NotFinished; break;
            case "failed": result = AdCallbackType.ACT_Failed; break;
            case "noAdvert": result = AdCallbackType.ACT_NoAdvert; break;
            default:
                Debug.LogError("NativeBridge: unknown video answer " + message);
                return;
        }

        AdReward reward;
        if (!_rewards.TryGetValue(uuid, out reward))
        {
            Debug.LogError("NativeBridge: no video request for " + uuid);
            return;
        }
        _rewards.Remove(uuid);

        IAdverListener listener = _listeners.Find(l => l.uuid == uuid);
        if (null != listener)
            listener.onAdverResult(result, reward);
    }
}
