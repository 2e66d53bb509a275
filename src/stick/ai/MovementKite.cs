/*
 * Drives a flying kite unit. FSMUpdate maps the instruction to a state and runs it unless the unit
 * is attacking or _elapseBackUp is at most 2. Movement goes through fly, which uses
 * CharacterController.Move and adds a vertical part taken from flyStatus. flyStatus casts three
 * rays down to the Floor layer and compares their mean hit distance with a target height of 2.
 * Within range of its target the kite hovers at a firing spot and plays "attack"; animation events
 * then call onArchidonAttack to spawn and launch an arrow.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using stick.role;
using stick.dao;
using stick.weapon;

/// <summary>
/// 移动逻辑组件
/// </summary>
namespace stick.ai
{
  public class MovementKite : IMovement
  {
    private enum ActionType
    {
      Idle,   // 站立
      Run,    // 行走/奔跑
      Attack, // 攻击
    }

    private enum EKiteStatus
    {
      MoveTo, // 寻路/追击
      PatrolAttack, // 巡逻攻击
    }
    [SerializeField]
    GameObject arrow_on_hand; // 手上拿着的箭矢
    #region 每帧更新执行的功能section
    /// <summary>
    /// Mask for the Floor layer, used only by the rays in flyStatus.
    /// </summary>
    private int floorLayerMask; // 地板
    private float requireFlyHeight = 2f; // 目标飞起来的高度
    /// <summary>
    /// Hit distances from the latest flyStatus call; the list is cleared and refilled on every
    /// call.
    /// </summary>
    private List<float> _flyHeight = new List<float>(4); // 当前飞行的高度
    private float _sqrAttackDistance = 10f; // 攻击距离的平方
    private float _sqrArriveDistance = 10f; // 到达目标点判定范围的平方
    private Vector3 shadowPos = Vector3.zero; // 影子位置，
    #endregion
    #region getter/setter
    private EKiteStatus CurrStatus { get; set; }
    #region 方法section
    // Use this for initialization
    protected override void Initialize()
    {
      floorLayerMask = LayerMask.GetMask("Floor");
      _sqrArriveDistance = attr.ArriveRange * attr.ArriveRange;
      _sqrAttackDistance = attr.AttackRange * attr.AttackRange;
    }

    protected override void FSMFixedUpdate()
    {
      // Keeps the shadow's x and z but fixes its height at 0.1, so it stays on the floor while the
      // kite rises and falls.
      shadowPos = _shadow.position;
      shadowPos.y = 0.1f;
      _shadow.position = shadowPos;
    }

    protected override void FSMUpdate()
    {
      switch (CurrInstruction)
      {
        case EMovementInstruction.MoveTo: CurrStatus = EKiteStatus.MoveTo; break;
        case EMovementInstruction.Attack: CurrStatus = EKiteStatus.PatrolAttack; break;
      }
      // While IsAttacking is set, the kite neither moves nor turns.
      if (IsAttacking || _elapseBackUp <= 2f)
        return;
      switch (CurrStatus)
      {
        case EKiteStatus.MoveTo: status_moveTo(); break;
        case EKiteStatus.PatrolAttack: status_patrolAttack(); break;
      }
    }

    /// <summary>
    /// 切换状态
    /// </summary>
    /// <param name="a_Action"></param>
    private void change_common_status(ActionType a_Action)
    {
      _animator.SetBool("idle", ActionType.Idle == a_Action || ActionType.Attack == a_Action);
      _animator.SetBool("run", ActionType.Run == a_Action);
      if (a_Action == ActionType.Run)
      {
        _animator.Play("run");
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
        Vector3 to_dest = patrolPoints[0] - transform.position;
        to_dest.y = 0;
        Vector3 dir = to_dest.normalized;
        if (dir == Vector3.zero)
          dir = transform.forward;
        if (Vector3.Dot(dir, transform.forward) < 0.9659258f) // 要旋转的角度超过15度
        {
          Quaternion lookRotation = Quaternion.LookRotation(dir);
          transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, 0.1f);
        }
        // The height check runs every frame, so the kite corrects its altitude while it travels.
        int status_fly = flyStatus();
        if (to_dest.sqrMagnitude >= 0.1f * 0.1f)
        {
          fly(ref dir, attr.MoveSpeed, status_fly);
          change_common_status(ActionType.Run);
        }
        else
        {
          // Arrived but off the target height: a zero direction makes fly move straight up or
          // down, so status -1 gives (0,-0.4,0), which normalizes to (0,-1,0).
          if (status_fly != 0)
          {
            // 在飞行的过程中又停下来，就让他超地面方向降落
            dir = Vector3.zero;
            fly(ref dir, attr.MoveSpeed, status_fly);
          }
          else
          {
            MoveDir = Vector3.zero;
            speed = 0;
            transform.LookAt(_enemyKing.transform);
          }
          // Set after fly, so the idle bools replace the run bools that fly has just set.
          change_common_status(ActionType.Idle);
        }
      }
    }

    /// <summary>
    /// 巡逻攻击
    /// </summary>
    private void status_patrolAttack()
    {
      if (null == AttackAim)
        return;
      // Height is dropped so range and facing are measured on the ground plane only.
      Vector3 dir = AttackAim.position - transform.position;
      dir.y = 0;
      if (dir == Vector3.zero)
        dir = transform.forward;
      float sqr_magnitude = dir.sqrMagnitude;
      if (sqr_magnitude >= _sqrArriveDistance)
      {
        arrow_on_hand.SetActive(false);
        status_moveTo();
        return;
      }
      // 修正一下要移动的目标点
      Vector3 position = patrolPoints[0];
      // Same firing-spot rule as the archer: pulled to within AttackRange of the target, and along
      // x never farther from the target than the kite already is.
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
      if (Vector3.Dot(dir.normalized, transform.forward) < 0.96f) // 要旋转的角度超过16度
      {
        needReady_to_attack = false;
        Quaternion lookRotation = Quaternion.LookRotation(dir.normalized);
        transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, 0.1f);
      }
      int status_fly = flyStatus();
      Vector3 to_dest = position - transform.position;
      to_dest.y = 0;
      // Farther than half a unit from the spot, it flies there; otherwise it hovers with no height
      // correction and fires when facing the target and past the cooldown.
      if (to_dest.sqrMagnitude > 0.25f)
      {
        Vector3 dir_to_dest = to_dest.normalized;
        fly(ref dir_to_dest, attr.MoveSpeed, status_fly);
      }
      else
      {
        MoveDir = Vector3.zero;
        speed = 0;
        change_common_status(ActionType.Idle);
        if (needReady_to_attack && _elapseAttack > attr.AttackRate)
        {
          _elapseAttack = 0f;
          _animator.Play("attack");
        }
      }
    }

    /// <summary>
    /// Adds the height correction to the direction. With a_Dir (1,0,0) and status 1, y becomes 0.4
    /// and the normalized result is about (0.93,0.37,0); with status 0 the direction is used as
    /// given. Because a_Dir is ref, the caller's vector changes too. The move is scaled by
    /// Time.deltaTime, since Move does not apply time on its own.
    /// </summary>
    private void fly(ref Vector3 a_Dir, float a_Speed, int a_FlyStatus)
    {
      if (a_FlyStatus != 0)
      {
        a_Dir.y = 0.4f * a_FlyStatus;
        a_Dir = a_Dir.normalized;
      }
      MoveDir = a_Dir;
      speed = a_Speed;
      _character.Move(a_Dir * a_Speed * Time.deltaTime);
      change_common_status(ActionType.Run);
    }

    /// <summary>
    /// 风筝的飞行状态
    /// 用以确认风筝飞行接着飞行，还是要落下来
    /// 风筝距地高度如果正常，返回0。
    /// 返回-1表示离地过高需要下降,返回1表示离地过低需要上升
    /// </summary>
    /// <returns>飞行状态，正常返回0</returns>
    public int flyStatus()
    {
      // Cleared first so that heights from earlier calls do not count.
      _flyHeight.Clear();
      Vector3 offset;
      offset.y = 0f;
      offset.x = 0f;
      // All three probe points lie at the same horizontal distance from the kite, about 0.40, and
      // each ray reaches at most 10 units.
      offset.z = 0.40249225f;
      RaycastHit floorHit;
      if (Physics.Raycast(transform.position + offset, Vector3.down, out floorHit, 10, floorLayerMask))
        _flyHeight.Add(floorHit.distance);
      offset.x = -0.3f;
      offset.z = 0.2683282f;
      if (Physics.Raycast(transform.position + offset, Vector3.down, out floorHit, 10, floorLayerMask))
        _flyHeight.Add(floorHit.distance);
      offset.x = 0.3f;
      offset.z = -0.2683282f;
      if (Physics.Raycast(transform.position + offset, Vector3.down, out floorHit, 10, floorLayerMask))
        _flyHeight.Add(floorHit.distance);
      float height_sum = 0;
      // If no ray hits the floor, the height counts as 100, so the kite is told to descend.
      if (_flyHeight.Count == 0)
      {
        height_sum = 100; // 设置一个无穷
      }
      else
      {
        foreach (float item in _flyHeight)
        {
          height_sum += item;
        }
        height_sum /= _flyHeight.Count;
      }
      // There is a 0.1 dead band around requireFlyHeight: hits of 2.3, 2.2 and 2.4 average 2.3,
      // which is above 2.1, so it returns -1; any mean from 1.9 to 2.1 returns 0.
      if (height_sum > requireFlyHeight + 0.1f)
        return -1;
      if (height_sum < requireFlyHeight - 0.1f)
        return 1;
      return 0;
    }

    /// <summary>
    /// Replaces the route with one point, moved onto the 45-degree diagonal when needed: from the
    /// kite, a destination offset of (3,0,-4) gives a dot of -0.6, so the point becomes the kite's
    /// position plus (4,0,-4).
    /// </summary>
    public override void notifyComputePatrol(Vector3 a_DestinationPos)
    {
      switch (CurrStatus)
      {
        case EKiteStatus.MoveTo:
        case EKiteStatus.PatrolAttack:
          patrolPoints.Clear();
          // Dot with Vector3.left is the cosine to the x axis; more than 45° off it (under about
          // 0.707) a 45° point is substituted.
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
      // Only "attack" with a live target fires; "getArrow" just shows the arrow in hand.
      if (a_EventType.Equals("attack") && null != AttackAim)
      {
        arrow_on_hand.SetActive(false);
        Arrow arrow = ArrowManager.Instance.createArrow();
        arrow.gameObject.layer = weaponLayer;
        // The arrow starts at the hand's x and y but on the kite's own z, with a fixed top speed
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
    }

    public override void onMovementDie()
    {
      // Hides the arrow in hand when the unit dies.
      arrow_on_hand.SetActive(false);
    }
    #endregion
    #endregion
  }
}
