using guid;
using stick.ui;
using UnityEngine;
using UnityEngine.UI;

namespace player
{
    /// <summary>
    /// The level map scene, GameMap: the map and upgrade layers, and the prefabs they load (the
    /// map lock, the upgrade tab and skill row, the guide overlay, the first-visit animation and
    /// the upgrade level marks).
    /// </summary>
    public static class MapScene
    {
        private const string LockPath = "Prefabs/map_lock";
        private const string BtnItemPath = "Prefabs/upgrade_btn_item";
        private const string OptionItemPath = "Prefabs/upgrade_option_item";

        public static void Register()
        {
            Engine.RegisterResource(LockPath, () => Build.UiRoot("map_lock", typeof(Image)));
            Engine.RegisterResource(BtnItemPath, btnItem);
            Engine.RegisterResource(OptionItemPath, optionItem);
            Engine.RegisterResource("Prefabs/panel_guid", panelGuid);
            Engine.RegisterResource("Prefabs/anime_0", () => new GameObject("anime_0", typeof(AnimeComponent)));
            for (int i = 0; i < 9; i++)
            {
                for (int j = 1; j <= 3; j++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        string name = string.Format("{0}_{1}_{2}", i, j, k);
                        Engine.RegisterResource("Textures/IconUpgrade/" + name, () => new Sprite(name));
                    }
                }
            }
            Engine.RegisterScene("GameMap", gameMap);
        }

        /// <summary>
        /// GameMap: GameMapUI on the main camera, the map canvas and the hidden upgrade canvas.
        /// </summary>
        private static void gameMap()
        {
            GameMapUI ui = Scenes.Common(new Vector3(0, 1, -10)).AddComponent<GameMapUI>();
            ui.prefabShop = MenuScenes.ShopPrefab();
            ui.prefabMapLock = Resources.Load<GameObject>(LockPath);
            ui.ui_map = map().transform;
            ui.ui_upgrade = upgrade();
        }

        /// <summary>
        /// ui_map: ten level buttons along a path with the selection flag, and the control bar.
        /// </summary>
        private static GameObject map()
        {
            GameObject map = Build.UiRoot("ui_map", typeof(Canvas), typeof(UI_Map));
            for (int i = 0; i < 10; i++)
            {
                Build.Btn(map, "layer_aim/btn_" + i).transform.localPosition = new Vector3(-450 + 100 * i, i % 2 == 0 ? -60 : 60, 0);
            }
            Build.Img(map, "layer_aim/ani_node");
            foreach (string name in new[] { "btn_start", "btn_shop", "btn_return", "btn_upgrade" }) Build.Btn(map, "layer_ui/" + name);
            Build.Img(map, "layer_ui/btn_upgrade/red_circle");
            foreach (string name in new[] { "img_diamond", "img_upgrade" })
            {
                Build.Img(map, "layer_ui/" + name);
                Build.Txt(map, "layer_ui/" + name + "/text");
            }
            return map;
        }

        /// <summary>
        /// ui_upgrade (UpgradeUI): points, the tab and skill panels, the role's description and
        /// level marks, ok, and the flat terrain the unit preview stands on.
        /// </summary>
        private static GameObject upgrade()
        {
            GameObject go = Build.Hidden(Build.UiRoot("ui_upgrade", typeof(Canvas)));
            UpgradeUI ui = go.AddComponent<UpgradeUI>();
            ui.upgrade_point = Build.Txt(go, "img_point/text");
            ui.panel_btn = (RectTransform)Build.Node(go, "panel_btn").transform;
            Build.Size(ui.panel_btn.gameObject, 900, 100);
            ui.panel_skill = (RectTransform)Build.Node(go, "panel_skill").transform;
            Build.Size(ui.panel_skill.gameObject, 600, 300);
            ui.panel_info = (RectTransform)Build.Node(go, "panel_info").transform;
            Build.Txt(go, "panel_info/text_content");
            for (int i = 1; i <= 3; i++) Build.Img(go, "panel_info/level_" + i);
            Build.Btn(go, "btn_ok", ui, "onBtnOkClick");
            ui.prefabBtn = Resources.Load<GameObject>(BtnItemPath);
            ui.prefabSkill = Resources.Load<GameObject>(OptionItemPath);
            ui._terrain = Build.Node(go, "terrain", false).transform;
            return go;
        }

        /// <summary>
        /// The role tab (UpgradeBtnItem): nine role flags and three skill bars with their full marks.
        /// </summary>
        private static UnityEngine.Object btnItem()
        {
            GameObject item = Build.UiRoot("upgrade_btn_item", typeof(Image), typeof(Button), typeof(UpgradeBtnItem));
            for (int i = 0; i < 9; i++) Build.Img(item, "flag" + i);
            for (int i = 0; i < 3; i++)
            {
                Build.Node(item, "item" + i).transform.localPosition = new Vector3(0, 20 - 20 * i, 0);
                Build.Img(item, "item" + i + "/progress");
                Build.Hidden(Build.Img(item, "item" + i + "/flag_full").gameObject);
            }
            return item;
        }

        /// <summary>
        /// The skill row (UpgradeOptionItem): name, description, level bar and text, upgrade button.
        /// </summary>
        private static UnityEngine.Object optionItem()
        {
            GameObject row = Build.UiRoot("upgrade_option_item");
            Build.Size(row, 600, 100);
            UpgradeOptionItem item = row.AddComponent<UpgradeOptionItem>();
            item.text_name = Build.Txt(row, "text_name");
            item.text_content = Build.Txt(row, "text_content");
            item.img_level = Build.Img(row, "img_level");
            item.text_level = Build.Txt(row, "text_level");
            Build.Btn(row, "btn_upgrade", item, "onBtnUpgradeClick");
            return row;
        }

        /// <summary>
        /// Prefabs/panel_guid (GuidComponent): the finger, the prompt and the skip button.
        /// </summary>
        private static UnityEngine.Object panelGuid()
        {
            GameObject panel = Build.UiRoot("panel_guid", typeof(Image), typeof(GuidComponent));
            Build.Img(panel, "img_finger");
            Build.Txt(panel, "text_prompt");
            Build.Btn(panel, "btn_skip");
            return panel;
        }
    }
}
