/*
 * Each case plays the battle scene end to end. It starts a fresh save with startBattle, which
 * loads the level's GameScene and returns the player's king. It then presses HUD buttons by their
 * path under Canvas and advances the engine by single frames or by seconds of game time. Finally
 * it checks the on-screen texts, the kings' gold and unit lists, and the save that Server keeps.
 * The field _progress holds the save id made by startBattle, so every other helper and server
 * check needs startBattle to have run first in the same case.
 */
using System.Collections.Generic;
using System.Linq;
using stick;
using stick.ai;
using stick.dao;
using stick.role;
using stick.tool;
using stick.weapon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using utils;
using Xunit;

namespace tests
{
    /// <summary>
    /// The battle jobs of issue 5 through the registered GameScene, then the rules they rest on.
    /// </summary>
    public class BattleTests : GameTest
    {
        /// <summary>
        /// Prefix for the battle HUD paths, so UI + "panel_train/btn_1" names a button under the
        /// Canvas object.
        /// </summary>
        const string UI = "Canvas/";

        /// <summary>
        /// Read through getInstance on every use, with no cached copy. This is why the last check
        /// in the win case goes to the instance getInstance gives after destroyInstance.
        /// </summary>
        static Server server { get { return Server.getInstance(); } }
        /// <summary>
        /// Id of the save made by startBattle. The server lookups and upgrades below use it.
        /// </summary>
        int _progress;

        /// <summary>
        /// A new save whose current level is currLevel, playing the level at levelIndex; returns the
        /// player's king.
        /// </summary>
        AIManager startBattle(int levelIndex = 0, int currLevel = 0)
        {
            StartToMainMenu();
            // A new save with both arguments 0; its id is kept for later checks.
            _progress = server.addGameProgress(0, 0);
            // Completing level currLevel - 1 moves the save on. For example, currLevel 2 completes
            // level 1, and the replay case then reads currLevel 2 from the save.
            if (currLevel > 0) server.completeLevel(_progress, currLevel - 1);
            GameTmpConfigure tmp = GameTmpConfigure.getInstance();
            tmp.setSelectedProgress(_progress);
            // The level played (levelIndex) is set apart from the save's progress, so an earlier
            // level can be replayed on a later save.
            tmp.setCurrLevelInfo(0, levelIndex);
            int levelId = server.getLevelId(levelIndex);
            tmp.setCurrentLevel(levelId);
            // The scene name is built from the level's mapType in its configuration.
            SceneManager.LoadScene("GameScene_" + XMLConfigure.getInstance().getLevelConfigureById(levelId).mapType);
            // One frame after loading, so the scene's objects are in place before statue_left is
            // searched for.
            Engine.Frame();
            return king();
        }

        /// <summary>
        /// The player's side is the AIManager on statue_left; its enemyManager is the other side.
        /// </summary>
        static AIManager king() { return GameObject.Find("statue_left").GetComponent<AIManager>(); }

        /// <summary>
        /// Copied to an array because a death takes the unit out of the king's lists (the armour
        /// case checks this), which would break a loop over the live list.
        /// </summary>
        static IMovement[] units(AIManager king, RoleType type) { return king.getSoldiers()[type].ToArray(); }

        static float hp(Component c) { return c.GetComponent<CouldAttack>().CurrHP; }

        [Fact]
        public void TrainedSwordsmanJoinsTheKing()
        {
            AIManager left = startBattle();
            Click(UI + "panel_train/btn_1");
            // Gold starts at 400 (the pause case holds it there), so a swordsman costs 125.
            Assert.Equal("275", TextAt(UI + "img_gold/text"));
            Assert.Equal("1", TextAt(UI + "panel_train/btn_1/text_count"));
            // Training takes about two seconds (the queue case sees it half done after one), so
            // 2.1 s finishes it.
            Engine.Run(2.1f);
            Assert.Single(units(left, RoleType.Swordsman));
            Assert.Equal("0", TextAt(UI + "panel_train/btn_1/text_count"));
        }

        [Fact]
        public void MinerDigsAndBringsGoldHome()
        {
            AIManager left = startBattle();
            Click(UI + "panel_order/btn_1");
            Engine.Run(14f);
            // One castle tick (30) in 14 s; the rest is a miner's bag of 20.
            Assert.True(left.Gold >= 450, "gold " + left.Gold);
            Assert.Equal(left.Gold.ToString(), TextAt(UI + "img_gold/text"));
            // Only the mines on the player's half, at x below 0, are summed.
            Assert.True(GameObject.FindGameObjectsWithTag("GoldMine").Where(m => m.transform.position.x < 0).Sum(m => m.GetComponent<stick.tool.GoldMine>().totalGold) < 4000);
        }

        [Fact]
        public void OrdersMoveTheArmy()
        {
            AIManager left = startBattle();
            left.addMovementToKing(RoleType.Swordsman);
            left.addMovementToKing(RoleType.Swordsman);
            // panel_order/btn_1 gathers the army near x -26; btn_2 below is the Attack order.
            Click(UI + "panel_order/btn_1");
            Engine.Run(5f);
            Assert.All(units(left, RoleType.Swordsman), m => Assert.InRange(m.transform.position.x, -27f, -25f));
            Click(UI + "panel_order/btn_2");
            Engine.Run(2f);
            Assert.Equal(Instruction.Attack, left.currInstruction);
            // Under Attack the swordsmen march right, past x -22 within two seconds.
            Assert.All(units(left, RoleType.Swordsman), m => Assert.True(m.transform.position.x > -22f));
        }

        [Fact]
        public void PropIsSpentAndTakesEffect()
        {
            AIManager left = startBattle();
            IMovement sword = left.addMovementToKing(RoleType.Swordsman);
            Click(UI + "panel_prop/btn_1");
            Engine.Frame();
            Assert.Equal("0", TextAt(UI + "panel_prop/btn_1/text_count"));
            Assert.Equal(0, server.getPropCount(PropType.Swrod));
            // The sword prop halves AttackRate to 0.5.
            Assert.Equal(0.5f, sword.attr.AttackRate, 3);
            // None left: a press does nothing.
            Click(UI + "panel_prop/btn_1");
            // A second BuffComponent would mean the empty press was not ignored.
            Assert.Single(sword.GetComponents<BuffComponent>());

            CouldAttack statue = left.GetComponent<CouldAttack>();
            statue.beAttack(500, 0, null);
            Click(UI + "panel_prop/btn_4");
            // The prop on btn_4 restores the statue's 500 lost HP in full.
            Assert.Equal(statue.TotalHP, statue.CurrHP);
        }

        [Fact]
        public void ArcherShootsAnArrowThatHurts()
        {
            AIManager left = startBattle();
            // The Attack order, so the archer advances toward the enemy.
            Click(UI + "panel_order/btn_2");
            IMovement archer = left.addMovementToKing(RoleType.Archer);
            IMovement enemy = left.enemyManager.addMovementToKing(RoleType.Warrior);
            // The warrior is put within the archer's reach on the player's half.
            enemy.transform.position = new Vector3(-20, 0, -7f);
            // The target holds still: the game's lead on a moving target can miss.
            enemy.enabled = false;
            Engine.Run(5f);
            Assert.Equal(enemy.transform, archer.AttackAim);
            Assert.True(hp(enemy) < enemy.attr.TotalHP);
        }

        [Fact]
        public void StatueDeathShowsTheWinAndCompletesTheLevel()
        {
            AIManager left = startBattle();
            int diamond = server.getDiamond();
            // Two seconds of play, which the result dialog shows as 00:02.
            Engine.Run(2f);
            left.enemyManager.GetComponent<CouldAttack>().beAttack(100000, 0, null);
            Engine.Run(0.5f);
            Assert.Equal("胜利！获得钻石和技能点。", TextAt(UI + "dialog_result/image_bg/img_prompt/text"));
            Assert.Equal("20", TextAt(UI + "dialog_result/image_bg/img_diamond/text"));
            Assert.Equal("00:02", TextAt(UI + "dialog_result/image_bg/img_time/text"));
            game_progress progress = server.getGameProgress(_progress);
            Assert.Equal(1, progress.currLevel);
            // A first clear adds the per-level upgrade points and 20 diamonds.
            Assert.Equal(GameBaseLayer.UpgradePointsPerLevel, progress.upgradePoint);
            Assert.Equal(diamond + 20, server.getDiamond());

            Click(UI + "dialog_result/image_bg/btn_next");
            RunUntilScene("GameMap");
            Engine.Run(0.5f);
            // Clearing level 0 unlocks the map button btn_1, which then has no map_lock child.
            Assert.Null(Find("ui_map/layer_aim/btn_1").transform.Find("map_lock"));
            Assert.Equal((diamond + 20).ToString(), TextAt("ui_map/layer_ui/img_diamond/text"));
            Assert.Equal("1", TextAt("ui_map/layer_ui/img_upgrade/text"));
            Server.destroyInstance();
            // The play time of 2 s is read after the Server instance is dropped, so it must
            // outlast that instance.
            Assert.Equal(2, server.getGameProgress(_progress).time);
        }

        [Fact]
        public void DraggingTheGroundMovesTheCameraWithTheFinger()
        {
            startBattle();
            float x = Camera.main.transform.position.x;
            // A leftward drag (negative dx) must move the camera toward +x. With the distances
            // given below this is about 1.64 units: 2 × 0.577 × 6 / 0.423 / 10.
            Assert.True(UIInput.Drag(Find(UI + "panel_drag"), -192));
            // A tenth of the 1920 px screen is a tenth of the ground in view: 2 tan 30° times the
            // 6 / sin 25° from the camera to the floor.
            Assert.Equal(2 * Mathf.Tan(30 * Mathf.Deg2Rad) * 6 / Mathf.Sin(25 * Mathf.Deg2Rad) / 10, Camera.main.transform.position.x - x, 2);
        }

        [Fact]
        public void PauseStopsTheBattleAndResumeGoesOn()
        {
            AIManager left = startBattle();
            Click(UI + "btn_pause");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Find(UI + "dialog_pause").activeSelf);
            Transform miner = units(left, RoleType.Miner)[0].transform;
            Vector3 at = miner.position;
            // With timeScale 0, eleven seconds bring no gold and no movement: gold stays at 400
            // and the miner stays put.
            Engine.Run(11f);
            Assert.Equal(400, left.Gold);
            Assert.Equal(0f, Vector3.Distance(at, miner.position), 1);
            Click(UI + "dialog_pause/img_bg/btn_resume");
            Engine.Run(0.5f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Find(UI + "dialog_pause").activeSelf);
            Engine.Run(10f);
            // Once the game is resumed, gold grows past 400 again within ten seconds.
            Assert.True(left.Gold > 400);
        }

        [Fact]
        public void RetryReloadsAndReturnGoesToTheMap()
        {
            AIManager left = startBattle();
            Click(UI + "btn_pause");
            Click(UI + "dialog_pause/img_bg/btn_retry");
            Engine.Run(0.5f);
            // Retry reloads the scene, so the king found now is a new object.
            Assert.NotSame(left, king());
            // Retry also undoes the pause's timeScale of 0.
            Assert.Equal(1f, Time.timeScale);
            Click(UI + "btn_pause");
            Click(UI + "dialog_pause/img_bg/btn_exit");
            Engine.Run(0.5f);
            // Leaving asks for confirmation; the OK button of DialogNormal goes on to the map.
            Click(UI + "DialogNormal/img_bg/btn_ok");
            RunUntilScene("GameMap");
        }

        [Fact]
        public void ReplayWinAndLossKeepTheSave()
        {
            // Level 0 is replayed on a save already at level 2.
            AIManager left = startBattle(0, 2);
            int diamond = server.getDiamond();
            left.enemyManager.GetComponent<CouldAttack>().beAttack(100000, 0, null);
            Engine.Run(0.5f);
            // A replayed level gives no diamonds and leaves the save's level where it was.
            Assert.Equal("0", TextAt(UI + "dialog_result/image_bg/img_diamond/text"));
            Assert.Equal(2, server.getGameProgress(_progress).currLevel);
            Assert.Equal(diamond, server.getDiamond());

            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            Engine.Frame();
            // The player's own statue falls, which is the loss.
            king().GetComponent<CouldAttack>().beAttack(100000, 0, null);
            Engine.Run(0.5f);
            Assert.Equal("失败了，强化角色后再来。", TextAt(UI + "dialog_result/image_bg/img_prompt/text"));
            // A loss hides the next button.
            Assert.False(Find(UI + "dialog_result/image_bg/btn_next").activeSelf);
            Assert.Equal(2, server.getGameProgress(_progress).currLevel);
            Click(UI + "dialog_result/image_bg/btn_retry");
            Assert.Equal(1200, hp(king()));
        }

        [Fact]
        public void DamageIsCutByArmourAndDeathLeavesTheLists()
        {
            AIManager left = startBattle();
            IMovement warrior = left.addMovementToKing(RoleType.Warrior);
            CouldAttack health = warrior.GetComponent<CouldAttack>();
            // armour 30, block 3: 130 * 100 / 130 - 3
            health.beAttack(130, 0, null);
            // 130 × 100 / 130 - 3 = 97 HP lost.
            Assert.Equal(220 - 97, health.CurrHP, 3);
            health.beAttack(0, 0, null);
            // A zero hit still costs 1 HP (from 220 - 97 down to 220 - 98), so each hit does at
            // least 1 damage.
            Assert.Equal(220 - 98, health.CurrHP, 3);
            health.beAttack(1000, 0, null);
            Assert.Equal(0, left.getTypeMovementCount(RoleType.Warrior));
            Assert.Null(left.FindAIBySerializationId(warrior.SerializationId));
            // A dead unit leaves the king's count and lookup at once and is disabled.
            Assert.False(warrior.enabled);
            Engine.Run(2.1f);
            // After two seconds the object is destroyed; Unity's == operator reports a destroyed
            // object as null.
            Assert.True(warrior == null);
        }

        [Fact]
        public void TrainingQueueIsSerialAndCancelRefunds()
        {
            AIManager left = startBattle();
            Click(UI + "panel_train/btn_1");
            Click(UI + "panel_train/btn_0");
            Click(UI + "panel_train/btn_1");
            // 400 - 125 (swordsman) - 100 (miner) - 125 (swordsman) = 50.
            Assert.Equal(50, left.Gold);
            // Too little gold: nothing happens.
            Click(UI + "panel_train/btn_0");
            Assert.Equal(50, left.Gold);
            Engine.Run(1f);
            // One second into a two-second training, the shadow's fill is about half.
            Assert.InRange(Find(UI + "panel_train/btn_1/shadow").GetComponent<UnityEngine.UI.Image>().fillAmount, 0.4f, 0.6f);
            Click(UI + "panel_train/btn_1/btn_cancel");
            // Cancelling returns the queued swordsman's 125 gold: 50 + 125 = 175.
            Assert.Equal(175, left.Gold);
            Assert.Equal("1", TextAt(UI + "panel_train/btn_1/text_count"));
            Engine.Run(1.1f);
            Assert.Single(units(left, RoleType.Swordsman));
            // The queue is serial: the swordsman is done at two seconds, while the miner has only
            // just started, so the two miners the battle starts with are still two.
            Assert.Equal(2, left.getTypeMovementCount(RoleType.Miner));
            Engine.Run(3f);
            Assert.Equal(3, left.getTypeMovementCount(RoleType.Miner));
            // With the queue empty, the miner button's cancel is hidden again.
            Assert.False(Find(UI + "panel_train/btn_0/btn_cancel").activeSelf);
        }

        [Fact]
        public void UnitsAlignIntoRowsAndLanes()
        {
            AIManager left = startBattle();
            for (int i = 0; i < 5; i++) left.addMovementToKing(RoleType.Swordsman);
            Click(UI + "panel_order/btn_1");
            Engine.Run(6f);
            MapGrid grid = left.mapGrid;
            // Lanes 1 to 4 of the map grid, as world z values.
            float[] lanes = Enumerable.Range(1, 4).Select(grid.gridYToWorldPositionZ).ToArray();
            IMovement[] swords = units(left, RoleType.Swordsman);
            Assert.All(swords, m => Assert.Contains(lanes, z => Mathf.Abs(z - m.transform.position.z) < 0.1f));
            // Four in the front row at the idle line, the fifth a row (0.8) behind.
            float idle = left.lineInfo.idle_l;
            Assert.Equal(4, swords.Count(m => Mathf.Abs(m.transform.position.x - idle) < 0.1f));
            Assert.Equal(1, swords.Count(m => Mathf.Abs(m.transform.position.x - (idle - 0.8f)) < 0.1f));
        }

        [Fact]
        public void AFarSlotMoreThan45DegreesOffTheXAxisIsReachedAlongADiagonal()
        {
            AIManager left = startBattle();
            foreach (RoleType type in new[] { RoleType.Swordsman, RoleType.Archer, RoleType.Warrior, RoleType.Wizard, RoleType.Giant, RoleType.Kite })
            {
                IMovement unit = left.addMovementToKing(type);
                // The unit must be under MoveTo before its patrol is computed.
                unit.CurrInstruction = IMovement.EMovementInstruction.MoveTo;
                Vector3 from = unit.transform.position;
                unit.notifyComputePatrol(from + new Vector3(2, 0, 6));
                // The target lies 2 along x and 6 along z, about 72° off the x axis. The first
                // patrol point is 6 along x and 6 along z, on the 45° line, for each of the six
                // unit types.
                Assert.True((unit.patrolPoints[0] - (from + new Vector3(6, 0, 6))).magnitude < 0.01f, type + " " + unit.patrolPoints[0]);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void MinerClaimsFollowTheirMinesWhenMinesAreDugOut(int dugOut)
        {
            AIManager left = startBattle();
            // Three more miners join the two the battle starts with.
            for (int i = 0; i < 3; i++) left.addMovementToKing(RoleType.Miner);
            Click(UI + "panel_order/btn_1");
            Engine.Run(1f);
            GoldMine[] mines = GameObject.FindGameObjectsWithTag("GoldMine").Select(g => g.GetComponent<GoldMine>()).ToArray();
            // The fuller mine goes first, so the other one moves up in the list.
            foreach (GoldMine mine in mines.Where(m => m.transform.position.x < 0).OrderByDescending(m => m.lookCount).Take(dugOut)) mine.totalGold = 0;
            Engine.Run(0.5f);
            // Every claim is released once when the miners die.
            foreach (IMovement miner in units(left, RoleType.Miner)) miner.GetComponent<CouldAttack>().beAttack(1000, 0, null);
            // A count below 0 would mean that some claim was released twice.
            Assert.All(mines, m => Assert.True(m.lookCount >= 0, m.name + " " + m.lookCount));
        }

        [Fact]
        public void EnemyBuildsItsStagesAttacksAndFallsBack()
        {
            AIManager left = startBattle();
            AIManager right = left.enemyManager;
            Engine.Run(1.2f);
            // Stage 0 is free: a miner and a swordsman.
            Assert.Equal(1, right.getTypeMovementCount(RoleType.Miner));
            Assert.Equal(1, right.getTypeMovementCount(RoleType.Swordsman));
            // The gold left once stage 0 is built.
            Assert.Equal(75, right.Gold);
            Engine.Run(2.5f);
            Assert.Equal(2, right.getTypeMovementCount(RoleType.Swordsman));
            // After its second swordsman the enemy attacks.
            Assert.Equal(Instruction.Attack, right.currInstruction);
            foreach (IMovement m in units(right, RoleType.Swordsman)) m.GetComponent<CouldAttack>().beAttack(1000, 0, null);
            Engine.Frame();
            // Losing its swordsmen turns the enemy to Defense within a frame.
            Assert.Equal(Instruction.Defense, right.currInstruction);

            // Reinforcements, once: the player attacks with more than 6 more and the statue is below half.
            Click(UI + "panel_order/btn_2");
            for (int i = 0; i < 8; i++) left.addMovementToKing(RoleType.Miner);
            right.GetComponent<CouldAttack>().beAttack(800, 0, null);
            Engine.Run(0.2f);
            // The enemy had no swordsmen after the deaths above; two come back as reinforcements.
            Assert.Equal(2, right.getTypeMovementCount(RoleType.Swordsman));
            // Past the plan's end its last stage is built too: an archer.
            right.Gold += 150;
            Engine.Run(4f);
            Assert.Equal(1, right.getTypeMovementCount(RoleType.Archer));
        }

        [Fact]
        public void UpgradedSkillsReachTheTrainedUnits()
        {
            startBattle();
            Click(UI + "panel_train/btn_1");
            Engine.Run(2.1f);
            AIAttribute plain = units(king(), RoleType.Swordsman)[0].attr;
            // A swordsman's base values: 100 HP, 10 armour, 15 damage.
            Assert.Equal((100, 10, 15f), (plain.TotalHP, plain.Armor, plain.Damage));

            // Skill 20 (HP +20, armour +5) at level 2; skill 21 stays at 0.
            Assert.Equal(1, server.upgradeSkill(_progress, 20));
            server.upgradeSkill(_progress, 20);
            // The scene is reloaded so that newly trained units pick up the upgraded skill.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            Engine.Frame();
            Click(UI + "panel_train/btn_1");
            Engine.Run(2.1f);
            IMovement sword = units(king(), RoleType.Swordsman)[0];
            // Two levels of skill 20: HP 100 + 2 × 20 = 140, armour 10 + 2 × 5 = 20; damage is
            // untouched.
            Assert.Equal((140, 20, 15f), (sword.attr.TotalHP, sword.attr.Armor, sword.attr.Damage));
            Assert.Equal(140f, hp(sword));
        }

        [Fact]
        public void WizardKeepsItsSonsUpToTheLimit()
        {
            AIManager left = startBattle();
            // The enemy is switched off so that nothing attacks the wizard's summons.
            left.enemyManager.enabled = false;
            IMovement wizard = left.addMovementToKing(RoleType.Wizard, true);
            Assert.Equal(4, wizard.attr.SonLimit);
            Engine.Run(15f);
            // Within fifteen seconds the wizard has summoned up to its SonLimit of 4.
            Assert.Equal(4, left.getTypeMovementCount(RoleType.Wizard_son));
            units(left, RoleType.Wizard_son)[0].GetComponent<CouldAttack>().beAttack(1000, 0, null);
            Assert.Equal(3, left.getTypeMovementCount(RoleType.Wizard_son));
            Engine.Run(5f);
            // A lost summon is replaced within five seconds.
            Assert.Equal(4, left.getTypeMovementCount(RoleType.Wizard_son));
        }

        [Fact]
        public void BuffsAndStunsEndAfterTheirTime()
        {
            AIManager left = startBattle();
            IMovement sword = left.addMovementToKing(RoleType.Swordsman);
            BuffComponent buff = sword.gameObject.AddComponent<BuffComponent>();
            buff.buffType = BuffComponent.BufferType.Buff;
            buff.buffInfo = BuffFactory.buildBuff(BuffType.Damage, 1, 1);
            Debuff stun = BuffFactory.buildDebuff(DebuffType.Stun, DamageType.Physical, 0, 2);
            sword.GetComponent<CouldAttack>().beAttack(0, 0, new List<Debuff> { stun });
            Engine.Frame();
            // The damage buff doubles 15 to 30, and the stun is in force.
            Assert.Equal(30f, sword.attr.Damage);
            Assert.True(sword.OutOfControl);
            Engine.Run(1.1f);
            // After about a second the buff is over, but the two-second stun still holds.
            Assert.Equal(15f, sword.attr.Damage);
            Assert.True(sword.OutOfControl);
            Engine.Run(1f);
            Assert.False(sword.OutOfControl);
            // Once expired, the buff's component is removed as well.
            Assert.Empty(sword.GetComponents<BuffComponent>());
        }
    }
}
