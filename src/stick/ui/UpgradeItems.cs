/*
 * Two components for the upgrade screen. UpgradeBtnItem shows a role flag and up to three skill
 * progress bars on a role button. UpgradeOptionItem shows one skill row and forwards its upgrade
 * click to UpgradeUI. Levels are drawn as thirds of a fill bar and as text against
 * SkillLevel.SL_Three.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using stick.dao;

namespace stick.ui {
    public class UpgradeBtnItem : MonoBehaviour {
        // 由顶至下...
        private const int type_counts = 9;
        private const int item_counts = 3;

        private GameObject[] logos;
        private ItemProgress[] items;
        private bool hasSetPos;

        private sealed class ItemProgress {
            public RectTransform root;
            public Image progress;
            public Transform full;
        }

        /// <summary>
        /// Room for 9 flags and 3 progress rows; Awake fills them from the children flag0-flag8 and
        /// item0-item2.
        /// </summary>
        private UpgradeBtnItem() {
            logos = new GameObject[type_counts];
            items = new ItemProgress[item_counts];
            for (int i = 0; i < item_counts; i++)
            {
                items[i] = new ItemProgress();
            }
        }

        void Awake() {
            for (int i = 0; i < type_counts; i++) {
                logos[i] = this.transform.Find("flag" + i).gameObject;
            }

			for(int i = 0; i < item_counts; i++) {
				items[i].root = this.transform.Find("item" + i).GetComponent<RectTransform>();

                items[i].full = items[i].root.Find("flag_full");
                items[i].progress = items[i].root.Find("progress").GetComponent<Image>();
			}
        }

        public void setLevel(int[] levels) {
            // The layout shift runs only on the first call, because the offsets are relative to
            // the current positions and would add up on repeats. With one level, item0 moves to
            // item1's height at x 0 and the other rows hide. With two levels, the rows move down
            // by 5 and 17 and row 2 hides.
            if (!hasSetPos) {
                switch (levels.Length) {
                    case 1:
                        items[0].root.anchoredPosition = new Vector2 (0, items[1].root.anchoredPosition.y);

                        items[1].root.gameObject.SetActive(false);
                        items[2].root.gameObject.SetActive(false);
                        break;
                    case 2:
                        items[0].root.anchoredPosition = new Vector2 (0, items[0].root.anchoredPosition.y - 5);
                        items[1].root.anchoredPosition = new Vector2 (0, items[1].root.anchoredPosition.y - 17);
                        items[2].root.gameObject.SetActive(false);
                        break;
                    case 3:
                        break;
                    default:
                        break;
                }
            }

            // levels must hold at most 3 entries. The fill is level / 3, so level 2 gives about
            // 0.667. The full flag is only ever switched on here, when a level reaches SL_Three.
            for (int i = 0; i < levels.Length; i++) {
                items[i].progress.fillAmount = levels[i] * 0.33333333f;

                if ((int)SkillLevel.SL_Three == levels[i]) {
                    items[i].full.gameObject.SetActive(true);
                }
            }

            hasSetPos = true;
        }

        /// <summary>
        /// Shows only the flag whose index equals type.
        /// </summary>
        public void setFlag(int type) {
            for (int i = 0; i < logos.Length; i++) {
                logos[i].SetActive(type == i);
            }
        }
    }

    public class UpgradeOptionItem : MonoBehaviour {

        public UpgradeUI _delegate;

        public Text text_name;
        public Text text_content;
        public Image img_level;
        public Text text_level;

        private RoleType role_type;
        private int skill_id;
        private string skill_name;
        private string skill_desc;
        private int skill_level;

        public UpgradeOptionItem() {

        }

        /// <summary>
        /// The values are stored first. The labels are redrawn only while the object is active,
        /// since a coroutine cannot start on an inactive object; otherwise the stored values wait
        /// for a later call.
        /// </summary>
        public void setInfo(RoleType type, int skill_id, string name, string desc, int level) {
            role_type = type;
            this.skill_id = skill_id;
            skill_name = name;
            skill_desc = utils.StringUtils.formatUIStr (desc);
            skill_level = level;

            if (this.gameObject.activeSelf)
            {
                StartCoroutine(UpdateInfo());
            }
        }

        /// <summary>
        /// The row raises its own level only when UpgradeUI accepts the upgrade. For example, 1
        /// becomes 2, shown with a fill of about 0.667.
        /// </summary>
        public void onBtnUpgradeClick() {
            if (_delegate.upgradeSkill(role_type, skill_id)) {
                skill_level++;
                text_level.text = string.Format("{0}/{1}", skill_level, (int)SkillLevel.SL_Three);
                img_level.fillAmount = 0.33333333f * skill_level;           
            }
            else {
               // 金额不足
               Debug.Log("upgrade failed...");
            }
        }

        System.Collections.IEnumerator UpdateInfo()
        {
            // Because the coroutine is started only while active, the labels are normally written
            // on the first pass and the loop ends. Otherwise it waits frame by frame until the
            // object becomes active.
            while (true) {
                if (this.gameObject.activeSelf) {
                    text_name.text = skill_name;
                    text_content.text = skill_desc;
                    text_level.text = string.Format("{0}/{1}", skill_level, (int)SkillLevel.SL_Three);
                    img_level.fillAmount = 0.333333f * skill_level;
                    
                    break;
                }
                yield return new WaitForEndOfFrame ();
            }

            yield return null;
        }
    }
}
