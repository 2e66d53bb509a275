using UnityEngine;
using System.Collections.Generic;
using stick.role;
using stick.dao;

namespace stick.ai
{
    /// <summary>
    /// Wizard: stands back like a shooter and keeps up to attr.SonLimit wizard sons alive, summoning
    /// one through its king, a step in front of itself, each time its attack rate has elapsed.
    /// </summary>
    public class MovementWizard : IMovement
    {
        private enum ActionType
        {
            Idle,
            Run,
        }

        private enum EWizardStatus
        {
            MoveTo,
            PatrolAttack,
        }

        private List<IMovement> _sons = new List<IMovement>();
        private float _sqrArriveDistance = 10f;
        private float _sqrAttackDistance = 10f;

        private EWizardStatus CurrStatus { get; set; }

        protected override void Initialize()
        {
            _sqrArriveDistance = attr.ArriveRange * attr.ArriveRange;
            _sqrAttackDistance = attr.AttackRange * attr.AttackRange;
        }

        protected override void FSMFixedUpdate()
        {
        }

        protected override void FSMUpdate()
        {
            switch (CurrInstruction)
            {
                case EMovementInstruction.MoveTo: CurrStatus = EWizardStatus.MoveTo; break;
                case EMovementInstruction.Attack: CurrStatus = EWizardStatus.PatrolAttack; break;
            }
            if (_elapseBackUp <= 2f)
                return;
            summon();
            switch (CurrStatus)
            {
                case EWizardStatus.MoveTo: status_moveTo(); break;
                case EWizardStatus.PatrolAttack: status_patrolAttack(); break;
            }
        }

        private void change_common_status(ActionType a_Action)
        {
            _animator.SetBool("idle", ActionType.Idle == a_Action);
            _animator.SetBool("run", ActionType.Run == a_Action);
            if (a_Action == ActionType.Run)
            {
                _animator.Play("run");
            }
        }

        private void summon()
        {
            if (_sons.Count >= attr.SonLimit || _elapseAttack <= attr.AttackRate)
                return;
            _elapseAttack = 0f;
            IMovement son = _king.addMovementToKing(RoleType.Wizard_son);
            Vector3 pos = transform.position + transform.forward;
            pos.y = 0;
            son.transform.position = pos;
            son.transform.rotation = transform.rotation;
            _sons.Add(son);
            _animator.Play("attack");
        }

        /// <summary>
        /// Drops the sons that have died (they are no longer among the king's units).
        /// </summary>
        public void updateSonList()
        {
            _sons.RemoveAll(son => null == son || null == _king.FindAIBySerializationId(son.SerializationId));
        }

        private void walkTo(Vector3 a_Position, float a_Tolerance)
        {
            Vector3 to_dest = a_Position - transform.position;
            to_dest.y = 0;
            Vector3 dir = to_dest.normalized;
            if (dir == Vector3.zero)
                dir = transform.forward;
            if (to_dest.sqrMagnitude >= a_Tolerance * a_Tolerance)
            {
                if (Vector3.Dot(dir, transform.forward) < 0.9659258f) // 要旋转的角度超过15度
                {
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), 0.1f);
                }
                MoveDir = dir;
                speed = attr.MoveSpeed;
                _character.SimpleMove(MoveDir * speed);
                change_common_status(ActionType.Run);
            }
            else
            {
                MoveDir = Vector3.zero;
                speed = 0;
                change_common_status(ActionType.Idle);
            }
        }

        /// <summary>
        /// 站位等死: walks to patrol point 0 and then faces the enemy king.
        /// </summary>
        private void status_moveTo()
        {
            if (patrolPoints.Count == 0)
                return;
            walkTo(patrolPoints[0], 0.1f);
            if (speed == 0)
                transform.LookAt(_enemyKing.transform);
        }

        /// <summary>
        /// 巡逻攻击: within ArriveRange of the aim it keeps to its patrol point pulled within
        /// AttackRange of the aim, facing the aim; farther away it just walks its patrol path.
        /// </summary>
        private void status_patrolAttack()
        {
            if (null == AttackAim || patrolPoints.Count == 0)
                return;
            Vector3 dir = AttackAim.position - transform.position;
            dir.y = 0;
            if (dir.sqrMagnitude >= _sqrArriveDistance)
            {
                status_moveTo();
                return;
            }
            Vector3 position = patrolPoints[0];
            Vector3 diff = position - AttackAim.position;
            diff.y = 0;
            if (diff.sqrMagnitude > _sqrAttackDistance)
            {
                position = AttackAim.position + Vector3.ClampMagnitude(diff, attr.AttackRange);
            }
            walkTo(position, 0.5f);
            if (speed == 0 && dir != Vector3.zero && Vector3.Dot(dir.normalized, transform.forward) < 0.96f)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir.normalized), 0.1f);
            }
        }

        public override void notifyComputePatrol(Vector3 a_DestinationPos)
        {
            patrolPoints.Clear();
            // Dot with Vector3.left is the cosine to the x axis: a destination more than 45° off
            // it gets a 45° point instead, as for the other movements.
            float cos_theta = Vector3.Dot(Vector3.left, (a_DestinationPos - transform.position).normalized);
            if (Mathf.Abs(cos_theta) < 0.70710677f)
            {
                float new_z = a_DestinationPos.z - transform.position.z;
                float new_x = a_DestinationPos.x - transform.position.x > 0 ? Mathf.Abs(new_z) : -Mathf.Abs(new_z);
                patrolPoints.Add(new Vector3(new_x, 0, new_z) + transform.position);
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
            _sons.Clear();
        }
    }
}
