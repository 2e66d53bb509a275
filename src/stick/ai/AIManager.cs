/*
 * Runs one side of a two-sided lane battle. It owns that side's units, gold, castle attributes and
 * props, and each frame turns the current Instruction into unit positions and attack targets.
 * Awake links the manager to scene markers, the opposing manager, server data and starting gold.
 * Update asks the opposing manager to find its own foremost units per lane, then chooses attack,
 * defense or garrison. At fixed intervals it rebuilds the formation grids and hands out patrol
 * points from them. Spawning, death and status changes all flag a formation rebuild.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using stick.dao;
using stick.role;
using dsa;
using System;

namespace stick.ai
{
    public class AIManager : MonoBehaviour
    {
        /// <summary>
        /// What the manager is doing now. Update derives it from currInstruction each frame, and a
        /// change from the previous frame forces a formation rebuild.
        /// </summary>
        public enum EManagerStatus
        {
            Attack,
            Defense,
            Garrison
        }

        /// <summary>
        /// World x positions of eight scene markers read in Awake. Each pair holds the left side's
        /// and the right side's value of one line (home, spike, idle, alarm), and code picks one
        /// half with isLeft.
        /// </summary>
        public struct LineInfo
        {
            public float home_l;
            public float home_r;
            public float spike_l;
            public float spike_r;
            public float idle_l;
            public float idle_r;
            public float alarm_l;
            public float alarm_r;
        };
        public LineInfo lineInfo;

        /// <summary>
        /// Chooses which half of every paired value applies: spawn line, serial-number base, enemy
        /// lookup, skill source and which x direction counts as forward. Awake branches on it, so
        /// it must be set before Awake runs.
        /// </summary>
        public bool isLeft = false;

        #region private fields
        /* model */
        private System.Random _random;
        private Server _server;
        /// <summary>
        /// Skill id to level. For the left side it comes from the player's selected progress; for
        /// the right side it comes from the current level's AI data. Reads use the dictionary
        /// indexer, so an id missing from the map throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, int> _skillLevels;
        private Dictionary<RoleType, train_info> _train_info;
        /// <summary>
        /// Next SerializationId to hand out. It starts at 1024 for the left side and 10240 for the
        /// right, so the two sides' ids stay in separate ranges until the left side has spawned
        /// 9216 units.
        /// </summary>
        private int baseSerialNumber;
        #endregion

        #region private movments field
        /// <summary>
        /// Live units grouped by RoleType. The constructor creates an empty list for every enum
        /// value, so indexing by any type never misses a key.
        /// </summary>
        private Dictionary<RoleType, List<IMovement>> type_movements;
        /// <summary>
        /// The same live units keyed by SerializationId. addMovementToKing and dieMovement update
        /// this map and type_movements together.
        /// </summary>
        private Dictionary<int, IMovement> id_movements;
        #endregion

        /// <summary>
        /// Capacity of each formation grid: 50 rows front to back by four lanes. Lane j is placed
        /// at MapGrid row j + 1 in z.
        /// </summary>
        private const int RowCount = 50;
        private const int ColumnCount = 4;

        private AIManager()
        {
            // DateTime.UtcNow.Millisecond is 0 to 999, so the seed takes only a thousand values.
            // This generator drives spawn depth and the arrow volley spread.
            this._random = new System.Random(DateTime.UtcNow.Millisecond);
            this.id_movements = new Dictionary<int,IMovement>();
            this.type_movements = new Dictionary<RoleType, List<IMovement>>();
            foreach (RoleType type in System.Enum.GetValues(typeof(RoleType)))
            {
                type_movements.Add(type, new List<IMovement>(16));
            }
        }

        public EManagerStatus PrevStatus { get; private set; }
        public EManagerStatus CurrStatus { get; private set; }

        /// <summary>
        /// Changed only through setKingStatus. Update reads it every frame, so a new instruction
        /// takes effect on the next frame.
        /// </summary>
        public Instruction currInstruction { get; private set; }

        public AIAttribute attr;
        public Transform terrain { get; private set; }
        public GameBaseLayer ui { get; private set; }
        public MapGrid mapGrid { get; private set; }
        public AIManager enemyManager { get; private set; }
        private bool isPause;

        /// <summary>
        /// Miners are counted in SoldierCount with weight 1, so taking their list count away leaves
        /// only the weighted fighting units.
        /// </summary>
        public int NormalCanFightCount { get { return this.SoldierCount - this.type_movements[RoleType.Miner].Count; } }
        /// <summary>
        /// Weighted head count: miners, archers and swordsmen count 1, warriors and kites 2, giants
        /// 4. Wizard sons and castle archers are not counted. Example: 2 miners, 3 archers, 1
        /// warrior and 1 giant give 2 + 3 + 2 + 4 = 11. estimateCastleCount and NormalCanFightCount
        /// build on this value.
        /// </summary>
        public int SoldierCount
        {
            get
            {
                int count = 0;
                count += type_movements[RoleType.Miner].Count;
                count += type_movements[RoleType.Archer].Count;
                count += type_movements[RoleType.Swordsman].Count;
                count += type_movements[RoleType.Warrior].Count * 2;
                // A wizard counts as the level stored under skill id 52 plus 2. Example: level 1
                // gives weight 3. The map must contain that id, or reading this property throws.
                count += type_movements[RoleType.Wizard].Count * (_skillLevels[52] + 2);
                count += type_movements[RoleType.Kite].Count * 2;
                count += type_movements[RoleType.Giant].Count * 4;
                return count;
            }
        }
        
        /// <summary>
        /// Ceiling division by the four lanes. Example: 5 units give (5 + 3) / 4 = 2 rows, and 0
        /// units give 0 rows.
        /// </summary>
        private int LineCount(int a_Counts)
        {
            const int kLineMemberCount = ColumnCount;
            return (a_Counts + (kLineMemberCount - 1)) / kLineMemberCount;
        }
        /// <summary>
        /// Swordsmen, wizard sons and warriors share one formation grid, so their rows are counted
        /// together.
        /// </summary>
        private int WarriorCount
        {
            get
            {
                return type_movements[RoleType.Swordsman].Count + type_movements[RoleType.Wizard_son].Count + type_movements[RoleType.Warrior].Count;
            }
        }
        /// <summary>
        /// Matches the rows updateSingleAlignment really fills. computeCheapestFirstLine places
        /// four units per row whenever four or more remain, and places all of them otherwise.
        /// </summary>
        private int RowGiant { get { return LineCount(type_movements[RoleType.Giant].Count); } }
        private int RowWarrior { get { return LineCount(WarriorCount); } }
        private int RowWizard { get { return LineCount(type_movements[RoleType.Wizard].Count); } }
        private int RowArcher { get { return LineCount(type_movements[RoleType.Archer].Count); } }
        private int RowKite { get { return LineCount(type_movements[RoleType.Kite].Count); } }
        private int RowCastle { get { return LineCount(type_movements[RoleType.Archer_Castle].Count); } }

        public int getTypeMovementCount(RoleType type) { return type_movements[type].Count; }

        public int Gold { get; set; }

        /// <summary>
        /// The gold paid per second of the ten-second payout in Update is read from the castle
        /// attribute's SonLimit.
        /// </summary>
        public int GoldRate { get { return attr.SonLimit; } }
        /// <summary>
        /// Seconds between patrol-point refreshes, and the minimum seconds between formation
        /// rebuilds.
        /// </summary>
        public const float _IntervalUpdatePatrols = 0.23f;
        public const float _IntervalUpdateAlignment = 0.43f;

        public int getSkillLevel(int id) { return _skillLevels[id]; }

        #region Callback
        /// <summary>
        /// Resolves the objects tagged MapGrid, Terrain and GameMainUI, and the eight named markers
        /// under terrain's position_assistant child. A missing object makes the chained calls
        /// throw. Unity runs Awake before Start and Update, so every later method can rely on these
        /// references.
        /// </summary>
        void Awake()
        {
            mapGrid = GameObject.FindGameObjectWithTag("MapGrid").GetComponent<MapGrid>();

            terrain = GameObject.FindGameObjectWithTag("Terrain").transform;
            ui = GameObject.FindGameObjectWithTag("GameMainUI").GetComponent<GameBaseLayer>();

            Transform position_assistant = terrain.Find("position_assistant");

            lineInfo.home_l   = position_assistant.Find("home_left")  .position.x;
            lineInfo.home_r   = position_assistant.Find("home_right") .position.x;
            lineInfo.spike_l  = position_assistant.Find("spike_left") .position.x;
            lineInfo.spike_r  = position_assistant.Find("spike_right").position.x;
            lineInfo.idle_l   = position_assistant.Find("idle_left")  .position.x;
            lineInfo.idle_r   = position_assistant.Find("idle_right") .position.x;
            lineInfo.alarm_l  = position_assistant.Find("alarm_left") .position.x;
            lineInfo.alarm_r  = position_assistant.Find("alarm_right").position.x;

            this._server = Server.getInstance();


            if (isLeft)
            {
                baseSerialNumber = 1024;
                // The opposing manager is the sibling statue object under the same parent. Update
                // calls into it every frame, so both statues must exist.
                enemyManager = base.transform.parent.Find("statue_right").GetComponent<AIManager>();
                int pid = GameTmpConfigure.getInstance().getSelectedProgress();
                _skillLevels = _server.getSkillLevelByPid(pid);
            }
            else
            {
                baseSerialNumber = 10240;
                enemyManager = base.transform.parent.Find("statue_left").GetComponent<AIManager>();
                int level = GameTmpConfigure.getInstance().getCurrentLevelID();
                _skillLevels = _server.getAiSkillLevel(level);
            }

            this._train_info = _server.getTrainInfo();


            // The castle's own attribute uses this side's real skill levels (isMax false) with no
            // buffs. Its health component is reset afterwards so it starts from that attribute.
            this.attr = new AIAttribute();
            this.attr.baseInfo = this._server.getRoleBaseInfo(RoleType.Castle);
            this.attachUpgradeToAttribute(this.attr, false);
            this.attr.updateAttribute(null, null);
            this.GetComponent<CouldAttack>().reset();

            int levelID = GameTmpConfigure.getInstance().getCurrentLevelID();
            // Gold is assigned directly rather than through addGold, so no UI refresh, effect or
            // sound happens at startup.
            this.Gold = this._server.getInitGold(levelID, isLeft);
        }

        public Dictionary<RoleType, List<IMovement>> getSoldiers() { return this.type_movements; }
        /// <summary>
        /// Returns null for an unknown id. This includes a unit that has died, because dieMovement
        /// removes it from the map at once.
        /// </summary>
        public IMovement FindAIBySerializationId(int serializationId)
        {
            if (id_movements.ContainsKey(serializationId))
            {
                return id_movements[serializationId];
            }
            return null;
        }
        // Use this for initialization
        void Start()
        {
            // Only the left side starts with miners: two of them, spawned one per frame by the
            // coroutine.
            if (isLeft)
            {
                this.normalIntervalAddMovement(RoleType.Miner, 2);
            }
            this.unitTest();
        }

        float _elapseUpdateAlignment = 0.0f;
        float _elapseUpdatePatrol = 0.0f;
        float _elapseAddGold = 0.0f;
        const float _IntervalAddGold = 10.0f;
        /// <summary>
        /// Drives the frame loop in a fixed order. It pays gold, locates the opposing front,
        /// derives the status, rebuilds formations when flagged, then refreshes patrol points from
        /// the front just computed.
        /// </summary>
        void Update()
        {
            // While paused every timer stops too, so no gold or rebuild time piles up during the
            // pause.
            if (this.isPause) { return; }

            this._elapseAddGold += Time.deltaTime;
            if (this._elapseAddGold >= _IntervalAddGold)
            {
                // The payout multiplies the rate by whole elapsed seconds, not by ten. Example:
                // rate 3 with 10.02 s elapsed gives 3 * 10 = 30 gold, and the 0.02 s remainder is
                // discarded.
                this.addGold(this.GoldRate * Mathf.FloorToInt(this._elapseAddGold), new Vector3(this.transform.position.x, 5.0f, this.transform.position.z));
                this._elapseAddGold = 0.0f;
            }
            // The opposing manager scans for its own units and writes per-lane results into this
            // manager's _FrontFloor, _FrontFly and _FrontMix. The patrol refresh below reads those
            // same arrays.
            IMovement firstAim = this.enemyManager.computeMineFirstAim(ref _FrontFloor, ref _FrontFly, ref _FrontMix);
            bool isAttack = shouldAttack(firstAim);

            this.PrevStatus = this.CurrStatus;
            // Instruction.Pause leaves CurrStatus as it was, so the previous behaviour continues
            // and no rebuild is flagged.
            switch (currInstruction)
            {
                case Instruction.Garrison:
                    this.CurrStatus = EManagerStatus.Garrison;
                    break;
                case Instruction.Defense:
                    {
                        this.CurrStatus = isAttack ? EManagerStatus.Attack : EManagerStatus.Defense;
                    }
                    break;
                case Instruction.Attack:
                    {
                        this.CurrStatus = EManagerStatus.Attack;
                    }
                    break;
                case Instruction.Pause:break;
            }
            if (this.PrevStatus != this.CurrStatus)
            {
                _needUpdateAlignment = true;
            }

            // This timer runs even when no rebuild is pending. A rebuild flagged after a quiet
            // spell therefore runs on the same frame, while rapid changes are held to one rebuild
            // per 0.43 s.
            _elapseUpdateAlignment += Time.deltaTime;
            if (this._needUpdateAlignment && _elapseUpdateAlignment >= _IntervalUpdateAlignment)
            {
                _elapseUpdateAlignment = 0.0f;
                _needUpdateAlignment = false;

                mapGrid.updateNode();
                updateAllAlignment();
            }

            _elapseUpdatePatrol += Time.deltaTime;
            if (_elapseUpdatePatrol >= _IntervalUpdatePatrols)
            {
                _elapseUpdatePatrol = 0.0f;
                updateAllPatrolPoints(firstAim);
            }
        }

        /// <summary>
        /// Tells whether a is further toward the enemy than b. For the left side a larger x is
        /// further forward; for the right side a smaller x is. A null a never wins, and a non-null
        /// a always beats a null b, so folding with FirstOfAB ignores empty lanes.
        /// </summary>
        private bool aIsFrontb(IMovement a, IMovement b)
        {
            if (null == a) return false;
            if (null == b) return true;

            return isLeft ? a.transform.position.x > b.transform.position.x : a.transform.position.x < b.transform.position.x;
        }
        private IMovement FirstOfAB(IMovement a, IMovement b)
        {
            return aIsFrontb(a, b) ? a : b;
        }
        /// <summary>
        /// Called on the opposing manager, so "this" is the side whose units are searched. For each
        /// lane it fills the foremost own kite (fly), the foremost own unit that is neither kite
        /// nor castle archer (floor), and the foremost of the two (mix). It returns the single
        /// foremost unit, or null. The three arrays are fully reset first.
        /// </summary>
        public IMovement computeMineFirstAim(ref IMovement[] r_FrontFloor,ref IMovement[] r_FrontFly, ref IMovement[] r_FrontMix)
        {
            System.Func<IMovement, bool> isShootEnemy = (m) => { return m._king.isLeft == this.isLeft && m.type == RoleType.Kite && m.type != RoleType.Archer_Castle; };
            System.Func<IMovement, bool> isSwordEnemy = (m) => { return m._king.isLeft == this.isLeft && m.type != RoleType.Kite && m.type != RoleType.Archer_Castle; };
            //
            // Compute front
            //
            
            int startGridX = mapGrid.leftBorder.top;
            // The left side walks grid columns from leftBorder.top down to leftBorder.bottom; the
            // right side walks from rightBorder.bottom up to rightBorder.top. Within a lane the
            // first match in this order is kept, so this order decides which unit counts as
            // foremost.
            int endGridX = mapGrid.leftBorder.bottom;
            int unit = -1;
            if (!isLeft)
            {
                startGridX = mapGrid.rightBorder.bottom;
                endGridX = mapGrid.rightBorder.top;
                unit = 1;
            }
            for (int j = 0; j < ColumnCount; ++j)
            {
                r_FrontFloor[j] = r_FrontFly[j] = r_FrontMix[j] = null;
            }

            for (int i = 0; i < mapGrid.yCount; ++i)
            {
                // Grid rows map to the four lanes as clamp(i - 1, 0, 3). Rows 0 and 1 both feed
                // lane 0, rows 2, 3 and 4 feed lanes 1 to 3, and any row past 4 also feeds lane 3.
                // A lane already filled from an earlier row keeps that unit.
                int currLine = clamp(i - 1, 0, 3);

                for (int k = startGridX; isLeft ? k >= endGridX : k <= endGridX; k += unit)
                {
                    foreach (IMovement m in mapGrid.grid[k, i].movements)
                    {
                        if (null == r_FrontFly[currLine] && isShootEnemy(m))
                        {
                            r_FrontFly[currLine] = m;
                        }
                        if (null == r_FrontFloor[currLine] && isSwordEnemy(m))
                        {
                            r_FrontFloor[currLine] = m;
                        }
                    }
                    // Once the lane has its floor unit and this side's kite list is empty, no fly
                    // unit can appear. The remaining columns of this row are then skipped.
                    if (null != r_FrontFloor[currLine] && this.type_movements[RoleType.Kite].Count == 0)
                    {
                        break;
                    }
                }
            }
            // Units still behind their own spike line (left: x < spike_l, right: x > spike_r) are
            // not reported, so they draw no attack.
            for (int i = 0; i < ColumnCount; ++i)
            {
                if (r_FrontFloor[i] != null)
                {
                    if ((isLeft && r_FrontFloor[i].transform.position.x < lineInfo.spike_l)
                        || (!isLeft && r_FrontFloor[i].transform.position.x > lineInfo.spike_r))
                    {
                        r_FrontFloor[i] = null;
                    }
                }
                if (r_FrontFly[i] != null)
                {
                    if ((isLeft && r_FrontFly[i].transform.position.x < lineInfo.spike_l)
                        || (!isLeft && r_FrontFly[i].transform.position.x > lineInfo.spike_r))
                    {
                        r_FrontFly[i] = null;
                    }
                }
            }
            IMovement frontFloor = null, frontFly = null;
            for (int i = 0; i < ColumnCount; i++)
            {
                frontFloor = this.FirstOfAB(r_FrontFloor[i], frontFloor);
                frontFly = this.FirstOfAB(r_FrontFly[i], frontFly);
            }
            IMovement final = FirstOfAB(frontFloor, frontFly);
            // Lane entries more than 2.0 in x from the overall foremost unit are dropped. Example:
            // foremost at x 12, a floor unit at x 15 is removed (3 > 2.0), and one at 13.5 stays.
            // The foremost unit itself is never removed, at distance 0.
            for (int i = 0; i < ColumnCount; i++)
            {
                if (final == null) break;
                if (r_FrontFloor[i] != null)
                {
                    if (Mathf.Abs(final.transform.position.x - r_FrontFloor[i].transform.position.x) > 2.0f)
                    {
                        r_FrontFloor[i] = null;
                    }
                }
                if (r_FrontFly[i] != null)
                {
                    if (Mathf.Abs(final.transform.position.x - r_FrontFly[i].transform.position.x) > 2.0f)
                    {
                        r_FrontFly[i] = null;
                    }
                }
            }
            for (int i = 0; i < ColumnCount; i++)
            {
                r_FrontMix[i] = FirstOfAB(r_FrontFloor[i], r_FrontFly[i]);
            }
            // When the result is non-null, its own lane still holds it, so at least one mix entry
            // is non-null. matchAim depends on this when it is given a non-null aim.
            return final;
        }


        /// <summary>
        /// The Attack instruction always attacks. Defense attacks only after the opposing foremost
        /// unit crosses this side's alarm line (left: x &lt; alarm_l, right: x &gt; alarm_r), and
        /// never when there is none. Every other instruction yields false.
        /// </summary>
        private bool shouldAttack(IMovement a_EnemyFirstAim)
        {
            bool isAttack = currInstruction == Instruction.Attack;
            if (currInstruction == Instruction.Defense)
            {
                if (a_EnemyFirstAim == null)
                {
                    isAttack = false;
                }
                else
                {
                    isAttack = isLeft ? a_EnemyFirstAim.transform.position.x < lineInfo.alarm_l : a_EnemyFirstAim.transform.position.x > lineInfo.alarm_r;
                }
            }
            return isAttack;
        }
        /// <summary>
        /// One castle archer per five weighted soldiers, rounded up and kept within 1 to 4.
        /// Example: 11 soldiers give (11 + 4) / 5 = 3. An empty army still gets 1, and 23 soldiers
        /// give 5, capped to 4.
        /// </summary>
        private int estimateCastleCount()
        {
            int count = (this.SoldierCount + 5 - 1) / 5;
            if (count == 0) { count = 1; }
            if (count > 4) { count = 4; }
            return count;
        }
        /// <summary>
        /// Turns the current formation grids into destinations and targets. In Attack, melee groups
        /// close on the enemy front, shooters stand back by their range, and castle archers return
        /// home. Otherwise every group queues behind the idle line, or behind the home line in
        /// Garrison.
        /// </summary>
        private void updateAllPatrolPoints(IMovement firstAim)
        {
            if (this.CurrStatus == EManagerStatus.Attack)
            {
                WarriorAttackPatrolPoints(align_giant, RowGiant, true, firstAim, _FrontFloor, _FrontMix);
                WarriorAttackPatrolPoints(align_warrior, RowWarrior, false, firstAim, _FrontFloor, _FrontMix);

                ShooterAttackPatrolPoints(align_wizard, RowWizard, firstAim, _FrontMix, RoleType.Wizard);
                ShooterAttackPatrolPoints(align_archer, RowArcher, firstAim, _FrontMix, RoleType.Archer);
                ShooterAttackPatrolPoints(align_kite, RowKite, firstAim, _FrontMix, RoleType.Kite);

                float destination_l = isLeft ? lineInfo.home_l : lineInfo.home_r;
                 // Castle archers are never sent forward: during an attack they are parked in
                 // formation at this side's home line.
                 IdleUpdatePatrolPoints(align_castle, RowCastle, destination_l, 0, !this.isLeft);
            }
            else
            {
                float destination = isLeft ? lineInfo.idle_l : lineInfo.idle_r;
                if (this.CurrStatus == EManagerStatus.Garrison)
                {
                    destination = isLeft ? lineInfo.home_l : lineInfo.home_r;
                }

                #region idle and garrison.
                // Groups are stacked back from the destination in this order: giants nearest, then
                // warriors, wizards and archers, each starting after the rows of the groups before
                // it. Example: 1 giant row and 2 warrior rows put the wizards' first row 3 steps
                // of 0.8 behind the destination.
                int offset = 0;
                IdleUpdatePatrolPoints(align_giant, RowGiant, destination, offset, !isLeft);
                offset += RowGiant;
                IdleUpdatePatrolPoints(align_warrior, RowWarrior, destination, offset, !isLeft);
                offset += RowWarrior;
                IdleUpdatePatrolPoints(align_wizard,  RowWizard,  destination, offset, !isLeft);
                offset += RowWizard;
                IdleUpdatePatrolPoints(align_archer,  RowArcher,  destination, offset, !isLeft);
                // Kites ignore the running offset and always start two steps behind the
                // destination, so they can overlap the other groups.
                IdleUpdatePatrolPoints(align_kite, RowKite, destination, 2, !isLeft);

                if (this.CurrStatus == EManagerStatus.Garrison) //castle garrison at home.
                {
                    // In Garrison the number of castle archers is matched to estimateCastleCount.
                    // Missing ones are spawned; extra ones are taken from the start of the list,
                    // unregistered and destroyed at once, without the two-second delay used by
                    // dieMovement.
                    int castleCount = estimateCastleCount() - this.type_movements[RoleType.Archer_Castle].Count;
                    if (castleCount > 0)
                    {
                        while (castleCount-- > 0)
                        {
                            addMovementToKing(RoleType.Archer_Castle);
                        }
                    }
                    else if (castleCount < 0)
                    {
                        while (castleCount++ < 0)
                        {
                            var castle = this.type_movements[RoleType.Archer_Castle][0];
                            this.id_movements.Remove(castle.SerializationId);
                            this.type_movements[RoleType.Archer_Castle].RemoveAt(0);
                            UnityEngine.GameObject.Destroy(castle.gameObject);
                        }
                    }
                    else
                    {

                    }
                    // Garrisoned castle archers get targets like shooters, but
                    // ShooterAttackPatrolPoints pins them just behind the spike line whatever
                    // their range.
                    this.ShooterAttackPatrolPoints(align_castle, RowCastle, firstAim, _FrontMix, RoleType.Archer_Castle);
                }
                else
                {
                    destination = isLeft ? lineInfo.home_l : lineInfo.home_r;
                    IdleUpdatePatrolPoints(align_castle, RowCastle, destination, 0, !isLeft);
                }
                #endregion
            }
        }

        /// <summary>
        /// Places each occupied cell a_OffsetColumn + i steps of 0.8 behind a_DestinationPosX,
        /// toward this side's rear (lower x for the left side), with lane j at grid row j + 1 in z.
        /// Example: left side, destination 10, offset 1, row 2 gives x = 10 - 3 * 0.8 = 7.6.
        /// </summary>
        private void IdleUpdatePatrolPoints(IMovement[,] a_Align, int a_RowCount, float a_DestinationPosX, int a_OffsetColumn, bool a_IsFaceLeft)
        {
            int unit = a_IsFaceLeft ? 1 : -1;
            for (int i = 0; i < a_RowCount; ++i)
            {
                for (int j = 0; j < ColumnCount; ++j)
                {
                    if (a_Align[i, j] != null)
                    {
                        Vector3 v;
                        v.x = a_DestinationPosX + unit * (i + a_OffsetColumn) * 0.8f;
                        v.y = 0;
                        v.z = mapGrid.gridYToWorldPositionZ(j + 1);

                        // A target within 6 units (squared distance below 36) replaces the patrol
                        // list with that single point. A farther one switches the unit to MoveTo
                        // and hands the point to notifyComputePatrol. Only the far branch changes
                        // CurrInstruction, so a nearby unit keeps its current instruction.
                        if ((v - a_Align[i, j].transform.position).sqrMagnitude < 6 * 6)
                        {
                            a_Align[i, j].patrolPoints.Clear();
                            a_Align[i, j].patrolPoints.Add(v);
                        }
                        else
                        {
                            a_Align[i, j].CurrInstruction = IMovement.EMovementInstruction.MoveTo;
                            a_Align[i, j].notifyComputePatrol(v);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row a lists, in order, the lanes searched for a target by a unit in lane a. Lanes 0 and
        /// 1 prefer each other, then move on to 2 and 3. Lanes 2 and 3 prefer each other, then move
        /// on to 1 and 0.
        /// </summary>
        private readonly int[,] attackTable = new int[ColumnCount,ColumnCount]
        { 
            { 0, 1, 2, 3 },
            { 1, 0, 2, 3 },
            { 2, 3, 1, 0 },
            { 3, 2, 1, 0 }, 
        };
        /// <summary>
        /// Returns the first non-null entry of a_Front in the preference order of attackTable row
        /// a_Index (clamped to 0..3). Example: lane 2 with fronts [A, null, null, D] checks 2, then
        /// 3, and returns D.
        /// </summary>
        private IMovement matchAim(int a_Index, IMovement[] a_Front)
        {
            a_Index = clamp(a_Index, 0, 3);
            var count = 0;
            for (count = 0; count < ColumnCount; ++count)
            {
                if (null != a_Front[attackTable[a_Index, count]])
                {
                    break;
                }
            }
            // If every lane is empty the loop ends at 4. The last preferred lane is then read,
            // which is itself null, so the method returns null.
            if (count == ColumnCount)
            {
                count = 3;
            }
            return a_Front[attackTable[a_Index, count]];
        }

        /// <summary>
        /// Sends a melee group, or giants when a_CanAttackFly is set, to stand just short of the
        /// enemy front, all in Attack with a per-lane AttackAim. Giants pick targets from the mixed
        /// list. The others prefer ground targets and fall back to the mixed list only when no lane
        /// has one.
        /// </summary>
        private void WarriorAttackPatrolPoints(IMovement[,] a_Align, int a_RowCount, bool a_CanAttackFly, IMovement a_FirstAim, IMovement[] a_FrontFloor, IMovement[] a_FrontMix)
        {
            float destination_fa = null == a_FirstAim ? enemyManager.transform.position.x : a_FirstAim.transform.position.x;
            // The stand point is 1.75 short of the enemy's foremost unit, or of its castle when
            // there is none, on this side's side. It is held no further back than 1.0 ahead of
            // this side's spike line. Example: left side, aim at x 20 gives 18.25.
            destination_fa = isLeft ? destination_fa - 1.75f : destination_fa + 1.75f;
            bool first_is_giant = (a_FirstAim == null || a_FirstAim.type == RoleType.Giant);
            if ((isLeft && destination_fa < lineInfo.spike_l + 1.0f) || (!isLeft && destination_fa > lineInfo.spike_r - 1.0f))
            {
                destination_fa = isLeft ? lineInfo.spike_l + 1.0f : lineInfo.spike_r - 1.0f;
            }
            // Rows trail backward from the stand point, 0.4 apart. With unit -1 on the left side,
            // row 0 sits at the point and row 3 sits 1.2 behind it.
            int unit = isLeft ? -1 : 1;
            Transform[] ati = new Transform[ColumnCount];

            // With no enemy unit forward of the spike line, every lane targets the enemy castle's
            // transform.
            if (null == a_FirstAim)
            {
                for (int j = 0; j < ColumnCount; j++)
                {
                    ati[j] = enemyManager.transform;
                }
            }
            else if (a_CanAttackFly)
            {
                for (int j = 0; j < ColumnCount; j++)
                {
                    ati[j] = matchAim(j, a_FrontMix).transform;
                }
            }
            else
            {
                bool has_floor = false;

                for (int j = 0; j < ColumnCount; j++)
                {
                    if (a_FrontFloor[j] != null)
                    {
                        // At least one ground target exists: the ground-only list is used, and
                        // otherwise the mixed list.
                        has_floor = true;
                    }
                }

                if (has_floor)
                {
                    for (int j = 0; j < ColumnCount; j++)
                    {
                        ati[j] = matchAim(j, a_FrontFloor).transform;
                    }
                }
                else
                {
                    for (int j = 0; j < ColumnCount; j++)
                    {
                        ati[j] = matchAim(j, a_FrontMix).transform;
                    }
                }
            }

            for (int i = 0; i < a_RowCount; ++i)
            {
                for (int j = 0; j < ColumnCount; ++j)
                {
                    if (a_Align[i, j] != null)
                    {
                        Vector3 v;
                        v.x = destination_fa + unit * i * 0.4f;
                        v.y = 0;
                        v.z = mapGrid.gridYToWorldPositionZ(j + 1);

                        if ((v - a_Align[i, j].transform.position).sqrMagnitude < 6 * 6)
                        {
                            a_Align[i, j].patrolPoints.Clear();
                            a_Align[i, j].patrolPoints.Add(v);
                        }
                        else
                        {
                            a_Align[i, j].notifyComputePatrol(v);
                        }

                        // Unlike the idle placement, Attack and the aim are set whether the unit
                        // is near its point or far from it.
                        a_Align[i, j].CurrInstruction = IMovement.EMovementInstruction.Attack;
                        a_Align[i, j].AttackAim = ati[j];

                        RoleType type = a_Align[i, j].type;
                        // Only the melee types are marked to besiege. Giants and the shared
                        // warrior grid are the groups passed to this method.
                        if (type == RoleType.Giant || type == RoleType.Warrior || type == RoleType.Swordsman || type == RoleType.Wizard_son)
                        {
                            a_Align[i, j].ShouldBesiege = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Places a shooter group its attack range back from the enemy front and gives each lane a
        /// target through matchAim, or the enemy castle when no front unit exists. Castle archers
        /// are an exception and are pinned just behind the spike line.
        /// </summary>
        private void ShooterAttackPatrolPoints(IMovement[,] a_Align, int a_RowCount, IMovement a_FirstAim, IMovement[] a_Front, RoleType a_Type)
        {
            int atk_range = this._server.getRoleBaseInfo(a_Type).attackRange;
            // Shooters keep their base attack range minus 2 from the aim. Example: range 8, left
            // side, aim at x 20 gives a stand point of x 14.
            atk_range -= 2;
            float destination_fa = null == a_FirstAim ? enemyManager.transform.position.x : a_FirstAim.transform.position.x;
            destination_fa = isLeft ? destination_fa - atk_range : destination_fa + atk_range;
            if (a_Type != RoleType.Archer_Castle)
            {
                if ((isLeft && destination_fa < lineInfo.spike_l + 1.0f) || (!isLeft && destination_fa > lineInfo.spike_r - 1.0f))
                {
                    destination_fa = isLeft ? lineInfo.spike_l + 1.0f : lineInfo.spike_r - 1.0f;
                }
            }
            // Castle archers always stand 1.0 behind this side's spike line (left: spike_l - 1),
            // whatever the enemy position.
            if (a_Type == RoleType.Archer_Castle)
            {
                destination_fa = isLeft ? lineInfo.spike_l - 1.0f : lineInfo.spike_r + 1.0f;
            }
            int unit = isLeft ? 1 : -1;
            Transform[] ati = new Transform[ColumnCount];
            for (int i = 0; i < ColumnCount; ++i)
            {
                ati[i] = null == a_FirstAim ? enemyManager.transform : matchAim(i, a_Front).transform;
            }
            for (int i = 0; i < a_RowCount; ++i)
            {
                for (int j = 0; j < ColumnCount; ++j)
                {
                    if (null != a_Align[i, j])
                    {
                        Vector3 v;
                        // Rows are laid out reversed: the last row stands at the stand point and
                        // row 0 is furthest forward. Example: three rows, left side, stand point
                        // 14 put rows 0 to 2 at 14.8, 14.4 and 14.0.
                        v.x = destination_fa + unit * (a_RowCount - i - 1) * 0.4f;
                        v.y = 0;
                        v.z = mapGrid.gridYToWorldPositionZ(j + 1);

                        if ((v - a_Align[i, j].transform.position).sqrMagnitude < 6 * 6)
                        {
                            a_Align[i, j].patrolPoints.Clear();
                            a_Align[i, j].patrolPoints.Add(v);
                        }
                        else
                        {
                            a_Align[i, j].notifyComputePatrol(v);
                        }
                        a_Align[i, j].CurrInstruction = IMovement.EMovementInstruction.Attack;
                        a_Align[i, j].AttackAim = ati[j];
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds every group's formation grid from the live unit lists. The warrior grid merges
        /// swordsmen, wizard sons and warriors, and castle archers are rebuilt in every status.
        /// </summary>
        void updateAllAlignment()
        {
            if (CurrStatus == EManagerStatus.Attack)
            {
                updateSingleAlignment(align_giant, !isLeft, RoleType.Giant);
                updateSingleAlignment(align_warrior, !isLeft, RoleType.Swordsman, RoleType.Wizard_son, RoleType.Warrior);
                updateSingleAlignment(align_wizard, !isLeft, RoleType.Wizard);
                updateSingleAlignment(align_archer, !isLeft, RoleType.Archer);
                updateSingleAlignment(align_kite, !isLeft, RoleType.Kite);
                updateSingleAlignment(align_castle, !isLeft, RoleType.Archer_Castle);

                return;
            }
            else
            {
                updateSingleAlignment(align_giant, !isLeft, RoleType.Giant);
                updateSingleAlignment(align_warrior, !isLeft, RoleType.Swordsman, RoleType.Wizard_son, RoleType.Warrior);
                updateSingleAlignment(align_wizard, !isLeft, RoleType.Wizard);
                updateSingleAlignment(align_archer, !isLeft, RoleType.Archer);
                updateSingleAlignment(align_kite, !isLeft, RoleType.Kite);
                if (this.CurrStatus == EManagerStatus.Garrison)
                {
                    updateSingleAlignment(align_castle, !isLeft, RoleType.Archer_Castle);
                }
                else
                {
                    updateSingleAlignment(align_castle, !isLeft, RoleType.Archer_Castle);
                }
            }
        }
        #region method updateAlignment

        /// <summary>
        /// "less" puts larger x first because it returns 1 when m1 is smaller; "more" puts smaller
        /// x first. Called with a_IsFaceLeft = !isLeft, the left side sorts by descending x and the
        /// right side by ascending x, so the foremost unit comes first either way.
        /// </summary>
        private Comparison<IMovement> movement_comparison_less = (m1, m2) => { if (m1.transform.position.x < m2.transform.position.x) { return 1; } else if (m1.transform.position.x == m2.transform.position.x) { return 0; } else { return -1; } };
        private Comparison<IMovement> movement_comparison_more = (m1, m2) => { if (m1.transform.position.x > m2.transform.position.x) { return 1; } else if (m1.transform.position.x == m2.transform.position.x) { return 0; } else { return -1; } };

        /// <summary>
        /// Merges the listed types, sorts them foremost first, clears all 50 rows, then fills rows
        /// one at a time. Each row is chosen by computeCheapestFirstLine from the front of what
        /// remains, and each placed unit's assist.front is linked to the unit in the same lane one
        /// row ahead.
        /// </summary>
        private void updateSingleAlignment(IMovement[,] a_Align, bool a_IsFaceLeft, params RoleType[] a_Types)
        {
            List<IMovement> all = new List<IMovement>(64);
            foreach (RoleType type in a_Types)
            {
                all.AddRange(this.type_movements[type]);
            }
            all.Sort(a_IsFaceLeft ? this.movement_comparison_more : this.movement_comparison_less);
            for (int i = 0; i < RowCount; i++)
            {
                for (int j = 0; j < ColumnCount; j++)
                    a_Align[i, j] = null;
            }
            IMovement[] currentLine = new IMovement[ColumnCount];
            int currLine = 0;
            while (all.Count > 0)
            {
                // Only the seven foremost remaining units compete for a row. queue[0] is always
                // placed, so each pass removes at least one unit and the loop ends.
                List<IMovement> queue = all.GetRange(0, Math.Min(7, all.Count));
                this.computeCheapestFirstLine(currentLine, queue);
                for (int i = 0; i < ColumnCount; i++)
                {
                    a_Align[currLine, i] = currentLine[i];
                    if (currentLine[i] != null)
                    {
                        all.Remove(currentLine[i]);
                        // Row 0 units get no front link. Later rows point at the same lane's unit
                        // in the previous row, which can be null when that lane was left empty.
                        a_Align[currLine, i].assist.front = currLine > 0 ? a_Align[currLine - 1, i] : null;
                    }
                }
                currLine++;
            }
        }
        private int clamp(int value, int lo, int hi)
        {
            if (value > hi) { return hi; }
            if (value < lo) { return lo; }
            return value;
        }
        /// <summary>
        /// Squared distance from currMovement to the point at the leader's x and the lane's z, with
        /// y 0. Example: leader at x 10, lane z -6, unit at (11, 0, -4) gives 1 + 0 + 4 = 5.
        /// </summary>
        private float AlignmentCost(IMovement first, int a_GridY, IMovement currMovement)
        {
            Vector3 v = new Vector3(first.transform.position.x, 0, mapGrid.gridYToWorldPositionZ(a_GridY));
            return (v - currMovement.transform.position).sqrMagnitude;
        }
        /// <summary>
        /// Puts queue[0] in the lane from its gridY, then lets each later unit claim its own lane
        /// in two cases: the lane is free and the unit is within 0.1 in x of the leader, or the
        /// unit is closer in x than the lane's current holder. It returns true when every lane is
        /// claimed or every queued unit holds a distinct lane. currLine is not cleared first, so
        /// unclaimed slots keep the caller's values.
        /// </summary>
        public bool isAlignmentEnough(List<IMovement> queue, IMovement[] currLine)
        {
            int aimLine = clamp(queue[0].assist.gridY - 1, 0, currLine.Length - 1);
            currLine[aimLine] = queue[0];
            queue[0].assist.destY = aimLine + 1;
            HashSet<int> tmp_checker = new HashSet<int>();
            tmp_checker.Add(aimLine);
            for (int i = 1; i < queue.Count; i++)
            {
                int tmp_aimLine = clamp(queue[i].assist.gridY - 1, 0, ColumnCount - 1);
                float fx = Mathf.Abs(queue[0].transform.position.x - queue[i].transform.position.x);
                if ((!tmp_checker.Contains(tmp_aimLine) && fx < 0.1f) || (tmp_checker.Contains(tmp_aimLine) && fx < Mathf.Abs(queue[0].transform.position.x - currLine[tmp_aimLine].transform.position.x)))
                {
                    if (!tmp_checker.Contains(tmp_aimLine)) { tmp_checker.Add(tmp_aimLine); }
                    currLine[tmp_aimLine] = queue[i];
                    queue[i].assist.destY = tmp_aimLine + 1;
                }
            }
            return tmp_checker.Count == currLine.Length || tmp_checker.Count == queue.Count;
        }
        /// <summary>
        /// Builds one formation row. The foremost unit keeps the lane of its own grid row (gridY 1
        /// to 4 map to lanes 0 to 3, others are clamped). The remaining lanes go to the cheapest
        /// assignment by AlignmentCost around that unit. destY records each chosen lane plus one.
        /// </summary>
        private void computeCheapestFirstLine(IMovement[] currentLine, List<IMovement> queue)
        {
            for (int j = 0; j < currentLine.Length; j++)
            {
                currentLine[j] = null;
            }

            int aimLine = clamp(queue[0].assist.gridY - 1, 0, currentLine.Length - 1);
            currentLine[aimLine] = queue[0]; // 最前面的排队
            queue[0].assist.destY = aimLine + 1;
            List<int> uncover = new List<int>(3);
            for (int j = 0; j < currentLine.Length; j++)
            {
                if (j != aimLine)
                {
                    uncover.Add(j);
                }
            }
            float lowestCost = float.MaxValue;
            #region 手动排列
            // With four or more queued, every ordered triple of distinct units from queue[1..] is
            // tried on the three free lanes: 6 * 5 * 4 = 120 tries for seven units. The strict <
            // keeps the first assignment found at the lowest cost.
            if (queue.Count >= 4)
            {
                for (int i = 1; i < queue.Count; i++)
                {
                    for (int j = 1; j < queue.Count; j++)
                    {
                        if (j == i) continue;
                        for (int k = 1; k < queue.Count; k++)
                        {
                            if (k == j || k == i) continue;
                            float tmpCost = 0;
                            tmpCost += AlignmentCost(queue[0], uncover[0] + 1, queue[i]);
                            tmpCost += AlignmentCost(queue[0], uncover[1] + 1, queue[j]);
                            tmpCost += AlignmentCost(queue[0], uncover[2] + 1, queue[k]);
                            if (tmpCost < lowestCost)
                            {
                                lowestCost = tmpCost;
                                currentLine[uncover[0]] = queue[i];
                                currentLine[uncover[1]] = queue[j];
                                currentLine[uncover[2]] = queue[k];
                                queue[i].assist.destY = uncover[0] + 1;
                                queue[j].assist.destY = uncover[1] + 1;
                                queue[k].assist.destY = uncover[2] + 1;
                            }
                        }
                    }
                }
            }
            else if (queue.Count == 3)
            {
                // With three queued, it tries each of the 3 pairs of free lanes with both orders
                // of queue[1] and queue[2], six tries in all. The free lanes are cleared before
                // each better result is written, so exactly one lane stays empty.
                int[,] map_cover = new int[,] { { 0, 1 }, { 0, 2 }, { 1, 2 } };
                for (int i = 0; i < 3; i++)
                {
                    int[] currUncover = new int[2] { uncover[map_cover[i, 0]], uncover[map_cover[i, 1]] };
                    for (int j = 1; j < queue.Count; j++)
                    {
                        for (int k = 1; k < queue.Count; k++)
                        {
                            if (j == k) continue;
                            float tmpCost = 0;
                            tmpCost += AlignmentCost(queue[0], currUncover[0] + 1, queue[j]);
                            tmpCost += AlignmentCost(queue[0], currUncover[1] + 1, queue[k]);
                            if (tmpCost < lowestCost)
                            {
                                foreach (int l in uncover)
                                {
                                    currentLine[l] = null;
                                }
                                lowestCost = tmpCost;
                                currentLine[currUncover[0]] = queue[j];
                                currentLine[currUncover[1]] = queue[k];
                                queue[j].assist.destY = currUncover[0] + 1;
                                queue[k].assist.destY = currUncover[1] + 1;
                            }
                        }
                    }
                }
            }
            else if (queue.Count == 2)
            {
                // With exactly two units, lanes 1 and 2 are always used in queue order. lowestCost is
                // never updated, so the loop leaves this same assignment every time.
                for (int j = 0; j < queue.Count; j++)
                {
                    for (int k = 0; k < queue.Count; k++)
                    {
                        if (j == k) continue;
                        float tmpCost = 0;
                        tmpCost += Mathf.Abs(mapGrid.gridYToWorldPositionZ(2) - queue[0].transform.position.z);
                        tmpCost += Mathf.Abs(mapGrid.gridYToWorldPositionZ(3) - queue[1].transform.position.z);
                        if (tmpCost < lowestCost)
                        {
                            for (int l = 0; l < currentLine.Length; l++)
                            {
                                currentLine[l] = null;
                            }
                            
                            // The clearing loop above also removes queue[0] from the lane its
                            // gridY gave it. The final row always leaves lanes 0 and 3 empty.
                            currentLine[1] = queue[0];
                            currentLine[2] = queue[1];
                            queue[0].assist.destY = 2;
                            queue[1].assist.destY = 3;
                        }
                    }
                }
            }
            #endregion
            // Front links are cleared here; updateSingleAlignment sets them again for every row
            // after the first.
            foreach (IMovement m in currentLine)
            {
                if (m != null)
                {
                    m.assist.front = null;
                }
            }
        }
        #endregion

        public void unitTest()
        {
        }

        #region prototype
        /// <summary>
        /// Adds one upgrade binding per skill id of the role's base info. Each uses level 3 when
        /// isMax is set and this side's recorded level otherwise, so a skill id missing from
        /// _skillLevels throws unless isMax is set.
        /// </summary>
        private void attachUpgradeToAttribute(AIAttribute attr, bool isMax = false)
        {
            foreach (int id in attr.baseInfo.skills_id)
            {
                upgrade_bind bind = new upgrade_bind();
                bind.level = isMax ? 3 : this.getSkillLevel(id);
                bind.info = _server.getSkillById(id);
                attr.upgrades.Add(bind);
            }
        }

        /// <summary>
        /// Creates one unit of the given type for this side and flags a formation rebuild. It
        /// builds the unit's attribute from base info and upgrades, sets its physics layer, owner
        /// links and serial id, places it on this side's home line, and registers it in both
        /// indexes.
        /// </summary>
        public IMovement addMovementToKing(RoleType type, bool isMax = false)
        {
            _needUpdateAlignment = true;
            AIAttribute af = new AIAttribute();
            af.baseInfo = this._server.getRoleBaseInfo(type);
            this.attachUpgradeToAttribute(af, isMax);
            af.updateAttribute(null, null);
            IMovement movement = MovementFactory.Instance.getMovement(type, !this.isLeft, af);
            string layer = null;
            if (type == RoleType.Archer_Castle)
            {
                layer = "ArcherCastle";
            }
            else
            {
                layer = isLeft ? "Mine" : "Enemy";
            }
            movement.gameObject.layer = LayerMask.NameToLayer(layer);
            movement._king = this;
            movement._enemyKing = this.enemyManager;

            // Post-increment: the unit gets the current base value and the counter moves on, so
            // ids are unique per manager.
            movement.SerializationId = baseSerialNumber++;
            Vector3 v;
            v.x = isLeft ? lineInfo.home_l           : lineInfo.home_r;
            v.y = 0;
            // NextDouble is in [0, 1), so the spawn z lies in (-11.25, -4.25], spreading new units
            // across the field's depth.
            v.z = (float)(-4.25f - _random.NextDouble() * 7);
            movement.transform.position = v;

            movement.transform.SetParent(this.terrain);
            movement.gameObject.SetActive(true);
            movement.GetComponent<CouldAttack>().reset();

            // Registration comes last; Dictionary.Add throws if the id is already present.
            this.type_movements[type].Add(movement);
            this.id_movements.Add(movement.SerializationId, movement);
            return movement;
        }

        /// <summary>
        /// Unregisters a dead unit at once and flags a rebuild. It clears the unit from the
        /// formation grid of its type so patrol updates before the rebuild skip it, then destroys
        /// the object later. Miners and the castle type have no grid.
        /// </summary>
        public void dieMovement(IMovement movement)
        {
            _needUpdateAlignment = true;
            this.type_movements[movement.type].Remove(movement);
            this.id_movements.Remove(movement.SerializationId);

            IMovement[,] align = null;
            switch (movement.type)
            {
                case RoleType.Swordsman:
                case RoleType.Warrior:
                    align = this.align_warrior;
                    break;
                // The son is already out of type_movements when each living wizard's updateSonList
                // runs.
                case RoleType.Wizard_son:
                    align = this.align_warrior;
                    foreach (IMovement wizard in this.type_movements[RoleType.Wizard])
                    {
                        (wizard as MovementWizard).updateSonList();
                    }
                    break;
                case RoleType.Archer:
                    align = this.align_archer;
                    break;
                case RoleType.Wizard:
                    align = this.align_wizard;
                    break;
                case RoleType.Giant:
                    align = this.align_giant;
                    break;
                case RoleType.Kite:
                    align = this.align_kite;
                    break;
                case RoleType.Archer_Castle:
                    align = this.align_castle;
                    break;
                case RoleType.Miner:
                    break;
                case RoleType.Castle:
                    break;
                default:
                    break;
            }
            /** remove the movement , which died a moment ago.
             *  contrary the other method, garbage data tend to free themselves in next update, automatically.
             */
            if (align != null)
            {
                for (int i = 0; i < RowCount; ++i)
                {
                    for (int j = 0; j < ColumnCount; ++j)
                    {
                        if (null != align[i, j] && align[i, j].SerializationId == movement.SerializationId)
                        {
                            align[i, j] = null;
                        }
                    }
                }
            }
            // Destroyed after a 2 second delay; by then the unit is already gone from every list,
            // map and grid of this manager.
            Destroy(movement.gameObject, 2);
        }

        public train_info getTrainInfo(RoleType roleType) { return this._train_info[roleType]; }
        public void setPause(bool isPause)
        {
            this.isPause = isPause;
        }

        public void setKingStatus(Instruction instruction)
        {
            currInstruction = instruction;
        }

        /// <summary>
        /// Non-positive amounts are ignored. Only the left side refreshes the gold display. Each
        /// accepted payout plays a pooled particle effect at a_Pos, a sound, and the amount on the
        /// castle's blood strip.
        /// </summary>
        public void addGold(int a_Gold, Vector3 a_Pos)
        {
            if (a_Gold <= 0)
            {
                return;
            }
            Gold += a_Gold;
            if (this.isLeft)
            {
                this.ui.updateGold();
            }
            ParticleSystem eff = null;
            // Only the head of the pool is checked. If it is still playing, a new effect is
            // created even when later ones have finished, so the pool grows under rapid payouts.
            if (!_goldEffects.empty() && !_goldEffects.front().isPlaying)
            {
                eff = _goldEffects.dequeue();
            }
            else
            {
                eff = UnityEngine.GameObject.Instantiate(_prefabAddGoldEffect, this.transform.parent).GetComponent<ParticleSystem>();
            }

            _goldEffects.enqueue(eff);
            eff.transform.position = a_Pos;
            eff.Play();

            this.GetComponent<utils.AudioClient>().playEffect("musics/effect_miner_put");
            this.GetComponent<CouldAttack>().bloodStrip.showGold(a_Gold);
        }

        /// <summary>
        /// Tells the UI the game is over, passing !isLeft, which is true when the right side's
        /// manager dies.
        /// </summary>
        public void die()
        {
            this.ui.endGame(!this.isLeft);
        }

        [UnityEngine.SerializeField]
        private GameObject _prefabAddGoldEffect;
        /// <summary>
        /// Gold effects used in rotation: addGold dequeues the head when it is idle or instantiates
        /// a new one, and always enqueues the used effect at the back.
        /// </summary>
        private dsa.Queue<ParticleSystem> _goldEffects = new dsa.Queue<ParticleSystem>(100);


        /// <summary>
        /// Recomputes the castle attribute from the BuffComponents on this object. Disabled
        /// components are destroyed and left out. Enabled ones are split by buffType into buffs and
        /// debuffs, and any other type is ignored.
        /// </summary>
        internal void BufferUpdateNotify()
        {
            List<Buff> buffs = new List<Buff>();
            List<Debuff> debuffs = new List<Debuff>();

            BuffComponent[] components = this.GetComponents<BuffComponent>();
            foreach (BuffComponent component in components)
            {
                if (!component.enabled)
                {
                    Destroy(component);
                }
                else if (component.buffType == BuffComponent.BufferType.Buff)
                {
                    buffs.Add(component.buffInfo);
                }
                else if (component.buffType == BuffComponent.BufferType.Debuff)
                {
                    debuffs.Add(component.debuffInfo);
                }
            }
            this.attr.updateAttribute(buffs, debuffs);
        }

        /// <summary>
        /// Applies one prop to this side. The buff props attach a new BuffComponent to each unit of
        /// the matching type present now, so units spawned later get nothing. The other props heal
        /// the castle, start the arrow volley, or spawn fully upgraded units.
        /// </summary>
        internal void useProp(PropType type)
        {
            switch (type)
            {
                case PropType.Miner:
                    {
                        foreach (IMovement movement in this.type_movements[RoleType.Miner])
                        {
                            Buff buff = BuffFactory.buildBuff(BuffType.Miner, 1.0f, 20);
                            BuffComponent component = movement.gameObject.AddComponent<BuffComponent>();
                            component.buffType = BuffComponent.BufferType.Buff;
                            component.buffInfo = buff;
                        }
                    }
                    break;
                case PropType.Swrod:
                    {
                        foreach (IMovement movement in this.type_movements[RoleType.Swordsman])
                        {
                            Buff buff = BuffFactory.buildBuff(BuffType.AttackRate, 1.0f, 20);
                            BuffComponent component = movement.gameObject.AddComponent<BuffComponent>();
                            component.buffType = BuffComponent.BufferType.Buff;
                            component.buffInfo = buff;
                        }
                    }
                    break;
                case PropType.Arrow:
                    {
                        this.StartCoroutine(this.shotArrow());
                    }
                    break;
                case PropType.WarriorAnger:
                    {
                        foreach (IMovement movement in this.type_movements[RoleType.Warrior])
                        {
                            Buff buff = BuffFactory.buildBuff(BuffType.Damage, 1, 20);
                            BuffComponent component = movement.gameObject.AddComponent<BuffComponent>();
                            component.buffType = BuffComponent.BufferType.Buff;
                            component.buffInfo = buff;
                        }
                    }
                    break;
                case PropType.Castle:
                    {
                        CouldAttack calc = this.GetComponent<CouldAttack>();
                        // Adds the gap between total and current HP, which restores the castle to
                        // full.
                        calc.addHP(this.attr.TotalHP - calc.CurrHP);
                    }
                    break;
                case PropType.WarriorStrong:
                    {
                        // Spawns two fully upgraded warriors: one through the coroutine on the
                        // next step and one immediately.
                        this.normalIntervalAddMovement(RoleType.Warrior, 1, true);
                        this.addMovementToKing(RoleType.Warrior, true);
                    }
                    break;
                case PropType.WarriorArcher:
                    {
                        // Two coroutines run side by side, so one warrior and one archer appear
                        // per frame for four frames.
                        this.normalIntervalAddMovement(RoleType.Warrior, 4, true);
                        this.normalIntervalAddMovement(RoleType.Archer, 4, true);
                    }
                    break;
                case PropType.Giant:
                    {
                        this.normalIntervalAddMovement(RoleType.Giant, 3, true);
                    }
                    break;
                default:
                    {

                    }
                    break;
            }
        }

        public void normalIntervalAddMovement(RoleType a_Type, int a_Count, bool a_IsMax = false)
        {
            this.StartCoroutine(this.intervalAddMovement(a_Type, a_Count, a_IsMax));
        }
        /// <summary>
        /// Spawns one unit per frame until a_Count reaches zero; a count of zero or less spawns
        /// nothing.
        /// </summary>
        private IEnumerator intervalAddMovement(RoleType a_Type, int a_Count, bool a_IsMax = false)
        {
            while (a_Count > 0)
            {
                this.addMovementToKing(a_Type, a_IsMax);
                --a_Count;
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// Fires 5 volleys of 40 arrows, one arrow per frame, with a 1.5 s pause after each volley:
        /// 200 arrows in all. Every arrow leaves this side's home line at height 1, uses this
        /// side's weapon layer, and gets fixed speed and damage.
        /// </summary>
        private IEnumerator shotArrow()
        {
            float centerZ = mapGrid.transform.position.z;
            int turn_count = 5;
            int arrowLayer = LayerMask.NameToLayer(this.isLeft ? "MineWeapon" : "EnemyWeapon");
            while (turn_count > 0)
            {
                for (int i = 0; i < 40; i++)
                {
                    stick.weapon.Arrow arrow = stick.weapon.ArrowManager.Instance.createArrow();
                    arrow.gameObject.layer = arrowLayer;
                    arrow.maxSpeed = 35.0f;
                    arrow.Damage = 80;

                    // Each arrow's z is the grid centre plus a value in [-3.5, 3.5).
                    float posZ = centerZ + (float)(this._random.NextDouble() - 0.5) * 7.0f;
                    arrow.transform.position = new Vector3(isLeft ? lineInfo.home_l : lineInfo.home_r, 1.0f, posZ);
                    // Next(80) - 40 gives a whole-number target x from -40 to 39 at the same z, so
                    // each arrow flies straight along x.
                    Vector3 aimPos = new Vector3((float)this._random.Next(80) + (-40), 0, posZ);
                    arrow.startFly(aimPos, Vector3.zero, 0);
                    yield return null;
                }
                turn_count--;
                yield return new WaitForSeconds(1.5f);
            }
            yield return null;
        }

        #endregion

        #region movement data
        #region prototype

        /// <summary>
        /// Per-lane enemy front for this manager. The opposing manager's computeMineFirstAim
        /// overwrites these each Update, and the patrol methods read them in the same frame.
        /// </summary>
        private IMovement[] _FrontFloor = new IMovement[ColumnCount];
        private IMovement[] _FrontFly = new IMovement[ColumnCount];
        private IMovement[] _FrontMix = new IMovement[ColumnCount];

        /// <summary>
        /// Formation grids of 50 rows by four lanes, row 0 foremost. They are rebuilt only by
        /// updateSingleAlignment and cleared cell by cell in dieMovement.
        /// </summary>
        private IMovement[,] align_giant = new IMovement[RowCount, ColumnCount];
        private IMovement[,] align_warrior = new IMovement[RowCount, ColumnCount];
        private IMovement[,] align_wizard = new IMovement[RowCount, ColumnCount];
        private IMovement[,] align_archer = new IMovement[RowCount, ColumnCount];
        private IMovement[,] align_kite = new IMovement[RowCount, ColumnCount];
        private IMovement[,] align_castle = new IMovement[RowCount, ColumnCount];

        /// <summary>
        /// Set by a status change, a spawn or a death. Update clears it when it rebuilds the
        /// formations, which happens at most once per 0.43 s.
        /// </summary>
        private bool _needUpdateAlignment;
        #endregion
        #endregion
    }
}
