/*
 * Shows a reusable confirmation prompt on the nearest canvas, with an OK button and an optional
 * cancel button, and reports the choice as an EDialogEvent. getDialog finds or creates the single
 * DialogNormal under that canvas. showPrompt activates it and starts setText, and a button click
 * plays a sound, distributes the event and closes the dialog. Awake wires the children and then
 * sets _has_setted; setText waits for that flag before writing texts, so a prompt requested before
 * setup finishes still appears.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace stick.ui
{
    public class DialogNormal : IDialog
    {
        /// <summary>
        /// Set true only at the end of Awake; setText polls it so button and prompt texts are not
        /// written into fields that are still null.
        /// </summary>
        private bool _has_setted;
        private Transform img_bg;
        private Text text_prompt;
        private Button btn_ok, btn_cancel;

        /// <summary>
        /// Kept on the instance because setText reads it later, possibly frames after showPrompt
        /// has returned.
        /// </summary>
        private string _str_prompt;


        private utils.AudioClient _audioClient;       

        void Awake()
        {
            this._has_setted = false;
            GameObject gameObjAudio = GameObject.FindGameObjectWithTag("uiAudio");
            if (gameObjAudio)
                this._audioClient = gameObjAudio.GetComponent<utils.AudioClient>();

            this.img_bg = transform.Find("img_bg");
            this.text_prompt = this.img_bg.Find("text_prompt").GetComponent<Text>();
            this.btn_ok = this.img_bg.Find("btn_ok").GetComponent<Button>();
            this.btn_cancel = this.img_bg.Find("btn_cancle").GetComponent<Button>();

            // Hidden until setText fills them, so a first prompt does not show the prefab's
            // placeholder text.
            this.text_prompt.gameObject.SetActive(false);
            this.btn_ok.gameObject.SetActive(false);
            this.btn_cancel.gameObject.SetActive(false);

            this.btn_ok.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.OK);
            });
            this.btn_cancel.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.Cancel);
            });

            this._has_setted = true;
        }

        /// <summary>
        /// 获取面板
        /// </summary>
        /// <param name="currNode"></param>
        /// <returns></returns>
        public static DialogNormal getDialog(Transform currNode)
        {
            Transform canvas = utils.UIUtils.findCanvas(currNode).transform;
            // The lookup uses the fixed name assigned below, so every call for the same canvas
            // reuses one instance instead of stacking copies.
            var ret = canvas.Find("DialogNormal");

            if (null == ret)
            {
                // The prefab root must carry a DialogNormal component, or the final GetComponent
                // returns null.
                GameObject go = Resources.Load<GameObject>("Prefabs/dialog_normal");
                ret = GameObject.Instantiate<GameObject>(go, canvas).transform;
                ret.name = "DialogNormal";
            }
            return ret.GetComponent<DialogNormal>();
        }

        public void showPrompt(string str = "", bool can_select = true, string str_ok = "确定", string str_cancel = "取消")
        {
            this.gameObject.SetActive(true);
            // Moving to last sibling draws the prompt above anything already on the canvas, such
            // as the pause panel that opens it.
            transform.SetAsLastSibling();

            this._str_prompt = str;
            StartCoroutine(setText(can_select, str_ok, str_cancel));
            utils.UIUtils.addShowAction(this.gameObject, GetComponent<Image>(), img_bg);
        }

        private IEnumerator setText(bool can_select, string str_ok, string str_cancel)
        {
            while (true)
            {
                if (!_has_setted)
                {
                    yield return null;
                    continue;
                }
                this.btn_ok.gameObject.SetActive(true);
                this.btn_ok.transform.Find("Text").GetComponent<Text>().text = str_ok;
                this.btn_cancel.transform.Find("Text").GetComponent<Text>().text = str_cancel;

                if (can_select)
                {
                    this.btn_cancel.gameObject.SetActive(true);
                    var pos = this.btn_cancel.GetComponent<RectTransform>().anchoredPosition;
                    // Mirrors OK across the centre on the same y, so a cancel button at x=120 puts
                    // OK at x=-120.
                    this.btn_ok.GetComponent<RectTransform>().anchoredPosition = new Vector2(-pos.x, pos.y);
                }
                else
                {
                    this.btn_cancel.gameObject.SetActive(false);
                    var rt = this.btn_ok.GetComponent<RectTransform>();
                    // With only one button, OK is centred horizontally and keeps its height.
                    rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
                }
                this.text_prompt.gameObject.SetActive(true);
                this.text_prompt.text = _str_prompt;
                break;
            }

            yield return null;
        }

        private void onBtnClick(EDialogEvent type)
        {
            if(this._audioClient)
                this._audioClient.playEffect("musics/effect_btn_click");
            // The event is distributed before closeDialog calls clearEvent, so listeners
            // registered for this prompt are notified first.
            this.distributeEvent(type);
            closeDialog();
        }

        public override void closeDialog()
        {
            this.clearEvent();
            utils.UIUtils.addCloseAction(this.gameObject, GetComponent<Image>(), img_bg);
        }
    }
}
