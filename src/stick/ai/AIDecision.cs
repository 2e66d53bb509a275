/*
 * Runs an enemy side's decisions every frame. One second after start it loads the current level's
 * stage plan and reinforcement list, then runs one of two state machines depending on whether the
 * level has a statue. Units are trained one at a time from a local FIFO queue: tryAddMovement pays
 * the gold and enqueues an item, and Update counts down the front item and hands the finished unit
 * to the king. _trainCount tracks how many units of each type are still queued. With a statue,
 * stages build up together before an attack; without one, each stage is ordered, waited on for an
 * estimated build time and then sent to attack.
 */
using stick.dao;
using stick.role;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace stick.ai
{
    [RequireComponent(typeof(AIManager))]
    public class AIDecision : MonoBehaviour
    {
        /// <summary>
        /// A queued training order: the role to produce and the seconds left before it is
        /// delivered.
        /// </summary>
        class __Train_item 
        {
            public RoleType type;
            public float rest_time;

            public __Train_item(RoleType a_Type, float a_Time) 
            {
                type = a_Type;
                rest_time = a_Time;
            }
        }

        /// <summary>
        /// Only the front item counts down, so training is sequential.
        /// </summary>
        dsa.Queue<__Train_item> _trainQueue;
        /// <summary>
        /// Counts units per role that are queued but not yet delivered; adding this to the live
        /// count stops the same shortfall from being ordered twice.
        /// </summary>
        Dictionary<RoleType, int> _trainCount;

        [SerializeField]
        Mesh[] _statueMeshes;

        AIManager mineManager;
        AIManager enemyManager { get { return mineManager.enemyManager; } }
        CouldAttack beAttack;


        StageItem[][] strategyInfo;
        StageItem[] reinforcement;

        int currStage;
        bool usedReinforcement;

        bool isRunning;
        float attackTimer;
        bool currIsWait;

        bool hasStatue = true;

        /// <summary>
        /// Each stage cleared without a statue lowers buildTimeScale by this amount, so the scale
        /// goes from 1.0 to 0.85 to 0.7.
        /// </summary>
        const float buildTimeAttenuation = 0.15f;
        float buildTimeScale = 1.0f;


        void Awake()
        {
            mineManager = GetComponent<AIManager>();
            beAttack = GetComponent<CouldAttack>();
            isRunning = false;
            _trainQueue = new dsa.Queue<__Train_item>(200);
            _trainCount = new Dictionary<RoleType, int>();
            // Every enum value gets a zero entry, so the indexers in tryAddMovement and Update
            // never hit a missing key.
            foreach (RoleType k in System.Enum.GetValues(typeof(RoleType)))
            {
                _trainCount.Add(k, 0);
            }
        }

        // Use this for initialization
        void Start()
        {
            // Calls DelayStartAI by name after one second; until then isRunning is false and
            // Update returns at once.
            Invoke("DelayStartAI", 1.0f);
        }

        void DelayStartAI()
        {
            int levelID = GameTmpConfigure.getInstance().getCurrentLevelID();
            LevelConfigure config = XMLConfigure.getInstance().getLevelConfigureById(levelID);
            strategyInfo = config.stageInfo;
            reinforcement = config.reinforcement;

            // A statueType of -1 selects noneStatueMachine and starts it at stage index 1, so that
            // mode never orders strategyInfo[0].
            if (config.statueType == -1)
            {
                hasStatue = false;
                currStage = 1;
                transform.position = new Vector3(90, transform.position.y, transform.position.z);
            }
            else
            {
                currStage = 0;
                int index = config.statueType;
                // Out-of-range indices are clamped, so statueType 5 with three meshes uses mesh 2.
                if (index >= _statueMeshes.Length) index = _statueMeshes.Length - 1;
                GetComponent<MeshFilter>().mesh = _statueMeshes[index];
            }
            isRunning = true;
        }

        /// <summary>
        /// Returns without effect when gold is short; the stage check runs every frame, so it tries
        /// again later.
        /// </summary>
        void tryAddMovement(RoleType a_Type) 
        {
            var ti = mineManager.getTrainInfo(a_Type);
            if (ti.price > mineManager.Gold) return;
            mineManager.Gold -= ti.price;
            _trainQueue.enqueue(new __Train_item(a_Type, ti.time));
            _trainCount[a_Type]++;
        }

        // Update is called once per frame
        void Update()
        {
            if (!isRunning)
            {
                return;
            }

            // Only the front item is decremented, so two 3-second items are delivered at 3 s and 6
            // s.
            if (!_trainQueue.empty())
            {
                var q = _trainQueue.front();
                q.rest_time -= Time.deltaTime;
                if (q.rest_time <= 0.0f) 
                {
                    mineManager.addMovementToKing(q.type);
                    _trainCount[q.type]--;
                    _trainQueue.dequeue();
                }
            }

            if (hasStatue)
            {
                hasStatueMachine();
            }
            else
            {
                noneStatueMachine();
            }
        }

        void hasStatueMachine()
        {
            // Sends the reinforcement list once, when the enemy is attacking, has more than six
            // soldiers over ours, and this object is below half HP.
            if (!usedReinforcement
                && enemyManager.currInstruction == Instruction.Attack && enemyManager.SoldierCount - mineManager.SoldierCount > 6
                && beAttack.CurrHP < beAttack.TotalHP / 2)
            {
                List<RoleType> movements = new List<RoleType>();
                foreach (var item in reinforcement)
                {
                    usedReinforcement = true;
                    mineManager.normalIntervalAddMovement(item.type, item.count);
                }
            }


            // Stays true only if every unit listed in stages 0 to currStage-1 already exists;
            // units still queued do not count.
            bool stageFinished = true;
            // Stage 0 is ordered all at once and the stage counter moves on; from the next frame
            // the loop below checks stage 0 like any other stage.
            if (currStage == 0)
            {
                stageFinished = false;
                for (int i = 0; i < strategyInfo[0].Length; ++i)
                {
                    RoleType t = strategyInfo[0][i].type;
                    int count = strategyInfo[0][i].count;
                    mineManager.normalIntervalAddMovement(t, count);
                }
                currStage++;
            }
            else if (mineManager.currInstruction != Instruction.Attack)
            {
                // The checks are cumulative, so earlier stages' units are refilled before the next
                // attack.
                for (int j = 0; j < currStage; ++j)
                {
                    bool tryFinished = true;
                    foreach (var item in strategyInfo[j]) 
                    {
                        // At most one unit per stage is bought each frame; after the first
                        // shortfall is ordered, the rest of that stage is skipped until the next
                        // frame.
                        if (!tryFinished) break;
                        if (mineManager.getTypeMovementCount(item.type) + _trainCount[item.type] < item.count)
                        {
                            tryAddMovement(item.type);
                            tryFinished = false;
                        }
                        if (mineManager.getTypeMovementCount(item.type) < item.count)
                        {
                            stageFinished = false;
                        }
                    }
                }
            }

            if (stageFinished && mineManager.currInstruction != Instruction.Attack)
            {
                mineManager.setKingStatus(Instruction.Attack);
                currStage++;
                // Once the plan runs out, every stage, the last one included, stays in the check,
                // so later waves rebuild the whole plan.
                if (currStage > strategyInfo.Length)
                {
                    currStage = strategyInfo.Length;
                }
            }

            // Falls back to defense once one or no fighting units remain.
            if (mineManager.currInstruction == Instruction.Attack && mineManager.NormalCanFightCount <= 1)
            {
                mineManager.setKingStatus(Instruction.Defense);
            }
        }

        /// <summary>
        /// Estimated seconds to build a batch: a 2 s unit, a count of 5 and a scale of 0.85 give
        /// 8.5 s.
        /// </summary>
        float evaluateBuildTime(RoleType a_Type, int a_Count)
        {
            float unitBuildTime = Server.getInstance().evaluateRoleBuildTime(a_Type);
            return unitBuildTime * a_Count * buildTimeScale;
        }

        void noneStatueMachine()
        {
            attackTimer -= Time.deltaTime;
            if (currIsWait && mineManager.currInstruction == Instruction.Defense && mineManager.CurrStatus == AIManager.EManagerStatus.Defense)
                mineManager.setKingStatus(Instruction.Attack);

            // Orders the current stage once per wave and sums its build estimates into
            // attackTimer; currIsWait blocks a reorder until the timer runs out.
            if (!currIsWait && mineManager.currInstruction != Instruction.Attack && currStage < strategyInfo.Length)
            {
                attackTimer = 0.0f;
                foreach (var item in strategyInfo[currStage])
                {
                    mineManager.normalIntervalAddMovement(item.type, item.count);
                    attackTimer += evaluateBuildTime(item.type, item.count);
                    currIsWait = true;
                }
            }

            if (currIsWait && attackTimer <= 0.0f)
            {
                currIsWait = false;
                mineManager.setKingStatus(Instruction.Attack);
            }



            // A wave ends when an attack has no soldiers left: the stage advances and later builds
            // get faster, then the game either ends after the last stage or returns to defense for
            // the next wave.
            if (mineManager.currInstruction == Instruction.Attack && mineManager.SoldierCount == 0)
            {
                currStage++;
                buildTimeScale -= buildTimeAttenuation;
                if (currStage >= this.strategyInfo.Length)
                {
                    // game over -- player victory
                    isRunning = false;
                    mineManager.ui.endGame(true);
                }
                else
                {
                    mineManager.setKingStatus(Instruction.Defense);
                }
            }
        }
    }
}
