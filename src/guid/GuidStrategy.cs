using System;
using UnityEngine;

namespace guid
{
    /// <summary>
    /// Tutorial progress: PlayerPrefs keeps one entry per EFGuidIndex, holding how many steps of
    /// that tutorial are done.
    /// </summary>
    public class GuidStrategy
    {
        private const string _keyGuid = "Guid_";

        private static GuidStrategy _instance;

        public static GuidStrategy Instance
        {
            get
            {
                if (null == _instance)
                    _instance = new GuidStrategy();
                return _instance;
            }
        }

        private GuidStrategy()
        {
        }

        private int getProgress(EFGuidIndex index)
        {
            return PlayerPrefs.GetInt(_keyGuid + index, 0);
        }

        private void setProgress(EFGuidIndex index, int progress)
        {
            PlayerPrefs.SetInt(_keyGuid + index, progress);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// A map step is shown when it is the next one not done.
        /// </summary>
        public bool needMapGuid(ESMap step)
        {
            return getProgress(EFGuidIndex.MapGuid) == (int)step;
        }

        public void completeMapGuid(ESMap step)
        {
            if (getProgress(EFGuidIndex.MapGuid) == (int)step)
                setProgress(EFGuidIndex.MapGuid, (int)step + 1);
        }

        /// <summary>
        /// Skipping marks every map step as done.
        /// </summary>
        public void skipMapGuid()
        {
            setProgress(EFGuidIndex.MapGuid, Enum.GetValues(typeof(ESMap)).Length);
        }
    }
}
