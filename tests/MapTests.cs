/*
 * Drives the world map and the upgrade screen by clicking hierarchy paths, each job starting from
 * the main menu through openMap, which creates a new save and returns its id. The assertions
 * compare displayed texts, fills, sprites and active flags with what Server reports. Some tests
 * change Server directly and expect the open map to show the change without a reload. The later
 * tests call GuidStrategy, Server and UpgradeUI directly to check the rules behind the screens.
 */
using System.Linq;
using guid;
using player;
using stick.dao;
using stick.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace tests
{
    /// <summary>
    /// The map and upgrade jobs of issue 4, then the rules they rest on (guide steps, role level,
    /// upgrade refusals).
    /// </summary>
    public class MapTests : GameTest
    {
        /// <summary>
        /// Path prefixes for the level buttons, the map's bar and the upgrade screen.
        /// </summary>
        const string Aim = "ui_map/layer_aim/";
        const string Bar = "ui_map/layer_ui/";
        const string Up = "ui_upgrade/";

        /// <summary>
        /// Looked up on each use, so it follows whichever Server the singleton holds.
        /// </summary>
        static Server server { get { return Server.getInstance(); } }

        /// <summary>
        /// A new easy game from the main menu, which opens the map; returns the save's id.
        /// </summary>
        int openMap()
        {
            StartToMainMenu();
            Click("Canvas/panel_main/btnStart");
            Click("Canvas/panel_progress/panel_create/btn_0");
            RunUntilScene("GameMap");
            // One more frame after the scene switch gives the map's objects a chance to set up
            // before they are read.
            Engine.Frame();
            return GameTmpConfigure.getInstance().getSelectedProgress();
        }

        /// <summary>
        /// The map built again, as a return from a battle does.
        /// </summary>
        static void reloadMap()
        {
            SceneManager.LoadScene("GameMap");
            // LoadScene takes effect on the next frame.
            Engine.Frame();
        }

        static bool active(string path)
        {
            GameObject go = Commands.Find(path);
            // False for a missing object and for one hidden by itself or any parent.
            return go != null && go.activeInHierarchy;
        }

        static float fill(string path)
        {
            return Find(path).GetComponent<Image>().fillAmount;
        }

        // ---------------- jobs ----------------

        [Fact]
        public void Map_ShowsDiamondsAndUpgradePointsAndRefreshesThem()
        {
            int id = openMap();
            // A new save shows 100 diamonds and 0 points, and the red mark stays hidden while no
            // points are held.
            Assert.Equal("100", TextAt(Bar + "img_diamond/text"));
            Assert.Equal("0", TextAt(Bar + "img_upgrade/text"));
            Assert.False(active(Bar + "btn_upgrade/red_circle"));
            // Changes made on Server reach the open map through its observers: 100 − 10 shows as
            // 90, and two points turn the mark on.
            server.updateUpgradePoint(id, 2);
            server.updateDiamond(-10);
            Assert.Equal("90", TextAt(Bar + "img_diamond/text"));
            Assert.Equal("2", TextAt(Bar + "img_upgrade/text"));
            Assert.True(active(Bar + "btn_upgrade/red_circle"));
        }

        [Fact]
        public void Map_LocksLevelsPastTheReachedOneATapSelectsAndASecondTapStartsIt()
        {
            int id = openMap();
            // Completing index 2 sets currLevel to 3, and the reload makes the map read it:
            // buttons 0 to 3 open, 4 to 9 locked, and the flag on the current level.
            server.completeLevel(id, 2);
            reloadMap();
            for (int i = 0; i < 10; i++) Assert.Equal(i > 3, active(Aim + "btn_" + i + "/map_lock"));
            Transform flag = Find(Aim + "ani_node").transform;
            Assert.Equal(Find(Aim + "btn_3").transform.position, flag.position);
            // A tap on a locked level leaves the flag where it is; a tap on an open level moves
            // the flag but stays on the map, and a second tap starts that level.
            Click(Aim + "btn_5");
            Assert.Equal(Find(Aim + "btn_3").transform.position, flag.position);
            Click(Aim + "btn_1");
            Assert.Equal(Find(Aim + "btn_1").transform.position, flag.position);
            Assert.Equal("GameMap", SceneManager.GetActiveScene().name);
            Click(Aim + "btn_1");
            RunUntilScene("GameScene_1");
            // Level index 1 is id 102, and its map type picks GameScene_1.
            Assert.Equal(102, GameTmpConfigure.getInstance().getCurrentLevelID());
        }

        [Fact]
        public void Map_StartOpensTheSceneOfTheSelectedLevelsMapType()
        {
            openMap();
            // With nothing tapped, start opens the current level, index 0 (id 101), in
            // GameScene_0.
            Click(Bar + "btn_start");
            RunUntilScene("GameScene_0");
            Assert.Equal(101, GameTmpConfigure.getInstance().getCurrentLevelID());
        }

        [Fact]
        public void Map_ShopAndUpgradeLayersOpenAndCloseAndReturnGoesToTheMenu()
        {
            openMap();
            // The shop opens inside ui_map, while the upgrade screen replaces ui_map until OK is
            // pressed.
            Click(Bar + "btn_shop");
            Assert.True(active("ui_map/ui_shop"));
            Click("ui_map/ui_shop/top/btn_return");
            Assert.False(active("ui_map/ui_shop"));
            Click(Bar + "btn_upgrade");
            Assert.False(active("ui_map"));
            Assert.True(active("ui_upgrade"));
            Click(Up + "btn_ok");
            Assert.True(active("ui_map"));
            Assert.False(active("ui_upgrade"));
            Click(Bar + "btn_return");
            RunUntilScene("MainScene");
        }

        [Fact]
        public void Map_FirstVisitPlaysTheAnimationAndTheGuideOnce()
        {
            openMap();
            // A first visit shows the camera animation and the first guide prompt, and the
            // animation is gone after 2.1 seconds.
            Assert.True(active("Main Camera/anime_0"));
            Assert.Equal("点击进入角色升级界面", TextAt("ui_map/GuidComponent/text_prompt"));
            Engine.Run(2.1f);
            Assert.False(active("Main Camera/anime_0"));
            // A round trip through the upgrade screen moves the guide to its next prompt; after a
            // skip and a reload neither comes back, so both count as done.
            Click(Bar + "btn_upgrade");
            Click(Up + "btn_ok");
            Assert.Equal("点击进入商城界面", TextAt("ui_map/GuidComponent/text_prompt"));
            Click("ui_map/GuidComponent/btn_skip");
            Assert.False(active("ui_map/GuidComponent"));
            reloadMap();
            Assert.False(active("Main Camera/anime_0"));
            Assert.False(active("ui_map/GuidComponent"));
        }

        [Fact]
        public void Upgrade_NineTabsShowTheirSkillsLevelsDescriptionAndLevelMarks()
        {
            openMap();
            Click(Bar + "btn_upgrade");
            Transform[] tabs = Find(Up + "panel_btn").transform.Cast<Transform>().ToArray();
            Assert.Equal(9, tabs.Length);
            for (int i = 0; i < 9; i++)
            {
                // Only the selected tab, index 1 at opening, is not interactable; tabs 0 to 3 show
                // two item slots, tab 4 three, tabs 5 to 8 one.
                Assert.Equal(i != 1, tabs[i].GetComponent<Button>().interactable);
                Assert.True(tabs[i].Find("flag" + i).gameObject.activeSelf);
                Assert.Equal(i == 4 ? 3 : i < 4 ? 2 : 1, Enumerable.Range(0, 3).Count(j => tabs[i].Find("item" + j).gameObject.activeSelf));
            }
            // The opening tab is the swordsman's: two options at 0/3, his description, his level
            // marks (checked by sprite name) and his model.
            Assert.Equal(new[] { "铁甲", "利剑" }, Find(Up + "panel_skill").GetComponentsInChildren<UpgradeOptionItem>().Select(o => o.text_name.text));
            Assert.Equal("0/3", TextAt(Up + "panel_skill/upgrade_option_item/text_level"));
            Assert.Equal(server.getRoleBaseInfo(RoleType.Swordsman).role_desc, TextAt(Up + "panel_info/text_content"));
            Assert.Equal("1_1_1 1_2_0 1_3_0", string.Join(" ", Enumerable.Range(1, 3).Select(i => Find(Up + "panel_info/level_" + i).GetComponent<Image>().sprite.name)));
            Assert.True(active(Up + "terrain/swordsman"));

            Click(Up + "panel_btn/upgrade_btn_item#4");
            // The wizard's tab shows three options, his description and his model; tab 1 becomes
            // interactable once it is no longer selected.
            Assert.Equal(3, Find(Up + "panel_skill").GetComponentsInChildren<UpgradeOptionItem>().Length);
            Assert.Equal(server.getRoleBaseInfo(RoleType.Wizard).role_desc, TextAt(Up + "panel_info/text_content"));
            Assert.True(active(Up + "terrain/wizard"));
            Assert.False(active(Up + "terrain/swordsman"));
            Assert.True(tabs[1].GetComponent<Button>().interactable);
        }

        [Fact]
        public void Upgrade_WithPointsRaisesTheSkillSpendsAPointAndUpdatesTheBarAndClothes()
        {
            int id = openMap();
            server.updateUpgradePoint(id, 2);
            Click(Bar + "btn_upgrade");
            Click(Up + "panel_btn/upgrade_btn_item#5");
            // The giant's tab holds one skill, id 60, and shows the level-1 body before any
            // upgrade.
            Assert.True(active(Up + "terrain/giant/body_1"));
            Click(Up + "panel_skill/upgrade_option_item/btn_upgrade");
            Click(Up + "panel_skill/upgrade_option_item/btn_upgrade");
            // Two upgrades spend both points; the option bar and the tab's progress bar fill to
            // 2/3, about 0.67, and the level-2 body and weapon replace the level-1 body.
            Assert.Equal("2/3", TextAt(Up + "panel_skill/upgrade_option_item/text_level"));
            Assert.Equal(0.67f, fill(Up + "panel_skill/upgrade_option_item/img_level"), 2);
            Assert.Equal(0.67f, fill(Up + "panel_btn/upgrade_btn_item#5/item0/progress"), 2);
            Assert.Equal("0", TextAt(Up + "img_point/text"));
            Assert.Equal(0, server.getGameProgress(id).upgradePoint);
            Assert.Equal(2, server.getSkillLevelByPid(id)[60]);
            Assert.True(active(Up + "terrain/giant/body_2") && active(Up + "terrain/giant/weapon_2"));
            Assert.False(active(Up + "terrain/giant/body_1"));
        }

        [Fact]
        public void Upgrade_WithoutPointsIsRefusedAndOkReturnsToTheMap()
        {
            int id = openMap();
            Click(Bar + "btn_upgrade");
            Click(Up + "panel_skill/upgrade_option_item/btn_upgrade");
            // Without points, skill 20, the first swordsman option, stays at 0 on screen and in
            // the save.
            Assert.Equal("0/3", TextAt(Up + "panel_skill/upgrade_option_item/text_level"));
            Assert.Equal(0, server.getSkillLevelByPid(id)[20]);
            Click(Up + "btn_ok");
            Assert.True(active(Bar + "btn_start"));
            Assert.False(active("ui_upgrade"));
        }

        // ---------------- rules ----------------

        [Fact]
        public void Guide_MapStepsRunInOrderAndASkipEndsThemAll()
        {
            StartToMainMenu();
            GuidStrategy guide = GuidStrategy.Instance;
            // The upgrade step comes first: completing the shop step early is ignored, and the
            // shop step is needed only once the upgrade step is done. A skip ends both.
            Assert.True(guide.needMapGuid(ESMap.OpenUpgrade));
            guide.completeMapGuid(ESMap.OpenShop);
            Assert.True(guide.needMapGuid(ESMap.OpenUpgrade));
            guide.completeMapGuid(ESMap.OpenUpgrade);
            Assert.False(guide.needMapGuid(ESMap.OpenUpgrade));
            Assert.True(guide.needMapGuid(ESMap.OpenShop));
            guide.skipMapGuid();
            Assert.False(guide.needMapGuid(ESMap.OpenUpgrade) || guide.needMapGuid(ESMap.OpenShop));
        }

        [Fact]
        public void RoleLevel_FollowsTheThresholdsOfOneTwoAndThreeSkills()
        {
            StartToMainMenu();
            // The levels of the role's skills, and the role level they make.
            var cases = new (RoleType type, int[] levels, int roleLevel)[]
            {
                (RoleType.Giant, new[] { 0 }, 1), (RoleType.Giant, new[] { 2 }, 2),
                (RoleType.Swordsman, new[] { 1, 1 }, 1), (RoleType.Swordsman, new[] { 2, 1 }, 2), (RoleType.Swordsman, new[] { 3, 2 }, 3),
                (RoleType.Wizard, new[] { 1, 1, 1 }, 1), (RoleType.Wizard, new[] { 2, 1, 1 }, 2), (RoleType.Wizard, new[] { 3, 3, 2 }, 3),
            };
            foreach (var c in cases)
            {
                // A fresh save for each case starts every skill at 0, and Server.upgradeSkill
                // raises the levels without points.
                int id = server.addGameProgress(0, 0);
                var skills = server.getSkillsByType(c.type);
                for (int i = 0; i < skills.Count; i++)
                {
                    for (int n = 0; n < c.levels[i]; n++) server.upgradeSkill(id, skills[i].id);
                }
                // For example, the Swordsman with {2, 1} is at level 2 and with {3, 2} at level 3,
                // and the Wizard with {3, 3, 2} is at level 3.
                Assert.Equal(c.roleLevel, server.get_role_level(id, c.type));
            }
        }

        [Fact]
        public void Upgrade_IsRefusedAtLevelThreeAndKeepsThePoint()
        {
            int id = openMap();
            server.updateUpgradePoint(id, 4);
            Click(Bar + "btn_upgrade");
            UpgradeUI ui = Find("ui_upgrade").GetComponent<UpgradeUI>();
            // With four points, three upgrades take skill 20 to level 3; the fourth is refused and
            // keeps its point, leaving 4 − 3 = 1.
            for (int i = 0; i < 3; i++) Assert.True(ui.upgradeSkill(RoleType.Swordsman, 20));
            Assert.False(ui.upgradeSkill(RoleType.Swordsman, 20));
            Assert.Equal(1, server.getGameProgress(id).upgradePoint);
            Assert.Equal(3, server.getSkillLevelByPid(id)[20]);
        }
    }
}
