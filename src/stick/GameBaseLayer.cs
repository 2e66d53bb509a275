/*
 * Runs the player's half of a battle: Awake finds the UI nodes by fixed child names and wires each
 * button to a handler, Start paints gold, queue and prop counts once, and Update advances the
 * training queue by frame time. Training takes the left king's gold when a role is queued and
 * hands the finished role to the king through addMovementToKing; cancelling refunds the price.
 * Pausing freezes both kings, the audio and Time.timeScale, and every scene change first puts
 * timeScale back to 1. endGame sets _isEnd, after which Update stops, training, props and pausing
 * are ignored, and the result dialog is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using stick.ai;
using stick.dao;
using stick.ui;
using utils;

namespace stick
{
    /// <summary>
    /// Battle screen of the player's side (the left king): gold, the seven train buttons with
    /// their queue, the four army orders, the props, pause and the end of the level.
    /// </summary>
    public class GameBaseLayer : MonoBehaviour
    {
        /// <summary>
        /// Upgrade points granted for completing the save's current level.
        /// </summary>
        public const int UpgradePointsPerLevel = 1;
        /// <summary>
        /// Button btn_i stands for RoleType i, so valid from getValidRole is read at indices 0 to 6
        /// and must hold at least this many entries.
        /// </summary>
        private const int TrainRoleCount = 7;
        /// <summary>
        /// Button btn_i and its count text stand for PropType i, for i from 0 to 7.
        /// </summary>
        private const int PropCount = 8;

        [SerializeField]
        private AIManager _king;
        [SerializeField]
        private DialogPause _dialogPause;
        [SerializeField]
        private DialogResult _dialogResult;
        [SerializeField]
        private GameObject _prefabShop;

        private Server _server;
        /// <summary>
        /// Save id chosen before the scene loaded; it stays -1 if nothing set it.
        /// </summary>
        private int _progressId;
        private Text _textGold;
        private SkillItem[] _trainItems;
        private Text[] _textProps;

        // 训练队列, 一次只训练最前面的一个
        private List<RoleType> _trainQueue = new List<RoleType>();
        /// <summary>
        /// Seconds spent on the head of the queue only; it goes back to 0 whenever the head leaves.
        /// </summary>
        private float _trainElapse;

        /// <summary>
        /// Grows only while the battle is neither paused nor ended, and is cut to whole seconds in
        /// endGame.
        /// </summary>
        private float _battleTime;
        private bool _isPause;
        private bool _isEnd;

        void Awake()
        {
            _server = Server.getInstance();
            _progressId = GameTmpConfigure.getInstance().getSelectedProgress();

            _textGold = transform.Find("img_gold/text").GetComponent<Text>();

            // Roles are unlocked by the save's progress.
            bool[] valid = _server.getValidRole(_progressId);
            Transform panel_train = transform.Find("panel_train");
            _trainItems = new SkillItem[TrainRoleCount];
            for (int i = 0; i < TrainRoleCount; i++)
            {
                Transform node = panel_train.Find("btn_" + i);
                _trainItems[i].btnRoot = node.GetComponent<Button>();
                _trainItems[i].shadow = node.Find("shadow").GetComponent<Image>();
                _trainItems[i].btnCancel = node.Find("btn_cancel").GetComponent<Button>();
                _trainItems[i].textCounts = node.Find("text_count").GetComponent<Text>();
                // Only the button is disabled for a locked role; onTrainClick does no unlock check
                // of its own.
                _trainItems[i].btnRoot.interactable = valid[i];

                // A for loop shares one i across all iterations, so each lambda captures this
                // per-iteration copy; capturing i directly would hand 7 to every listener.
                RoleType type = (RoleType)i;
                _trainItems[i].btnRoot.onClick.AddListener(() => { onTrainClick(type); });
                _trainItems[i].btnCancel.onClick.AddListener(() => { onCancelClick(type); });
            }

            Transform panel_order = transform.Find("panel_order");
            // The order goes straight to the king, with no check of gold, pause or the end of the
            // battle.
            for (int i = 0; i < 4; i++)
            {
                Instruction instruction = (Instruction)i;
                panel_order.Find("btn_" + i).GetComponent<Button>().onClick.AddListener(() => {
                    _king.setKingStatus(instruction);
                });
            }

            Transform panel_prop = transform.Find("panel_prop");
            _textProps = new Text[PropCount];
            for (int i = 0; i < PropCount; i++)
            {
                Transform node = panel_prop.Find("btn_" + i);
                _textProps[i] = node.Find("text_count").GetComponent<Text>();
                PropType type = (PropType)i;
                node.GetComponent<Button>().onClick.AddListener(() => { onPropClick(type); });
            }

            transform.Find("btn_pause").GetComponent<Button>().onClick.AddListener(onPauseClick);
            _dialogPause.addDialogListener(onPauseDialog);
            _dialogResult.addDialogListener(onResultDialog);
        }

        /// <summary>
        /// Awake has already filled the fields, so these calls only paint the starting values.
        /// </summary>
        void Start()
        {
            AudioManager.Instance.playBackGroundMusic(AudioManager.BGM.Game);
            updateGold();
            updateTrain();
            updateProps();
        }

        void Update()
        {
            // Both the battle clock and the queue stop while paused or after the end.
            if (_isPause || _isEnd) return;
            _battleTime += Time.deltaTime;

            if (_trainQueue.Count > 0)
            {
                _trainElapse += Time.deltaTime;
                RoleType type = _trainQueue[0];
                // Only the head trains. With a time of 3 s and frames of 0.02 s it finishes on the
                // 150th frame, and any overshoot past 3 s is dropped when the timer resets.
                if (_trainElapse >= _king.getTrainInfo(type).time)
                {
                    _trainQueue.RemoveAt(0);
                    _trainElapse = 0.0f;
                    _king.addMovementToKing(type);
                }
                // Called on every frame while the queue is non-empty, so the head's shadow fill
                // grows smoothly and the counts read 0 once the last unit leaves.
                updateTrain();
            }
        }

        /// <summary>
        /// Called by the left king whenever its gold changes.
        /// </summary>
        public void updateGold()
        {
            _textGold.text = _king.Gold.ToString();
        }

        private void onTrainClick(RoleType type)
        {
            if (_isEnd) return;
            train_info info = _king.getTrainInfo(type);
            // Too little gold: nothing is spent and nothing is queued.
            if (info.price > _king.Gold) return;
            // Gold goes at queue time, not at completion, so a cancel can refund it: with 100 gold
            // and a price of 30, queueing leaves 70 and cancelling brings it back to 100.
            _king.Gold -= info.price;
            _trainQueue.Add(type);
            updateGold();
            updateTrain();
        }

        private void onCancelClick(RoleType type)
        {
            // The newest entry of this type is removed. In a queue [A, B, A], cancelling A removes
            // index 2 and the head keeps its progress; only a lone A at the head is cut short.
            int index = _trainQueue.LastIndexOf(type);
            if (index < 0) return;
            // Cancelling the unit in training restarts the timer for the next one.
            if (index == 0) _trainElapse = 0.0f;
            _trainQueue.RemoveAt(index);
            // The refund is the price looked up now, not one stored with the entry.
            _king.Gold += _king.getTrainInfo(type).price;
            updateGold();
            updateTrain();
        }

        /// <summary>
        /// For each of the seven types, counts its entries in the queue, shows the cancel button
        /// only when that count is above 0, and fills the head's shadow with its progress: 1.5 s
        /// into a 3 s role gives 0.5, while every other type gets 0.
        /// </summary>
        private void updateTrain()
        {
            for (int i = 0; i < TrainRoleCount; i++)
            {
                RoleType type = (RoleType)i;
                int count = 0;
                foreach (RoleType t in _trainQueue)
                {
                    if (t == type) count++;
                }
                _trainItems[i].textCounts.text = count.ToString();
                _trainItems[i].btnCancel.gameObject.SetActive(count > 0);
                bool training = _trainQueue.Count > 0 && _trainQueue[0] == type;
                _trainItems[i].shadow.fillAmount = training ? _trainElapse / _king.getTrainInfo(type).time : 0.0f;
            }
        }

        private void onPropClick(PropType type)
        {
            // Stock lives on the server, and one is taken off there before the king applies the
            // prop.
            if (_isEnd || _server.getPropCount(type) <= 0) return;
            _server.updateProp(type, -1);
            _king.useProp(type);
            updateProps();
        }

        private void updateProps()
        {
            for (int i = 0; i < PropCount; i++)
            {
                _textProps[i].text = _server.getPropCount((PropType)i).ToString();
            }
        }

        private void setPause(bool isPause)
        {
            _isPause = isPause;
            _king.setPause(isPause);
            _king.enemyManager.setPause(isPause);
            // A timeScale of 0 makes Time.deltaTime 0 for everything that uses scaled time, not
            // only for the two kings.
            Time.timeScale = isPause ? 0.0f : 1.0f;
            if (isPause)
                AudioManager.Instance.pauseAll();
            else
                AudioManager.Instance.resumeAll();
        }

        private void onPauseClick()
        {
            // The checks keep the dialog from opening twice and keep the battle from being paused
            // once it is over.
            if (_isEnd || _isPause) return;
            setPause(true);
            _dialogPause.showDialog();
        }

        /// <summary>
        /// Resume unpauses; Retry and ReturnMap go through onResultDialog so that timeScale is
        /// reset before loading. Any other event is ignored here.
        /// </summary>
        private void onPauseDialog(EDialogEvent msg)
        {
            if (msg == EDialogEvent.Resume)
            {
                setPause(false);
            }
            else if (msg == EDialogEvent.Retry || msg == EDialogEvent.ReturnMap)
            {
                onResultDialog(msg);
            }
        }

        private void onResultDialog(EDialogEvent msg)
        {
            if (msg == EDialogEvent.ShopRequest)
            {
                // The shop is created once and then found again by the name ui_shop;
                // SetAsLastSibling draws it above the other children. This path returns before
                // timeScale is touched.
                Transform uiShop = transform.Find("ui_shop");
                if (null == uiShop)
                {
                    uiShop = Instantiate(_prefabShop, transform).transform;
                    uiShop.name = "ui_shop";
                }
                uiShop.gameObject.SetActive(true);
                uiShop.SetAsLastSibling();
                return;
            }
            // Time.timeScale carries over into the next scene, so without this line a scene loaded
            // from a paused game would start frozen.
            Time.timeScale = 1.0f;
            if (msg == EDialogEvent.Retry)
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
            else if (msg == EDialogEvent.ReturnMap)
            {
                SceneManager.LoadScene("GameMap");
            }
        }

        /// <summary>
        /// Called by a king when a statue falls, or by the AI when its last wave is beaten.
        /// </summary>
        public void endGame(bool rightSideDied)
        {
            // Only the first call has any effect; later calls from the other statue or the AI are
            // ignored.
            if (_isEnd) return;
            _isEnd = true;
            // The units are stopped, but Time.timeScale stays as it is, so the result dialog keeps
            // running.
            _king.setPause(true);
            _king.enemyManager.setPause(true);

            // 95.8 seconds is recorded as 95; the time is saved whether the battle was won or
            // lost.
            int time = (int)_battleTime;
            _server.updateProgressTime(_progressId, time);

            GameTmpConfigure tmp = GameTmpConfigure.getInstance();
            LevelConfigure config = XMLConfigure.getInstance().getLevelConfigureById(tmp.getCurrentLevelID());
            int levelIndex = tmp.getCurrLevelIndex();
            int diamond = 0;
            // Only a win on the save's current level moves the save on; a replay keeps it.
            if (rightSideDied && levelIndex == _server.getGameProgress(_progressId).currLevel)
            {
                _server.completeLevel(_progressId, levelIndex);
                diamond = config.reward;
                _server.updateDiamond(diamond);
                _server.updateUpgradePoint(_progressId, UpgradePointsPerLevel);
            }
            // rightSideDied means the enemy statue fell, which is the player's win. The diamond
            // count stays 0 on a loss or a replay.
            _dialogResult.showResult(rightSideDied, rightSideDied ? config.str_succ : config.str_fail, diamond, time);
        }
    }
}
