/*
 * Drives the menu scene through the test engine and checks each job by what a player would see:
 * panels, button states, texts and volumes. It also checks the saves and settings behind them: the
 * SQLite databases, PlayerPrefs and the Server singleton. Host calls are checked by capturing
 * console output and looking for "[host]" lines. Most tests start with StartToMainMenu; tests that
 * add saves through the server then call reloadMainMenu so a fresh Server and scene read them
 * back. The theories at the end pin down the sign-in, lottery, slot layout and ad strategy rules
 * with small tables of inputs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using player;
using stick.dao;
using stick.ui;
using utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace tests
{
    /// <summary>
    /// The menu jobs of issue 4 (loading, main menu, help, sign-in, shop, lottery, ads and host),
    /// then the rules they rest on.
    /// </summary>
    public class MenuTests : GameTest
    {
        /// <summary>
        /// UI paths under the scene's Canvas, joined with child names in Find, Click and TextAt;
        /// Items has no trailing slash, so callers add "/".
        /// </summary>
        const string Main = "Canvas/panel_main/";
        const string Sign = "Canvas/panel_sign/img_bg/";
        const string Shop = "Canvas/ui_shop/";
        const string Wheel = "Canvas/uiLottery/img_bg/";
        const string Items = "Canvas/panel_progress/panel_items";

        /// <summary>
        /// Read on every use rather than cached, because reloadMainMenu destroys the instance and
        /// later reads must reach the new one.
        /// </summary>
        static Server server { get { return Server.getInstance(); } }

        /// <summary>
        /// What the action prints (the host's lines among it).
        /// </summary>
        static string output(Action action)
        {
            // Console.Out is restored in the finally block, so a throwing action cannot leave
            // later tests writing into this log.
            TextWriter old = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(old); }
            return log.ToString();
        }

        /// <summary>
        /// Pipes the SQL into the sqlite3 command-line tool and returns its trimmed output; the
        /// path is quoted so a save folder with spaces still opens.
        /// </summary>
        static string sqlite(string db, string sql)
        {
            ProcessStartInfo info = new ProcessStartInfo("sqlite3", "\"" + db + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                // Closing stdin ends sqlite3's input so it runs the script and exits; output is
                // read fully before WaitForExit so a full pipe cannot block the child.
                p.StandardInput.Write(sql);
                p.StandardInput.Close();
                string result = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return result;
            }
        }

        /// <summary>
        /// The main menu built again, with a new Server reading the saves.
        /// </summary>
        static void reloadMainMenu()
        {
            // Without dropping the singleton, the reloaded scene would keep the old Server and its
            // in-memory state instead of reading what was saved.
            Server.destroyInstance();
            SceneManager.LoadScene("MainScene");
            Engine.Run(0.5f);
        }

        static List<Transform> slots()
        {
            // Only direct children named item_game count, so other controls in the panel, such as
            // btn_main, are left out; the order is the hierarchy order.
            return Find(Items).transform.Cast<Transform>().Where(t => t.name == "item_game").ToList();
        }

        static bool interactable(string path)
        {
            return Find(path).GetComponent<Button>().interactable;
        }

        static void close(string button)
        {
            // Gives the closing panel 0.2 s of frames so the next click or check sees the finished
            // state.
            Click(button);
            Engine.Run(0.2f);
        }

        // ---------------- jobs ----------------

        [Fact]
        public void Loading_CopiesTheDataOpensTheMenuAndAnUpgradeKeepsTheSaves()
        {
            // The first start must copy both databases and the level XML into the save folder.
            StartToMainMenu();
            foreach (string file in new[] { "stickwar.db", "stickwar_user.db", "game_level_configure.xml" })
            {
                Assert.True(File.Exists(Path.Combine(SaveDir, file)), file);
            }
            int id = server.addGameProgress(0, 2);
            // Starting again with a newer version number must write that number into the data
            // database and keep the save made before.
            Environment.SetEnvironmentVariable("HOST_GAME_VERSION", "2.0");
            try { StartToMainMenu(); }
            finally { Environment.SetEnvironmentVariable("HOST_GAME_VERSION", null); }
            Assert.Equal("2.0", sqlite(Path.Combine(SaveDir, "stickwar.db"), "select GameVersion from stickwar;"));
            Assert.Equal(2, server.getGameProgress(id).difficult);
        }

        [Fact]
        public void Loading_MovesAnOldInstallsUserDataIntoTheUserDatabase()
        {
            // Builds the old single-database layout by hand: the data script with version 0.9, the
            // user script with 777 diamonds instead of 100, and one progress row, id 42, at level
            // 3.
            string assets = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            Directory.CreateDirectory(SaveDir);
            sqlite(Path.Combine(SaveDir, "stickwar.db"), File.ReadAllText(Path.Combine(assets, "stickwar.sql")).Replace("('1.0')", "('0.9')")
                + File.ReadAllText(Path.Combine(assets, "stickwar_user.sql")).Replace("(100, 0,", "(777, 0,")
                + "INSERT INTO game_progress VALUES (42, 1, 0, 0, 3, 0, 0);");
            // Loading must move the diamonds and the save into the user database and set the data
            // version to 1.0.
            StartToMainMenu();
            Assert.Equal(777, server.getDiamond());
            Assert.Equal(3, server.getGameProgress(42).currLevel);
            Assert.Equal("1.0", sqlite(Path.Combine(SaveDir, "stickwar.db"), "select GameVersion from stickwar;"));
        }

        [Fact]
        public void MainMenu_NewGameAtEachDifficultyCreatesASaveAndOpensTheMap()
        {
            StartToMainMenu();
            for (int difficult = 0; difficult < 3; difficult++)
            {
                // Once a save exists, Start opens the slot list instead of the create panel, so
                // the last slot, the empty one, is clicked to reach the difficulty buttons.
                if (difficult > 0) reloadMainMenu();
                Click(Main + "btnStart");
                if (difficult > 0) Assert.True(UIInput.Click(slots().Last().gameObject));
                Click("Canvas/panel_progress/panel_create/btn_" + difficult);
                RunUntilScene("GameMap");
                // The save picked for the map must hold the difficulty that was clicked; three
                // passes leave three saves.
                Assert.Equal(difficult, server.getGameProgress(GameTmpConfigure.getInstance().getSelectedProgress()).difficult);
            }
            Assert.Equal(3, server.getAllGameProgress().Count);
        }

        [Fact]
        public void MainMenu_SaveSlotShowsDifficultyTimeAndLevelAndContinues()
        {
            StartToMainMenu();
            int id = server.addGameProgress(0, 1);
            // 3725 s is 1 h 2 min 5 s, shown as "01:02" in hours and minutes; the second save, at
            // difficulty 2 and completed to level 10, is expected to show as an ended game with a
            // zero time.
            server.updateProgressTime(id, 3725);
            server.completeLevel(id, 3);
            server.completeLevel(server.addGameProgress(0, 2), 10);
            reloadMainMenu();
            Click(Main + "btnStart");
            // Slots are told apart by which flag is active, not by their place, so the check does
            // not depend on slot order.
            Transform slot = slots().Single(t => t.Find("panel_flag/flag_1").gameObject.activeSelf);
            Transform ended = slots().Single(t => t.Find("panel_flag/flag_2").gameObject.activeSelf);
            Assert.Equal("困难(01:02)", slot.Find("img_time/text_time").GetComponent<Text>().text);
            Assert.Equal("第5关", slot.Find("text_status").GetComponent<Text>().text);
            Assert.Equal("继续游戏", slot.Find("text_content").GetComponent<Text>().text);
            Assert.True(slot.Find("panel_flag/flag_1").gameObject.activeSelf);
            Assert.Equal("游戏已结束", ended.Find("text_content").GetComponent<Text>().text);
            Assert.Equal("地狱(00:00)", ended.Find("img_time/text_time").GetComponent<Text>().text);
            Assert.True(UIInput.Click(slot.gameObject));
            RunUntilScene("GameMap");
            Assert.Equal(id, GameTmpConfigure.getInstance().getSelectedProgress());
        }

        [Fact]
        public void MainMenu_DeleteAsksCancelKeepsOkEmptiesTheSlot()
        {
            StartToMainMenu();
            int id = server.addGameProgress(0, 0);
            reloadMainMenu();
            Click(Main + "btnStart");
            string delete = Items + "/item_game/panel_delete/";
            // Delete first asks for confirmation; cancel must hide the question and keep the save,
            // and only ok removes it.
            Click(delete + "btn_delete");
            Assert.True(Find(delete + "btn_ok").activeSelf);
            Click(delete + "btn_cancel");
            Assert.False(Find(delete + "btn_ok").activeSelf);
            Assert.NotNull(server.getGameProgress(id));
            Click(delete + "btn_delete");
            Click(delete + "btn_ok");
            // An emptied slot reads as a new-game slot and opens the create panel; the reload
            // confirms the delete reached the database.
            Assert.Equal("新游戏", TextAt(Items + "/item_game/text_content"));
            Click(Items + "/item_game");
            Assert.True(Find("Canvas/panel_progress/panel_create").activeSelf);
            reloadMainMenu();
            Assert.Empty(server.getAllGameProgress());
        }

        [Fact]
        public void MainMenu_ReturnButtonsAndTheBackKeyWhichExitsFromTheMainPanel()
        {
            StartToMainMenu();
            Click(Main + "btnStart");
            Click("Canvas/panel_progress/panel_create/btn_return");
            Assert.True(Find("Canvas/panel_main").activeSelf);
            server.addGameProgress(0, 0);
            reloadMainMenu();
            Click(Main + "btnStart");
            Assert.True(UIInput.Click(slots().Last().gameObject));
            // Return from the create panel goes back to the slot list when saves exist, and
            // btn_main from there to the main panel.
            Click("Canvas/panel_progress/panel_create/btn_return");
            Assert.True(Find(Items).activeSelf);
            Click(Items + "/btn_main");
            Assert.True(Find("Canvas/panel_main").activeSelf);
            Click(Main + "btnStart");
            // Escape on the progress panel returns to the main panel without leaving the game.
            Engine.PressKey(KeyCode.Escape);
            Engine.Frame();
            Assert.True(Find("Canvas/panel_main").activeSelf);
            Assert.False(Find("Canvas/panel_progress").activeSelf);
            bool goesOn = true;
            // On the main panel the same key reaches the host as an exit, and Execute returns
            // false to stop the command loop.
            Assert.Contains("[host] exit", output(() => goesOn = new Commands(TextWriter.Null).Execute("key Escape")));
            Assert.False(goesOn);
        }

        [Fact]
        public void MainMenu_TogglesChangeAndKeepTheVolumes()
        {
            StartToMainMenu();
            // ToggleFlip must report that it changed each toggle; the music change must reach both
            // the manager's value and the uiAudio source at once.
            Assert.True(UIInput.ToggleFlip(Find(Main + "toggle_music")));
            Assert.True(UIInput.ToggleFlip(Find(Main + "toggle_effect")));
            Assert.Equal(0f, AudioManager.Instance.MusicVolume);
            Assert.Equal(0f, Find("uiAudio").GetComponent<AudioSource>().volume);
            // After a restart, the toggle states and the effect volume are read back from what was
            // stored.
            StartToMainMenu();
            Assert.True(Find(Main + "toggle_music").GetComponent<Toggle>().isOn);
            Assert.False(Find(Main + "toggle_effect").GetComponent<Toggle>().isOn);
            Assert.Equal(0f, AudioManager.Instance.EffectVolume);
            Assert.Equal(0f, Find("AudioManager").GetComponent<AudioSource>().volume);
        }

        [Fact]
        public void MainMenu_MoreAndPrivacyReachTheHostAndTheGameIdsLogoShows()
        {
            // haveMore is static, so it is reset in finally to keep later tests on the default.
            GameMainUI.haveMore = true;
            try
            {
                StartToMainMenu();
                string log = output(() => { Click(Main + "btn_more"); Click(Main + "btn_yszc"); });
                Assert.Contains("[host] more", log);
                Assert.Contains("[host] privacy page", log);
            }
            finally { GameMainUI.haveMore = false; }
            // Exactly the logo whose index equals gameid is active, and the other two are hidden.
            for (int i = 0; i < 3; i++) Assert.Equal(i == GameMainUI.gameid, Find(Main + "logo_" + i).activeSelf);
        }

        [Fact]
        public void Help_OpensTabsMoveTheArrowAndDisableTheChosenOneAndReopenAtTheFirst()
        {
            StartToMainMenu();
            // The help dialog opens on tab 0, whose button is disabled as the chosen one.
            Click(Main + "panel_sub_menu/btn_0");
            string bottom = "Canvas/dialog_help/img_bg/panel_bottom/";
            Assert.False(interactable(bottom + "btn_0"));
            // Tabs are walked from 6 down to 1 so that each click moves the arrow to a new button;
            // after each, only the chosen button is disabled.
            for (int i = 6; i > 0; i--)
            {
                Click(bottom + "btn_" + i);
                Assert.Equal(Find(bottom + "btn_" + i).transform.localPosition.x, Find(bottom + "flag_arrow").transform.localPosition.x);
                for (int j = 0; j < 7; j++) Assert.Equal(j != i, interactable(bottom + "btn_" + j));
            }
            close("Canvas/dialog_help/img_bg/btn_close");
            Assert.False(Find("Canvas/dialog_help").activeSelf);
            // Reopening after close starts again at tab 0, not at the last tab chosen.
            Click(Main + "panel_sub_menu/btn_0");
            for (int j = 0; j < 7; j++) Assert.Equal(j != 0, interactable(bottom + "btn_" + j));
        }

        [Fact]
        public void SignIn_DayOneGrantsItsDiamondsOnceADay()
        {
            StartToMainMenu();
            // The sign panel opens by itself on the first start of a day; day one adds 100 to the
            // starting 100 diamonds.
            Assert.True(Find("Canvas/panel_sign").activeSelf);
            Click(Sign + "img_content/btn_sign");
            Assert.Equal(200, server.getDiamond());
            Assert.Equal("已签到", TextAt(Sign + "img_content/btn_sign/text"));
            Assert.True(Find(Sign + "img_content/item_0/sign_flag").activeSelf);
            // A second start the same day must not open the panel, and the sign button stays
            // disabled with no more diamonds.
            StartToMainMenu();
            Assert.False(Find("Canvas/panel_sign").activeSelf);
            Click(Main + "panel_sub_menu/btn_1");
            Assert.False(interactable(Sign + "img_content/btn_sign"));
            Assert.Equal(200, server.getDiamond());
        }

        [Fact]
        public void Shop_FromTheMainMenuListsSelectsBuysAndRefusesWithoutDiamonds()
        {
            StartToMainMenu();
            Click(Main + "panel_sub_menu/btn_2");
            for (int i = 0; i < 8; i++)
            {
                // Each of the eight items shows its price from XMLConfigure and an owned count of
                // 1.
                Assert.Equal(XMLConfigure.getInstance().getPropByType((PropType)i).price.ToString(), TextAt(Shop + "content/item_" + i + "/text_price"));
                Assert.Equal("1", TextAt(Shop + "content/item_" + i + "/img_number/text"));
            }
            // Opening the shop switches the background track; returning must restore the main one.
            Assert.Equal("bg_music_shop", Find("AudioManager").GetComponent<AudioSource>().clip.name);
            Click(Shop + "content/item_7");
            Assert.Equal("巨人援军", TextAt(Shop + "right/prop_name"));
            Assert.Equal("派出三名满级巨人", TextAt(Shop + "right/prop_desc"));
            // Two purchases of item 7 spend the starting diamonds and raise its count from 1 to 3;
            // the third must fail without changing either.
            Click(Shop + "right/btn_buy");
            Click(Shop + "right/btn_buy");
            Assert.Equal("0", TextAt(Shop + "top/img_diamond/text"));
            Assert.Equal("3", TextAt(Shop + "content/item_7/img_number/text"));
            Click(Shop + "right/btn_buy");
            // Gives the refusal dialog time to appear before its text is read.
            Engine.Run(0.3f);
            Assert.Equal("钻石不足，无法购买.", TextAt("Canvas/DialogNormal/img_bg/text_prompt"));
            Assert.Equal(0, server.getDiamond());
            Assert.Equal(3, server.getPropCount(PropType.Giant));
            close("Canvas/DialogNormal/img_bg/btn_ok");
            Click(Shop + "top/btn_return");
            Assert.False(Find("Canvas/ui_shop").activeSelf);
            Assert.Equal("bg_music", Find("AudioManager").GetComponent<AudioSource>().clip.name);
        }

        [Fact]
        public void Lottery_ASpinGrantsWhatTheWheelLandsOnAndStartsTheCooldown()
        {
            StartToMainMenu();
            // Sums the counts of all eight prop types so any prize prop shows up as a rise of one.
            Func<int> props = () => Enumerable.Range(0, 8).Sum(i => server.getPropCount((PropType)i));
            int diamonds = server.getDiamond(), count = props();
            Click(Main + "btn_lottery");
            Click(Wheel + "btn_lottery");
            // Spinning clears the ready marker on the main menu and locks return until the wheel
            // stops.
            Assert.False(Find(Main + "btn_lottery/red_circle").activeSelf);
            Assert.False(interactable(Wheel + "btn_return"));
            // Twelve seconds is enough for the wheel to stop and the result dialog to appear.
            Engine.Run(12f);
            string prompt = TextAt("Canvas/DialogNormal/img_bg/text_prompt");
            int gotDiamonds = server.getDiamond() - diamonds, gotProps = props() - count;
            // The prompt decides which outcome is checked: a prop gives one item and no diamonds,
            // diamonds must match the number in the text, and the empty outcome gives nothing.
            if (prompt.Contains("道具")) Assert.Equal((0, 1), (gotDiamonds, gotProps));
            else if (prompt.Contains("钻石")) Assert.Equal(("恭喜你获得" + gotDiamonds + "个钻石！！！", 0), (prompt, gotProps));
            else Assert.Equal(("很遗憾，什么都没有抽中...", 0, 0), (prompt, gotDiamonds, gotProps));
            // After the spin, return is unlocked and the spin button is disabled by the new
            // cooldown.
            Assert.True(interactable(Wheel + "btn_return"));
            Assert.False(interactable(Wheel + "btn_lottery"));
        }

        [Fact]
        public void Lottery_TheVideoSpinAsksTheHostDuringTheCooldownAndACompletedOneUnlocksASpin()
        {
            StartToMainMenu();
            // A spin time of now puts the wheel in its cooldown, so only the video button is
            // offered.
            PlayerPrefs.SetString(LotteryUI.key_Lottery, JsonUtility.ToJson(new LotteryInfo { ticks = DateTime.UtcNow.Ticks }));
            Click(Main + "btn_lottery");
            // With the default video answer, the host is asked but the unlock count in the stored
            // info stays 0.
            Assert.Contains("[host] rewarded video", output(() => Click(Wheel + "btn_reward")));
            Assert.Equal(0, JsonUtility.FromJson<LotteryInfo>(PlayerPrefs.GetString(LotteryUI.key_Lottery)).enc_Times);
            Assert.True(Find(Wheel + "btn_reward").activeSelf);
            Assert.False(interactable(Wheel + "btn_lottery"));
            // A completed video raises enc_Times to 1, hides the video button and enables one
            // spin; after that spin the cooldown and the video button return.
            AndroidHost.VideoAnswer = "completed";
            Click(Wheel + "btn_reward");
            Assert.Equal(1, JsonUtility.FromJson<LotteryInfo>(PlayerPrefs.GetString(LotteryUI.key_Lottery)).enc_Times);
            Assert.False(Find(Wheel + "btn_reward").activeSelf);
            Click(Wheel + "btn_lottery");
            Engine.Run(12f);
            Assert.False(interactable(Wheel + "btn_lottery"));
            Assert.True(Find(Wheel + "btn_reward").activeSelf);
        }

        [Fact]
        public void Host_ToastsPrintAndInterstitialsShowWhereTheStrategyAllows()
        {
            // Strategy 2 shows the first interstitial, skips the second and shows the third.
            Environment.SetEnvironmentVariable("HOST_ADVER_STRATEGY", "2");
            try { StartToMainMenu(); }
            finally { Environment.SetEnvironmentVariable("HOST_ADVER_STRATEGY", null); }
            Assert.Contains("[host] toast: hi", output(() => NativeBridge.Instance.toastShow("hi")));
            // Opening help twice asks for two interstitials, so only one "interstitial shown" line
            // is expected.
            string log = output(() => { Click(Main + "panel_sub_menu/btn_0"); close("Canvas/dialog_help/img_bg/btn_close"); Click(Main + "panel_sub_menu/btn_0"); });
            Assert.Single(log.Split('\n'), l => l.Contains("interstitial shown"));
        }

        // ---------------- rules ----------------

        class Listener : IAdverListener
        {
            public string uuid { get; set; }
            public List<AdCallbackType> results = new List<AdCallbackType>();
            public void onAdverResult(AdCallbackType a_Result, AdReward a_Reward) { results.Add(a_Result); }
        }

        [Theory]
        [InlineData("completed", AdCallbackType.AT_Succeed, 300)]
        [InlineData("notCompleted", AdCallbackType.AT_NotCompleted, 100)]
        [InlineData("notFinished", AdCallbackType.ACT_NotFinished, 100)]
        [InlineData("failed", AdCallbackType.ACT_Failed, 100)]
        [InlineData("noAdvert", AdCallbackType.ACT_NoAdvert, 100)]
        public void Host_EveryVideoAnswerReachesTheListenerThatAsked(string answer, AdCallbackType result, int diamonds)
        {
            StartToMainMenu();
            AndroidHost.VideoAnswer = answer;
            Listener listener = new Listener { uuid = "test" }, other = new Listener { uuid = "other" };
            NativeBridge.Instance.addListener(listener);
            NativeBridge.Instance.addListener(other);
            // The reward's first argument "test" matches only the first listener's uuid, so the
            // other listener must get nothing.
            NativeBridge.Instance.showVideoAd(new AdReward("test", 0, 0, 1, "", ""));
            Assert.Equal(new[] { result }, listener.results);
            Assert.Empty(other.results);
            // The double button on the sign panel asks for a video; only "completed" pays, taking
            // 100 to 300, and only "failed" shows the message to the player.
            string log = output(() => Click(Sign + "img_content/btn_double"));
            Assert.Contains("[host] rewarded video", log);
            Assert.Equal(diamonds, server.getDiamond());
            Assert.Equal(answer == "failed", log.Contains("未观看视频广告不能获得奖励哦"));
        }

        /// <summary>
        /// daysAgo lists earlier sign-in days. One day ago continues the streak; 2,1 makes today
        /// day three, worth 200. 3,2 leaves a gap and a full week of seven ends the streak, so both
        /// restart at day one with one stored day. 1,0 means already signed today: the button is
        /// disabled, no reward is given and two days stay stored.
        /// </summary>
        [Theory]
        [InlineData(new int[0], 100, 1)]
        [InlineData(new[] { 1 }, 100, 2)]
        [InlineData(new[] { 2, 1 }, 200, 3)]
        [InlineData(new[] { 3, 2 }, 100, 1)]
        [InlineData(new[] { 7, 6, 5, 4, 3, 2, 1 }, 100, 1)]
        [InlineData(new[] { 1, 0 }, 0, 2)]
        public void SignIn_StreakContinuesOnTheNextDayAndRestartsAfterAGapOrAWeek(int[] daysAgo, int reward, int days)
        {
            StartToMainMenu();
            // The sign panel opens by itself on the first start, so it is closed before the stored
            // days are replaced and the panel is opened again from the menu.
            close(Sign + "btn_close");
            PlayerPrefs.SetString("SignInfo", string.Join(",", daysAgo.Select(d => DateTime.UtcNow.AddDays(-d).ToString())));
            Click(Main + "panel_sub_menu/btn_1");
            Assert.Equal(reward > 0, interactable(Sign + "img_content/btn_sign"));
            if (reward > 0) Click(Sign + "img_content/btn_sign");
            Assert.Equal(100 + reward, server.getDiamond());
            Assert.Equal(days, PlayerPrefs.GetString("SignInfo").Split(',').Length);
        }

        /// <summary>
        /// Spun 170 s ago the wheel is still cooling down; 190 s ago it is ready, so the limit lies
        /// between the two.
        /// </summary>
        [Theory]
        [InlineData(170, false)]
        [InlineData(190, true)]
        public void Lottery_TheSpinWaitsForTheCooldown(int secondsAgo, bool ready)
        {
            StartToMainMenu();
            PlayerPrefs.SetString(LotteryUI.key_Lottery, JsonUtility.ToJson(new LotteryInfo { ticks = DateTime.UtcNow.AddSeconds(-secondsAgo).Ticks }));
            // Runs a little over a second of frames before the red marker on the main menu is
            // checked.
            Engine.Run(1.1f);
            Assert.Equal(ready, Find(Main + "btn_lottery/red_circle").activeSelf);
            Click(Main + "btn_lottery");
            Assert.Equal(ready, interactable(Wheel + "btn_lottery"));
            Assert.Equal(!ready, Find(Wheel + "btn_reward").activeSelf);
        }

        /// <summary>
        /// With no save, the create panel opens and no slot is built; one save gives two slots at
        /// ±360; two or three saves give three slots at -512, 0 and 512.
        /// </summary>
        [Theory]
        [InlineData(0, new float[0])]
        [InlineData(1, new[] { -360f, 360f })]
        [InlineData(2, new[] { -512f, 0f, 512f })]
        [InlineData(3, new[] { -512f, 0f, 512f })]
        public void ProgressSlots_LayoutForZeroToThreeSaves(int saves, float[] xs)
        {
            StartToMainMenu();
            for (int i = 0; i < saves; i++) server.addGameProgress(0, i);
            reloadMainMenu();
            Assert.Equal(saves == 0, Find("Canvas/panel_progress/panel_create").activeSelf);
            Assert.Equal(xs, slots().Select(t => ((RectTransform)t).anchoredPosition.x).ToArray());
            // One slot stays a new-game slot except with zero or three saves, hence saves % 3 ==
            // 0.
            Assert.Equal(saves % 3 == 0 ? 0 : 1, slots().Count(t => t.Find("text_content").GetComponent<Text>().text == "新游戏"));
        }

        /// <summary>
        /// The ad strategy of a fresh save folder, with the host's setting.
        /// </summary>
        AdverStrategy strategy(int hostSetting)
        {
            // Reset and new data paths start from empty stored counts, so each strategy begins on
            // its first call of the day.
            Engine.Reset();
            Engine.SetDataPaths(SaveDir, SaveDir);
            AndroidHost.AdverStrategy = hostSetting;
            // Confirms the bridge read the host's setting before the strategy singleton is built
            // from it.
            Assert.Equal(hostSetting, NativeBridge.Instance.adverStrategy);
            return AdverStrategy.Instance;
        }

        [Theory]
        [InlineData(0, new[] { false, false, false })]
        [InlineData(1, new[] { true, true, true })]
        [InlineData(2, new[] { true, false, true })]
        public void AdverStrategy_ShowsTheFirstInterstitialOfTheDayThenEveryNth(int hostSetting, bool[] shown)
        {
            AdverStrategy s = strategy(hostSetting);
            // Three main-menu calls in a row: 0 shows none, 1 shows all, 2 shows the first and the
            // third.
            Assert.Equal(shown, Enumerable.Range(0, 3).Select(i => s.canShowAdver(EventSource.ESMainUI)).ToArray());
            // The shop keeps its own count, so its first call shows whenever ads are enabled;
            // ESEncourageA is never an interstitial source.
            Assert.Equal(hostSetting > 0, s.canShowAdver(EventSource.ESShopUI));
            Assert.False(s.canShowAdver(EventSource.ESEncourageA));
        }

        [Fact]
        public void AdverStrategy_CountsStartAgainOnANewDayAndRewardedOffersCloseAfterTheirCount()
        {
            AdverStrategy s = strategy(2);
            Assert.True(s.canShowAdver(EventSource.ESMainUI));
            // An old stored day makes the next call count as a new day, so the interstitial that
            // would be the skipped second one shows again.
            PlayerPrefs.SetString("AdverDay", "20000101");
            Assert.True(s.canShowAdver(EventSource.ESMainUI));
            Assert.False(s.canEncourage(EventSource.ESMainUI));
            // ESEncourageD can be offered EncourageTimes times, each counted by doEncourage, then
            // closes; ESEncourageA keeps its own count, and with strategy 0 nothing is offered.
            for (int i = 0; i < AdverStrategy.EncourageTimes; i++)
            {
                Assert.True(s.canEncourage(EventSource.ESEncourageD));
                s.doEncourage(EventSource.ESEncourageD);
            }
            Assert.False(s.canEncourage(EventSource.ESEncourageD));
            Assert.True(s.canEncourage(EventSource.ESEncourageA));
            Assert.False(strategy(0).canEncourage(EventSource.ESEncourageA));
        }
    }
}
