/*
 * Drives a gold-mining unit. It splits the tagged gold mines into its own side's list and the
 * enemy side's list, claims one mine at a time, walks to it and digs, then carries the gold back
 * to its side's spike line. FSMFixedUpdate prunes exhausted mines, recomputes how many miners may
 * share a mine and turns the manager's instruction into a MinerStatus; FSMUpdate then runs the
 * handler for that status. A claim is a GoldMine.lookCount increment paired with currAimIndex, and
 * the idle, moveTo and death paths each decrement it when leaving a mine. Animation events call
 * onAttackAction, which moves gold from the mine into the bag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using stick.role;
using stick.dao;
using stick.tool;

namespace stick.ai
{
    public class MovementMiner : IMovement
    {
        /// <summary>
        /// State chosen in FSMFixedUpdate and executed by FSMUpdate; the Pause instruction leaves
        /// the previous value in place.
        /// </summary>
        enum MinerStatus
        {
            Idle,
            Dig,
            MoveTo
        }

        /// <summary>
        /// Maps onto the idle, walk and waitAttack animator flags in change_common_status, exactly
        /// one of which is true per call.
        /// </summary>
        enum ActionType
        {
            Idle,
            Walk,
            Attack
        }

        /// <summary>
        /// Highest lookCount a mine may have before status_dig passes it over; recomputed every
        /// fixed step and never below 2.
        /// </summary>
        private int sharedCount = 2;
        /// <summary>
        /// Mines on this unit's half of the map (x &lt; 0 for the left side, x &gt; 0 for the
        /// right), sorted in Initialize; a mine exactly at x = 0 lands in enemyGold for either
        /// side.
        /// </summary>
        private List<GoldMine> mineGold = new List<GoldMine>(4);
        private List<GoldMine> enemyGold = new List<GoldMine>(4);
        /// <summary>
        /// Refers to mineGold while it has mines, otherwise to enemyGold, and is null until the
        /// first FSMFixedUpdate; currAimIndex indexes into this list, and -1 means no claim.
        /// </summary>
        private List<GoldMine> currAimGold;
        private int currAimIndex = -1;
        private MinerStatus currStatus;

        /// <summary>
        /// Gold carried; filled by onAttackAction and emptied when the unit reaches its spike line.
        /// </summary>
        private float currGold = 0;

        /// <summary>
        /// random theta
        /// </summary>
        private float theta;

        /// <summary>
        /// Exhausted mines are pruned at most once per 0.31 s of accumulated fixed time rather than
        /// on every fixed step.
        /// </summary>
        private const float _IntervalMineUpdate = 0.31f;
        private float _deltaMineUpdate = 0;

        public MovementMiner()
        {
        }

        protected override void Initialize()
        {
            // Random bearing around the own king; status_idle parks the miner 4 units from the
            // king at this angle, so idle miners spread out instead of stacking on one spot.
            theta = 2 * Mathf.PI * (float)_random.NextDouble();

            // Sorts by x, ascending for the left side and descending for the right. Example for
            // the left side: mines at x = -3, -10 and 5 give mineGold [-10, -3] and enemyGold [5];
            // for the right side, mines at 3 and 10 give [10, 3].
            Comparison<GoldMine> comparison = delegate (GoldMine a, GoldMine b)
            {
                if (a.transform.position.x > b.transform.position.x)
                {
                    return IsLeft ? 1 : -1;
                }
                else if (a.transform.position.x == b.transform.position.x)
                {
                    return 0;
                }
                else
                {
                    return IsLeft ? -1 : 1; ;
                }
            };

            var golds = GameObject.FindGameObjectsWithTag("GoldMine");
            foreach (var mine in golds)
            {
                var gold = mine.GetComponent<GoldMine>();
                if ((IsLeft && mine.transform.position.x < 0) || (!IsLeft && mine.transform.position.x > 0))
                {
                    mineGold.Add(gold);
                }
                else
                {
                    enemyGold.Add(gold);
                }
            }
            // Order matters because status_dig claims the first mine with a free slot via
            // FindIndex.
            mineGold.Sort(comparison);
            enemyGold.Sort(comparison);

            // In this class patrolPoints is filled only by the Garrison and full-bag branches of
            // FSMFixedUpdate; notifyComputePatrol leaves it alone.
            patrolPoints.Clear();
        }

        /// <summary>
        /// Shared by all miners; a mine counts as exhausted once digging drives totalGold to zero
        /// or below.
        /// </summary>
        private static Predicate<GoldMine> isExhausted = delegate (GoldMine item)
        {
            return item.totalGold <= 0;
        };

        void change_common_status(ActionType a_Action)
        {
            _animator.SetBool("idle", a_Action == ActionType.Idle);
            _animator.SetBool("walk", a_Action == ActionType.Walk);
            _animator.SetBool("waitAttack", a_Action == ActionType.Attack);

            _animator.Play("walk");
        }

        protected override void FSMFixedUpdate()
        {
            _deltaMineUpdate += Time.fixedDeltaTime;
            // Captures the claimed mine before RemoveAll and the list switch, since both can shift
            // or invalidate currAimIndex.
            GoldMine claimed = currAimIndex >= 0 && currAimIndex < currAimGold.Count ? currAimGold[currAimIndex] : null;
            if (_deltaMineUpdate >= _IntervalMineUpdate)
            {
                _deltaMineUpdate = 0;
                // lookCount on a removed mine is never decremented; the mine is gone.
                mineGold.RemoveAll(isExhausted);
                enemyGold.RemoveAll(isExhausted);
            }

            // Enemy-side mines are used only after every own-side mine has been removed.
            currAimGold = mineGold.Count > 0 ? mineGold : enemyGold;
            // The held index follows the claimed mine; a claim on a mine no longer in the list
            // is dropped, so the miner claims anew.
            if (claimed != null) currAimIndex = currAimGold.IndexOf(claimed);

            var totalMinerCount = _king.getTypeMovementCount(RoleType.Miner);
            var mineCount = currAimGold.Count == 0 ? 1 : currAimGold.Count;
            // Ceiling division of miners by mines. Example: 7 miners and 3 mines give (7 + 2) / 3
            // = 3 per mine; with no mines left, mineCount is forced to 1 so the division never
            // sees zero.
            sharedCount = (totalMinerCount + mineCount - 1) / mineCount;
            // Example: 3 miners and 4 mines give (3 + 3) / 4 = 1, which is raised to 2 so two
            // miners may always share a mine.
            if (sharedCount < 2)
            {
                sharedCount = 2;
            }

            switch (ManagerInstruction)
            {
                case Instruction.Garrison:
                    {
                        patrolPoints.Clear();
                        // Garrison walks straight to the home line while keeping the current z;
                        // patrolPoints[0] is rewritten on every fixed step.
                        patrolPoints.Add(new Vector3(IsLeft ? _king.lineInfo.home_l : _king.lineInfo.home_r, 0, transform.position.z));
                        currStatus = MinerStatus.MoveTo;
                        break;
                    }
                case Instruction.Defense:
                case Instruction.Attack:
                    {
                        // A full bag overrides digging and sends the miner to its spike line to
                        // unload.
                        if (currGold >= attr.BagCapacity)
                        {
                            patrolPoints.Clear();
                            patrolPoints.Add(new Vector3(IsLeft ? _king.lineInfo.spike_l : _king.lineInfo.spike_r, 0, transform.position.z));
                            currStatus = MinerStatus.MoveTo;
                        }
                        else
                        {
                            if (currAimGold.Count > 0)
                            {
                                currStatus = MinerStatus.Dig;
                            }
                            else
                            {
                                currStatus = MinerStatus.Idle;
                            }
                        }
                        break;
                    }
                // Pause keeps whatever status was last set.
                case Instruction.Pause:
                    break;
            }

            if (currGold > 0)
            {
                // Deposits whenever x <= spike_l + 1 on the left side or x >= spike_r - 1 on the
                // right, whatever the status; the cast to int drops any fractional gold.
                if ((IsLeft && transform.position.x <= _king.lineInfo.spike_l + 1f)
                    || (!IsLeft && transform.position.x >= _king.lineInfo.spike_r - 1f))
                {
                    _king.addGold((int)currGold, transform.position);
                    currGold = 0;
                }
            }
        }

        protected override void FSMUpdate()
        {
            // Skipped while out of control, mid-attack, or while _elapseBackUp is at most 2;
            // FSMFixedUpdate still recomputes the status in the meantime.
            if (OutOfControl || IsAttacking || _elapseBackUp <= 2)
            {
                return;
            }
            switch (currStatus)
            {
                case MinerStatus.Idle:
                    status_idle();
                    break;
                case MinerStatus.Dig:
                    status_dig();
                    break;
                case MinerStatus.MoveTo:
                    status_moveTo();
                    break;
            }
        }

        void status_idle()
        {
            //解除标示。这个必须最先执行，要不然下面几个分支会直接跳出
            if (currAimIndex >= 0 && currAimIndex < currAimGold.Count)
            {
                currAimGold[currAimIndex].lookCount--;
                currAimIndex = -1;
            }

            // Target lies on a circle of radius 4 around the own king in the XZ plane.
            Vector3 targetPoint = _king.transform.position + new Vector3(4f * Mathf.Cos(theta), 0, 4f * Mathf.Sin(theta));

            Vector3 dir = targetPoint - transform.position;
            dir.y = 0;
            Vector3 nor = dir.normalized;
            // A sqrMagnitude of 16 is a distance of 4: inside it the miner stops and faces the
            // enemy king.
            if (dir.sqrMagnitude < 16)
            {
                MoveDir = Vector3.zero;
                speed = 0;
                change_common_status(ActionType.Idle);

                transform.LookAt(_enemyKing.transform);
            }
            else
            {
                // Turns only while more than 15 degrees off the heading; Slerp by 0.1 each frame
                // closes a tenth of the remaining angle.
                if (Vector3.Dot(nor, transform.forward) < 0.9659258f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation(nor);
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.1f);
                }
                MoveDir = nor;
                speed = attr.MoveSpeed;
                _character.SimpleMove(MoveDir * speed);
                change_common_status(ActionType.Walk);
            }
        }

        void status_dig()
        {
            // A missing or stale index means no claim: take the first mine in sort order whose
            // lookCount is below sharedCount.
            if (currAimIndex < 0 || currAimIndex >= currAimGold.Count)
            {
                currAimIndex = currAimGold.FindIndex(delegate (GoldMine a) { return a.lookCount < sharedCount; });
                if (currAimIndex < 0 || currAimIndex >= currAimGold.Count)
                {
                    // No mine has a free slot, so the miner loiters as if idle.
                    status_idle();
                    return;
                }
                // Registers the claim; status_idle, status_moveTo or onMovementDie later releases
                // it.
                currAimGold[currAimIndex].lookCount++;
            }

            Vector3 dir = currAimGold[currAimIndex].transform.position - transform.position;
            dir.y = 0;
            // Standing exactly on the mine would give a zero direction; falling back to forward
            // keeps nor non-zero for LookRotation.
            if (dir == Vector3.zero)
            {
                dir = transform.forward;
            }
            Vector3 nor = dir.normalized;
            bool lookAtAimAngle = false;
            bool lookAtAimDistance = false;
            if (Vector3.Dot(nor, transform.forward) > 0.9659258f)  //小于15度
            {
                lookAtAimAngle = true;
            }
            if (dir.sqrMagnitude < attr.AttackRange * attr.AttackRange)
            {
                lookAtAimDistance = true;
            }

            // Digging starts only when the miner is within AttackRange, facing within 15 degrees,
            // and _elapseAttack has reached AttackRate; IsAttacking then stops FSMUpdate until
            // onAttackAction clears it.
            if (lookAtAimDistance && lookAtAimAngle)
            {
                MoveDir = Vector3.zero;
                speed = 0;

                if (_elapseAttack >= attr.AttackRate)
                {
                    _elapseAttack = 0;
                    IsAttacking = true;
                    change_common_status(ActionType.Attack);
                    _animator.Play("attack");
                }
            }
            else
            {
                if (!lookAtAimDistance)
                {
                    MoveDir = nor;
                    speed = attr.MoveSpeed;
                    _character.SimpleMove(MoveDir * speed);
                    change_common_status(ActionType.Walk);
                }
                else
                {
                    // In range but facing away, so it stands still and keeps turning.
                    MoveDir = Vector3.zero;
                    speed = 0;
                    change_common_status(ActionType.Idle);
                }

                if (!lookAtAimAngle)
                {
                    Quaternion targetRotation = Quaternion.LookRotation(nor);
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.1f);
                }
            }
        }

        void status_moveTo()
        {
            //解除标示。这个必须最先执行，要不然下面几个分支会直接跳出
            if (currAimIndex >= 0 && currAimIndex < currAimGold.Count)
            {
                currAimGold[currAimIndex].lookCount--;
                currAimIndex = -1;
            }

            // FSMFixedUpdate sets patrolPoints[0] before currStatus becomes MoveTo.
            Vector3 dir = patrolPoints[0] - transform.position;
            dir.y = 0;
            if (dir == Vector3.zero)
            {
                dir = transform.forward;
            }
            Vector3 nor = dir.normalized;
            if (Vector3.Dot(nor, transform.forward) < 0.9659258f)  //小于15度
            {
                Quaternion targetRotation = Quaternion.LookRotation(nor);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.1f);
            }

            // Stops within 0.5 units (0.25 squared) of the point.
            if (dir.sqrMagnitude > 0.25f)
            {
                MoveDir = nor;
                speed = attr.MoveSpeed;
                _character.SimpleMove(MoveDir * speed);
                change_common_status(ActionType.Walk);
            }
            else
            {
                MoveDir = Vector3.zero;
                speed = 0;
                change_common_status(ActionType.Idle);
            }
        }

        public override void notifyComputePatrol(Vector3 a_DestinationPos)
        {
        }

        public override void BeBackUp(Vector3 a_CenterPos, float a_Radius)
        {
            be_back_up(a_CenterPos, a_Radius);
        }

        /// <summary>
        /// Releases the claim so that the dead miner's slot on the mine is free for others.
        /// </summary>
        public override void onMovementDie()
        {
            if (currAimIndex >= 0 && currAimIndex < currAimGold.Count)
            {
                currAimGold[currAimIndex].lookCount--;
                currAimIndex = -1;
            }
        }

        /// <summary>
        /// Handles animation events named source_kind; only the exact two-part form is accepted,
        /// and anything else ends the attack.
        /// </summary>
        public void onAttackAction(string a_Event)
        {
            var eventSplit = a_Event.Split('_');
            if (eventSplit.Length != 2)
            {
                IsAttacking = false;
                return;
            }
            if (eventSplit[0] == "dig")
            {
                // An effective hit moves a full Damage of gold from the claimed mine into the bag,
                // whatever totalGold remains, and leaves IsAttacking set; a later dig event with
                // another suffix ends the attack.
                if (eventSplit[1] == "effective")
                {
                    _audioClient.playEffect("musics/effect_miner_attack");
                    if (currAimIndex >= 0 && currAimIndex < currAimGold.Count)
                    {
                        currAimGold[currAimIndex].totalGold -= attr.Damage;
                        currGold += attr.Damage;
                    }
                }
                else
                {
                    IsAttacking = false;
                }
            }
            else
            {
                Debug.Log("Miner onAttackAction: unknow source...");
                IsAttacking = false;
            }
        }
    }
}
