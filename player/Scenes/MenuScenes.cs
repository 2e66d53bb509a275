using stick.ui;
using UnityEngine;
using UnityEngine.UI;

namespace player
{
    /// <summary>
    /// The menu scenes, Loading and MainScene, and the prefabs they load: the save slot, the shop,
    /// the normal dialog and the lottery wheel.
    /// </summary>
    public static class MenuScenes
    {
        public const string ShopPath = "Prefabs/ui_shop";
        public const string ItemGamePath = "Prefabs/item_game";

        /// <summary>
        /// mainScene loads ItemGamePath and ShopPath through Resources.Load, so those resources
        /// must be registered before MainScene is built.
        /// </summary>
        public static void Register()
        {
            Engine.RegisterResource(ItemGamePath, itemGame);
            Engine.RegisterResource(ShopPath, shop);
            Engine.RegisterResource("Prefabs/dialog_normal", dialogNormal);
            Engine.RegisterResource("Prefabs/panel_lottery", panelLottery);
            Engine.RegisterScene("Loading", loading);
            Engine.RegisterScene("MainScene", mainScene);
        }

        /// <summary>
        /// The shop prefab (ShopUI) that the main menu, the map and the battle's result open.
        /// </summary>
        public static GameObject ShopPrefab()
        {
            return Resources.Load<GameObject>(ShopPath);
        }

        /// <summary>
        /// Three logo images named prefix0..2; the game id picks the one shown.
        /// </summary>
        private static GameObject[] logos(GameObject parent, string prefix)
        {
            // Always three entries, named prefix0, prefix1 and prefix2.
            GameObject[] list = new GameObject[3];
            for (int i = 0; i < list.Length; i++) list[i] = Build.Img(parent, prefix + i).gameObject;
            return list;
        }

        /// <summary>
        /// Loading: LoadingUI on the canvas with its logos.
        /// </summary>
        private static void loading()
        {
            Scenes.Common(new Vector3(0, 0, -10));
            GameObject canvas = Build.UiRoot("Canvas", typeof(Canvas));
            Build.Img(canvas, "img_bg");
            Build.Set(canvas.AddComponent<LoadingUI>(), "logo", logos(canvas, "logo_"));
        }

        /// <summary>
        /// MainScene: the canvas with GameMainUI, its main, select and progress panels, help and
        /// sign-in.
        /// </summary>
        private static void mainScene()
        {
            Scenes.Common(new Vector3(0, 0, -10));
            GameObject canvas = Build.UiRoot("Canvas", typeof(Canvas));
            GameMainUI ui = canvas.AddComponent<GameMainUI>();

            GameObject main = Build.Node(canvas, "panel_main");
            Build.Btn(main, "btnStart");
            // btn_1 of these three also carries the blinking image below and is the sign button
            // set at the end of this block, so those paths depend on this one.
            for (int i = 0; i < 3; i++) Build.Btn(main, "panel_sub_menu/btn_" + i);
            Build.Img(main, "panel_sub_menu/btn_1/btn_1_Image").gameObject.AddComponent<EffectBlink>();
            Build.Tgl(main, "toggle_effect");
            Build.Tgl(main, "toggle_music");
            GameObject lottery = Build.Btn(main, "btn_lottery").gameObject;
            lottery.tag = "LotteryButton";
            Build.Img(lottery, "red_circle");
            lottery.AddComponent<LotteryHandler>();
            Build.Set(ui, "morebt", Build.Btn(main, "btn_more", ui, "more").gameObject);
            Build.Set(ui, "yszcbt", Build.Btn(main, "btn_yszc", ui, "yszc").gameObject);
            Build.Btn(main, "btn_exit", ui, "exitGame");
            Build.Set(ui, "logo", logos(main, "logo_"));
            Build.Set(ui, "sign", main.transform.Find("panel_sub_menu/btn_1").GetComponent<Button>());

            // Only panel_main starts visible; the select and progress panels start hidden.
            GameObject select = Build.Hidden(Build.Node(canvas, "panel_select"));
            foreach (string name in new[] { "btn_return", "item0", "item1" }) Build.Btn(select, name);

            GameObject progress = Build.Hidden(Build.Node(canvas, "panel_progress"));
            progress.AddComponent<Panel_ProgressUI>();
            foreach (string name in new[] { "btn_return", "btn_0", "btn_1", "btn_2" }) Build.Btn(progress, "panel_create/" + name);
            Build.Btn(progress, "panel_items/btn_main");

            Build.Set(ui, "panel_main", main);
            Build.Set(ui, "panel_select", select);
            Build.Set(ui, "panel_progress", progress);
            // Both prefabs come from the paths registered in Register, not from objects in this
            // scene.
            Build.Set(ui, "prefabItemGame", Resources.Load<GameObject>(ItemGamePath));
            Build.Set(ui, "_prefab_ui_shop", ShopPrefab());
            helpDialog(canvas);
            signPanel(canvas);
        }

        /// <summary>
        /// dialog_help (HelpUI): seven tabs along the bottom and the arrow under the chosen one.
        /// </summary>
        private static void helpDialog(GameObject canvas)
        {
            GameObject help = Build.Hidden(Build.Img(canvas, "dialog_help").gameObject);
            Build.Set(help.AddComponent<HelpUI>(), "_img_bg", Build.Node(help, "img_bg").transform);
            Build.Btn(help, "img_bg/btn_close");
            Build.Node(help, "img_bg/panel_all_desc");
            Build.Node(help, "img_bg/panel_single");
            // The arrow sits 60 below the tab row, which lies at y 0.
            Build.Img(help, "img_bg/panel_bottom/flag_arrow").transform.localPosition = new Vector3(0, -60, 0);
            for (int i = 0; i < 7; i++)
            {
                // Tabs are 160 apart, centred: btn_0 at -480, btn_3 at 0, btn_6 at 480.
                Build.Btn(help, "img_bg/panel_bottom/btn_" + i).transform.localPosition = new Vector3(-480 + 160 * i, 0, 0);
            }
        }

        /// <summary>
        /// panel_sign (SignUI): seven days with their reward and flag, the sign and double buttons.
        /// </summary>
        private static void signPanel(GameObject canvas)
        {
            GameObject sign = Build.Hidden(Build.Img(canvas, "panel_sign").gameObject);
            // SignUI is resolved by its full name in GameMainUI's assembly, so renaming or moving
            // it breaks this lookup without a compile error.
            Component ui = sign.AddComponent(typeof(GameMainUI).Assembly.GetType("stick.ui.SignUI"));
            Build.Set(ui, "_img_bg", Build.Img(sign, "img_bg").transform);
            foreach (string name in new[] { "_spriteNormal", "_spriteSelected", "_spriteFinalNormal", "_spriteFinalSelected" })
            {
                // Substring(7) drops "_sprite": "_spriteFinalNormal" gives a sprite named
                // "FinalNormal".
                Build.Set(ui, name, new Sprite(name.Substring(7)));
            }
            for (int i = 0; i < 7; i++)
            {
                string item = "img_bg/img_content/item_" + i;
                Build.Img(sign, item);
                Build.Txt(sign, item + "/number/value");
                // Each day's sign flag starts hidden.
                Build.Hidden(Build.Img(sign, item + "/sign_flag").gameObject);
            }
            Build.Btn(sign, "img_bg/btn_close");
            Build.Txt(sign, "img_bg/img_content/btn_sign/text");
            // The sign and double buttons sit side by side at x -200 and 200.
            Build.Btn(sign, "img_bg/img_content/btn_sign").transform.localPosition = new Vector3(-200, -300, 0);
            Build.Btn(sign, "img_bg/img_content/btn_double").transform.localPosition = new Vector3(200, -300, 0);
        }

        /// <summary>
        /// The save slot of the progress panel: difficulty flags, texts and the delete panel.
        /// </summary>
        private static UnityEngine.Object itemGame()
        {
            GameObject item = Build.UiRoot("item_game", typeof(Image), typeof(Button));
            // Four difficulty flags, flag_0 to flag_3.
            for (int i = 0; i < 4; i++) Build.Img(item, "panel_flag/flag_" + i);
            Build.Btn(item, "panel_delete/btn_delete");
            // Of the delete panel only btn_delete starts visible; ok, cancel and the prompt are
            // hidden.
            Build.Hidden(Build.Btn(item, "panel_delete/btn_ok").gameObject);
            Build.Hidden(Build.Btn(item, "panel_delete/btn_cancel").gameObject);
            Build.Hidden(Build.Txt(item, "panel_delete/text_prompt").gameObject);
            Build.Txt(item, "text_status");
            Build.Txt(item, "text_content");
            Build.Txt(item, "img_time/text_time");
            return item;
        }

        /// <summary>
        /// ui_shop (ShopUI): the diamonds (with the "shinkRed" animation), eight props, the chosen
        /// prop's name and description, buy and return.
        /// </summary>
        private static UnityEngine.Object shop()
        {
            GameObject shop = Build.UiRoot("ui_shop", typeof(Image));
            Build.Txt(shop, "top/img_diamond/text");
            Animator animator = Build.Add<Animator>(shop, "top/img_diamond");
            animator.AddState("normal", 0f);
            animator.AddState("shinkRed", 0.5f, "normal");
            Build.Btn(shop, "top/btn_return");
            Build.Txt(shop, "right/prop_name");
            Build.Txt(shop, "right/prop_desc");
            Build.Btn(shop, "right/btn_buy");
            Build.Size(Build.Node(shop, "content"), 1200, 800);
            Build.Img(shop, "content/effect");
            // Eight items, each with eight flags flag_0 to flag_7 and its own name, price and
            // number texts.
            for (int i = 0; i < 8; i++)
            {
                string item = "content/item_" + i;
                Build.Btn(shop, item);
                Build.Txt(shop, item + "/text_name");
                Build.Txt(shop, item + "/text_price");
                for (int j = 0; j < 8; j++) Build.Img(shop, item + "/flag/flag_" + j);
                Build.Txt(shop, item + "/img_number/text");
            }
            // ShopUI is added only once every child of the tree exists, unlike LotteryUI, whose
            // references are set field by field.
            shop.AddComponent<ShopUI>();
            return shop;
        }

        /// <summary>
        /// Prefabs/dialog_normal (DialogNormal): a prompt with ok and cancel.
        /// </summary>
        private static UnityEngine.Object dialogNormal()
        {
            GameObject dialog = Build.UiRoot("dialog_normal", typeof(Image));
            Build.Txt(dialog, "img_bg/text_prompt");
            Build.Txt(dialog, "img_bg/btn_ok/Text");
            Build.Btn(dialog, "img_bg/btn_ok").transform.localPosition = new Vector3(-120, -100, 0);
            Build.Txt(dialog, "img_bg/btn_cancle/Text");
            // The cancel button mirrors ok at x 120 against -120, on the same y.
            Build.Btn(dialog, "img_bg/btn_cancle").transform.localPosition = new Vector3(120, -100, 0);
            dialog.AddComponent<DialogNormal>();
            return dialog;
        }

        /// <summary>
        /// Prefabs/panel_lottery (LotteryUI): the two wheels, spin, video spin and return.
        /// </summary>
        private static UnityEngine.Object panelLottery()
        {
            GameObject panel = Build.UiRoot("panel_lottery", typeof(Image));
            LotteryUI ui = panel.AddComponent<LotteryUI>();
            // The wheel order is kept: circle_0 first, circle_1 second.
            Build.Set(ui, "circles", new[] { Build.Img(panel, "img_bg/circle_0").transform, Build.Img(panel, "img_bg/circle_1").transform });
            Build.Set(ui, "btnReturn", Build.Btn(panel, "img_bg/btn_return"));
            Build.Set(ui, "btnLottery", Build.Btn(panel, "img_bg/btn_lottery"));
            Build.Set(ui, "btnRewardLottery", Build.Btn(panel, "img_bg/btn_reward"));
            return panel;
        }
    }
}
