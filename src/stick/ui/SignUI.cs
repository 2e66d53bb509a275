/*
 * Seven-day sign-in panel that grants diamonds per day and can double a day's reward through a
 * rewarded video. Sign dates are kept in PlayerPrefs under SignInfo as a comma-joined list of
 * DateTime strings. OnEnable reads them and uses the calendar-day gap since the last entry to
 * decide whether signing is allowed or the streak restarts. It then writes the result back and
 * redraws the seven items. onSignClick appends the current date and pays that day's reward; a
 * successful video pays the same amount once more before calling it.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using stick.dao;
using utils;

namespace stick.ui {
    class SignUI : MonoBehaviour, IAdverListener {
        [SerializeField]
        private Transform _img_bg;

        [SerializeField]
        private Sprite _spriteNormal;
        [SerializeField]
        private Sprite _spriteSelected;

        [SerializeField]
        private Sprite _spriteFinalNormal;
        [SerializeField]
        private Sprite _spriteFinalSelected;

        // 签到按钮...
        private Button _btnSign;
        private Button _btnDoubleSign;
        private Text _textSignBtn;

        // 显示签到物品
        private Image[] _signItems;

        // 签到天数 7天...
        private const int SignDays = 7;

        // preference中签到数据key值...
        private const string _signPrefKey = "SignInfo";

        // 分割符号...
        private const char _splitCharacter = ',';

        // 签到奖励数量...
        private readonly int[] _signReward = { 100, 100, 200, 200, 300, 300, 500 };

        // 记录签到时间轴...
        private List<DateTime> _dateTimes;

        // 是否允许签到...
        private bool _canSign;

        // 记录7天的签到情况...
        private bool[] _signed;

        // 音效响应...
        private AudioClient _audioClient;

        private NativeBridge adManager;

        /// <summary>
        /// Arrays are sized by SignDays, so index i always stands for day i + 1 of the streak.
        /// </summary>
        SignUI() {
            _dateTimes = new List<DateTime>(SignDays);

            _signed = new bool[SignDays];
            _signItems = new Image[SignDays];

            for (int i = 0; i < _signed.Length; i++) {
                _signed[i] = false;
            }

            uuid = Guid.NewGuid ().ToString ("N");
        }

        public string uuid { get; set;}
        
        // 获取两个时间相差的天数 - 奖励取决于时间 取消时分秒毫秒
        private int getIntervalDay(DateTime prev, DateTime curr) {
            // 取消时分秒毫秒值...
            prev = new DateTime(prev.Year, prev.Month, prev.Day);
            // Both dates are cut to midnight, so the result counts calendar days rather than
            // elapsed time: 23:50 one day to 00:10 the next gives 1. If prev is later than curr,
            // the result is negative.
            curr = new DateTime(curr.Year, curr.Month, curr.Day);

            return (curr - prev).Days;
        }

        void Awake() {
            Transform img_bg = this.transform.Find("img_bg");
            Transform img_content = img_bg.Find("img_content");

            for (int i = 0; i < SignDays; i++) {
                Transform node = img_content.Find("item_" + i);

                _signItems[i] = node.GetComponent<Image>();

                // 赋值签到物品内容...
                Text text = node.Find("number").Find("value").GetComponent<Text>();
                text.text = _signReward[i].ToString();
            }

            ((img_bg.Find("btn_close")).GetComponent<Button>()).onClick.AddListener( () => {
                this._audioClient.playEffect("musics/effect_btn_click");

                UIUtils.addCloseAction (gameObject, this.GetComponent<Image>(), _img_bg);
            });

            _btnSign = (img_content.Find("btn_sign").GetComponent<Button>());
            _textSignBtn = (_btnSign.transform.Find("text").GetComponent<Text>());
            _btnSign.onClick.AddListener(onSignClick);

            _btnDoubleSign = (img_content.Find("btn_double").GetComponent<Button>());
            _btnDoubleSign.onClick.AddListener(onDoubleSign);

            this._audioClient = GameObject.FindGameObjectWithTag("uiAudio").GetComponent<AudioClient>();

            this.adManager = NativeBridge.Instance;
            int adStrategy = adManager.adverStrategy;
            // When adverStrategy is 0, the double button is hidden and the sign button moves to x
            // = 0 to take the centre.
            if(0 == adStrategy) {
                this._btnDoubleSign.gameObject.SetActive(false);
                this._btnSign.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, this._btnSign.GetComponent<RectTransform>().anchoredPosition.y);
            }
        }

        void OnDisable() {
            adManager.removeListener(this);
        }

        void OnEnable() {
            UIUtils.addShowAction (gameObject, this.GetComponent<Image>(), _img_bg);

            // The listener added here is removed in OnDisable, so ad results arrive only while the
            // panel is shown.
            adManager.addListener(this);
            // 清空原有的记录...
            _dateTimes.Clear();
            // Dates and flags are rebuilt from storage on every show, so the decision below always
            // uses the current date.
            for (int i = 0; i < _signed.Length; i++) {
                _signed[i] = false;
            }

            readSignInfoFromDB();

            // 检查是否允许签到...
            DateTime today = DateTime.UtcNow;

            // 没有签到记录...
            if (_dateTimes.Count == 0) {
                _canSign = true;
            }
            // 签到天数不足7天...
            else if (_dateTimes.Count < SignDays) {
                // With 1 to 6 stored dates, a gap of 0 means already signed today and 1 continues
                // the streak. Any other gap, including a negative one, clears the list so the
                // streak starts again at day 1.
                int result = getIntervalDay(_dateTimes[_dateTimes.Count - 1], today);

                switch (result) {
                    // 当天已签到...
                    case 0:
                        _canSign = false;
                        break;
                    // 可以继续签到...
                    case 1:
                        _canSign = true;
                        break;
                    // 没有连续签到 需要重置...
                    default:
                        _dateTimes.Clear();
                        _canSign = true;
                        break;
                }
            }
            // 签到天数超过7天 清空检查是否可以继续签到...
            else {
                // After seven entries, signing stays blocked on the day of the last entry, and any
                // other day clears the list so the next sign-in counts as day 1.
                int result = getIntervalDay(_dateTimes[_dateTimes.Count - 1], today);
                switch (result) {
                    // 当天已签到...
                    case 0:
                        _canSign = false;
                        break;
                    default:
                        _dateTimes.Clear();
                        _canSign = true;
                        break;
                }
            }

            // 更新签到数据...
            writeSignInfoToDB();

            // 初始化签到内容...
            for (int i = 0; i < _dateTimes.Count; i++) {
                // _signed was cleared above, so exactly the first Count items end up marked.
                _signed[i] = true;
            }

            // 设置签到按钮状态...
            _btnSign.interactable = _canSign;
            _btnDoubleSign.interactable = _canSign;
            _textSignBtn.text = _canSign ? "签到" : "已签到";

            // 设置签到 flag...
            int currSel = 0;
            // The highlight is the next day to sign when signing is allowed, otherwise the last
            // signed day. With 3 stored dates that is item 3 (day 4) or item 2.
            if (_canSign) {
                currSel = _dateTimes.Count;
            }
            else {
                currSel = _dateTimes.Count > 0 ? _dateTimes.Count - 1 : 0;
            }

            for (int i = 0; i < _signed.Length; i++) {
                _signItems[i].transform.Find("sign_flag").gameObject.SetActive(_signed[i]);

                // 设置当前选择性物品...
                if (i == 6) {
                    // Item 6, the seventh day, uses its own pair of sprites.
                    _signItems[i].sprite = currSel == i ? _spriteFinalSelected : _spriteFinalNormal;
                }
                else {
                    _signItems[i].sprite = currSel == i ? _spriteSelected : _spriteNormal;
                }
            }

            // The first enable skips loadShiPing; each later enable calls it.
            if (isLoadShiPing) {
                NativeBridge.Instance.loadShiPing();
            }
            else {
                isLoadShiPing = true;
            }
        }

        bool isLoadShiPing = false;

        /// <summary>
        /// 点击签到
        /// </summary>
        private void onSignClick() {
            this._audioClient.playEffect("musics/effect_btn_click");
            // 记录时间并签到...
            DateTime dt = DateTime.UtcNow;
            // After the append, currSign - 1 is the new entry's zero-based day. On the third
            // sign-in currSign is 3 and _signReward[2] = 200 is paid.
            _dateTimes.Add(dt);

            // 更新界面 标识先前已经签到...
            int currSign = _dateTimes.Count;
            _signed[currSign - 1] = true;  // 设置现在签到的天数已经签到 数组下标从0开始 此处currSign的值已经加一 所以减一

            // 初始化为不可以签到...
            _canSign = false;

            // 更新数据库 保证退出重进游戏不丢失数据...
            writeSignInfoToDB();

            // 更新签到的ItemFlag...
            for (int i = 0; i < _signed.Length; i++) {
                _signItems[i].transform.Find("sign_flag").gameObject.SetActive(_signed[i]);
            }

            // Both buttons stay locked until the next OnEnable evaluates the date again.
            _btnSign.interactable = false;
            _btnDoubleSign.interactable = false;
            _textSignBtn.text = "已签到";

            // 更改钻石数量记录...
            Server.getInstance().updateDiamond(_signReward[currSign - 1]);
            this._audioClient.playEffect("musics/effect_buy_success");
        }

        /// <summary>
        /// 双倍奖励
        /// </summary>
        private void onDoubleSign() {
            adManager.toastShow("完整观看视频广告，获得双倍签到奖励", false);

            // count is the base reward for the day about to be signed. On success, onAdverResult
            // pays it and onSignClick pays it again. On day 5 (4 stored dates) that gives 300 +
            // 300 = 600, matching the prompt.
            AdReward reward = new AdReward(uuid, 
            (int)EventSource.ESSignUI, 
            (int)AdRewardSource.ARSSignDouble, 
            _signReward[_dateTimes.Count], 
            string.Format("成功获取双倍签到奖励：{0}宝石", _signReward[_dateTimes.Count] * 2), "未观看视频广告不能获得奖励哦");
            adManager.showVideoAd(reward);
        }

        /// <summary>
        /// 检查是否可以签到
        /// </summary>
        public bool getCanSign() {
            return _canSign;
        }

        /// <summary>
        /// 读取签到信息
        /// </summary>
        private void readSignInfoFromDB() {
            string str = PlayerPrefs.GetString(_signPrefKey, string.Empty);

            if (str.Length > 0) {
                string[] signs = str.Split(_splitCharacter);

                for (int i = 0; i < signs.Length; i++) {
                    DateTime signInfo;
                    // Entries that TryParse rejects are logged and dropped, so the list can come
                    // back shorter than what was stored.
                    bool ret = DateTime.TryParse(signs[i], out signInfo);
                    if (ret) {
                        _dateTimes.Add(signInfo);
                    }
                    else {
                        utils.Utils.Log("Error in SignUI, parse DateTime failed: " + signs[i]);
                    }
                }
            }
        }

        /// <summary>
        /// 写签到的记录入数据库...
        /// </summary>
        private void writeSignInfoToDB() {
            StringBuilder builder = new StringBuilder(512);
            for (int i = 0; i < _dateTimes.Count; i++) {
                // Dates are written with DateTime.ToString and parsed back with DateTime.TryParse,
                // and both use the current culture.
                builder.Append(_dateTimes[i].ToString());

                if (i != _dateTimes.Count - 1) {
                    builder.Append(_splitCharacter);
                }
            }

            PlayerPrefs.SetString(_signPrefKey, builder.ToString());
			// 立即写入强制读取...
			PlayerPrefs.Save();
        }

        public void adverCallback (string json)
        {
            // Signs in with the normal reward whatever json holds, without checking _canSign.
            onSignClick();
        }

		/// <summary>
		/// Success first pays a_Reward.count and then performs the normal sign-in. Failure only
		/// shows a toast and leaves the day unsigned.
		/// </summary>
		public void onAdverResult(AdCallbackType a_Result, AdReward a_Reward) {
			switch(a_Result) {
			case AdCallbackType.ACT_NotFinished: 
			case AdCallbackType.AT_NotCompleted: {
				break;
			}
			case AdCallbackType.ACT_NoAdvert:{
				break;
			}
			case AdCallbackType.AT_Finished: {
				break;
			}
			case AdCallbackType.ACT_Failed: 
			case AdCallbackType.AT_AuthFailed: {
				adManager.toastShow(a_Reward.promptFail, false);
				break;
			}
			case AdCallbackType.AT_Succeed: {
				adManager.toastShow(a_Reward.promptSucc, false);
				Server.getInstance().updateDiamond(a_Reward.count);
				onSignClick();
				break;
			}
			}
		}
    }
}
