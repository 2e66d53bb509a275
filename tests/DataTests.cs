/*
 * Checks the game's data layer on copies of the shipped databases and level XML: Server for saves,
 * skills, currency, props, training and levels, XMLConfigure for level and prop settings, and
 * ArrowManager's aiming angle. ContainerTests check the dsa containers and utils byte helpers
 * without game data. GameTest's constructor makes a fresh temporary save folder and clears the
 * Server and XMLConfigure singletons, and DataTests' constructor then copies the shipped files
 * into that folder, so each test changes only its own copy.
 */
using System;
using System.Collections.Generic;
using stick;
using stick.dao;
using stick.weapon;
using UnityEngine;
using Xunit;

namespace tests
{
    /// <summary>
    /// The data jobs through the game's own classes on the shipped data.
    /// </summary>
    public class DataTests : GameTest
    {
        /// <summary>
        /// Implements IUpdateMoney only to count how many times the server notifies it.
        /// </summary>
        private class Observer : IUpdateMoney
        {
            public string uuid { get; set; }
            public int calls;
            public void updateMoney() { calls++; }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from a fresh copy of the
        /// shipped files.
        /// </summary>
        public DataTests()
        {
            UseShippedData();
        }

        [Fact]
        public void NewProgressAtEachDifficultyHasOneRelationRowPerUpgradeAndIsDeletedWithThem()
        {
            Server server = Server.getInstance();
            for (int difficult = 0; difficult < 3; difficult++)
            {
                int id = server.addGameProgress(0, difficult);
                game_progress progress = server.getAllGameProgress().Find(p => p.id == id);
                Assert.Equal(difficult, progress.difficult);
                Assert.Equal(0, progress.currLevel);
                Dictionary<int, int> levels = server.getSkillLevelByPid(id);
                // A new save gets one skill-level entry per upgrade, 15 with the shipped data, all
                // at level 0.
                Assert.Equal(15, levels.Count);
                Assert.All(levels.Values, level => Assert.Equal(0, level));

                // Deleting a save also removes its skill-level rows, so both lookups by the old id
                // come back empty.
                server.deleteGameProgress(id);
                Assert.Null(server.getGameProgress(id));
                Assert.Empty(server.getSkillLevelByPid(id));
            }
        }

        [Fact]
        public void CompletingALevelMovesCurrLevelAndUnlocksRoles()
        {
            Server server = Server.getInstance();
            int id = server.addGameProgress(0, 0);
            Assert.Equal(new[] { true, true, false, false, false, false, false }, server.getValidRole(id));

            // Completing level index 0 takes currLevel from 0 to 1 and opens role 2 but not role
            // 3.
            server.completeLevel(id, 0);
            Assert.Equal(1, server.getGameProgress(id).currLevel);
            Assert.True(server.getValidRole(id)[2]);
            Assert.False(server.getValidRole(id)[3]);

            // After the reset, getInstance reads the save folder again, so currLevel 1 shows the
            // change was written to the save, not only kept in memory.
            ResetGameSingletons();
            Assert.Equal(1, Server.getInstance().getGameProgress(id).currLevel);
        }

        [Fact]
        public void AnUpgradeRaisesTheSkillAndTheRoleLevelFollows()
        {
            Server server = Server.getInstance();
            int id = server.addGameProgress(0, 0);
            Observer observer = new Observer();
            server.addObserver(observer);
            // updateUpgradePoint returns the change it was given, not the total: +2 then -1 takes
            // the points from 0 to 2 to 1, with one notification per change.
            Assert.Equal(2, server.updateUpgradePoint(id, 2));
            Assert.Equal(-1, server.updateUpgradePoint(id, -1));
            Assert.Equal(1, server.getGameProgress(id).upgradePoint);
            Assert.Equal(2, observer.calls);

            // Keeps a role type with exactly one skill; if several qualify, the last in enum order
            // wins.
            upgrade_info single = null;
            foreach (RoleType type in Enum.GetValues(typeof(RoleType)))
            {
                if (server.getSkillsByType(type).Count == 1) single = server.getSkillsByType(type)[0];
            }
            Assert.Equal(1, server.get_role_level(id, (RoleType)single.role_type));
            // Both calls return 1 though the save holds one point, so Server.upgradeSkill does not
            // gate on points; two raises make skill and role level 2.
            Assert.Equal(1, server.upgradeSkill(id, single.id));
            Assert.Equal(1, server.upgradeSkill(id, single.id));
            Assert.Equal(2, server.getSkillLevelByPid(id)[single.id]);
            Assert.Equal(2, server.get_role_level(id, (RoleType)single.role_type));
            // id + 1 has no saved row, and the call returns 0.
            Assert.Equal(0, server.upgradeSkill(id + 1, single.id));
        }

        [Fact]
        public void DiamondsAndPropsChangeAndTellEachObserver()
        {
            Server server = Server.getInstance();
            Observer first = new Observer(), second = new Observer();
            server.addObserver(first);
            server.addObserver(second);
            int diamond = server.getDiamond();
            // Unlike updateUpgradePoint, updateDiamond and updateProp return the new total; three
            // changes notify each registered observer three times.
            Assert.Equal(diamond + 50, server.updateDiamond(50));
            int props = server.getPropCount(PropType.Giant);
            Assert.Equal(props + 1, server.updateProp(PropType.Giant, 1));
            Assert.Equal(props, server.updateProp(PropType.Giant, -1));
            Assert.Equal(3, first.calls);
            Assert.Equal(3, second.calls);

            // A removed observer is no longer notified, and the -50 restores the starting
            // diamonds.
            server.removeObserver(first);
            server.updateDiamond(-50);
            Assert.Equal(3, first.calls);
            Assert.Equal(diamond, server.getDiamond());
        }

        [Fact]
        public void TrainInfoAndBuildTime()
        {
            Server server = Server.getInstance();
            Dictionary<RoleType, train_info> info = server.getTrainInfo();
            Assert.Equal(7, info.Count);
            train_info sword = info[RoleType.Swordsman];
            // Build time is price / 31.25 + time, so a price of 125 and a time of 5 would give 4 +
            // 5 = 9.
            Assert.Equal(sword.price / 31.25f + sword.time, server.evaluateRoleBuildTime(RoleType.Swordsman));
            Assert.Equal(0f, server.evaluateRoleBuildTime(RoleType.Castle));
        }

        [Fact]
        public void LevelIdsAndInitialGold()
        {
            Server server = Server.getInstance();
            // Level index i maps to id 101 + i for the ten levels; index 12 is past them and
            // yields 1000000.
            Assert.Equal(101, server.getLevelId(0));
            Assert.Equal(110, server.getLevelId(9));
            Assert.Equal(1000000, server.getLevelId(12));
            // Starting gold for level 101 is 400 with the flag set and 200 without; an unknown id
            // gives 0.
            Assert.Equal(400, server.getInitGold(101, true));
            Assert.Equal(200, server.getInitGold(101, false));
            Assert.Equal(0, server.getInitGold(999, true));
        }

        [Fact]
        public void XmlLevelsStagesAndProps()
        {
            XMLConfigure xml = XMLConfigure.getInstance();
            for (int i = 0; i < 10; i++)
            {
                LevelConfigure level = xml.getLevelConfigureById(Server.getInstance().getLevelId(i));
                // Every level has map type 0 or 1, every stage item a positive count, and an AI
                // skill-level map of 15 entries.
                Assert.InRange(level.mapType, 0, 1);
                Assert.All(level.stageInfo, stage => Assert.All(stage, item => Assert.True(item.count > 0)));
                Assert.Equal(15, Server.getInstance().getAiSkillLevel(level.levelId).Count);
            }
            // Level 103 records no statue as -1; an unknown id throws instead of returning null.
            Assert.Equal(-1, xml.getLevelConfigureById(103).statueType);
            Assert.Throws<KeyNotFoundException>(() => xml.getLevelConfigureById(5));
            for (int i = 0; i < 8; i++)
            {
                PropItem prop = xml.getPropByType((PropType)i);
                Assert.Equal((PropType)i, prop.type);
                Assert.True(prop.price > 0);
            }
            Assert.Null(xml.getPropByType(PropType.Upgrade).name);
        }

        [Fact]
        public void AnArrowAimedAtAReachableTargetReachesItAtEachSpeed()
        {
            ArrowManager manager = new GameObject("ArrowManager").AddComponent<ArrowManager>();
            Engine.Frame();
            Vector3 src = new Vector3(0, 1, 0);
            foreach (float v in new[] { 18f, 30f, 35f })
            {
                foreach (Vector3 dst in new[] { new Vector3(4, 0, 3), new Vector3(-20, 0, 0), new Vector3(30, 2, -5) })
                {
                    float theta = manager.getTheta(src, dst, v, Vector3.zero);
                    // Replays the drag-free projectile path: from (0,1,0) to (4,0,3) the
                    // horizontal distance x is 5, and y0 + tan θ·x − 9.8·x²/(2v²cos²θ) must come
                    // within 0.3 of the target height.
                    float x = new Vector2(dst.x - src.x, dst.z - src.z).magnitude;
                    float cos = Mathf.Cos(theta);
                    float y = src.y + Mathf.Tan(theta) * x - 9.8f * x * x / (2 * v * v * cos * cos);
                    Assert.True(Mathf.Abs(y - dst.y) < 0.3f, v + " " + dst + " misses by " + (y - dst.y));
                }
            }
        }
    }

    /// <summary>
    /// The containers and byte helpers the battle and the arrow table rest on.
    /// </summary>
    public class ContainerTests
    {
        [Fact]
        public void QueueWrapsAroundAndRefusesFullAndEmpty()
        {
            dsa.Queue<int> queue = new dsa.Queue<int>(3);
            // Empty dequeue and front throw IndexOutOfRangeException; enqueue on a full queue
            // throws StackOverflowException.
            Assert.Throws<IndexOutOfRangeException>(() => queue.dequeue());
            Assert.Throws<IndexOutOfRangeException>(() => queue.front());
            queue.enqueue(1); queue.enqueue(2); queue.enqueue(3);
            Assert.Throws<StackOverflowException>(() => queue.enqueue(4));
            Assert.Equal(1, queue.dequeue());
            // The fourth value fits by wrapping after one dequeue; at(i) counts from the front.
            queue.enqueue(4);
            Assert.Equal(3, queue.size());
            Assert.Equal(new[] { 2, 3, 4 }, new[] { queue.at(0), queue.at(1), queue.at(2) });
            Assert.Equal(4, queue.back());
            Assert.Throws<IndexOutOfRangeException>(() => queue.at(3));
            queue.clear();
            Assert.True(queue.empty());
        }

        [Fact]
        public void CycleArrayDropsTheOldestWhenFull()
        {
            dsa.CycleArray<float> array = new dsa.CycleArray<float>(3, 0f);
            Assert.Empty(array.get());
            // With capacity 3, adding 1 to 5 keeps the newest three, oldest first.
            for (int i = 1; i <= 5; i++) array.add(i);
            Assert.Equal(new[] { 3f, 4f, 5f }, array.get());
            array.clear();
            Assert.Empty(array.get());
            Assert.Equal(6f, dsa.hop.accumulate<float>(new[] { 1f, 2f, 3f }, 0f, (a, b) => a + b));
        }

        [Fact]
        public void BytesReadBackAndTheCursorMoves()
        {
            byte[] bytes = new byte[16];
            int write = 0, read = 0;
            utils.Utils.writeInt32(-7, bytes, ref write);
            utils.Utils.writeFloat(1.5f, bytes, ref write);
            utils.Utils.writeDouble(Math.PI, bytes, ref write);
            // Each write moves the cursor by the value's size, 4 + 4 + 8 = 16, and the reads
            // follow the same order; a further write at 16 throws.
            Assert.Equal(16, write);
            Assert.Equal(-7, utils.Utils.getInt32(bytes, ref read));
            Assert.Equal(1.5f, utils.Utils.getFloat(bytes, ref read));
            Assert.Equal(Math.PI, utils.Utils.getDouble(bytes, ref read));
            Assert.Throws<IndexOutOfRangeException>(() => utils.Utils.writeInt32(1, bytes, ref write));
        }
    }
}
