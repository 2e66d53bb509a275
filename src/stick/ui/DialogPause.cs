/*
 * Runs the in-game pause panel, with resume, close, retry and exit buttons plus music and effect
 * toggles bound to AudioManager volumes. Resume, close and retry distribute their event and close
 * the panel at once. Exit instead opens a DialogNormal confirmation and leaves the panel open. The
 * reply closes the panel and becomes ReturnMap on OK or Resume otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace stick.ui
{
    public class DialogPause : IDialog
    {
        [SerializeField]
        private Transform img_bg;


        [SerializeField]
        private Button btn_resume, btn_retry, btn_exit, btn_close;

        [SerializeField]
        private Toggle _toggleMusic;

        [SerializeField]
        private Toggle _toggleEffect;

        private utils.AudioClient _audioClient;

        private utils.AudioManager _audioManager;

        void Awake()
        {
            _audioManager = utils.AudioManager.Instance;

            GameObject gameObjAudio = GameObject.FindGameObjectWithTag("uiAudio");
            if (gameObjAudio)
                this._audioClient = gameObjAudio.GetComponent<utils.AudioClient>();
            btn_resume.onClick.AddListener(() =>
            {
                onBtnClick(EDialogEvent.Resume);
            });

            btn_retry.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.Retry);
            });

            btn_exit.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.ReturnMap);
            });

            btn_close.onClick.AddListener(() =>
            {
                this.onBtnClick(EDialogEvent.Resume);
            });


            this._toggleEffect.onValueChanged.AddListener((bool isOn) =>
            {
                onToggleValueChanged("effect");
            });

            this._toggleMusic.onValueChanged.AddListener((bool isOn) =>
            {
                this.onToggleValueChanged("music");
            });

            // The listeners are already attached, so when this changes isOn, Toggle fires
            // onValueChanged and the handler writes defaultVolume or 0 back. A stored effect
            // volume of 0.3 can therefore become defaultVolume.
            this._toggleEffect.isOn = this._audioManager.EffectVolume == 0 ? false : true;
            this._toggleMusic.isOn = this._audioManager.MusicVolume == 0 ? false : true;
        }

        public void showDialog()
        {
            utils.UIUtils.addShowAction(this.gameObject, GetComponent<Image>(), img_bg);
        }

        /// <summary>
        /// Each toggle is binary: on sets the channel to AudioManager.defaultVolume and off sets it
        /// to 0. Any other type string does nothing.
        /// </summary>
        private void onToggleValueChanged(string type)
        {
            if ("effect" == type)
            {
                bool isOn = this._toggleEffect.isOn;
                this._audioManager.EffectVolume = isOn ? utils.AudioManager.defaultVolume : 0.0f;
            }
            else if ("music" == type)
            {
                bool isOn = this._toggleMusic.isOn;
                this._audioManager.MusicVolume = isOn ? utils.AudioManager.defaultVolume : 0.0f;
            }
            else
            {
            }
        }

        private void onBtnClick(EDialogEvent type)
        {
            _audioClient.playEffect("musics/effect_btn_click");
            if (type == EDialogEvent.ReturnMap)
            {
                // The confirmation prompt is shown above this panel, and distribution waits for
                // dialog_prompt_callback.
                DialogNormal dialog = DialogNormal.getDialog(this.transform);
                dialog.addDialogListener(dialog_prompt_callback);
                dialog.showPrompt("确定要退出游戏吗？这将失去本关已有的游戏进度。");
            }
            else
            {
                this.distributeEvent(type);
                closeDialog();
            }
        }

        /// <summary>
        /// Receives the DialogNormal reply; any result other than OK, including Cancel, resumes the
        /// game.
        /// </summary>
        private void dialog_prompt_callback(EDialogEvent type)
        {
            closeDialog();
            if (type == EDialogEvent.OK)
            {
                this.distributeEvent(EDialogEvent.ReturnMap);
            }
            else
            {
                this.distributeEvent(EDialogEvent.Resume);
            }
        }

        /// <summary>
        /// Only hands the panel to UIUtils.addCloseAction; unlike DialogNormal, it does not call
        /// clearEvent here.
        /// </summary>
        public override void closeDialog()
        {
            utils.UIUtils.addCloseAction(this.gameObject, GetComponent<Image>(), img_bg);
        }

    }

}
