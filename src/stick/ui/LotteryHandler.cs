using System;
using UnityEngine;
using UnityEngine.UI;
using stick.dao;

namespace stick.ui
{
    /// <summary>
    /// The lottery button (tag LotteryButton): pressing it opens the wheel, and its red_circle child
    /// shows while a spin is ready.
    /// </summary>
    public class LotteryHandler : MonoBehaviour
    {
        private GameObject _red_circle;
        private float _elapse;

        void Awake()
        {
            this._red_circle = transform.Find("red_circle").gameObject;
            GetComponent<Button>().onClick.AddListener(() =>
            {
                LotteryUI.getLottery(transform).showLottery();
            });
        }

        void OnEnable()
        {
            updateVisible();
        }

        void Update()
        {
            // The cooldown ends without any event, so the flag is checked once a second.
            this._elapse += Time.deltaTime;
            if (this._elapse >= 1f)
            {
                this._elapse = 0f;
                updateVisible();
            }
        }

        /// <summary>
        /// A spin is ready when no record is stored, the stored spin is older than the cooldown or
        /// a watched video has unlocked one, the same test LotteryUI makes for its spin button.
        /// </summary>
        public void updateVisible()
        {
            string lotteryInfo = PlayerPrefs.GetString(LotteryUI.key_Lottery, string.Empty);
            LotteryInfo info = new LotteryInfo();
            if (lotteryInfo.Length > 0)
                info = JsonUtility.FromJson<LotteryInfo>(lotteryInfo);

            this._red_circle.SetActive(DateTime.UtcNow.Ticks - info.ticks > LotteryUI._CdTicks || info.enc_Times > 0);
        }
    }
}
