/*
 * Drives an archer unit frame by frame. FSMUpdate maps the current movement instruction to one of
 * two states, then either runs toward the first patrol point or holds a firing spot near AttackAim
 * and starts the bow animation on layer 1 when the cooldown allows. Animation events call
 * onArchidonAttack, which shows the arrow in hand on "getArrow" and on "attack" takes an arrow
 * from ArrowManager and aims it at the middle of the target's height. notifyComputePatrol replaces
 * patrolPoints with a single point, and both states read it as patrolPoints[0].
 */
using UnityEngine;
using DG.Tweening;
using stick.weapon;
using stick.dao;

/// <summary>
/// 弓箭手
/// </summary>
namespace stick.ai
{
  /// <summary>
  /// 移动逻辑组件
  /// </summary>
  public class MovementArcher : IMovement
  {
    /// <summary>
    /// Animation poses picked by change_common_status; the two attack poses switch on the upper
    /// blend layer.
    /// </summary>
    private enum ActionType
    {
      Idle,           // 站立
      Run,            // 行走/奔跑
      WalkAttack,     // 走动拉弓
      StandAttack,    // 站立拉弓
    }

    /// <summary>
    /// Behaviour chosen each frame from CurrInstruction in FSMUpdate.
    /// </summary>
    private enum EArcherStatus
    {
      MoveTo, // 寻路/追击
      PatrolAttack, // 巡逻攻击
    }

    [SerializeField]
    GameObject arrow_on_hand; // 手上拿着的箭矢
    /// <summary>
    /// Set in Initialize from which side _king is on, and given to every arrow this archer spawns.
    /// </summary>
    private int _weaponLayer; // 武器的Layer
    #region 每帧更新执行的功能section
    /// <summary>
    /// Both squared distances start at 10 but are overwritten in Initialize from attr, so
    /// comparisons can use sqrMagnitude without a square root.
    /// </summary>
    private float _sqrArriveDistance = 10f; // 到达目标点判定范围的平方
    private float _sqrAttackDistance = 10f; // 攻击距离的平方
    #endregion
    #region getter/setter
    private EArcherStatus CurrStatus { get; set; }
    // Use this for initialization
    protected override void Initialize()
    {
      _sqrArriveDistance = attr.ArriveRange * attr.ArriveRange;
      _sqrAttackDistance = attr.AttackRange * attr.AttackRange;
      // Units on the left side put their arrows on MineWeapon, the others on EnemyWeapon.
      _weaponLayer = LayerMask.NameToLayer(_king.isLeft ? "MineWeapon" : "EnemyWeapon");
    }

    protected override void FSMFixedUpdate()
    {
    }

    protected override void FSMUpdate()
    {
      switch (CurrInstruction)
      {
        // The instruction is mapped to a state before the back-up check, so CurrStatus stays
        // current even on frames where no movement runs.
        case EMovementInstruction.MoveTo: CurrStatus = EArcherStatus.MoveTo; break;
        case EMovementInstruction.Attack: CurrStatus = EArcherStatus.PatrolAttack; break;
      }
      // While _elapseBackUp is below 2 the frame only updates CurrStatus and moves nothing.
      if (_elapseBackUp < 2f)
        return;
      switch (CurrStatus)
      {
        case EArcherStatus.MoveTo: status_moveTo(); break;
        case EArcherStatus.PatrolAttack: status_patrolAttack(); break;
      }
    }

    /// <summary>
    /// 切换状态
    /// </summary>
    /// <param name="a_Action"></param>
    private void change_common_status(ActionType a_Action)
    {
      // 切换动作混合层权重
      if (a_Action == ActionType.Run || ActionType.Idle == a_Action)
      {
        // Layer 1 holds the attack_stage states checked in status_patrolAttack; weight 0 hides it
        // while running or idle, and weight 1 lets it blend in for both attack poses.
        _animator.SetLayerWeight(1, 0);
      }
      else
      {
        _animator.SetLayerWeight(1, 1);
      }
      // For any action exactly one of these four bools is true, so the controller sees a single
      // active pose.
      _animator.SetBool("idle", ActionType.Idle == a_Action);
      _animator.SetBool("waitAttackStand", ActionType.StandAttack == a_Action);
      _animator.SetBool("walk", ActionType.WalkAttack == a_Action);
      _animator.SetBool("run", ActionType.Run == a_Action);
      if (a_Action == ActionType.Run)
      {
        // Play forces the state at once instead of waiting for a transition driven by the bools.
        _animator.Play("run");
      }
      if (a_Action == ActionType.WalkAttack)
      {
        // 一直拉弓走的情况
        _animator.Play("walk", 0);
      }
      if (a_Action == ActionType.StandAttack)
      {
        // 一直拉弓站着不动
      }
    }

    /// <summary>
    /// 站位等死
    /// </summary>
    private void status_moveTo()
    {
      // Travelling always hides the arrow in hand; a "getArrow" event shows it again.
      arrow_on_hand.SetActive(false);
      if (patrolPoints.Count > 0)
      {
        // Only the first patrol point is used; with no points the archer does nothing this frame.
        Vector3 to_dest = patrolPoints[0] - transform.position;
        to_dest.y = 0;
        Vector3 dir = to_dest.normalized;
        if (dir == Vector3.zero)
          dir = transform.forward;
        // Turning is spread over frames: each call slerps 10% of the way, and turning stops once
        // within about 15 degrees.
        if (Vector3.Dot(dir, transform.forward) < 0.9659258f) // 要旋转的角度超过15度
        {
          Quaternion lookRotation = Quaternion.LookRotation(dir);
          transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, 0.1f);
        }
        // Arrival tolerance is 0.1 units; on arrival the archer stops and faces the enemy king.
        if (to_dest.sqrMagnitude >= 0.1f * 0.1f)
        {
          MoveDir = dir;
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
    }

    /// <summary>
    /// 巡逻攻击
    /// </summary>
    private void status_patrolAttack()
    {
      // Without a target nothing moves or animates.
      if (null == AttackAim)
        return;
      Vector3 dir = AttackAim.position - transform.position;
      dir.y = 0;
      if (dir == Vector3.zero)
        dir = transform.forward;
      float sqr_magnitude = dir.sqrMagnitude;
      // A target at or beyond ArriveRange is handled as plain travel to the patrol point.
      if (sqr_magnitude >= _sqrArriveDistance)
      {
        arrow_on_hand.SetActive(false);
        status_moveTo();
        return;
      }
      // 修正一下要移动的目标点
      Vector3 position = patrolPoints[0];
      // The firing spot starts at the patrol point and is pulled toward the target to at most
      // AttackRange: with the point 10 units off and AttackRange 4, ClampMagnitude keeps the
      // direction and the spot ends 4 units from the target. Then, if the archer is already closer
      // to the target along x, the spot takes the archer's own x.
      Vector3 diff_attack_pos_aim_pos = position - AttackAim.position;
      diff_attack_pos_aim_pos.y = 0;
      if (diff_attack_pos_aim_pos.sqrMagnitude > _sqrAttackDistance)
      {
        diff_attack_pos_aim_pos = Vector3.ClampMagnitude(diff_attack_pos_aim_pos, attr.AttackRange);
        position = AttackAim.position + diff_attack_pos_aim_pos;
      }
      // 该位置不能让敌人越过我方射程外
      // 首先，确定我方射程外的边界
      if (Mathf.Abs(transform.position.x - AttackAim.position.x) < Mathf.Abs(position.x - AttackAim.position.x))
        position.x = transform.position.x;
      // 转动角色
      bool needReady_to_attack = true;
      // A shot may only be readied when already facing the target; while still turning, canAttack
      // is held false.
      if (Vector3.Dot(dir.normalized, transform.forward) < 0.96f) // 要旋转的角度超过16度
      {
        needReady_to_attack = false;
        Quaternion lookRotation = Quaternion.LookRotation(dir.normalized);
        transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, 0.1f);
      }
      Vector3 to_dest = position - transform.position;
      to_dest.y = 0;
      // 0.25 is 0.5 squared: farther than half a unit from the spot it walks with the bow drawn at
      // 70% speed and canAttack off; otherwise it stands and canAttack follows whether it faces
      // the target.
      if (to_dest.sqrMagnitude > 0.25f)
      {
        _animator.SetBool("canAttack", false);
        MoveDir = to_dest.normalized;
        speed = attr.MoveSpeed * 0.7f; // 一般来讲，移动速度会打个折
        change_common_status(ActionType.WalkAttack);
        _character.SimpleMove(MoveDir * speed);
      }
      else
      {
        MoveDir = Vector3.zero;
        speed = 0;
        _animator.SetBool("canAttack", needReady_to_attack);
        change_common_status(ActionType.StandAttack);
      }
      // Reads the current state of layer 1 so that a shot is not restarted while any of the three
      // attack stages is playing.
      int attack_hashcode = _animator.GetCurrentAnimatorStateInfo(1).shortNameHash;
      if (_elapseAttack > attr.AttackRate
        && attack_hashcode != Animator.StringToHash("attack_stage_0")
        && attack_hashcode != Animator.StringToHash("attack_stage_1")
        && attack_hashcode != Animator.StringToHash("attack_stage_2"))
        // 需要攻击
      {
        // The timer is reset both here at the start of the draw and again in onArchidonAttack when
        // the arrow leaves.
        _elapseAttack = 0f;
        _animator.Play("attack_stage_0", 1);
        _animator.SetBool("canAttack", false);
      }
    }

    /// <summary>
    /// Replaces the route with one point. If the destination is more than 45 degrees off the x
    /// axis, the point moves to the 45-degree diagonal with the same z offset: going from (0,0,0)
    /// to (1,0,5), the dot is about -0.2, so the point becomes (5,0,5).
    /// </summary>
    public override void notifyComputePatrol(Vector3 a_DestinationPos)
    {
      switch (CurrStatus)
      {
        case EArcherStatus.MoveTo:
        case EArcherStatus.PatrolAttack:
          patrolPoints.Clear();
          // Dot with Vector3.left is the cosine to the x axis; comparing it with cos 45° asks
          // whether the destination is more than 45° off that axis.
          float cos_theta = Vector3.Dot(Vector3.left, (a_DestinationPos - transform.position).normalized);
          if (Mathf.Abs(cos_theta) < 0.70710677f)
          {
            // 要补上一段:使终点按照合理的方向移动
            float new_z = a_DestinationPos.z - transform.position.z;
            float new_x = a_DestinationPos.x - transform.position.x > 0 ? Mathf.Abs(new_z) : -Mathf.Abs(new_z);
            patrolPoints.Add(new Vector3(new_x, 0, new_z) + transform.position);
          }
          else
          {
            patrolPoints.Add(a_DestinationPos);
          }
          break;
      }
    }

    /// <summary>
    /// 弓箭手发动攻击
    /// </summary>
    /// <param name="a_EventType">攻击时间类型</param>
    private void onArchidonAttack(string a_EventType)
    {
      // Driven by an event string: only "attack" with a live target fires, and "getArrow" shows
      // the arrow in hand.
      if (a_EventType.Equals("attack") && null != AttackAim)
      {
        arrow_on_hand.SetActive(false);
        Arrow arrow = ArrowManager.Instance.createArrow();
        arrow.gameObject.layer = _weaponLayer;
        // The arrow starts at the hand's x and y but on the archer's own z, with a fixed top speed
        // of 18.
        arrow.transform.position = new Vector3(arrow_on_hand.transform.position.x, arrow_on_hand.transform.position.y, transform.position.z);
        arrow.maxSpeed = 18f;
        arrow.Damage = attr.Damage;
        arrow.SourceSerializationId = SerializationId;
        arrow.debuffs = null;
        // The target's movement direction and speed go to startFly; a target without IMovement
        // counts as standing still.
        IMovement aim_movement = AttackAim.GetComponent<IMovement>();
        Vector3 aim_curr_dir;
        float aim_curr_speed;
        if (null != aim_movement)
        {
          aim_curr_dir = aim_movement.MoveDir;
          aim_curr_speed = aim_movement.speed;
        }
        else
        {
          aim_curr_dir = Vector3.zero;
          aim_curr_speed = 0f;
        }
        CharacterController aim_cc = AttackAim.GetComponent<CharacterController>();
        // The aim point sits half the target's CharacterController height above its position, or
        // 0.5 up when it has none.
        float aim_height = (null == aim_cc ? 1f : aim_cc.height);
        arrow.startFly(AttackAim.position + Vector3.up * aim_height * 0.5f, aim_curr_dir, aim_curr_speed);
        _elapseAttack = 0f;
      }
      else if (a_EventType.Equals("getArrow"))
      {
        arrow_on_hand.SetActive(true);
      }
    }

    public override void BeBackUp(Vector3 a_CenterPos, float a_Radius)
    {
      // The arrow in hand is hidden before the back-up movement starts, as it is on death.
      arrow_on_hand.SetActive(false);
      be_back_up(a_CenterPos, a_Radius);
    }

    public override void onMovementDie()
    {
      arrow_on_hand.SetActive(false);
    }
    #endregion
  }
}
