/*
 * Runs a prize wheel that allows one spin per cooldown, and a rewarded video can unlock one extra
 * spin. The cooldown record is stored as JSON in PlayerPrefs. On enable, updateLotteryUI reads
 * that record, sets which buttons are usable, picks one of two wheels and resets its rotation. A
 * spin writes a fresh record, and circleRotation then animates the wheel, maps the landed slot
 * through rewardOrder into rewardList, shows the prize, grants it through Server and may show an
 * interstitial ad. The panel receives NativeBridge ad results only while it is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using stick.dao;

namespace stick.ui {
	public class LotteryUI : MonoBehaviour, IAdverListener {
		public string uuid { get; set; }

		// 此接口已经弃用...
		[Obsolete("This function is obsolete...")]
		public System.Action closeCallback = null;

		private static bool hasEncourage() {
			return NativeBridge.Instance.adverStrategy > 0;
		}

		// 抽中奖励的顺序 2个种类...
		private int[][] rewardOrder = null;

		// 奖品列表，前8个是道具，后面是钻石和空...
		private readonly int[] rewardList = {1, 1, 1, 1, 1, 1, 1, 1, 300, 500, 0};

		public const string key_Lottery = "key_NewLotteryTime";

		// 抽奖时间间隔...
		public const int _CdTicks = 1800000000;

		// 鼓励次数 当前逻辑下设为2147483647
		private const int i_EncourageTimes = int.MaxValue;

		[SerializeField]
		private Transform[] circles;

		[SerializeField]
		private Button btnReturn;
		[SerializeField]
		private Button btnLottery;
		[SerializeField]
		private Button btnRewardLottery;

		private int currentType;

		// 随机数生成器...
		private System.Random random = null;

		utils.AudioClient audioClient = null;

		private NativeBridge adManager;

		private LotteryUI() {
			random = new System.Random(DateTime.UtcNow.Second);

			// Each row maps a landed slot 0-7 on that wheel to an index into rewardList. Row 0
			// holds only props and the 300 diamonds; row 1 also holds 500 diamonds (index 9) and
			// the empty prize (index 10).
			rewardOrder = new int[2][];
			// 普通抽奖顺序...
			int[] item0 = {0, 5, 1, 6, 8, 2, 3, 4};
			// 升级抽奖顺序...
			int[] item1 = {10, 2, 0, 4, 8, 3, 1, 9};

			rewardOrder[0] = item0;
			rewardOrder[1] = item1;

			uuid = Guid.NewGuid().ToString("N");
		}

		private void Awake() {
			btnLottery.onClick.AddListener(onLotteryClick);
			btnReturn.onClick.AddListener(onClose);
			btnRewardLottery.onClick.AddListener(onEncourageClick);

			adManager = NativeBridge.Instance;

			GameObject robj = GameObject.FindGameObjectWithTag("uiAudio");
			if(null != robj) {
				this.audioClient = robj.GetComponent<utils.AudioClient>();
			}
		}

		private void OnEnable() {
			NativeBridge.Instance.loadShiPing();
			updateLotteryUI(true);
			adManager.addListener(this);
		}

		private void OnDisable() {
			adManager.removeListener(this);
		}

		/// <summary>
		/// Climbs from currNode to the nearest ancestor with a Canvas, so currNode must sit under
		/// one. It then reuses that Canvas's child named uiLottery, or instantiates the panel
		/// prefab there under that name so later calls find it.
		/// </summary>
		public static LotteryUI getLottery(Transform currNode) {
			Transform parent = currNode;
			while(null == parent.GetComponent<Canvas>()) {
				parent = parent.parent;
			}

			Transform obj = parent.Find("uiLottery");
			if (null == obj) {
				var ui = Resources.Load<GameObject>("Prefabs/panel_lottery");
				obj = Instantiate(ui, parent).transform;
				obj.name = "uiLottery";
			}

			return obj.GetComponent<LotteryUI>();
		}

		/// <summary>
		/// Recomputes button states from the stored record. Only with a_NeedUpdateCircle does it
		/// also pick the wheel and reset the rotations; callers pass false after a spin so the
		/// wheel stays where it landed.
		/// </summary>
		private void updateLotteryUI(bool a_NeedUpdateCircle) {
			string lotteryInfo = PlayerPrefs.GetString(key_Lottery, string.Empty);

			LotteryInfo info;
			// A missing record is created with ticks 0, so the cooldown counts as elapsed and the
			// first spin is available at once.
			if (lotteryInfo.Length == 0) {
				info.ticks = 0;
				info.i_Type = 0;
				info.enc_Times = 0;
				info.use_Times = 0;
				PlayerPrefs.SetString(key_Lottery, JsonUtility.ToJson(info));
			}
			else {
				info = JsonUtility.FromJson<LotteryInfo>(lotteryInfo);
			}

			long currTicks = DateTime.UtcNow.Ticks;
			// _CdTicks is 1,800,000,000 ticks of 100 ns each, which is 180 seconds. The spin
			// unlocks once more than three minutes have passed since the stored ticks.
			bool hasTimeDt = currTicks - info.ticks > _CdTicks;
			// A watched video (enc_Times 1) unlocks one spin during the cooldown.
			btnLottery.interactable = hasTimeDt || info.enc_Times > 0;

			// The reward spin is offered only while the wheel is on cooldown and no ad reward
			// is waiting in the current record.
			bool hasEnc = hasEncourage() && info.enc_Times == 0 && !hasTimeDt;
			btnRewardLottery.gameObject.SetActive(hasEnc);

			if (!a_NeedUpdateCircle) {
				return;
			}

			// 沿用记录中的轮盘类型 否则随机选择...
			if (info.use_Times > 0) {
				currentType = info.i_Type;
			}
			else {
				// With no stored use count, each full refresh picks wheel 0 or 1 at about even
				// odds; only the wheel at index currentType is shown.
				currentType = random.NextDouble() > 0.5 ? 1 : 0;
			}

			for (int i = 0; i < circles.Length; i++) {
				circles[i].gameObject.SetActive(i == currentType);
				circles[i].rotation = Quaternion.identity;
			}
		}

		public void showLottery() {
			gameObject.SetActive(true);
			transform.SetAsLastSibling();
		}

		private void onEncourageClick() {
			// 看视频解锁
			AdReward reward = new AdReward(uuid, 
			0, 0, 0, 
			"已成功领取抽奖机会", "未完整观看视频广告无法领取奖励");
			adManager.showVideoAd(reward);
		}

		/// <summary>
		/// The record is written before the animation starts: the new ticks restart the cooldown,
		/// and enc_Times 0 uses up any ad unlock.
		/// </summary>
		private void onLotteryClick() {
			double randVal = random.NextDouble();
			// Each of the 8 slots spans 0.125 of the range. For example, 0.3 / 0.125 = 2.4 gives
			// slot 2, and the clamp keeps the result at most 7.
			int result = (int)(randVal/0.125);
			if(result > 7) {
				result = 7;
			}

			LotteryInfo info;
			info.ticks = DateTime.UtcNow.Ticks;
			info.use_Times = 0;
			info.enc_Times = 0;
			info.i_Type = currentType;

			PlayerPrefs.SetString(key_Lottery, JsonUtility.ToJson(info));

			var lotterys = GameObject.FindGameObjectsWithTag("LotteryButton");
			foreach (var lottery in lotterys)
			{
				var btn = lottery.GetComponent<LotteryHandler>();
				btn.updateVisible();
			}

			var ranVal = random.Next(4, 7);
			// The angle stops the wheel with the centre of the chosen eighth at the starting
			// reference, after 4 to 6 extra turns from Next(4, 7). For slot 2 with 5 turns: (1 -
			// 0.3125) * 360 + 1800 = 2047.5 degrees.
			StartCoroutine(circleRotation((1f - (0.0625f + result/8f)) * 360 + ranVal * 360, result));
		}

		private System.Collections.IEnumerator circleRotation(float angles, int result) {
			btnReturn.interactable = false;
			btnLottery.interactable = false;

			// 匀速会卡顿 动态加速度旋转
			float currAngles = 0;
			float currSpeed = 720;
			// Each frame advances speed * 0.04 degrees, whatever the frame time. The speed falls
			// linearly from 720 toward 30: halfway through it is 375, a 15-degree step. The last
			// step can overshoot by one step.
			while(currAngles < angles) {
				currAngles += currSpeed * 0.04f;
				currSpeed = 30 + (angles-currAngles)/angles * (720-30);
				this.circles[currentType].localEulerAngles = new Vector3(0, 0, -currAngles);
				yield return null;
			}

			yield return null;

			// Prize indices 0-7 are props and the last entry is nothing; any other index is
			// diamonds.
			int index = rewardOrder[currentType][result];
			int propCnt = rewardList[index];
			string prompt = string.Empty;
			if(0 <= index && index < 8) {
				prompt = string.Format("恭喜你获得{0}道具{1}个！！！",
					XMLConfigure.getInstance().getPropByType((PropType)index).name, propCnt);
			}
			else if(index == rewardList.Length - 1) // 最后是谢谢参与
			{
				prompt = "很遗憾，什么都没有抽中...";
			}
			else {
				prompt = "恭喜你获得" + propCnt + "个钻石！！！";
			}

			DialogNormal dialog = DialogNormal.getDialog(transform);
			dialog.showPrompt(prompt, false, "确定", "取消");

			// The prize is granted as soon as the dialog appears, whether or not the player
			// confirms.
			this.getReward(index, propCnt);

			int adStrategy = adManager.adverStrategy;
			if (adStrategy > 0) {
				// 展示插页广告
				adManager.showInsertAd(null);
			}

			btnReturn.interactable = true;
			updateLotteryUI(false);

			yield return null;
		}

		/// <summary>
		/// Index 10 grants nothing, indices 0-7 add count of that prop type, and indices 8 and 9
		/// add count diamonds.
		/// </summary>
		private void getReward(int index, int count) {
			if (index == rewardList.Length - 1) {
				return;
			}

			if (0 <= index && index < 8) {
				Server.getInstance().updateProp((PropType)index, count);
			}
			else {
				Server.getInstance().updateDiamond(count);
			}
		}

		private void onClose() {
			this.gameObject.SetActive(false);
		}

		public void onAdverResult(AdCallbackType a_Result, AdReward a_Reward) {
			switch (a_Result) {
			case AdCallbackType.ACT_NotFinished:
			case AdCallbackType.AT_NotCompleted: {
				break;
			}
			case AdCallbackType.ACT_NoAdvert: {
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
				LotteryInfo info;
				info.ticks = DateTime.UtcNow.Ticks;
				info.enc_Times = 0;
				info.i_Type = 0;

				// A stored record overrides the defaults above, so its ticks and wheel type
				// survive; enc_Times 1 is then set below.
				string lotteryInfo = PlayerPrefs.GetString(key_Lottery, string.Empty);
				if (lotteryInfo.Length > 0) {
					info = JsonUtility.FromJson<LotteryInfo>(lotteryInfo);
				}

				info.use_Times = 0;
				// Setting enc_Times to 1 hides the reward button and unlocks the spin button; the
				// ticks are not reset, so the cooldown goes on after that spin.
				info.enc_Times = 1;
				PlayerPrefs.SetString(key_Lottery, JsonUtility.ToJson(info));
				break;
			}
			}

			updateLotteryUI(false);
		}
	}
}
