/*
 * Drives the game's main menu, which has a main panel, a select panel and a progress panel, and
 * shows one of them at a time through selectedUI. Start looks up the audio client, then wires the
 * buttons of each panel before it reads the sign state and sets up the optional buttons and the
 * logo. The progress panel is built once, from the saved progress records that Server returns; its
 * buttons create, continue or delete records and then load the map scene. Interstitial ads are
 * requested through NativeBridge at several points, each one gated by AdverStrategy.canShowAdver
 * with its own event source. A few actions call methods on the current Android activity directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using stick.dao;

namespace stick.ui
{
	public class GameMainUI : MonoBehaviour
	{
		[SerializeField]
		GameObject			_prefab_ui_shop;

		public GameObject	panel_main;
		public GameObject	panel_select;
		public GameObject 	panel_progress;

		private Transform	dialog_help;
		private GameObject	panel_sign;


		// progress panel
		public GameObject	prefabItemGame;
		private List<GameObject>	game_items;

		/// <summary>
		/// Update adds the frame time to this value every frame.
		/// </summary>
		private float		_elapseVisibleTime = 100f;

		/// <summary>
		/// Selects which of the three panels selectedUI shows. Main, Select and Progress map to
		/// panel_main, panel_select and panel_progress.
		/// </summary>
		private enum LayerType
		{
			Main = 0,
			Select,
			Progress
		}

		private enum NextScene
		{
			MapScene = 0,
			UnLimitScene
		}

		private utils.AudioClient	 _audioClient;

		private Toggle				_toggleMusic;
		private Toggle				_toggleEffect;

		private EffectBlink signBlink;

		private SignUI su;

		public Button sign;

		private void Awake()
		{
			// The result is discarded. The call only reads Instance, so whatever that getter does
			// runs in Awake, before Start or any ad check.
			AdverStrategy.Instance.ToString();
		}

		// Use this for initialization
		void Start ()
		{
			// The audio client is found by tag and stays unset when no object carries the
			// "uiAudio" tag. The click handlers below call it without checking.
			var go = GameObject.FindGameObjectWithTag("uiAudio");
			if(null == go)
			{
			}
			else
			{
				_audioClient = go.GetComponent<utils.AudioClient>();
			}
			// The list is created after the tag lookup and before the three init methods run.
			game_items = new List<GameObject>();

			initLoginUI();
			initSelectUI();
			initGameProgressUI();

			dialog_help 	= this.transform.Find("dialog_help");
			panel_sign 		= this.transform.Find("panel_sign").gameObject;

			utils.AudioManager.Instance.playBackGroundMusic(utils.AudioManager.BGM.Normal);

			signBlink = GameObject.Find("btn_1_Image").GetComponent<EffectBlink>();
			su = panel_sign.GetComponent<SignUI>();
			// The sign panel is switched on first, and then kept or hidden depending on
			// getCanSign. The blink effect on btn_1_Image follows the same answer, resuming when
			// signing is possible and pausing otherwise.
			panel_sign.SetActive(true);
			if(su.getCanSign()){
				panel_sign.SetActive(true);
				signBlink.resumeAction();
			}else{
				panel_sign.SetActive(false);
				signBlink.pauseAction();
			}

			NativeBridge.Instance.loadShiPing();

			if(hasMore())
			{
				morebt.SetActive(true);
			}
			else
			{
				morebt.SetActive(false);
			}
			if(hasYszc())
			{
				yszcbt.SetActive(true);
			}
			else
			{
				yszcbt.SetActive(false);
			}
			// Only the logo whose index equals the static gameid is shown. For example, with three
			// logos and gameid 2, logo[2] is active and logo[0] and logo[1] are hidden.
			for (int i = 0; i < logo.Length; i++)
			{
				if(getGameId() == i)
				{
					logo[i].SetActive(true);	
				}
				else
				{
					logo[i].SetActive(false);
				}
			}
		}
		
		[Obsolete("In release version, don't call it...")]
		void completeAllLevel()
		{
			// Calls completeLevel with 10 for every saved progress. A run whose currLevel reaches
			// 10 is later shown as finished, because initGameProgressUI tests currLevel + 1 > 10.
			var gps = Server.getInstance().getAllGameProgress();
			foreach(var gp in gps)
			{
				Server.getInstance().completeLevel(gp.id , 10);
			}
		}

		void Update ()
		{
			// Escape steps back one level. From the progress or select panel it returns to the
			// main panel, and from the main panel it quits through exitGame.
			if(Input.GetKeyUp(KeyCode.Escape)) 
			{
				if(panel_progress.activeSelf || panel_select.activeSelf)
				{
					selectedUI(LayerType.Main);
				}
				else
				{
					exitGame();
				}
			}

			_elapseVisibleTime += Time.deltaTime;


			// Once signing is no longer possible, the blink is paused while the sign panel stays
			// open. The panel itself is not hidden here.
			if(panel_sign.activeSelf){
				if(!su.getCanSign()){
					signBlink.pauseAction();
				}
			}
		}

		public void exitGame()
		{
			// The ad request comes before the native exit call, and only when the strategy allows
			// it for the exit event.
			if(AdverStrategy.Instance.canShowAdver(EventSource.ESGameExit))
			{
				NativeBridge.Instance.showInsertAd(null);
			}
			NativeBridge.Instance.exitGame();
		}

		public bool hasMore()
		{
			return haveMore;
		}

		public int getGameId()
		{
			return gameid;
		}

		public void more()
		{
			print("==more==");
			// Reaches the current Android activity through UnityPlayer.currentActivity and calls
			// its Java method "more". The using blocks release both Java references once the call
			// returns.
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using(AndroidJavaObject Activity = up.GetStatic<AndroidJavaObject>("currentActivity")){
					Activity.Call("more");
				}
			}
		}

		public bool hasYszc()
		{
			// The result starts as true and is replaced by whatever the activity's boolean
			// "hasYszc" method returns.
			bool result = true;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using(AndroidJavaObject Activity = up.GetStatic<AndroidJavaObject>("currentActivity")){
					result = Activity.Call<bool>("hasYszc");
				}
			}
			return result;
		}
		public void yszc()
		{
			print("==more==");
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using(AndroidJavaObject Activity = up.GetStatic<AndroidJavaObject>("currentActivity")){
					Activity.Call("yszc");
				}
			}
		}

		void OnEnable(){
			// Unity calls OnEnable before Start, so this ad check runs before the panels are
			// wired.
			if(AdverStrategy.Instance.canShowAdver(EventSource.ESMainUI))
			{
				NativeBridge.Instance.showInsertAd(null);
			}
		}

		/// <summary>
		/// gameid and haveMore are static, so they are shared by every instance and keep their
		/// values across scene loads. haveMore starts false and is only read here, by hasMore.
		/// </summary>
		public static int gameid = 2;
		public GameObject  morebt;
		public GameObject  yszcbt;
		public GameObject [] logo;

		public static bool haveMore;
		public void on_dialog_close_Callback(EDialogEvent type)
		{
			// Only a Cancel answer quits the application. Any other answer leaves the menu open.
			if(type == EDialogEvent.Cancel)
			{
				Application.Quit();
			}
		}


		void initLoginUI()
		{
			var btnStart		= panel_main.transform.Find("btnStart").GetComponent<Button>();
			btnStart.onClick.AddListener(delegate(){
				selectedUI(LayerType.Progress);
			});

			var panelSubMenu	= panel_main.transform.Find("panel_sub_menu").GetComponent<RectTransform>();
			for(int i = 0; i < 3; ++i)
			{
				// The loop index is copied on each pass. A C# for-loop variable is a single shared
				// variable, so capturing i directly would give 3 to every button instead of 0, 1
				// and 2.
				var type = i;
				var button = panelSubMenu.Find("btn_" + i).GetComponent<Button>();
				button.onClick.AddListener(delegate(){
					onSubMenuClick(type);
				});
			}

			showSubMenu(true, true, true, true);

			_toggleEffect = panel_main.transform.Find("toggle_effect").GetComponent<Toggle>();
			_toggleMusic = panel_main.transform.Find("toggle_music").GetComponent<Toggle>();
			// Both toggles pass a fixed string, and onToggleSelected uses that string to choose
			// which volume to change. The bool argument is ignored.
			_toggleEffect.onValueChanged.AddListener(delegate(bool state){
				onToggleSelected("effect");
			});
			_toggleMusic.onValueChanged.AddListener(delegate(bool state){
				onToggleSelected("music");
			});

			// The listeners are already attached, so a change to isOn here fires onToggleSelected.
			// That rewrites the volume as either 0 or defaultVolume. The music toggle is inverted:
			// on means the music is muted.
			_toggleEffect.isOn = utils.AudioManager.Instance.EffectVolume > 0f;
			_toggleMusic.isOn = utils.AudioManager.Instance.MusicVolume <= 0f;
		}

		void onToggleSelected(string type)
		{
			var ins = utils.AudioManager.Instance;
			if(type == "music")
			{
				// Music toggle on gives volume 0. The effect toggle works the other way round: on
				// gives defaultVolume.
				ins.MusicVolume = _toggleMusic.isOn? 0f : utils.AudioManager.defaultVolume;
			}
			else
			{
				ins.EffectVolume = _toggleEffect.isOn? utils.AudioManager.defaultVolume : 0f;
			}
		}

		void initSelectUI()
		{
			var btnReturn = panel_select.transform.Find("btn_return").GetComponent<Button>();
			btnReturn.onClick.AddListener(delegate(){
				selectedUI(LayerType.Main);
			});

			var item0 = panel_select.transform.Find("item0").GetComponent<Button>();
			var item1 = panel_select.transform.Find("item1").GetComponent<Button>();
			item0.onClick.AddListener(delegate(){
				selectedUI(LayerType.Progress);
			});

			item1.onClick.AddListener(delegate(){
				changeScene(NextScene.UnLimitScene);
			});
		}

		private string secondsToTime(int seconds)
		{
			// The seconds are dropped, and the hours are only padded to at least two digits. For
			// example, 3725 gives hour 1 and min 2, which formats as "01:02".
			int hour = seconds / 3600;
			int min = (seconds%3600)/60;
			return String.Format("{0:00}:{1:00}", hour, min);
		}
		void initGameProgressUI()
		{
			var progresses = Server.getInstance().getAllGameProgress();
			// The count is taken once here. The return button below still uses this count even
			// after a record is deleted.
			var progress_count = progresses.Count;

			var panel_create	= panel_progress.transform.Find("panel_create");
			var panel_items		= panel_progress.transform.Find("panel_items");

			var btn_main = panel_items.Find("btn_main").GetComponent<Button>();
			btn_main.onClick.AddListener(delegate(){
				selectedUI(LayerType.Main);
				NativeBridge.Instance.loadShiPing();
			});

			var btnReturn = panel_create.Find("btn_return").GetComponent<Button>();
			btnReturn.onClick.AddListener(delegate(){
				// With no saved records there is no list to go back to, so return leads to the
				// main panel. Otherwise it switches from the create panel back to the list.
				if(progress_count == 0)
				{
					selectedUI(LayerType.Main);
				}
				else
				{
					_audioClient.playEffect("musics/effect_btn_click");
					panel_create.gameObject.SetActive(false);
					panel_items.gameObject.SetActive(true);
				}
			});


			//-------------- panel_create ---------------------
			for(int i = 0; i < 3; ++i)
			{
				var button = panel_create.Find("btn_" + i).GetComponent<Button>();
				// Each difficulty button captures its own copy of the index. The index becomes the
				// difficulty of the new record, which starts at level 0 and is selected before the
				// map scene loads.
				var difficult = i;

				button.onClick.AddListener(delegate(){
					var progress_id = Server.getInstance().addGameProgress(0, difficult);
					GameTmpConfigure.getInstance().setSelectedProgress(progress_id);
					changeScene(NextScene.MapScene);
				});
			}

			//-------------- panel_items ---------------------
			if(progress_count == 0)
			{
				panel_create.gameObject.SetActive(true);
				panel_items.gameObject.SetActive(false);
			}
			else if(progress_count <= 3 )
			{
				panel_create.gameObject.SetActive(false);
				panel_items.gameObject.SetActive(true);
	
				
				// A free new-game slot is added only while fewer than 3 records exist. With 1
				// record there are 2 slots at -360 and 360. With 2 or 3 records there are 3 slots
				// at -512, 0 and 512.
				int item_count		= progress_count == 3 ? 3 : progress_count + 1;
				// The value is used as the horizontal start of the row, and x_next is the step
				// between slots. Three slots sit at -512, 0 and 512; two sit at -360 and 360.
				var x				= item_count == 3 ? -512 : -360;
				var x_next			= item_count == 3 ? 512 : 720;


				for(int i = 0; i < item_count; ++i)
				{
					var item 			= GameObject.Instantiate(prefabItemGame, panel_items);
					item.GetComponent<RectTransform>().anchoredPosition = new Vector2(x + x_next * i, 0);

					var panel_flag 		= item.transform.Find("panel_flag");
					var panel_delete 	= item.transform.Find("panel_delete");
					var text_status 	= item.transform.Find("text_status").GetComponent<Text>();
					var text_content	= item.transform.Find("text_content").GetComponent<Text>();
					var img_time		= item.transform.Find("img_time");
					var text_time		= img_time.Find("text_time").GetComponent<Text>();

					// The slot whose index equals the record count is the trailing new-game slot.
					// All slots before it map one-to-one onto the records.
					if(progress_count == i)
					{	// 新游戏
						// flag_3 is the only flag shown for a slot without a record.
						for(int j = 0; j < 4; ++j)
						{
							panel_flag.Find("flag_" + j).gameObject.SetActive(j == 3);
						}

						img_time.gameObject.SetActive(false);
						panel_delete.gameObject.SetActive(false);
						text_status.gameObject.SetActive(false);

						text_content.gameObject.SetActive(true);
						text_content.text = "新游戏";
						// The content text is moved down 100 units because the status line is
						// hidden in this layout.
						text_content.transform.localPosition = new Vector3(text_content.transform.localPosition.x, text_content.transform.localPosition.y - 100, text_content.transform.localPosition.z);
						item.GetComponent<Button>().onClick.AddListener(delegate(){
							_audioClient.playEffect("musics/effect_btn_click");
							panel_create.gameObject.SetActive(true);
							panel_items.gameObject.SetActive(false);				
						});
					}
					else
					{	// 旧记录
						var curr = progresses[i].currLevel + 1;
						var progress_id = progresses[i].id;

						// This first flag pass is overwritten by the loop below, which shows only
						// the flag matching the record's difficulty. Difficulties 0, 1 and 2 light
						// flag_0, flag_1 and flag_2.
						for(int j = 0; j < 4; ++j)
						{
							panel_flag.Find("flag_" + j).gameObject.SetActive(j == 3);
						}

						// Difficulty 0 and 1 each get their own label. Any other value falls into
						// the last branch.
						if(progresses[i].difficult == 0)
						{	// 简单
							text_time.text = "简单(" + secondsToTime(progresses[i].time) + ")";
						}
						else if(progresses[i].difficult == 1)
						{
							text_time.text = "困难(" + secondsToTime(progresses[i].time) + ")";
						}
						else
						{	// 地狱
							text_time.text = "地狱(" + secondsToTime(progresses[i].time) + ")";
						}
						for(int j = 0; j < 4; ++j)
						{
							panel_flag.Find("flag_" + j).gameObject.SetActive(progresses[i].difficult == j);
						}

						// A record is shown as finished once currLevel reaches 10, because curr is
						// currLevel + 1. For example, currLevel 9 still shows as level 10 to
						// continue.
						if(curr > 10)
						{
							text_content.text = "游戏已结束";
							text_status.gameObject.SetActive(false);
						}
						else
						{
							text_status.text = "第" + (progresses[i].currLevel + 1) + "关";
							text_content.text = "继续游戏";
						}
						item.GetComponent<Button>().onClick.AddListener(delegate(){
							print("loadscene===000");
							GameTmpConfigure.getInstance().setSelectedProgress(progress_id);
							changeScene(NextScene.MapScene);
							print("loadscene===111");
						});
						panel_delete.gameObject.SetActive(true);

						var btnDelete 	= panel_delete.Find("btn_delete").GetComponent<Button>();
						var btn_ok 		= panel_delete.Find("btn_ok").GetComponent<Button>();
						var btn_cancel	= panel_delete.Find("btn_cancel").GetComponent<Button>();
						var prompt 		= panel_delete.Find("text_prompt");

						// Pressing delete only reveals the confirm and cancel buttons and the
						// prompt. The record is removed only when the confirm button is pressed.
						btnDelete.onClick.AddListener(delegate(){
							_audioClient.playEffect("musics/effect_btn_click");

							btn_cancel.gameObject.SetActive(true);
							btn_ok.gameObject.SetActive(true);
							prompt.gameObject.SetActive(true);
						});

						btn_ok.onClick.AddListener(delegate(){
							_audioClient.playEffect("musics/effect_btn_click");
							// After the record is deleted from Server, the slot is restyled in
							// place as a new-game slot. All its old listeners are removed, so a
							// click opens the create panel instead of loading the deleted record.
							Server.getInstance().deleteGameProgress(progress_id);

							for(int j = 0; j < 4; ++j)
							{
								panel_flag.Find("flag_" + j).gameObject.SetActive(j == 3);
							}

							panel_delete.gameObject.SetActive(false);

							text_status.gameObject.SetActive(false);
							img_time.gameObject.SetActive(false);
							text_content.text = "新游戏";
							text_content.transform.localPosition = new Vector3(text_content.transform.localPosition.x, text_content.transform.localPosition.y - 100, text_content.transform.localPosition.z);
							item.GetComponent<Button>().onClick.RemoveAllListeners();
							item.GetComponent<Button>().onClick.AddListener(delegate(){
								panel_create.gameObject.SetActive(true);
								panel_items.gameObject.SetActive(false);				
							});
						});

						btn_cancel.onClick.AddListener(delegate(){
							_audioClient.playEffect("musics/effect_btn_click");
							btn_cancel.gameObject.SetActive(false);
							btn_ok.gameObject.SetActive(false);
							prompt.gameObject.SetActive(false);
						});
					}
				}

			}
			else
			{
				// More than 3 records are only logged, and both sub-panels are left as they are.
				Debug.LogErrorFormat("GameProgress count: {0} is to large", progress_count);
			}
		}

		void selectedUI(LayerType type)
		{
			// Every panel switch plays the click sound. The main and progress panels each check
			// their own ad event, while the select panel shows no ad.
			_audioClient.playEffect("musics/effect_btn_click");

			if(type == LayerType.Main)
			{
				panel_main.SetActive(true);
				panel_select.SetActive(false);
				panel_progress.SetActive(false);

				if(AdverStrategy.Instance.canShowAdver(EventSource.ESMainUI))
				{
					NativeBridge.Instance.showInsertAd(null);
				}
			}
			else if(type == LayerType.Select)
			{
				panel_main.SetActive(false);
				panel_select.SetActive(true);
				panel_progress.SetActive(false);
			}
			else
			{
				panel_main.SetActive(false);
				panel_select.SetActive(false);
				panel_progress.SetActive(true);

				if(AdverStrategy.Instance.canShowAdver(EventSource.ESProgressUI))
				{
					NativeBridge.Instance.showInsertAd(null);
				}
			}
		}

		  
		void changeScene(NextScene type)
		{
			_audioClient.playEffect("musics/effect_btn_click");

			if(type == NextScene.MapScene)
			{	// 通关模式
				// Map mode loads the scene by name, so "GameMap" must match a scene in the build
				// settings. The unlimited mode only logs a message.
				SceneManager.LoadScene("GameMap");
			}
			else if(type == NextScene.UnLimitScene)
			{
				Debug.Log("无尽模式尚未开启");
			}
			else
			{
				Debug.LogError("Unknow scene");
			}
		}

		//--------------------------------
		// 下面的代码是右侧选项的内容
		// help, sign, shop, diamond
		void showSubMenu(bool showHelp, bool showSign, bool showShop, bool showDiamond)
		{	// 各个特性是否应该开启
		}

		void onSubMenuClick(int type)
		{
			_audioClient.playEffect("musics/effect_btn_click");

			if(type == 0)
			{	// help
				dialog_help.gameObject.SetActive(true);

				if(AdverStrategy.Instance.canShowAdver(EventSource.ESHelpUI))
				{
					NativeBridge.Instance.showInsertAd(null);
				}
			}
			else if(type == 1)
			{	// sign
				panel_sign.SetActive(true);

				if(AdverStrategy.Instance.canShowAdver(EventSource.ESSignUI))
				{
					NativeBridge.Instance.showInsertAd(null);
				}
			}
			else if(type == 2)
			{	// shop
				// The shop is looked up by child name. The first click instantiates the prefab and
				// names it "ui_shop", so later clicks find it and reactivate it rather than
				// creating a second copy.
				var uiShop = transform.Find("ui_shop");
				if(null == uiShop)
				{
					uiShop = Instantiate(_prefab_ui_shop, transform).transform;
					uiShop.name = "ui_shop";
				}
				else
				{
					uiShop.gameObject.SetActive(true);
				}
			}
			else if(type == 3)
			{	// diamond
				Debug.Log("ui: diamond");
			}

		}


		// 游戏进入后台，在返回前台后通知事件
		void OnApplicationPause(bool a_IsPause)
		{
			if(!a_IsPause)
			{
				// Invoke finds the method by its string name, so renaming enterForeground without
				// changing this string would stop the call. The 0.5 second delay runs before the
				// ad check.
				Invoke("enterForeground", 0.5f);
			}
		}

		// 回到前台
		void enterForeground()
		{
			if(AdverStrategy.Instance.canShowAdver(EventSource.ESEnterForground))
			{
				NativeBridge.Instance.showInsertAd(null);
			}

		}
	}
}
