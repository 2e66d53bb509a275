/*
 * Loads level and prop configuration once from game_level_configure.xml in the persistent data
 * folder, when the shared instance is first requested, and serves it from two dictionaries. Each
 * level element yields a LevelConfigure with its attributes, texts, per-stage spawn lists and
 * reinforcements. It also yields an AI skill-level map that is handed to Server through
 * setSkillConfig, so creating this instance also creates the Server instance. Prop items are then
 * read from the propItems section.
 */
using dsa;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace stick.dao
{
    public class XMLConfigure
    {
        private static XMLConfigure _instance = null;
        Dictionary<int, LevelConfigure> _level_dic;
        Dictionary<PropType, PropItem> _prop_dic;

        public static XMLConfigure getInstance()
        {
            if (_instance == null)
            {
                _instance = new XMLConfigure();
            }
            return _instance;
        }

        private XMLConfigure()
        {
            _level_dic = new Dictionary<int, LevelConfigure>();
            _prop_dic = new Dictionary<PropType, PropItem>();
            string path = Application.persistentDataPath + "/game_level_configure.xml";
            {
                Dictionary<int, Dictionary<int, int>> dic_skill_config = new Dictionary<int, Dictionary<int, int>>();

                XmlDocument xmlDoc = new XmlDocument();
                // Without a resolver, external resources referenced by the document are not
                // fetched while it loads.
                xmlDoc.XmlResolver = null;
                //  如果是可读写Persistent文件夹
                xmlDoc.Load(path);

                // The expected layout is a root data element with levels/level and propItems/item
                // children; a missing section makes the following calls throw
                // NullReferenceException.
                XmlNode levelInfo = xmlDoc.SelectSingleNode("data");

                XmlNodeList levelItems = levelInfo.SelectSingleNode("levels").SelectNodes("level");
                foreach (XmlElement item in levelItems)
                {
                    LevelConfigure levelConfigure = new LevelConfigure();
                    // Attributes are parsed with int.Parse, so a missing or non-numeric value
                    // throws and stops the whole load.
                    levelConfigure.levelId = int.Parse(item.GetAttribute("id"));

                    levelConfigure.mapType = int.Parse(item.GetAttribute("mapType"));
                    levelConfigure.statueType = int.Parse(item.GetAttribute("statueType"));
                    levelConfigure.reward = int.Parse(item.GetAttribute("reward"));

                    levelConfigure.name = item.SelectSingleNode("name").InnerText;
                    levelConfigure.desc = item.SelectSingleNode("desc").InnerText;
                    levelConfigure.cond = item.SelectSingleNode("condition").InnerText;
                    levelConfigure.str_succ = item.SelectSingleNode("str_succ").InnerText;
                    levelConfigure.str_fail = item.SelectSingleNode("str_fail").InnerText;

                    XmlNodeList stageNodes = item.SelectNodes("stage");

                    // Slot 0 holds the default spawn list and stage id k goes to slot k + 1, so
                    // stage ids must run from 0 to count - 1. For example, two stages with ids 0
                    // and 1 fill slots 1 and 2, while an id of 2 would throw
                    // IndexOutOfRangeException.
                    StageItem[][] info = new StageItem[stageNodes.Count + 1][];
                    // 加载默认出兵
                    XmlNode node = item.SelectSingleNode("default");
                    StageItem[] stageItem = getStageItems(node);
                    info[0] = stageItem;

                    foreach (XmlElement stageNode in stageNodes)
                    {
                        int id = int.Parse(stageNode.GetAttribute("id"));
                        StageItem[] items = getStageItems(stageNode);
                        info[id + 1] = items;
                    }
                    levelConfigure.stageInfo = info;

                    // A missing default or reinforcement child passes null to getStageItems, which
                    // then throws.
                    XmlNode reinforcementNode = item.SelectSingleNode("reinforcement");
                    StageItem[] reinforcements = getStageItems(reinforcementNode);
                    levelConfigure.reinforcement = reinforcements;

                    Dictionary<int, int> aiConfig = new Dictionary<int, int>();
                    // The data text is a list of "skillId,level" pairs separated by semicolons.
                    // For example, "101,2;102,1;" gives {101: 2, 102: 1}: the trailing empty piece
                    // is skipped, and pieces without exactly one comma are ignored.
                    string aiConfigStr = item.SelectSingleNode("data").InnerText;
                    string[] aiConfigArr = aiConfigStr.Split(';');
                    foreach (string v in aiConfigArr)
                    {
                        if (v.Length > 0)
                        {
                            string[] skill_inner_node = v.Split(',');
                            if (skill_inner_node.Length == 2)
                            {
                                int upgrade_id = int.Parse(skill_inner_node[0]);
                                int upgrade_level = int.Parse(skill_inner_node[1]);
                                // A repeated skill id within one level throws ArgumentException.
                                aiConfig.Add(upgrade_id, upgrade_level);
                            }
                        }
                    }

                    // A repeated level id throws here, before its skill map is stored.
                    _level_dic.Add(levelConfigure.levelId, levelConfigure);

                    dic_skill_config.Add(levelConfigure.levelId, aiConfig);

                    // This is only logged; a level whose map does not hold 15 entries is still
                    // kept.
                    if (aiConfig.Count != 15)
                    {
                        Debug.LogError("xml configure is error.");
                    }
                }

                // Handed over once, after all levels are read; Server.getAiSkillLevel depends on
                // it.
                Server.getInstance().setSkillConfig(dic_skill_config);

                XmlNode propItems = levelInfo.SelectSingleNode("propItems");
                XmlNodeList propsNodeList = propItems.SelectNodes("item");
                foreach (XmlElement item in propsNodeList)
                {
                    PropItem prop = new PropItem();
                    prop.price = int.Parse(item.SelectSingleNode("price").InnerText);
                    prop.name = item.SelectSingleNode("name").InnerText;
                    prop.desc = item.SelectSingleNode("desc").InnerText;

                    int prop_id = int.Parse(item.GetAttribute("id"));
                    prop.type = (PropType)prop_id;
                    // Ids 0 through 8 are accepted and others are logged and skipped; a repeated
                    // id makes Add throw.
                    if (prop_id > 8 || prop_id < 0)
                    {
                        UnityEngine.Debug.LogError("Unknow Prop type: " + prop_id);
                    }
                    else
                    {
                        _prop_dic.Add((PropType)prop_id, prop);
                    }
                }
            }
        }

        public LevelConfigure getLevelConfigureById(int id)
        {
            // Logs and then throws KeyNotFoundException for an unknown id.
            if (!_level_dic.ContainsKey(id))
            {
                Debug.LogErrorFormat("XMLConfigure: unknow level id {0}...", id);
                throw new System.Collections.Generic.KeyNotFoundException();
            }
            return _level_dic[id];
        }

        private StageItem[] getStageItems(XmlNode p_node)
        {
            // Each item lands at the index given by its order attribute, so orders should run from
            // 0 to n - 1. An order outside that range throws, and a gap leaves that slot at its
            // default.
            XmlNodeList nodeItems = p_node.SelectNodes("item");
            StageItem[] stageArr = new StageItem[nodeItems.Count];
            foreach (XmlElement item in nodeItems)
            {
                int order = int.Parse(item.GetAttribute("order"));
                int type = int.Parse(item.GetAttribute("type"));
                int cnt = int.Parse(item.InnerText);
                StageItem stageItem = new StageItem();
                stageItem.type = (RoleType)type;
                stageItem.count = cnt;
                stageArr[order] = stageItem;
            }
            return stageArr;
        }

        public PropItem getPropByType(PropType propType)
        {
            if (_prop_dic.ContainsKey(propType))
            {
                return _prop_dic[propType];
            }
            // An unknown type is logged and a fresh PropItem is returned instead of throwing.
            Debug.LogError("XMLConfigure.getPropByType(), PropType not found: " + propType);
            return new PropItem();
        }
    }
}
