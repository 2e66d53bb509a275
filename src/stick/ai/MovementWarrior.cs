/*
 * Controls a spear unit with the same instruction-to-status state machine as the swordsman. It
 * walks to patrolPoints[0], holds there while a unit is in front, or chases AttackAim within 6
 * units and starts a stab or hew animation. Initialize requires the serialized weapon_spear object
 * and moves it onto weaponLayer. Animation events call onAttackAction, which deals damage with
 * Debuffs on type 1 and ends the attack on any other type.
 */
using UnityEngine;
using stick.role;
using stick.dao;
using stick.tool;

namespace stick.ai
{
    public class MovementWarrior : IMovement
    {
        enum EWarriorStatus
        {
            MoveTo,
            PrepareAttack,
            PatrolAttack
        }

        enum ActionType
        {
            Idle,
            WalkFront,
            WalkUp,
            Run,
            Attack,
        }

        /// <summary>
        /// Assigned in the inspector; Initialize dereferences it, so it must be set.
        /// </summary>
        [SerializeField]
        private GameObject weapon_spear;

        /// <summary>
        /// Squared attack range; the default of 1 applies only until Initialize overwrites it.
        /// </summary>
        private float _sqrAttackDistance = 1;

        public MovementWarrior()
        {
        }

        /// <summary>
        /// Keeps its previous value for instructions other than MoveTo and Attack.
        /// </summary>
        private EWarriorStatus CurrStatus
        {
            get;
            set;
        }

        protected override void Initialize()
        {
            weapon_spear.layer = weaponLayer;

            _sqrAttackDistance = attr.AttackRange * attr.AttackRange;
        }

        protected override void FSMFixedUpdate()
        {
        }

        protected override void FSMUpdate()
        {
            // The status is recomputed even while attacking or backing up, so it is current when
            // control resumes.
            switch(CurrInstruction)
            {
                case EMovementInstruction.MoveTo:
                    {
                        CurrStatus = EWarriorStatus.MoveTo;
                        break;
                    }
                case EMovementInstruction.Attack:
                    {
                        // Engages when nothing stands in front or when besieging; otherwise it
                        // holds position.
                        if (null == assist.front || ShouldBesiege)
                        {
                            CurrStatus = EWarriorStatus.PatrolAttack;
                        }
                        else
                        {
                            CurrStatus = EWarriorStatus.PrepareAttack;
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
                case EWarriorStatus.MoveTo:
                    status_moveTo();
                    break;
                case EWarriorStatus.PrepareAttack:
                    status_prepareAttack();
                    break;
                case EWarriorStatus.PatrolAttack:
                    status_patrolAttack();
                    break;
            }
        }

        void change_common_status(ActionType a_Action)
        {
            _animator.SetBool("idle", a_Action == ActionType.Idle);
            _animator.SetBool("run", a_Action == ActionType.Run);
            _animator.SetBool("walkFront", a_Action == ActionType.WalkFront);
            _animator.SetBool("walkUp", a_Action == ActionType.WalkUp);

            // Flags change at once, but no clip is forced during an attack or while _elapseBackUp
            // is at most 2; Idle and Attack only set flags, and Attack clears all four.
            if (IsAttacking || _elapseBackUp <= 2) return;
            if (a_Action == ActionType.Run)
            {
                _animator.Play("run");
            }else if (a_Action == ActionType.WalkFront)
            {
                _animator.Play("walk_Front");
            }
            else if (a_Action == ActionType.WalkUp)
            {
                _animator.Play("walk_UP");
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
            if(nor == Vector3.zero)
            {
                nor = transform.forward;
            }
            if (Vector3.Dot(nor, transform.forward) < 0.9659258f)  //小于15度
            {
                Quaternion targetRotation = Quaternion.LookRotation(nor);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.1f);
            }

            // 0.01 squared is an arrival radius of 0.1 units; after arriving, the warrior idles
            // facing the enemy king.
            if (dir.sqrMagnitude >= 0.01f)
            {
                MoveDir = nor;
                speed = attr.MoveSpeed;
                change_common_status(ActionType.Run);
                _character.SimpleMove(MoveDir * speed);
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
        /// Holding means standing on the patrol point computed for this unit.
        /// </summary>
        private void status_prepareAttack()
        {
            status_moveTo();
        }

        private void status_patrolAttack()
        {
            if(null == AttackAim)
            {
                return;
            }

            // Beyond 6 units the warrior returns to its patrol point instead of chasing.
            if(Vector3.Distance(transform.position,AttackAim.transform.position) > 6.0f)
            {
                status_moveTo();
            }
            else
            {
                Vector3 dir = AttackAim.position - transform.position;
                dir.y = 0;
                var nor = dir.normalized;
                float cos_theta = Vector3.Dot(nor, transform.forward);  //cos0
                if (cos_theta < 0.96f)  //约大于16度
                {
                    Quaternion targetRotation = Quaternion.LookRotation(dir.normalized);
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 0.1f);
                }

                float remain = dir.sqrMagnitude;
                if (remain > _sqrAttackDistance)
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
                    // Strictly past the cooldown and facing within the 0.96 threshold, measured
                    // before this frame's turn.
                    if (_elapseAttack > attr.AttackRate && cos_theta >= 0.96f)
                    {
                        _elapseAttack = 0;
                        IsAttacking = true;

                        // 49 of the 100 values of Next(100) choose stab, and 51 choose hew.
                        if (_random.Next(100) > 50)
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

        /// <summary>
        /// A destination within 45 degrees of the z axis becomes a diagonal point whose x offset
        /// has the same size as its z offset; for example, an offset of (1, 0, 4) gives (4, 0, 4).
        /// Any other destination is used as it is.
        /// </summary>
        public override void notifyComputePatrol(Vector3 a_DestinationPos)
        {
            patrolPoints.Clear();
            var cos_theta = Vector3.Dot(Vector3.left, (a_DestinationPos - transform.position).normalized);
            if (Mathf.Abs(cos_theta) < 0.707106781f) //45度
            {
                float ez = a_DestinationPos.z - transform.position.z;
                float ex = (a_DestinationPos.x - transform.position.x) > 0 ? Mathf.Abs(ez) : -Mathf.Abs(ez);
                var dir = new Vector3(ex, 0, ez);
                patrolPoints.Add(dir + transform.position);
            }
            else
            {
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

        /// <summary>
        /// Type 1 is the hit frame; every other value ends the attack.
        /// </summary>
        public void onAttackAction(int a_Type)
        {
            if (1 == a_Type)
            {
                if (null != AttackAim)
                {
                    // Hit tolerance is 1.5 times the attack range on the unflattened offset:
                    // AttackRange 2 gives 4 × 2.25 = 9, a reach of 3 units, together with a
                    // cos_theta of at least 0.866 (30 degrees).
                    Vector3 dir = AttackAim.position - transform.position;
                    float cos_theta = Vector3.Dot(dir.normalized, transform.forward);
                    //射线距离缩短，这里偏移
                    if (dir.sqrMagnitude <= _sqrAttackDistance * 1.5f * 1.5f && cos_theta >= 0.866)  //能容忍的界线作为自身30度角的余弦
                    {
                        //准确的拿到目标
                        GameObject obj = AttackAim.gameObject;
                        //扣除对应的血量
                        CouldAttack be = obj.GetComponent<CouldAttack>();
                        // Unlike the swordsman, passes this unit's Debuffs along with the damage.
                        be.beAttack(attr.Damage,SerializationId,Debuffs);
                    }
                }
            }
            else
            {
                IsAttacking = false;
            }
        }
    }
}
