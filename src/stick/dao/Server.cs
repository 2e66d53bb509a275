/*
 * The single shared access point to two local SQLite databases: a game-data file holding skills,
 * role stats, training costs and level ids, and a user file holding save progresses, diamonds,
 * prop counts and per-progress skill levels. The constructor loads skills, role stats, progresses
 * and global data into memory. Later reads come from these caches or query the database on each
 * call. Writes update the database first and mirror the change into the caches only when rows were
 * affected. Changes to upgrade points, props and diamonds notify the registered IUpdateMoney
 * observers. AI skill levels per level arrive through setSkillConfig.
 */
using dsa;
using System.Collections.Generic;
using System.Data;
using UnityEngine;
using utils;
using System;
using System.Security.Principal;

namespace stick.dao
{
    /// <summary>
    ///  负责读写本地数据库
    /// </summary>
    public class Server
    {
        static Server _instance = null;
        /// <summary>
        /// Creates the instance on the first call, which opens both database files and loads every
        /// cache.
        /// </summary>
        public static Server getInstance()
        {
            if (_instance == null)
            {
                _instance = new Server();
            }
            return _instance;
        }

        /// <summary>
        /// Closes both databases.
        /// </summary>
        public static void destroyInstance()
        {
            // After this, the next getInstance call builds a fresh instance and reloads everything
            // from the files.
            if (_instance != null)
            {
                _instance._gameDB.closeDB();
                _instance._userDB.closeDB();
                _instance = null;
            }
        }

        /// <summary>
        /// Returned by getLevelId when no configured level matches the requested index.
        /// </summary>
        const int baseLevelId = 1000000; // 自定义地图的基础index

        private Server()
        {
            // Both files live under Application.persistentDataPath. The first holds static game
            // tables and the second holds save data.
            _gameDB = new SQLOperator("URI=file:" + Application.persistentDataPath + "/stickwar.db");
            _userDB = new SQLOperator("URI=file:" + Application.persistentDataPath + "/stickwar_user.db");

            // Seeded with the current millisecond (0 to 999); it is used only to pick new progress
            // ids.
            _random = new System.Random(DateTime.UtcNow.Millisecond);
            _game_progresses = new List<game_progress>();
            _skill_info = new List<upgrade_info>();
            _skill_info_dic = new Dictionary<RoleType, List<upgrade_info>>();
            // Every defined RoleType gets an empty list first, so initPersistentData can index
            // _skill_info_dic by any defined role type without a missing-key error.
            foreach (RoleType pRoleType in Enum.GetValues(typeof(RoleType)))
            {
                _skill_info_dic.Add(pRoleType, new List<upgrade_info>());
            }
            _role_info_dic = new Dictionary<RoleType, RoleBaseInfo>();
            // Static tables are loaded from the game database first, then save data from the user
            // database.
            initPersistentData();
            initVariableData();

            initGameLevel();
        }

        ~Server()
        {
            _gameDB = null;
            _userDB = null;
        }

        /// <summary>
        /// Notifies each registered observer that money-related values changed; it is called after
        /// upgrade point, prop and diamond updates.
        /// </summary>
        private void distribute()
        {
            for (int i = 0; i < observers.Count; i++)
            {
                observers[i].updateMoney();
            }
        }

        //////// 观察者模式相关函数
        private List<IUpdateMoney> observers = new List<IUpdateMoney>();
        public void addObserver(IUpdateMoney item)
        {
            // There is no duplicate check, so an observer added twice is notified twice per
            // change.
            observers.Add(item);
        }

        public void removeObserver(IUpdateMoney item)
        {
            observers.Remove(item);
        }

        private void initPersistentData()
        {
            // Each skill row goes into the flat list, kept in query order, and into the list for
            // its role type. The column positions read below match this select list.
            string sql = "select `id`,`role_type`,`hp`,`damage`,`crit`,`rate`,`armor`,`block`,`speed`,`limit`,`bagCapacity`,`desc`,`name` from upgrade_info;";
            IDataReader reader = _gameDB.executeQuerySQL(sql);
            while (reader.Read())
            {
                upgrade_info item = new upgrade_info();
                item.id = reader.GetInt32(0);
                item.role_type = reader.GetInt32(1);
                item.hp = reader.GetInt32(2);
                item.damage = reader.GetInt32(3);
                item.crit = reader.GetFloat(4);
                item.rate = reader.GetFloat(5);
                item.armor = reader.GetInt32(6);
                item.block = reader.GetInt32(7);
                item.speed = reader.GetFloat(8);
                item.limit = reader.GetInt32(9);
                item.bagCapacity = reader.GetInt32(10);
                item.desc = reader.GetString(11);
                item.name = reader.GetString(12);
                _skill_info.Add(item);
                // A role_type value not defined in RoleType throws KeyNotFoundException here.
                _skill_info_dic[(RoleType)item.role_type].Add(item);
            }
            reader.Dispose();
            reader = null;

            // Read after upgrade_info because each role's skills_id array is filled from the
            // already grouped skill lists.
            sql = "select `id`,`hp`,`damage`,`crit`,`rate`,`armor`,`block`,`speed`,`attackRange`,`chaseRange`,`arriveRange`,`sonLimit`,`bagCapacity`,`role_desc` from role_info;";
            reader = _gameDB.executeQuerySQL(sql);

            while (reader.Read())
            {
                // The id column is the role type, so a repeated id makes Dictionary.Add throw.
                RoleType type = (RoleType)reader.GetInt32(0);
                RoleBaseInfo item = new RoleBaseInfo();
                item.hp = reader.GetInt32(1);
                item.damage = reader.GetInt32(2);
                item.crit = reader.GetFloat(3);
                item.rate = reader.GetFloat(4);
                item.armor = reader.GetInt32(5);
                item.block = reader.GetInt32(6);
                item.speed = reader.GetFloat(7);
                item.attackRange = reader.GetInt32(8);
                item.chaseRange = reader.GetInt32(9);
                item.arriveRange = reader.GetInt32(10);
                item.sonLimit = reader.GetInt32(11);
                item.bagCapacity = reader.GetInt32(12);
                item.role_desc = reader.GetString(13);
                // 初始化角色的技能
                item.skills_id = new int[_skill_info_dic[type].Count];
                // Copies skill ids in the order the skills were read; for example, a role with
                // skills 11 and 12 gets skills_id {11, 12}.
                for (int i = 0; i < item.skills_id.Length; i++)
                {
                    item.skills_id[i] = _skill_info_dic[type][i].id;
                }
                _role_info_dic.Add(type, item);
            }
            reader.Dispose();
            reader = null;
        }

        private void initVariableData()
        {
            string sql = "select id, difficult, time, upgradePoint, currLevel, is_unlimited, zombies from game_progress;";
            IDataReader reader = _userDB.executeQuerySQL(sql);
            while (reader.Read())
            {
                // A column count other than 7 is only logged; the row is still read.
                if (reader.FieldCount != 7)
                {
                    UnityEngine.Debug.LogError("getAllgame_progress error");
                }
                game_progress item = new game_progress();
                item.id = reader.GetInt32(0);
                item.difficult = reader.GetInt32(1);
                item.time = reader.GetInt32(2);
                item.upgradePoint = reader.GetInt32(3);
                item.currLevel = reader.GetInt32(4);
                item.isUnlimited = reader.GetInt32(5);
                item.zombies = reader.GetInt32(6);
                _game_progresses.Add(item);
            }

            reader.Dispose();
            reader = null;

            // Builds "select diamond,prop0,...,prop7 from global_data;", so reader column 1 + i
            // holds prop i.
            sql = "select diamond";
            for (int i = 0; i < 8; i++)
            {
                sql += ",prop" + i;
            }
            sql += " from global_data;";
            reader = _userDB.executeQuerySQL(sql);
            _globalData = new global_data();
            // With several rows the last one wins; with none, the values stay as a new global_data
            // leaves them.
            while (reader.Read())
            {
                _globalData.diamond = reader.GetInt32(0);
                for (int i = 0; i < 8; i++)
                {
                    _globalData.propCount[i] = reader.GetInt32(1 + i);
                }
            }

            reader.Dispose();
            reader = null;
        }

        /// <summary>
        /// 根据progress的currLevel，获得可用的角色类型
        /// </summary>
        public bool[] getValidRole(int progressId)
        {
            // For an unknown progressId, getGameProgress returns null and this line throws
            // NullReferenceException.
            int currLevel = getGameProgress(progressId).currLevel;
            bool[] ret = new bool[7];
            for (int i = 0; i < ret.Length; i++)
            {
                // A role unlocks once currLevel is strictly above its condition. For example,
                // currLevel 3 unlocks roles with condition 2 but not roles with condition 3.
                ret[i] = currLevel > Globals.roleUnLockCondition[i];
            }
            return ret;
        }

        /// <summary>
        /// 通过id获得技能信息
        /// </summary>
        public upgrade_info getSkillById(int id)
        {
            upgrade_info ret = null;
            // A linear search over every loaded skill; it returns null when no id matches.
            foreach (upgrade_info item in _skill_info)
            {
                if (item.id == id)
                {
                    ret = item;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// 获得某个角色类型的所有技能信息
        /// </summary>
        public List<upgrade_info> getSkillsByType(RoleType type)
        {
            // Returns the cached list itself, so changes made by the caller alter the cache.
            return _skill_info_dic[type];
        }
        /// <summary>
        /// 获得玩家独立的键--技能id, 值--技能等级 的字典
        /// </summary>
        public Dictionary<int, int> getSkillLevelByPid(int progress_id)
        {
            Dictionary<int, int> ret = new Dictionary<int, int>();
            // Queried on every call rather than cached; a duplicate upgrade_id row makes Add
            // throw.
            string sql = string.Format("select upgrade_id, upgrade_level from relation_progress_upgrade where progress_id=={0};", progress_id);
            IDataReader reader = _userDB.executeQuerySQL(sql);
            while (reader.Read())
            {
                int upgrade_id = reader.GetInt32(0);
                int upgrade_lv = reader.GetInt32(1);
                ret.Add(upgrade_id, upgrade_lv);
            }
            reader.Dispose();
            reader = null;
            return ret;
        }

        /// <summary>
        /// 升级某个技能
        /// </summary>
        public int upgradeSkill(int progress_id, int skill_id)
        {
            // Only the database changes. The method returns the affected row count, which is 0
            // when the progress has no row for this skill.
            string sql = string.Format("update relation_progress_upgrade set upgrade_level=upgrade_level+1 where progress_id=={0} and upgrade_id=={1};", progress_id, skill_id);
            return _userDB.executeUpdateSQL(sql);
        }

        /// <summary>
        /// 改变玩家的技能点
        /// </summary>
        public int updateUpgradePoint(int progress_id, int value)
        {
            // A negative value spends points. Only when a row changed is the cached progress
            // adjusted, observers notified and value returned; otherwise the method returns 0.
            string sql = string.Format("update game_progress set upgradePoint=upgradePoint+{0} where id={1};", value, progress_id);
            int count = _userDB.executeUpdateSQL(sql);
            if (count > 0)
            {
                foreach (game_progress item in _game_progresses)
                {
                    if (item.id == progress_id)
                    {
                        item.upgradePoint += value;
                    }
                }

                distribute();

                return value;
            }
            return 0;
        }


        /// <summary>
        /// 获得某个角色的初始属性
        /// </summary>
        public RoleBaseInfo getRoleBaseInfo(RoleType type)
        {
            // An unknown type is logged and null is returned instead of throwing.
            if (!_role_info_dic.ContainsKey(type))
            {
                Debug.LogErrorFormat("Unknow role type: {0}", (int)type);
                return null;
            }
            return _role_info_dic[type];
        }

        public Dictionary<RoleType, train_info> getTrainInfo()
        {
            Dictionary<RoleType, train_info> ret = new Dictionary<RoleType, train_info>();

            // Read from the database on every call; a repeated role_type makes Add throw.
            string sql = "select role_type,time,price from train_info;";
            IDataReader reader = _gameDB.executeQuerySQL(sql);
            while (reader.Read())
            {
                train_info item = new train_info();
                item.role_type = reader.GetInt32(0);
                item.time = reader.GetFloat(1);
                item.price = reader.GetInt32(2);
                ret.Add((RoleType)item.role_type, item);
            }
            reader.Dispose();
            reader = null;

            return ret;
        }

        /// <summary>
        /// 读取某条数据
        /// </summary>
        public int getInitGold(int levelId, bool isLeft)
        {
            // No matching row leaves both amounts at 0; with several rows the last one wins.
            string sql = "select gold_left,gold_right from conf_game_level where id=" + levelId + ";";
            IDataReader reader = _gameDB.executeQuerySQL(sql);
            int goldLeft = 0, goldRight = 0;
            while (reader.Read())
            {
                goldLeft = reader.GetInt32(0);
                goldRight = reader.GetInt32(1);
            }
            reader.Close();
            reader = null;
            return isLeft ? goldLeft : goldRight;
        }

        /// <summary>
        /// 添加一个游戏进度
        /// </summary>
        public int addGameProgress(int type, int difficult)
        {
            // The ids already loaded in memory are collected so the new id cannot clash with an
            // existing progress.
            HashSet<int> idHashSet = new HashSet<int>();
            foreach (game_progress item in _game_progresses)
            {
                idHashSet.Add(item.id);
            }
            int allocId = 0;
            while (true) 
            {
                // Draws ids from 0 to 9999 until a free one appears; the loop ends only when such
                // an id exists.
                allocId = _random.Next(10000);
                if (!idHashSet.Contains(allocId))
                {
                    break;
                }
            }

            List<string> sqlList = new List<string>();
            // The progress row and one level-0 relation row per loaded skill are inserted in a
            // single transaction, so a failure leaves neither.
            sqlList.Add(string.Format("insert into game_progress(`id`,`difficult`, `time`, `upgradePoint`, `currLevel`, `is_unlimited`, `zombies`) VALUES({0},{1},{2},{3},{4},{5},{6});", allocId, difficult, 0, 0, 0, 0, 0));
            for (int i = 0; i < _skill_info.Count; i++)
            {
                sqlList.Add(string.Format("insert into relation_progress_upgrade(progress_id, upgrade_id, upgrade_level) values({0},{1},{2});", allocId, _skill_info[i].id, 0));
            }
            _userDB.executeMultiSQL(sqlList);
            string sql = string.Format("select id, difficult, time, upgradePoint, currLevel, is_unlimited, zombies from game_progress where id=={0};", allocId);
            // Reloads the row instead of building it locally; a rolled-back transaction has thrown
            // before this.
            IDataReader reader = _userDB.executeQuerySQL(sql);
            while (reader.Read())
            {
                game_progress item = new game_progress();
                item.id = reader.GetInt32(0);
                item.difficult = reader.GetInt32(1);
                item.time = reader.GetInt32(2);
                item.upgradePoint = reader.GetInt32(3);
                item.currLevel = reader.GetInt32(4);
                item.isUnlimited = reader.GetInt32(5);
                item.zombies = reader.GetInt32(6);
                _game_progresses.Add(item);
            }
            reader.Dispose();
            reader = null;

            return allocId;
        }

        /// <summary>
        /// 删除某个进度
        /// </summary>
        public void deleteGameProgress(int progress_id)
        {
            List<string> sqlList = new List<string>();
            // Relation rows are deleted before their progress row, both within one transaction.
            sqlList.Add(string.Format("delete from relation_progress_upgrade where progress_id=={0};", progress_id));
            sqlList.Add(string.Format("delete from game_progress where id=={0}", progress_id));
            _userDB.executeMultiSQL(sqlList);

            // The cache is touched only after the transaction succeeds, because executeMultiSQL
            // throws on failure.
            for (int i = 0; i < _game_progresses.Count; i++)
            {
                if (_game_progresses[i].id == progress_id)
                {
                    _game_progresses.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// 获得游戏进度
        /// </summary>
        public game_progress getGameProgress(int id)
        {
            game_progress ret = null;
            foreach (game_progress item in _game_progresses)
            {
                if (item.id == id)
                {
                    ret = item;
                    break;
                }
            }
            return ret;
        }

        public List<game_progress> getAllGameProgress()
        {
            // Returns the live cached list, which addGameProgress and deleteGameProgress modify.
            return _game_progresses;
        }

        /// <summary>
        /// 获得当前的关卡id
        /// </summary>
        /// <param name="levelIdx">关卡极端index</param>
        /// <param name="isEndless">是否是无尽模式-1或者自定义关卡模式0</param>
        public int getLevelId(int levelIdx, int isEndless = 0)
        {
            // isEndless is matched against is_endless; with several matches, the last id read is
            // used.
            string sql = string.Format("select id from conf_game_level where level=={0} and is_endless=={1};", levelIdx, isEndless);
            IDataReader reader = _gameDB.executeQuerySQL(sql);
            int levelId = -1;
            while (reader.Read())
            {
                levelId = reader.GetInt32(0);
            }
            // No match falls back to baseLevelId and is logged, so callers always get an id.
            if (levelId == -1)
            {
                levelId = baseLevelId;
                Utils.Log(string.Format("Server::getLevelId({0},{1}), Get Level id failed...", levelIdx, isEndless));
            }
            reader.Dispose();
            reader = null;
            return levelId;
        }

        /// <summary>
        /// 读取xml得到的配置，通过level_id确定加载配置
        /// </summary>
        private Dictionary<int, Dictionary<int, int>> _dic_skill_config;
        /// <summary>
        /// Must be called before getAiSkillLevel, which otherwise dereferences a null dictionary;
        /// XMLConfigure calls it while loading its XML.
        /// </summary>
        public void setSkillConfig(Dictionary<int, Dictionary<int, int>> conf)
        {
            _dic_skill_config = conf;
        }

        /// <summary>
        /// 获得的是一个 技能id--技能等级 的字典
        /// </summary>
        public Dictionary<int, int> getAiSkillLevel(int levelId)
        {
            if (_dic_skill_config.ContainsKey(levelId))
            {
                return _dic_skill_config[levelId];
            }
            // An unknown level id is logged and an empty dictionary is returned.
            Debug.LogError("Unknow level id..." + levelId);
            return new Dictionary<int, int>();
        }

        public int getDiamond()
        {
            return _globalData.diamond;
        }

        public int getPropCount(PropType type)
        {
            // The integer value of PropType is the index into propCount and matches column
            // prop{index} in global_data.
            return _globalData.propCount[(int)type];
        }

        public int updateProp(PropType type, int add)
        {
            int i = (int)type;
            // There is no where clause, so every global_data row is updated. For example, type 2
            // with add 5 gives "update global_data set prop2=prop2+5".
            string sql = string.Format("update global_data set prop{0}=prop{0}+{1}", i, add);
            int affectRows = _userDB.executeUpdateSQL(sql);
            // The cache follows only when a row changed, yet observers are notified in both cases
            // and the cached count is returned.
            if (affectRows != 0)
            {
                _globalData.propCount[i] = _globalData.propCount[i] + add;
            }
            else
            {
                Debug.LogError("Server.updateProp(): no data has changed...");
            }
            distribute();
            return _globalData.propCount[i];
        }

        // 添加钻石
        public int updateDiamond(int addition)
        {
            // Follows the same pattern as updateProp: a negative addition spends diamonds, and the
            // method returns the cached total after the update.
            string sql = string.Format("update global_data set diamond=diamond+{0};", addition);
            int affectRows = _userDB.executeUpdateSQL(sql);
            if (affectRows != 0)
            {
                _globalData.diamond += addition;
            }
            else
            {
                Debug.LogError("Server:addDiamond(): no data has changed...");
            }
            distribute();
            return _globalData.diamond;
        }

        /// <summary>
        /// 当前关卡完成, 设置进度
        /// </summary>
        /// <param name="level_id">当前已经完成的关卡</param>
        public void completeLevel(int progress_id, int level_id)
        {
            // Overwrites currLevel with level_id + 1 rather than keeping the larger value; for
            // example, finishing level 4 sets currLevel to 5.
            string sql = string.Format("update game_progress set currLevel={0} where id=={1};", level_id + 1, progress_id);
            int affectRows = _userDB.executeUpdateSQL(sql);
            if (affectRows > 0)
            {
                foreach (game_progress item in _game_progresses)
                {
                    if (item.id == progress_id)
                    {
                        item.currLevel = level_id + 1;
                    }
                }
            }
            else
            {
                Utils.Log("Server.completeLevel(): update currLevel error...");
            }
        }

        public void updateProgressTime(int progress_id, int time)
        {
            // Adds to the stored play time only; the cached game_progress.time is not changed
            // here.
            string sql = string.Format("update game_progress set `time`=`time`+{0} where id=={1};", time, progress_id);
            int affectRows = _userDB.executeUpdateSQL(sql);
            if (affectRows == 0)
            {
                Debug.LogWarning("Server::updateProgressTime() failed...");
            }
        }

        /// <summary>
        /// 计算训练角色的时间
        /// </summary>
        public float evaluateRoleBuildTime(RoleType a_Type)
        {
            float rcTime = 0;

            // 读取训练信息
            var trainInfo = getTrainInfo();
            switch (a_Type)
            {
                case RoleType.Miner:
                case RoleType.Swordsman:
                case RoleType.Archer:
                case RoleType.Warrior:
                case RoleType.Wizard:
                case RoleType.Giant:
                case RoleType.Kite:
                    // Price adds one time unit per 31.25 of price. For example, price 125 with
                    // base time 2 gives 125 / 31.25 + 2 = 6.
                    rcTime = trainInfo[a_Type].price / 31.25f + trainInfo[a_Type].time;
                    break;
                // These types are not trained and take no time; types not listed here also give 0.
                case RoleType.Wizard_son:
                case RoleType.Archer_Castle:
                case RoleType.Castle:
                    rcTime = 0; break;
                default:
                    break;
            }

            return rcTime;
        }

        public int get_role_level(int progressId, RoleType type)
        {
            List<upgrade_info> skills = getSkillsByType(type);
            Dictionary<int, int> relative = getSkillLevelByPid(progressId);
            // Sums the progress's current levels over this role's skills; a skill with no relation
            // row makes relative[v.id] throw KeyNotFoundException.
            int current = hop.accumulate<int, upgrade_info>(skills.ToArray(), 0, delegate (int r, upgrade_info v)
            {
                return r + relative[v.id];
            });
            // The maximum total, reached when every skill is at SkillLevel.SL_Three.
            int sum = (int)SkillLevel.SL_Three * skills.Count;
            return compute_role_level(current, sum);
        }

        /// <summary>
        /// role_level range [1, 3]
        /// </summary>
        public int compute_role_level(int curr, int amount)
        {
            int role_level = 1;
            // amount is the maximum total level, and its value picks the band table used for curr.
            switch (amount)
            {
                case 3:
                    // With a maximum total of 3, curr is used as is except that 0 becomes 1; for
                    // example, curr 2 gives 2.
                    role_level = curr == 0 ? 1 : curr; break;
                case 6:
                    // Bands for a total of 6: 0 to 2 gives 1, 3 to 4 gives 2, and anything else,
                    // including a negative curr, gives 3. For example, curr 4 gives 2.
                    if (0 <= curr && curr <= 2)
                        role_level = 1;
                    else if (3 <= curr && curr <= 4)
                        role_level = 2;
                    else
                        role_level = 3;
                    break;
                default:
                    // Any other total uses the bands 0 to 3, 4 to 7 and above; for example, curr 5
                    // gives 2 and curr 9 gives 3.
                    if (0 <= curr && curr <= 3)
                        role_level = 1;
                    else if (4 <= curr && curr <= 7)
                        role_level = 2;
                    else
                        role_level = 3;
                    break;
            }
            return role_level;
        }

        private void initGameLevel()
        {
        }

        SQLOperator _gameDB;
        SQLOperator _userDB;
        global_data _globalData;
        System.Random _random;
        /// <summary>
        /// Cached save progresses, kept in step with the user database by the add, delete and
        /// update methods.
        /// </summary>
        List<game_progress> _game_progresses;
        /// <summary>
        /// Every skill in query order; addGameProgress creates one relation row per entry.
        /// </summary>
        List<upgrade_info> _skill_info;
        /// <summary>
        /// The same skill objects grouped by role type, with an entry for every RoleType.
        /// </summary>
        Dictionary<RoleType, List<upgrade_info>> _skill_info_dic;
        Dictionary<RoleType, RoleBaseInfo> _role_info_dic;
    }
}
