/*
 * Drives the level-select map: it wires ten level buttons under the map's layer_aim node, puts
 * lock prefabs on every level past the furthest one reached, and moves a marker to the chosen
 * level. Awake loads the selected progress from the Server and builds the controls, so the Text
 * fields exist before OnEnable refreshes the diamond and upgrade-point counts. Clicking an already
 * selected level, or the start button, stores that level in GameTmpConfigure. It then preloads
 * resources and loads the game scene named by the level's mapType. changeLayer switches between
 * the map, a shop created on first use and the upgrade panel, and on the map it may show an ad and
 * a guide.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using utils;
using stick.dao;
using guid;
namespace stick.ui
{
    /// <summary>
    /// Added as a Server observer in Awake and removed in OnDestroy; updateMoney is the
    /// IUpdateMoney member that refreshes the diamond and upgrade-point labels.
    /// </summary>
    public class GameMapUI : MonoBehaviour,IUpdateMoney
    {
        /// <summary>
        /// Set once in the constructor to a new Guid in "N" format, so each instance carries its
        /// own id.
        /// </summary>
        public String uuid { get; set; }
        /// <summary>
        /// prefab of shop UI
        /// </summary>
        public GameObject prefabShop;
        /// <summary>
        /// prefab of level lock UI
        /// </summary>
        public GameObject prefabMapLock;
        /// <summary>
        /// transform of map UI
        /// </summary>
        public Transform ui_map;
        /// <summary>
        /// gameObject of upgrade UI
        /// </summary>
        public GameObject ui_upgrade;
        /// <summary>
        /// the shop UI object get from prefab add on map UI
        /// </summary>
        private GameObject ui_shop;
        /// <summary>
        /// Diamond Text
        /// </summary>
        private Text text_diamond;
        /// <summary>
        /// Upgrade Point Text
        /// </summary>
        private Text text_upgrade;
        /// <summary>
        /// Red-Circle indicated upgrade point not zero 
        /// </summary>
        private GameObject _red_circle_upgrade;
        /// <summary>
        /// the level index the role stand on
        /// </summary>
        private int selectedLevel;
        /// <summary>
        /// the max level has ben pass
        /// </summary>
        private int currMaxLevel;
        /// <summary>
        /// levels both past or will be
        /// </summary>
        private Transform[] levels = new Transform[10];
        /// <summary>
        /// flag indicated level position
        /// </summary>
        private Transform _ani_selected;
        /// <summary>
        /// current game progress id
        /// </summary>
        private int currProgressId;
        /// <summary>
        /// information of the progress
        /// </summary>
        private game_progress _progress;

        /// <summary>
        /// Taken from the object tagged uiAudio; it stays null when no object carries that tag.
        /// </summary>
        private AudioClient _audioClient;

        private GameMapUI()
        {
            this.uuid = Guid.NewGuid().ToString("N");
        }

        private void Awake()
        {
            // Unity calls Awake before OnEnable, so initMapUI has to run here for updateMoney to
            // find its Text fields.
            Server.getInstance().addObserver(this);
            //initial audio engine
            GameObject go = GameObject.FindGameObjectWithTag("uiAudio");
            if (null != go) _audioClient = go.GetComponent<AudioClient>();
            //initial data of progress
            this.currProgressId = GameTmpConfigure.getInstance().getSelectedProgress();
            _progress = Server.getInstance().getGameProgress(this.currProgressId);
            // Capped at 9, the last index of levels: a progress with currLevel 12 gives 9, and one
            // with currLevel 3 gives 3. The marker starts on that level.
            this.currMaxLevel = Math.Min(this._progress.currLevel,9);
            this.selectedLevel = this.currMaxLevel;
            //initial control
            this.initMapUI();

        }

        private void Start()
        {
            //播放背景音乐
            AudioManager.Instance.playBackGroundMusic(AudioManager.BGM.Normal);
            // Showing the map layer also runs its ad and guide checks.
            this.changeLayer(LayerType.Map);
            //lanuch animation of first
            if (PlayerPrefs.GetInt("FirstEnterMap", -1) == -1)
            {
                PlayerPrefs.SetInt("FirstEnterMap", 0);
                AnimeComponent.showAnime(this.transform, 0, null);
            }
        }

        /// <summary>
        /// On Enable Map UI, adjust  label display
        /// </summary>
        private void OnEnable()
        {
            this.updateMoney();
        }

        /// <summary>
        /// Expects ui_map to hold layer_aim with btn_0 to btn_9 and ani_node, and layer_ui with the
        /// start, shop, return and upgrade buttons plus img_diamond and img_upgrade texts.
        /// </summary>
        private void initMapUI()
        {
            Transform layer_aim =this.ui_map.Find("layer_aim");

            for (int i=0;i< levels.Length; i++)
            {
                levels[i]= layer_aim.Find("btn_"+i);
                // Each listener captures its own copy of i. Capturing the loop variable itself
                // would hand every button its final value, 10.
                int idx = i;
                levels[i].GetComponent<Button>().onClick.AddListener(()=> {
                    onLevelBtnClick(idx);
                });
            }
            this._ani_selected = layer_aim.Find("ani_node");
            // Placing the marker needs levels and _ani_selected filled first, which is why it
            // comes after the loop.
            this.selectLevel(this.selectedLevel);
            this.addLock();

            Transform layer_ui = this.ui_map.Find("layer_ui");
            layer_ui.Find("btn_start").GetComponent<Button>().onClick.AddListener(()=> {
                this.onGameCtrlClick("start");
            });
            layer_ui.Find("btn_shop").GetComponent<Button>().onClick.AddListener(() => {
                this.onGameCtrlClick("shop");
            });
            layer_ui.Find("btn_return").GetComponent<Button>().onClick.AddListener(() => {
                this.onGameCtrlClick("return");
            });

            Transform btn_upgrade = layer_ui.Find("btn_upgrade");
            btn_upgrade.GetComponent<Button>().onClick.AddListener(() => {
                this.onGameCtrlClick("upgrade");
            });
            this._red_circle_upgrade = btn_upgrade.Find("red_circle").gameObject;
            //info Bar
            this.text_diamond = layer_ui.Find("img_diamond").Find("text").GetComponent<Text>();
            this.text_upgrade= layer_ui.Find("img_upgrade").Find("text").GetComponent<Text>();
        }
        
        /// <summary>
        /// Locks every button after currMaxLevel. With currMaxLevel 3, i runs from 3 to 8 and btn_4
        /// to btn_9 get six locks; with currMaxLevel 9 none are added.
        /// </summary>
        private void addLock()
        {
            for(int i=this.currMaxLevel;i< 9; i++)
            {
                GameObject go = GameObject.Instantiate(this.prefabMapLock, this.levels[i + 1]);
                RectTransform lockTF = this.levels[i + 1].GetComponent<RectTransform>();
                Rect rectLockUi = lockTF.rect;
                Vector2 pivotLockUi = lockTF.pivot;
                // Offsets from the button's pivot to the centre of its rect. With pivot (0, 0) and
                // width 100 the lock sits 50 units right of the button position; with pivot (0.5,
                // 0.5) it sits exactly on it.
                go.transform.position = new Vector3(
                    lockTF.transform.position.x + (0.5f - pivotLockUi.x) * rectLockUi.width,
                    lockTF.transform.position.y + (0.5f - pivotLockUi.y) * rectLockUi.height,
                    0);
            }
        }

        private void selectLevel(int index)
        {
            // Indexes above currMaxLevel are ignored, so a locked button never moves the marker or
            // becomes selectedLevel.
            if (index > this.currMaxLevel) return;
            this.selectedLevel = index;
            this._ani_selected.position = this.levels[index].position;
        }

        /// <summary>
        /// LevelButton's callback action 
        /// </summary>
        /// <param name="level">The seleced level</param>
        private void onLevelBtnClick(int level)
        {
            this._audioClient.playEffect("musics/effect_map_click");
            // The first click on a level only selects it, and a second click on the same level
            // starts it. A locked level plays the sound and does nothing else.
            if (level == this.selectedLevel)
                this.enterGame();
            else
                this.selectLevel(level);
        }

        /// <summary>
        /// Control Button's callAction
        /// </summary>
        /// <param name="type">control btn type</param>
        private void onGameCtrlClick(string type)
        {
            this._audioClient.playEffect("musics/effect_btn_click");
            // The type strings come from the lambdas in initMapUI; any other string reaches the
            // error log.
            if (type.Equals("start"))
            {
                this.enterGame();
            }
            else if (type.Equals("shop"))
            {
                this.changeLayer(LayerType.Shop);
            }
            else if (type.Equals("upgrade"))
            {
                this.changeLayer(LayerType.Upgrade);
            }
            else if (type.Equals("return"))
            {
                // MainScene lacks "GameScene_", so changeScene loads it synchronously.
                this.changeScene("MainScene");
            }
            else
            {
                Debug.LogError("onGameCtrlClick(), error!!!");
            }
        }

        /// <summary>
        /// Enter game
        /// </summary>
        private void enterGame()
        {
            // The local selection becomes a global id through Server.getLevelId, and that id's
            // mapType picks the scene; mapType 2 gives "GameScene_2".
            GameTmpConfigure.getInstance().setCurrLevelInfo(0, selectedLevel);
            int globalLevelId = Server.getInstance().getLevelId(this.selectedLevel, 0);
            GameTmpConfigure.getInstance().setCurrentLevel(globalLevelId);
            int nextScene = XMLConfigure.getInstance().getLevelConfigureById(globalLevelId).mapType;
            this.changeScene("GameScene_" + nextScene);
        }


        /// <summary>
        /// Change to Unity Engine Scene
        /// </summary>
        /// <param name="name">scene's name</param>
        private void changeScene(string name)
        {
            // Names containing "GameScene_" go through delay_load_scene so resources are requested
            // first; any other name loads at once.
            if (name.IndexOf("GameScene_") < 0)
                UnityEngine.SceneManagement.SceneManager.LoadScene(name);
            else
                StartCoroutine(this.delay_load_scene(name));
        }
        /// <summary>
        /// Each step waits for the previous one: first the Textures request, then Prefabs, then the
        /// asynchronous scene load.
        /// </summary>
        private IEnumerator delay_load_scene(string name)
        {
            ResourceRequest request1 = Resources.LoadAsync("Textures");
            yield return request1;
            ResourceRequest request2 = Resources.LoadAsync("Prefabs");
            yield return request2;
            AsyncOperation async= UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name);
            yield return async;
        }

        public enum LayerType
        {
            Map,
            Upgrade,
            Shop
        }
        /// <summary>
        /// Change GameMap layer
        /// </summary>
        /// <param name="type">layer type</param>
        public void changeLayer(LayerType type)
        {
            // Returning to the map hides both other panels before the ad check. At most one guide
            // is shown, and the upgrade guide is checked first, so the shop guide appears only
            // once the upgrade guide is no longer needed.
            if (type==LayerType.Map)
            {
                if (this.ui_upgrade) this.ui_upgrade.SetActive(false);
                if (this.ui_shop) this.ui_shop.SetActive(false);
                this.ui_map.gameObject.SetActive(true);

                if(AdverStrategy.Instance.canShowAdver(EventSource.ESMapUI))
                {
                    NativeBridge.Instance.showInsertAd();
                }

                if(GuidStrategy.Instance.needMapGuid(ESMap.OpenUpgrade))
                {
                    // The first callback marks this guide step complete, and the second skips the
                    // map guide.
                    GuidComponent.showGuid(ui_map.Find("layer_ui").Find("btn_upgrade") as RectTransform , "点击进入角色升级界面" , 
                        ()=>{
                            GuidStrategy.Instance.completeMapGuid(ESMap.OpenUpgrade);
                        } ,()=>{
                            GuidStrategy.Instance.skipMapGuid();
                        } 
                    );
                }
                else if(GuidStrategy.Instance.needMapGuid(ESMap.OpenShop))
                {
                    GuidComponent.showGuid(ui_map.Find("layer_ui").Find("btn_shop") as RectTransform , "点击进入商城界面" , 
                        ()=>{
                            GuidStrategy.Instance.completeMapGuid(ESMap.OpenShop);
                        } ,()=>{
                            GuidStrategy.Instance.skipMapGuid();
                        } 
                    );
                }
            }
            else if(type==LayerType.Shop && null != this.prefabShop)
            {
                if (this.ui_upgrade) this.ui_upgrade.SetActive(false);
                // Instantiated under ui_map on the first request and reused after that. The map
                // stays active, so the shop shows inside it.
                if (null == this.ui_shop)
                {
                    this.ui_shop = GameObject.Instantiate(this.prefabShop, this.ui_map);
                    
                }
                this.ui_shop.SetActive(true);
            }
            else if(type==LayerType.Upgrade)
            {
                if (this.ui_shop) this.ui_shop.SetActive(false);
                // Unlike the shop, the upgrade panel replaces the map entirely.
                this.ui_map.gameObject.SetActive(false);
                this.ui_upgrade.SetActive(true);
                if(AdverStrategy.Instance.canShowAdver(EventSource.ESEquipmentUI))
                {
                    NativeBridge.Instance.showInsertAd();
                }
            }
            else
            {
                // Also reached for Shop when prefabShop is null.
                Debug.LogError("GameMapUI::changeLayer() Unknow Layer or prefab is null.");
            }
        }
        
        void OnDestroy()
        {
            // Pairs with the addObserver call in Awake.
            Server.getInstance().removeObserver(this);
        }

        /// <summary>
        /// Reads the diamond count and the current progress's upgrade points from the Server on
        /// every call. It looks up the selected progress again instead of using the _progress
        /// loaded in Awake. The red circle shows only while upgradePoint is above zero.
        /// </summary>
        public void updateMoney()
        {
            this.text_diamond.text = Server.getInstance().getDiamond().ToString();
            int currProgressId = GameTmpConfigure.getInstance().getSelectedProgress();

            int upgradePoint = Server.getInstance().getGameProgress(currProgressId).upgradePoint;
            this.text_upgrade.text = upgradePoint.ToString();
            this._red_circle_upgrade.SetActive(upgradePoint > 0);
        }
        
        
        void OnApplicationPause(bool a_IsPause)
		{
			// Only a resume (a_IsPause false) counts, and Invoke delays the foreground ad check by
			// 0.5 seconds.
			if(!a_IsPause)
			{
                Invoke("enterForeground", 0.5f);
			}
		}

        void enterForeground()
        {
            if(AdverStrategy.Instance.canShowAdver(EventSource.ESEnterForground))
            {
                NativeBridge.Instance.showInsertAd();
            }
        }

    }
}
