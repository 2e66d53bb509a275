/*
 * Controls a sword-wielding unit through a per-frame state machine. FSMUpdate maps the current
 * instruction to a status. Then, unless an attack is running or _elapseBackUp is at most 2, the
 * unit moves to patrolPoints[0], holds there, or closes on AttackAim and plays a random attack
 * animation. notifyComputePatrol supplies that patrol point, and animation events call
 * onAttackAction to apply damage on the hit frame and to clear IsAttacking at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using stick.role;
using stick.dao;
using stick.tool;

namespace stick.ai
{
    public class MovementSword : IMovement
    {
        enum ESwordStatus
        {
            MoveTo,
            PrepareAttack,
            PatrolAttack
        }

        enum ActionType
        {
            Idle,
            Walk,
            Run,
            Attack
        }

        /// <summary>
        /// Squared attack range, set once in Initialize so that distance checks compare against
        /// sqrMagnitude without a square root.
        /// </summary>
        private int _sqrAttackRange;

        //跳跃的速度和高度
        private const float jumpSpeed = 3.5f;
        /// <summary>
        /// jump_move moves at jumpSpeed for jumpTime seconds: 3.5 × 0.4 gives about 1.4 units of
        /// travel.
        /// </summary>
        private const float jumpTime = 0.4f;

        /// <summary>
        /// Instructions other than MoveTo and Attack leave the status from the previous frame.
        /// </summary>
        private ESwordStatus CurrStatus
        {
            get;
            set;
        }

        public MovementSword()
        {
        }

        protected override void Initialize()
        {
            _sqrAttackRange = attr.AttackRange * attr.AttackRange;
        }

        protected override void FSMFixedUpdate()
        {
        }

        void change_common_status(ActionType a_Action)
        {
            _animator.SetBool("run", a_Action == ActionType.Run);
            _animator.SetBool("idle", a_Action == ActionType.Idle);
            _animator.SetBool("walk",a_Action == ActionType.Walk);

            // While attacking, only the flags change, so walk or run never restarts the running
            // attack clip.
            if (IsAttacking) return;
            if (a_Action == ActionType.Walk)
            {
                _animator.Play("walk");
            }
            if (a_Action == ActionType.Run)
            {
                _animator.Play("run");
            }
        }
        protected override void FSMUpdate()
        {
            // The status is re-derived every frame, even during an attack, so it is current when
            // control resumes.
            switch (CurrInstruction)
            {
                case EMovementInstruction.MoveTo:
                    {
                        CurrStatus = ESwordStatus.MoveTo;
                        break;
                    }
                case EMovementInstruction.Attack:
                    {
                        // With no unit in front, or when besieging, the swordsman engages;
                        // otherwise it holds its patrol point.
                        if (null == assist.front || ShouldBesiege )
                        {
                            CurrStatus = ESwordStatus.PatrolAttack;
                        }
                        else
                        {
                            CurrStatus = ESwordStatus.PrepareAttack;
                        }
                        break;
                    }
            }

            if (IsAttacking || _elapseBackUp <= 2)
            {
                return;
            }
            switch (CurrStatus)
            {
                case ESwordStatus.MoveTo:
                    status_moveTo();
                    break;
                case ESwordStatus.PrepareAttack:
                    status_prepareAttack();
                    break;
                case ESwordStatus.PatrolAttack:
                    status_patrolAttack();
                    break;
            }
        }

        private void status_moveTo()
        {
            if (patrolPoints.Count == 0)
            {
                return;
            }

            Vector3 dir = patrolPoints[0] - transform.position;
            dir.y = 0;
            Vector3 nor = dir.normalized;
            // Exactly on the point the direction is zero; forward keeps LookRotation valid.
            if (nor == Vector3.zero) {
                nor = transform.forward;
            }
            if (Vector3.Dot(nor, transform.forward) < 0.9659258f)  //小于15度
            {
                Quaternion targetRotation = Quaternion.LookRotation(nor);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.1f);
            }

            // The arrival radius is 0.1 units (0.01 squared); after arriving, the unit idles
            // facing the enemy king.
            if (dir.sqrMagnitude >= 0.01f)
            {
                MoveDir = nor;
                speed = attr.MoveSpeed;
                _character.SimpleMove(MoveDir * speed);
                change_common_status(ActionType.Run);
            }
            else
            {
                MoveDir = Vector3.zero;
                speed = 0;
                change_common_status(ActionType.Idle);

                transform.LookAt(_enemyKing.transform);
            }
        }

        /// <summary>
        /// Preparing means standing on the assigned point; no target is tracked.
        /// </summary>
        private void status_prepareAttack()
        {
            status_moveTo();
        }

        private void status_patrolAttack()
        {
            if (null == AttackAim)
            {
                return;
            }

            // Beyond 6 units the unit keeps to its patrol point rather than chasing; this test
            // uses the full 3D distance, while the steering below uses the flattened offset.
            if (Vector3.Distance(transform.position, AttackAim.transform.position) > 6.0f)
            {
                status_moveTo();
            }
            else
            {
                Vector3 dir = AttackAim.position - transform.position;
                dir.y = 0;
                var nor = dir.normalized;
                float cos_theta = Vector3.Dot(nor, transform.forward);  //cos0
                // 0.96 is a slightly looser facing threshold than the 15-degree one used for
                // movement.
                if (cos_theta < 0.96f)  //约大于16度
                {
                    Quaternion targetRotation = Quaternion.LookRotation(dir.normalized);
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.1f);
                }

                float remain = dir.sqrMagnitude;
                if (remain > _sqrAttackRange)
                {
                    MoveDir = nor;
                    speed = attr.MoveSpeed;
                    _character.SimpleMove(MoveDir * speed);
                    change_common_status(ActionType.Run);
                }
                else
                {
                    MoveDir = Vector3.zero;
                    change_common_status(ActionType.Idle);

                    // _elapseAttack must strictly exceed AttackRate, and facing is measured before
                    // this frame's turn.
                    if (_elapseAttack > attr.AttackRate && cos_theta >= 0.96f)
                    {
                        _elapseAttack = 0;
                        IsAttacking = true;
                        // Next(100) yields 0 to 99, so 49 of the 100 values pick stab and 51 pick
                        // hew.
                        if(_random.Next(100) > 50)
                        {
                            _animator.Play("stab_attack");
                        }
                        else
                        {
                            _animator.Play("hew_attack");
                        }
                    }
                }
            }
        }

        IEnumerator jump_move(Vector3 dir)
        {
            // Coroutine that moves the unit once per frame until jumpTime seconds of frame time
            // have passed.
            float elapseJumpTime = jumpTime;
            while(elapseJumpTime > 0)
            {
                _character.SimpleMove(dir * jumpSpeed);
                elapseJumpTime -= Time.deltaTime;

                yield return null;
            }
        }

        void attack(Transform a_AttackAim)
        {
            if (type == RoleType.Swordsman)
            {
                RaycastHit hit;
                if (Physics.Raycast(transform.position, transform.forward, out hit, 0) && hit.transform == a_AttackAim && Mathf.Abs(0 - hit.distance) < 0.8f)
                {

                }
            }
        }

        /// <summary>
        /// Animation event handler: 1 is the hit frame and 2 ends the attack; any other value does
        /// nothing, so IsAttacking stays set until a 2 arrives.
        /// </summary>
        public void onAttackAction(int a_Type)
        {
            if (1 == a_Type)
            {
                if (null != AttackAim)
                {
                    // The hit test allows twice the attack range and uses the unflattened offset.
                    // Example: AttackRange 1 gives _sqrAttackRange 1 and a limit of 4, so a target
                    // up to 2 units away takes damage if it is within 30 degrees of forward.
                    Vector3 dir = AttackAim.position - transform.position;
                    float cos_theta = Vector3.Dot(dir.normalized, transform.forward);
                    //射线距离缩短，这里偏移
                    if (dir.sqrMagnitude <= _sqrAttackRange * 2 * 2 && cos_theta > 0.866)  //能容忍的界线作为自身30度角的余弦
                    {
                        //准确的拿到目标
                        GameObject obj = AttackAim.gameObject;
                        //扣除对应的血量
                        CouldAttack be = obj.GetComponent<CouldAttack>();
                        // Passes no debuffs; the target must carry a CouldAttack component.
                        be.beAttack(attr.Damage,SerializationId,null);
                    }
                }
            }
            else if(2 == a_Type)
            {
                IsAttacking = false;
            }
        }

        /// <summary>
        /// A destination within 45° of the z axis becomes a 45° diagonal with |x| equal to |z|.
        /// Example: a z offset of 3 toward +x gives (+3, 0, 3). Dot uses the normalized offset, so
        /// the test depends on the direction alone.
        /// </summary>
        public override void notifyComputePatrol(Vector3 a_DestinationPos)
        {
            patrolPoints.Clear();
            // A zero offset normalizes to zero, so cos_theta is 0 and the diagonal branch yields
            // the current position.
            var cos_theta = Vector3.Dot(Vector3.left, (a_DestinationPos - transform.position).normalized);
            if(Mathf.Abs(cos_theta) < 0.707106781f) //45度
            {
                float ez = a_DestinationPos.z - transform.position.z;
                float ex = (a_DestinationPos.x - transform.position.x) > 0 ? Mathf.Abs(ez) : - Mathf.Abs(ez);
                var dir = new Vector3(ex,0,ez);
                // The point shares the destination's z but not its x, so the unit reaches the
                // destination's z line along the diagonal.
                patrolPoints.Add(dir + transform.position);
            }
            else
            {
                // Mostly horizontal moves go straight to the destination.
                patrolPoints.Add(a_DestinationPos);
            }
        }

        public override void BeBackUp(Vector3 a_CenterPos, float a_Radius)
        {
            be_back_up(a_CenterPos, a_Radius);
        }

        public override void onMovementDie()
        {
            
        }
    }
}
