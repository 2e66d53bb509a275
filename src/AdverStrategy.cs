using System;
using UnityEngine;
using stick.dao;

/// <summary>
/// Decides when ads are offered. Sources below ESCount are interstitial points, sources between
/// ESCount and ESAmount are rewarded offers.
/// </summary>
public class AdverStrategy
{
    // Strategy 0: no ads; else every strategy-th interstitial request shows and EncourageTimes rewards are open, per source and UTC day (PlayerPrefs).
    public const int EncourageTimes = 3;

    private const string _keyDay = "AdverDay";
    private const string _keyCount = "AdverCount_";

    private static AdverStrategy _instance;

    public static AdverStrategy Instance
    {
        get
        {
            if (null == _instance)
                _instance = new AdverStrategy();
            return _instance;
        }
    }

    private AdverStrategy()
    {
    }

    /// <summary>
    /// Counts the request and says whether an interstitial shows at this point.
    /// </summary>
    public bool canShowAdver(EventSource source)
    {
        int strategy = NativeBridge.Instance.adverStrategy;
        if (strategy <= 0 || source >= EventSource.ESCount)
            return false;

        int count = getCount(source) + 1;
        setCount(source, count);
        // The first request of the day shows, then every strategy-th after it.
        return (count - 1) % strategy == 0;
    }

    /// <summary>
    /// Whether the rewarded offer of this source is still open today.
    /// </summary>
    public bool canEncourage(EventSource source)
    {
        if (NativeBridge.Instance.adverStrategy <= 0 || source <= EventSource.ESCount || source >= EventSource.ESAmount)
            return false;
        return getCount(source) < EncourageTimes;
    }

    /// <summary>
    /// Uses one rewarded offer of this source.
    /// </summary>
    public void doEncourage(EventSource source)
    {
        setCount(source, getCount(source) + 1);
    }

    private int getCount(EventSource source)
    {
        // A new day clears every source's count.
        string today = DateTime.UtcNow.ToString("yyyyMMdd");
        if (PlayerPrefs.GetString(_keyDay, string.Empty) != today)
        {
            for (int i = 0; i < (int)EventSource.ESAmount; i++)
                PlayerPrefs.SetInt(_keyCount + i, 0);
            PlayerPrefs.SetString(_keyDay, today);
        }
        return PlayerPrefs.GetInt(_keyCount + (int)source, 0);
    }

    private void setCount(EventSource source, int count)
    {
        PlayerPrefs.SetInt(_keyCount + (int)source, count);
        PlayerPrefs.Save();
    }
}
