/*
 * Upgrade screen where the player spends the selected save's upgrade points on role skills and
 * previews each role. Awake loads the save and its skill-level map and registers with Server.
 * Start builds nine role buttons and three skill rows, then selects index 1. Selecting a button
 * fills the skill rows, description and level icons, and shows a preview model created on first
 * use. Upgrading a skill updates the local map, Server, the points label, the button's progress
 * bars and the preview's clothes.
 */
using stick.ai;
using stick.dao;
using stick.role;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace stick.ui
{
    /*强化界面对象*/
    public class UpgradeUI : MonoBehaviour, IUpdateMoney
    {

        public Text upgrade_point;
        public RectTransform panel_skill;
        public RectTransform panel_btn;
        public RectTransform panel_info;

        public GameObject prefabBtn;    //按钮预设
        public GameObject prefabSkill;  //技能预设
        public Transform _terrain;//自定义地形，简单修改为平地

        private int _currentIndex;//当前配置

        private Button[] btns; //按钮索引
        private Transform[] skills;//显示的技能索引
        private GameObject[] objects;//预览部分的对象

        private AudioClient _audioClient;//播放声效组件

        private Server _server;
        private game_progress _progress;//当前关卡的使用的存档

        //记录每一个技能的等级
        private Dictionary<int, int> _upgrade_relative;

        public string uuid
        {
            get;
            set;
        }
        private UpgradeUI()
        {
            this.uuid = System.Guid.NewGuid().ToString("N");
        }

        void Awake()
        {
            //初始化数据
            _server = Server.getInstance();
            // This registration is paired with removeObserver in OnDestroy.
            _server.addObserver(this);

            var select_progress = GameTmpConfigure.getInstance().getSelectedProgress();
            _progress = _server.getGameProgress(select_progress);
            // _upgrade_relative maps skill id to level for this save. setCurrConfig and
            // update_panel_btn index it directly, so every skill id Server lists must be present.
            _upgrade_relative = _server.getSkillLevelByPid(select_progress);


            // One preview slot per role button, filled on first selection in setCurrConfig.
            objects = new GameObject[9];
        }

        private void OnEnable()
        {
            NativeBridge.Instance.loadShiPing();
        }

        // Use this for initialization
        void Start()
        {
            var audioSource = GameObject.FindGameObjectWithTag("uiAudio");
            if (audioSource)
                _audioClient = audioSource.GetComponent<AudioClient>();

            updateMoney();

            //装载按钮
            btns = new Button[objects.Length];
            skills = new Transform[3];
            Rect rect_btn = panel_btn.rect;
            for (int i = 0; i < btns.Length; ++i)
            {
                var btnObj = GameObject.Instantiate(prefabBtn, panel_btn);
                Rect rect = btnObj.GetComponent<RectTransform>().rect;

                Vector2 pos = new Vector2();
                pos.y = 0;
                // Buttons are spaced evenly so the first and last touch the panel edges. With a
                // panel 900 wide and buttons 100 wide, the step is 800 / 8 = 100, so button 0 sits
                // at x = -400 and button 8 at x = 400.
                pos.x = -rect_btn.width / 2 + rect.width / 2 + (rect_btn.width - rect.width) / (btns.Length - 1) * i;
                btnObj.GetComponent<RectTransform>().anchoredPosition = pos;
                btns[i] = btnObj.GetComponent<Button>();

                btns[i].GetComponent<UpgradeBtnItem>().setFlag(i);
                // This runs after btns[i] is assigned, because update_panel_btn converts the type
                // back to index i and writes into that button.
                update_panel_btn(index_to_type(i));

                //添加监听
                int index = i;
                btns[i].onClick.AddListener(() =>
                {
                    onBtnSelected(index);
                });
            }

            //装载技能栏
            Rect rect_skill = panel_skill.rect;
            for (int i = 0; i < skills.Length; ++i)
            {
                var skillObj = GameObject.Instantiate(prefabSkill, panel_skill);
                Rect rect = skillObj.GetComponent<RectTransform>().rect;

                Vector2 pos = new Vector2();
                pos.x = 0;
                // The three skill rows are spread from top to bottom the same way, with a step of
                // (panel height - row height) / 2.
                pos.y = rect_skill.height / 2 - rect.height / 2 - (rect_skill.height - rect.height) / (skills.Length - 1) * i;
                skillObj.GetComponent<RectTransform>().anchoredPosition = pos;
                skills[i] = skillObj.GetComponent<Transform>();
                skills[i].GetComponent<UpgradeOptionItem>()._delegate = this;
            }

            // Starts on button 1. Only that button is made non-interactable here; the others keep
            // their default.
            setCurrConfig(1);
        }

        //设置当前项
        void setCurrConfig(int index)
        {
            _currentIndex = index;

            btns[index].interactable = false;

            List<upgrade_info> skills_info = _server.getSkillsByType(index_to_type(index));
            for (int i = 0; i < skills.Length; ++i)
            {
                // Rows beyond the role's skill count are hidden, and shown rows get their level
                // from _upgrade_relative.
                if (i < skills_info.Count)
                {
                    skills[i].gameObject.SetActive(true);
                    skills[i]
                        .GetComponent<UpgradeOptionItem>()
                        .setInfo(index_to_type(_currentIndex), skills_info[i].id, skills_info[i].name, skills_info[i].desc, _upgrade_relative[skills_info[i].id]);
                }
                else
                {
                    skills[i].gameObject.SetActive(false);
                }
            }

            //切换人物说明
            var role_info = _server.getRoleBaseInfo(index_to_type(index));
            panel_info
                .Find("text_content")
                .GetComponent<Text>()
                .text = role_info.role_desc;

            //切换人物等级
            var curr_level = _server.get_role_level(_progress.id, index_to_type(index));
            for (int i = 1; i <= 3; ++i)
            {
                Image img = panel_info.Find("level_" + i).GetComponent<Image>();
                // Icons are chosen by role index, slot and whether the role level reaches that
                // slot. Role 2 at level 2 loads 2_1_1, 2_2_1 and 2_3_0. A slot whose sprite is
                // missing is hidden.
                string path = string.Format("Textures/IconUpgrade/{0}_{1}_{2}", index, i, (curr_level >= i) ? 1 : 0);
                Sprite sp = Resources.Load<Sprite>(path);

                if (null == sp)
                {
                    img.gameObject.SetActive(false);
                    continue;
                }

                img.gameObject.SetActive(true);
                img.sprite = sp;
            }

            //切换人物

            string[] names = new string[] {
                "miner","swordsman","archer","warrior","wizard","giant",
                "kite","archer","statue_normal" };


            //实例化对应的对象
            GameObject target = objects[index];
            // Each role's model is created once under _terrain at a fixed position and kept in
            // objects. Its IMovement is disabled so the preview stays in place.
            if (null == target)
            {
                var prefab = Resources.Load<GameObject>("Prefabs/" + names[index]);
                target = GameObject.Instantiate(prefab, _terrain);
                objects[index] = target;
                target.transform.position = new Vector3(0.05f, 0.0f, -0.5f);

                IMovement move = target.GetComponent<IMovement>();
                if (null != move)
                {
                    move.enabled = false;
                }

            }

            //激活对应的对象
            for (int i = 0; i < objects.Length; ++i)
            {
                // Only the selected role's preview is active; slots not yet created are skipped.
                if (null != objects[i])
                {
                    objects[i].SetActive(i == index);
                }
            }

            //更换皮肤
            updateClothes(index);
        }

        private void updateClothes(int index)
        {
            //切换对应皮肤

            var level = _server.get_role_level(_progress.id, index_to_type(index));
            // Body and weapon both take the role level, cast directly to ChangeClothes.Level.
            ChangeClothes change_clothes = objects[index].GetComponent<ChangeClothes>();
            if (change_clothes)
            {
                change_clothes.setBodyLevel((ChangeClothes.Level)level);
                change_clothes.setWeaponLevel((ChangeClothes.Level)level);
            }
        }

        //当按钮被点击时,转化到对应页面
        void onBtnSelected(int idx)
        {
            _audioClient.playEffect("musics/effect_btn_click");

            for (int i = 0; i < btns.Length; ++i)
            {
                // Exactly one button, the selected one, is non-interactable.
                btns[i].interactable = (idx == i) ? false : true;
                if (idx == i)
                {
                    setCurrConfig(i);
                }
            }
        }

        public void onBtnOkClick()
        {
            _audioClient.playEffect("musics/effect_btn_click");

            // Returns to the map by switching the main camera's GameMapUI to the Map layer.
            Camera.main.GetComponent<GameMapUI>().changeLayer(GameMapUI.LayerType.Map);
        }

        //强化技能
        public bool upgradeSkill(RoleType type, int skill_id)
        {
            _audioClient.playEffect("musics/effect_btn_click");

            bool ret = false;
            // An upgrade needs at least one point and a level below SL_Three. It then raises the
            // level locally and on Server, spends one point, and refreshes the points label, that
            // role's button bars and the preview clothes.
            if (_progress.upgradePoint <= 0)
            {
                ret = false;
            }
            else if (_upgrade_relative.ContainsKey(skill_id) && _upgrade_relative[skill_id] < (int)SkillLevel.SL_Three)
            {
                _upgrade_relative[skill_id] += 1;
                _server.upgradeSkill(_progress.id, skill_id);
                _server.updateUpgradePoint(_progress.id, -1);
                ret = true;
                updateMoney();

                //更新按钮的等级信息
                update_panel_btn(type);

                //更新服装等级
                updateClothes(type_to_index(type));
            }
            else
            {
                // This branch is reached both when the id is absent and when the skill is already
                // at SL_Three.
                Debug.LogErrorFormat("Don't exists key {0}", skill_id);
                ret = false;
            }
            return ret;
        }

        /*更新按钮的等级情况*/
        void update_panel_btn(RoleType type)
        {
            List<upgrade_info> _skills_info = _server.getSkillsByType(type);
            // Levels are collected in the order Server lists the role's skills, which is also the
            // order of the button's progress rows.
            int[] levels = new int[_skills_info.Count];
            for (int i = 0; i < _skills_info.Count; ++i)
            {
                levels[i] = _upgrade_relative[_skills_info[i].id];
            }
            int index = type_to_index(type);
            btns[index].GetComponent<UpgradeBtnItem>().setLevel(levels);
        }

        /*将int索引值转化为RoleType类型*/
        RoleType index_to_type(int index)
        {
            // Indices at or above Globals.RoleCount - 1 throw before the switch runs.
            if (index < 0 || index >= Globals.RoleCount - 1)
            {
                throw new System.Exception("out of arange!!!");
            }
            RoleType ret = RoleType.Miner;

            switch (index)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6: ret = (RoleType)index; break;
                case 7:
                // Indices 7 and 8 become the values 501 and 502. type_to_index subtracts 501 and
                // adds 7, so 8 goes to 502 and back.
                case 8: ret = (RoleType)(index - 7 + 501); break;
                default: Debug.LogErrorFormat("Unknow index{0}..", index); break;
            }
            return ret;
        }

        /*将RoleType类型转化为int索引*/
        int type_to_index(RoleType type)
        {
            int ret = -1;
            switch (type)
            {
                case RoleType.Miner:
                case RoleType.Swordsman:
                case RoleType.Archer:
                case RoleType.Warrior:
                case RoleType.Wizard:
                case RoleType.Giant:
                case RoleType.Kite: ret = (int)type; break;
                case RoleType.Archer_Castle:
                case RoleType.Castle: ret = (int)type - 501 + 7; break;
                // Any type outside the mapping logs an error and returns -1.
                default: Debug.LogErrorFormat("Unknow type {0}...", (int)type); break;
            }

            return ret;
        }

        private void OnDestroy()
        {
            _server.removeObserver(this);
        }

        public void updateMoney()
        {
            // Shows the save's upgrade points, not diamonds.
            upgrade_point.text = _progress.upgradePoint.ToString();
        }
    }
}
