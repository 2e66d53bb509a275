/*
 * Shop panel that sells eight prop types for diamonds through the Server singleton. Awake caches
 * the layout nodes, lays the item nodes out in a 4 by 2 grid, fills them from XMLConfigure and
 * selects item 0. Buying deducts the price, adds one prop and writes the values Server returns
 * into the labels. The panel registers as a Server observer in Awake and unregisters in OnDestroy.
 * OnEnable refreshes the counts, switches to shop music and may show an interstitial, while
 * OnDisable raises ShopClose and restores the music that fits the active scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using stick.dao;
using utils;

namespace stick.ui {
	public class ShopUI : IDialog, IUpdateMoney {
        public string uuid { get; set;}

		[SerializeField]
		private GameObject _prefabPropItem;

		// 被选择的物品特效所在节点父节点...
		private Transform _selEffect;

		// 服务器相关类型...
		private Server _server;

		// 上方金钱附近节点...
		private Transform _top;

		// 右边添加物品按钮相关属性节点...
		private Transform _right;

		// 中间每个私有物品内容节点...
		private Transform _content;

		// 购买和选择以后立即播放的ui音效...
		private AudioClient _audioClient = null;

		// 上方钻石文本内容...
		private Text _textDiamond;
		// 右侧道具名称和介绍内容...
		private Text _textPropName;
		private Text _textPropDesc;

		// 道具节点缓存...
		private Transform[] _btns;

		// 对应道具的物品链接...
		private PropItem[] _propItems;

		// 记录当前选中道具...
		private int _currSelected;

		// 构造函数...
		private ShopUI() {
			uuid = Guid.NewGuid().ToString("N");
		}

		private void Awake() {
			this._server = Server.getInstance();

			GameObject robj = GameObject.FindGameObjectWithTag("uiAudio");
			if(null != robj) {
				this._audioClient = robj.GetComponent<AudioClient>();
			}

			// 缓存一些需要更改属性的Text组件，快速获取文本物体...
			this._top = this.transform.Find("top");
			this._textDiamond = (this._top.Find("img_diamond").Find("text")).GetComponent<Text>();

			this._right = this.transform.Find("right");
			this._textPropName = this._right.Find("prop_name").GetComponent<Text>();
			this._textPropDesc = this._right.Find("prop_desc").GetComponent<Text>();

			// 返回 关闭商店UI... 
			(this._top.Find("btn_return").GetComponent<Button>()).onClick.AddListener(delegate {
				this._audioClient.playEffect("musics/effect_btn_click");
				this.gameObject.SetActive(false);
			});

			// 购买当前选定的道具...
			(this._right.Find("btn_buy").GetComponent<Button>()).onClick.AddListener(onBuyBtnClick);

			this._content = this.transform.Find("content");
			this._selEffect = this._content.Find("effect");

			// 设置道具物品的位置 -- 位置 -- 数量...
			RectTransform rt = (this._content.GetComponent<RectTransform>());

			float width  = rt.rect.width;
			float height = rt.rect.height;

			// 左右上下 固定留白...
			int LEFT_PIXEL = 20;
			int TOP_PIXEL = 20;

			// Gaps between the 4 columns and 2 rows, after 20 px margins; the 280 and 368
			// subtracted here are twice the 140 and 184 centre offsets used below. With a 1200 by
			// 800 content rect, stepX = 880 / 3 ≈ 293.3 and stepY = 392.
			float stepX = (width - 2 * LEFT_PIXEL - 280)/(4-1);
			// 上下留白...
			float stepY = (height - 2 * TOP_PIXEL - 368)/(2 - 1);

			this._btns = new Transform[8];
			this._propItems = new PropItem[8];

			// The loop index is copied into index before the click listener captures it, so each
			// button selects its own item.
			for (int i = 0; i < 8; i++) {
				// 缓存每个道具的服务器属性...
				PropItem item = XMLConfigure.getInstance().getPropByType((PropType)i);
				this._propItems[i] = item;

				// 缓存物品节点...
				Transform node = this._content.Find("item_" + i);
				this._btns[i] = node;

				// 物品节点的位置...
				RectTransform nodert = node.GetComponent<RectTransform>();
				// Item i is placed in column i % 4 and row i / 4. Using the numbers above, item 5
				// lands at x ≈ 160 + 293.3 = 453.3 and y = -204 - 392 = -596.
				nodert.anchoredPosition = new Vector2(LEFT_PIXEL + 140 + stepX * (i%4), -TOP_PIXEL - 184 - stepY * (i/4));

				// 物品的名称赋值...
				(node.Find("text_name").GetComponent<Text>()).text = item.name;

				// 物品的价格赋值...
				(node.Find("text_price").GetComponent<Text>()).text = item.price.ToString();

				// 物品节点中的flag赋值...
				Transform flagNode = node.Find("flag");
				// Only the flag child whose number matches the item's own index is shown.
				for (int j = 0; j < 8; j++) {
					flagNode.Find("flag_" + j).gameObject.SetActive(i == j);
				}

				// 物品节点数量赋值...
				int count = this._server.getPropCount((PropType)i);
				(node.Find("img_number").Find("text").GetComponent<Text>()).text = count.ToString();

				// 物品点击事件...
				int index = i;
				(node.GetComponent<Button>()).onClick.AddListener(delegate {this.selectedPropItem(index);});
			}

			// 默认选择第一个道具模板作为弹出商店所展示的物品...
			this.selectedPropItem(0);

			// This registration lasts until OnDestroy, so the shop stays an observer while it is
			// merely hidden.
			Server.getInstance().addObserver(this);
		}

	    void OnEnable() {
			NativeBridge.Instance.loadShiPing();
			// Counts are refreshed on every show because diamonds and props can change while the
			// shop is hidden.
			this.updateMoney();
			utils.AudioManager.Instance.playBackGroundMusic(AudioManager.BGM.Shop);

			if (AdverStrategy.Instance.canShowAdver(EventSource.ESShopUI))
			{
				NativeBridge.Instance.showInsertAd(null);
			}

		}

		private void OnDisable() {
			// ShopClose is raised on every disable, including when the return button hides the
			// panel.
			closeDialog();

            string sceneName = SceneManager.GetActiveScene().name;
            // A scene whose name contains GameScene_ gets the game music back; any other scene
            // gets the normal music.
            if (sceneName.IndexOf("GameScene_") == (-1)) {
                utils.AudioManager.Instance.playBackGroundMusic(AudioManager.BGM.Normal);
            }
            else {
                utils.AudioManager.Instance.playBackGroundMusic(AudioManager.BGM.Game);
            }
		}
	
		// 选择一个道具...
	    private void selectedPropItem(int index) {
			this._audioClient.playEffect("musics/effect_btn_click");

	        this._currSelected = index;

	        this._textPropName.text = this._propItems[this._currSelected].name;
	        this._textPropDesc.text = this._propItems[this._currSelected].desc;

			// The selection effect moves under the chosen item at local (0, 20). It becomes the
			// first sibling so it draws behind that item's other children.
			this._selEffect.SetParent(this._btns[index]);
			this._selEffect.localPosition = new Vector2(0, 20);
			this._selEffect.SetAsFirstSibling();
	    }

		// 购买一个道具...
	    private void onBuyBtnClick() {
			// Each purchase adds exactly one unit.
			this._audioClient.playEffect("musics/effect_btn_click");

	        int price = this._propItems[this._currSelected].price;

	        // 当前的钻石数量比该道具的价格要高...
	        if (this._server.getDiamond() >= price) {
				// 扣除购买费用...
	            int value = this._server.updateDiamond(-price);
	            this._textDiamond.text = value.ToString();

				// 添加一个道具...
	            value = this._server.updateProp((PropType)this._currSelected, 1);

				// 上方物品节点更新数量...
				((this._btns[this._currSelected].Find("img_number")).Find("text").GetComponent<Text>()).text = value.ToString();
				this._audioClient.playEffect("musics/effect_buy_success");
	        }
	        else {
				// 钻石数量不够...
	            this._textDiamond.transform.parent.GetComponent<Animator>().Play("shinkRed");

				// When diamonds fall short, nothing is deducted: the diamond image plays shinkRed
				// and a prompt dialog opens.
				DialogNormal prompt = DialogNormal.getDialog(transform);
				prompt.showPrompt("钻石不足，无法购买.", false, "确定", "取消");
	        }
	    }

	    public override void closeDialog() {
	        distributeEvent(EDialogEvent.ShopClose);
	    }

		// 更新钻石数量并且获取当前的道具数量...
		public void updateMoney() {
			// Rewrites the diamond label and every prop count label from Server. It relies on
			// _btns built in Awake, and entries that are null are logged and skipped.
			this._textDiamond.text = this._server.getDiamond().ToString();

			for (int i = 0; i < this._btns.Length; i++) {
				if (null == this._btns[i]) {
					Debug.LogError("ShopUI.OnEnable(): update prop count, node not found!!!");
					continue;
				}

				((this._btns[i].Find("img_number")).Find("text").GetComponent<Text>()).text = this._server.getPropCount((PropType)i).ToString();
			}
		}

		void OnDestroy() {
			stick.dao.Server.getInstance().removeObserver (this);
		}
	}
}
