/*
 * Runs a help panel with seven tab buttons along its bottom. Clicking one moves an arrow under it,
 * disables that button and enables the others. Start finds the children and wires the close and
 * tab buttons. Enabling and closing hand the panel, its Image and _img_bg to the UIUtils show and
 * close actions. Disabling resets the arrow and buttons to the first tab.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

namespace stick.ui
{
    public class HelpUI : MonoBehaviour
    {
        private AudioClient _audioClient;

        [SerializeField]
        private Transform _img_bg;
        private const int btn_count = 7;
        private Transform _panel_desc;
        private Transform _panel_info;
        private Button[] buttons;
        private RectTransform _arrow;

        private HelpUI()
        {
            // Sized here so the array holds btn_count slots before Start fills them from btn_0 to
            // btn_6.
            this.buttons = new Button[btn_count];
        }

        void Start()
        {
            GameObject go = GameObject.FindGameObjectWithTag("uiAudio");
            if (null != go) _audioClient = go.GetComponent<AudioClient>();

            Transform img_bg = this.transform.Find("img_bg");
            img_bg.Find("btn_close").GetComponent<Button>().onClick.AddListener(this.closeHelpUI);
            this._panel_desc = img_bg.Find("panel_all_desc");
            this._panel_info = img_bg.Find("panel_single");

            Transform bottom_panel = img_bg.Find("panel_bottom");
            this._arrow = bottom_panel.Find("flag_arrow").GetComponent<RectTransform>();
            for (int i = 0; i < this.buttons.Length; i++)
            {
                this.buttons[i] = bottom_panel.Find("btn_" + i).GetComponent<Button>();
                int idx = i;
                this.buttons[i].onClick.AddListener(() =>
                {
                    this.onRoleSelected(idx);
                });
            }
            // The arrow keeps its own y and takes only the x of the chosen button. Button 0 starts
            // as the selected, disabled one.
            this._arrow.anchoredPosition = new Vector2(this.buttons[0].GetComponent<RectTransform>().anchoredPosition.x, this._arrow.anchoredPosition.y);
            this.buttons[0].interactable = false;
        }

        private void onRoleSelected(int index)
        {
            this._audioClient.playEffect("musics/effect_btn_click");
            this._arrow.anchoredPosition = new Vector2(this.buttons[index].GetComponent<RectTransform>().anchoredPosition.x, this._arrow.anchoredPosition.y);
            for (int i = 0; i < this.buttons.Length; i++)
            {
                // Only the selected button is non-interactable, so it can't be clicked again while
                // chosen.
                this.buttons[i].interactable = !(index == i);
            }
        }

        private void closeHelpUI()
        {
            this._audioClient.playEffect("musics/effect_btn_click");
            UIUtils.addCloseAction(this.gameObject, this.GetComponent<Image>(), this._img_bg);
        }

        private void OnEnable()
        {
            UIUtils.addShowAction(this.gameObject,this.GetComponent<Image>(),this._img_bg);
        }

        private void OnDisable()
        {
            // Resetting on disable means the panel reopens on the first tab.
            this._arrow.anchoredPosition = new Vector2(this.buttons[0].GetComponent<RectTransform>().anchoredPosition.x, this._arrow.anchoredPosition.y);
            for (int i = 0; i < this.buttons.Length; i++) this.buttons[i].interactable = i != 0;
        }
    }
}
