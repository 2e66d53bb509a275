/*
 * Displays the end-of-round result, win or loss, with a prompt, a gem count and the elapsed time,
 * and offers a rewarded video that adds the gem count a second time. showResult stores its
 * arguments but fills the widgets only once Start has looked them up. Start replays the stored
 * values, so a call made before Start still shows. Buttons only distribute events and leave
 * closing to the listeners. While enabled, the dialog is registered with NativeBridge, which
 * reports ad outcomes through onAdverResult.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace stick.ui
{
    public class DialogResult : IDialog, IAdverListener
    {
        [SerializeField]
        private Transform _img_bg;

        private GameObject flag_success, flag_failed;
        private Text text_prompt;
        private Text text_diamond;
        private Text text_time;

        private Button btn_next, btn_home, btn_retry;
        private Button btn_shop;
        private Button btn_double;

        /// <summary>
        /// Cached copies of the last showResult arguments, which Start replays.
        /// </summary>
        private string _prompt = string.Empty;
        private string _resultClip = string.Empty;
        /// <summary>
        /// False until Start has found every child; showResult touches the widgets only when it is
        /// true.
        /// </summary>
        private bool _initComplete;
        private bool _isSucc;
        private int _diamond;
        private int _time;
        private bool _hasEncourage;

        private utils.AudioClient _audioClient;

        /// <summary>
        /// A fresh id for each instance, carried into each AdReward this dialog requests.
        /// </summary>
        public string uuid { get; set; }

        private DialogResult()
        {
            this.uuid = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Registers for ad callbacks and runs the show action each time the object becomes active,
        /// including the activation done by showResult.
        /// </summary>
        void OnEnable()
        {
            NativeBridge.Instance.addListener(this);
            utils.UIUtils.addShowAction(gameObject, gameObject.GetComponent<Image>(), this._img_bg);
        }

        /// <summary>
        /// Pairs with OnEnable so the NativeBridge registration follows the active state.
        /// </summary>
        void OnDisable()
        {
            NativeBridge.Instance.removeListener(this);
        }
        void Start()
        {
            this._initComplete = false;

            GameObject gameObjAudio = GameObject.FindGameObjectWithTag("uiAudio");
            if (gameObjAudio)
                this._audioClient = gameObjAudio.GetComponent<utils.AudioClient>();

            var bg = this.transform.Find("image_bg");

            this.flag_success = bg.Find("flag_success").gameObject;
            this.flag_failed = bg.Find("flag_failed").gameObject;

            this.text_prompt = bg.Find("img_prompt").Find("text").GetComponent<Text>();
            this.text_diamond = bg.Find("img_diamond").Find("text").GetComponent<Text>();
            this.text_time = bg.Find("img_time").Find("text").GetComponent<Text>();

            this.btn_next = bg.Find("btn_next").GetComponent<Button>();
            this.btn_home = bg.Find("btn_home").GetComponent<Button>();
            this.btn_retry = bg.Find("btn_retry").GetComponent<Button>();
            this.btn_shop = bg.Find("btn_shop").GetComponent<Button>();


            // Next and home both produce ReturnMap. Nothing here closes the dialog, so the
            // receiver decides what follows.
            this.btn_next.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.ReturnMap);
            });

            this.btn_home.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.ReturnMap);
            });

            this.btn_retry.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.Retry);
            });

            this.btn_shop.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.ShopRequest);
            });

            this.btn_double = bg.Find("btn_double").GetComponent<Button>();
            this.btn_double.onClick.AddListener(doubleClick);

            this._initComplete = true;
            // Applies values cached by any showResult call made before Start. With none, the
            // defaults show a loss, an empty prompt, 0 gems and 00:00.
            showResult(this._isSucc, this._prompt, this._diamond, this._time);
        }

        private void onBtnClick(EDialogEvent type)
        {
            this._audioClient.playEffect("musics/effect_btn_click");

            this.distributeEvent(type);
        }

        /// <summary>
        /// 展示结果
        /// </summary>
        /// <param name="is_success"></param>
        /// <param name="diamond"></param>
        /// <param name="time">秒</param>
        public void showResult(bool is_success, string prompt, int diamond, int time)
        {
            // Formats seconds as mm:ss and adds hh only past an hour: 125 gives 02:05, and 3725
            // gives hh=1, mm=2, ss=5, so 01:02:05.
            System.Func<int, string> parsetime2Str = (int seconds) =>
            {
                int hh = seconds / 3600;
                int mm = (seconds % 3600) / 60;
                int ss = seconds % 60;

                if (hh > 0)
                    return string.Format("{0:00}:{1:00}:{2:00}", hh, mm, ss);
                return string.Format("{0:00}:{1:00}", mm, ss);
            };

            this._isSucc = is_success;
            this._prompt = prompt;
            this._diamond = diamond;
            this._time = time;
            this._resultClip = is_success ? "game_win" : "game_fail";

            // On an inactive dialog this triggers OnEnable, so the show action starts even before
            // the widgets are filled.
            this.gameObject.SetActive(true);
            if (this._initComplete)
            {
                this.text_prompt.text = prompt;
                this.text_diamond.text = diamond.ToString();
                this.text_time.text = parsetime2Str(this._time);

                this.flag_success.SetActive(is_success);
                this.flag_failed.SetActive(!is_success);

                // Next appears only on a win, and retry only on a loss.
                this.btn_next.gameObject.SetActive(is_success);
                this.btn_retry.gameObject.SetActive(!is_success);
                // The double button appears only on a win while AdverStrategy still allows the
                // ESEncourageD reward.
                this.btn_double.gameObject.SetActive(is_success && AdverStrategy.Instance.canEncourage(stick.dao.EventSource.ESEncourageD));
            }
        }

        public override void closeDialog()
        {
            utils.UIUtils.addCloseAction(gameObject, gameObject.GetComponent<Image>(), this._img_bg);
        }


        private void doubleClick()
        {

            // count is the current _diamond, so a granted reward adds the same number again: 30
            // earned becomes 60.
            AdReward reward = new AdReward(this.uuid,
                (int)stick.dao.EventSource.ESEncourageD,
                (int)AdRewardSource.ARSResultDouble,
                this._diamond,
                string.Format("已获得{0}宝石奖励", this._diamond),
                "未完整观看视频广告，无法获取双倍奖励");

            NativeBridge.Instance.showVideoAd(reward);
        }


        /// <summary>
        /// Fail, Show and Reward are ignored, and Break and NoReward toast the failure prompt. Only
        /// GetReward grants gems.
        /// </summary>
        public void onAdverResult(AdCallbackType a_Result, AdReward a_Reward)
        {
            switch (a_Result)
            {
                // 展示广告失败
                case AdCallbackType.AdCallbackTypeFail:
                    break;
                // 展示广告成功
                case AdCallbackType.AdCallbackTypeShow:
                    break;
                case AdCallbackType.AdCallbackTypeReward:
                    break;
                // 广告中断
                case AdCallbackType.AdCallbackTypeBreak:
                // 没有获取奖励
                case AdCallbackType.AdCallbackTypeNoReward:
                    NativeBridge.Instance.toastShow(a_Reward.promptFail);
                    break;
                // 获取奖励
                case AdCallbackType.AdCallbackTypeGetReward:

                    //宝石双倍数目
                    AdverStrategy.Instance.doEncourage(stick.dao.EventSource.ESEncourageD);

                    // Just before this toast, doEncourage records the use with AdverStrategy,
                    // which showResult consults before showing the double button again.
                    NativeBridge.Instance.toastShow(a_Reward.promptSucc);

                    // a_Reward.count equals the gem count shown when the ad was requested, so the
                    // server total gains that amount once more.
                    stick.dao.Server.getInstance().updateDiamond(a_Reward.count);
                    // The label shows the doubled figure, while _diamond itself keeps the single
                    // amount.
                    text_diamond.text = (this._diamond * 2).ToString();


                    // The button is hidden after one reward, so the gems can only be doubled once
                    // per showing; the next showResult asks AdverStrategy again.
                    this.btn_double.gameObject.SetActive(false);
                    this._hasEncourage = true;
                    break;

                default:
                    break;
            }
        }
    }
}
