/*
 * Drives a melee giant unit. FSMUpdate runs travel or chase-and-attack straight from
 * CurrInstruction each frame, and an attack plays one of four animations once the giant is close,
 * facing the target and past its cooldown. Animation events then call onAttackAction. It either
 * deals area damage around a point in front of the giant with a particle burst, or arms the hand
 * weapon for the attack used on kites. It also clears IsAttacking on "end". A stun debuff built in
 * Initialize stays in Debuffs and is re-centred on the giant before each hit.
 */
using UnityEngine;
using DG.Tweening;
using stick.weapon;
using stick.dao;
using stick.role;

/// <summary>
/// 巨鳖
/// </summary>
namespace stick.ai
{
  /// <summary>
  /// 移动逻辑组件
  /// </summary>
  public class MovementGiant : IMovement
  {
    private enum ActionType
    {
      Idle,   // 站立
      Run,    // 行走/奔跑
      Attack, // 攻击
    }

    private enum EGiantStatus
    {
      MoveTo, // 寻路/追击
      PatrolAttack, // 巡逻攻击
    }

    [SerializeField]
    GameObject weaponObj;
    [SerializeField]
    GameObject _prefabBoomAttack; // 地天陨星的范围爆炸特效!
    /// <summary>
    /// Created the first time an area attack lands, reused afterwards, and destroyed in
    /// onMovementDie.
    /// </summary>
    GameObject _instanceBoomAttack;
    /// <summary>
    /// Component on weaponObj, armed and disarmed by onAttackAction for the upon attack.
    /// </summary>
    WeaponNormal weapon;
    #region 每帧更新执行的功能section
    private float _sqrAttackRange = 1f; // 攻击距离的平方
    #endregion
    #region getter/setter
    private EGiantStatus CurrStatus { get; set; }
    // Use this for initialization
    protected override void Initialize()
    {
      // The weapon's layer follows the side of _king, so its hits count for the right side.
      weaponObj.layer = LayerMask.NameToLayer(_king.isLeft ? "MineWeapon" : "EnemyWeapon");
      weapon = weaponObj.GetComponent<WeaponNormal>();
      _sqrAttackRange = attr.AttackRange * attr.AttackRange;
      // This is the stun that onAttackAction looks up by Physical damage and Stun type; its centre
      // and 1-unit radius are refreshed to the giant's position at every hit.
      Debuff centerStun = BuffFactory.buildDebuff(DebuffType.Stun, DamageType.Physical, 0, 20);
      centerStun.serial_number = SerializationId;
      centerStun.centerPos = transform.position;
      centerStun.radius = 1f;
      Debuffs.Add(centerStun);
    }

    protected override void FSMFixedUpdate()
    {
    }

    protected override void FSMUpdate()
    {
      // There is no stored state and no back-up delay here; the instruction picks the routine
      // directly every frame.
      switch (CurrInstruction)
      {
        case EMovementInstruction.MoveTo: status_moveTo(); break;
        case EMovementInstruction.Attack: status_patrolAttack(); break;
      }
    }

    /// <summary>
    /// 切换通用状态
    /// </summary>
    /// <param name="a_Action"></param>
    private void change_common_status(ActionType a_Action)
    {
      // Attack shares the idle bool; the attack animations themselves are started by Play in
      // status_patrolAttack.
      _animator.SetBool("idle", a_Action == ActionType.Attack || a_Action == ActionType.Idle);
      _animator.SetBool("run", a_Action == ActionType.Run);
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
      // Only the first patrol point is used; with an empty list the giant stays put.
      if (patrolPoints.Count > 0)
      {
        Vector3 to_dest = patrolPoints[0] - transform.position;
        to_dest.y = 0;
        Vector3 dir = to_dest.normalized;
        if (dir == Vector3.zero)
          dir = transform.forward;
        // Each call slerps 10% of the way toward the travel direction until within about 15
        // degrees.
        if (Vector3.Dot(dir, transform.forward) < 0.9659258f) // 要旋转的角度超过15度
        {
          Quaternion lookRotation = Quaternion.LookRotation(dir);
          transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, 0.1f);
        }
        // Arrival tolerance is 0.1 units; on arrival it stops and faces the enemy king.
        if (to_dest.sqrMagnitude >= 0.1f * 0.1f)
        {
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
          transform.LookAt(_enemyKing.transform);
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
      // Beyond 6 units the giant ignores the target and keeps following its route.
      if (Vector3.Distance(transform.position, AttackAim.transform.position) > 6f)
      {
        status_moveTo();
      }
      else
      {
        Vector3 to_enemy = AttackAim.position - transform.position;
        to_enemy.y = 0;
        Vector3 dir = to_enemy.normalized;
        float cos_theta = Vector3.Dot(dir, transform.forward);
        // The same 0.96 threshold later gates the attack, so a giant that is still turning never
        // swings.
        if (cos_theta < 0.96f) // 要旋转的角度超过16度
        {
          Quaternion lookRotation = Quaternion.LookRotation(to_enemy.normalized);
          transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, 0.1f);
        }
        float sqr_magnitude = to_enemy.sqrMagnitude;
        // Chases at full speed until within AttackRange of the target.
        if (sqr_magnitude > _sqrAttackRange)
        {
          MoveDir = dir;
          speed = attr.MoveSpeed;
          _character.SimpleMove(MoveDir * speed);
          change_common_status(ActionType.Run);
        }
        else
        {
          MoveDir = Vector3.zero;
          change_common_status(ActionType.Idle);
          // 需要攻击时
          if (_elapseAttack > attr.AttackRate && cos_theta >= 0.96f) // 特别注意巨鳖需要转向面朝敌方方向
          {
            // IsAttacking stays true until an event ending in "_end" reaches onAttackAction.
            _elapseAttack = 0f;
            IsAttacking = true;
            // 攻击分两种，如果敌方是风筝
            IMovement kiteMovement = AttackAim.GetComponent<IMovement>();
            // Kite targets always get attack_upon, which uses the hand weapon instead of the area
            // strike.
            if (null != kiteMovement && kiteMovement.type == RoleType.Kite)
            {
              _animator.Play("attack_upon");
            }
            else
            {
              // Next(300) yields 0 to 299, so each of the three ground attacks has a one-in-three
              // chance.
              int random_next = _random.Next(300);
              if (0 <= random_next && random_next < 100)
              {
                _animator.Play("attack_1");
              }
              else if (100 <= random_next && random_next < 200)
              {
                _animator.Play("attack_2");
              }
              else
              {
                _animator.Play("attack_tread");
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Same 45-degree rule as the other units, but here it runs whatever the state: a destination
    /// offset of (-2,0,-6) gives a dot of about 0.32, so the point becomes the giant's position
    /// plus (-6,0,-6).
    /// </summary>
    public override void notifyComputePatrol(Vector3 a_DestinationPos)
    {
      patrolPoints.Clear();
      // Dot with Vector3.left is the cosine to the x axis, so this asks whether the destination is
      // more than 45° off that axis; if so a 45° point is used instead.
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
    }

    public void onGiantWalk()
    {
      // Plays the step sound each time it is called.
      _audioClient.playEffect("musics/effect_giant_walk");
    }

    public void onAttackAction(string a_Type)
    {
      // The event string is split on '_': the first part names the attack and the second the
      // phase, as in "upon_effective". Strings without an underscore are ignored.
      string[] type = a_Type.Split('_');
      if (type.Length < 2)
        return;
      switch (type[1])
      {
        case "effective":
        case "invalid":
          // Any attack not named upon is an area strike and acts only on "effective"; its
          // "invalid" phase does nothing.
          if (type[0] != "upon")
          {
            if ("invalid" == type[1])
              return;
            _audioClient.playEffect("musics/effect_giant_attack");
            // 群体攻击
            if (null == _instanceBoomAttack)
            {
              _instanceBoomAttack = Object.Instantiate<GameObject>(_prefabBoomAttack);
            }
            // With AttackRange 2 the burst sits 2 units ahead on the ground, and the sphere below
            // reaches 4 units from it.
            Vector3 target_pos = transform.position + transform.forward * attr.AttackRange; // 受击点，就是怪物面朝方向一定距离以外
            target_pos.y = 0;
            _instanceBoomAttack.transform.position = target_pos; // 设为受击点
            ParticleSystem boom_system = _instanceBoomAttack.GetComponent<ParticleSystem>();
            boom_system.Play();
            // Re-centres the shared stun on the giant's current position before it is passed to
            // the targets.
            int index_stun = Debuffs.FindIndex(item => item.damageType == DamageType.Physical && DebuffType.Stun == item.debuffType);
            Debuffs[index_stun].centerPos = transform.position;
            Debuffs[index_stun].radius = 1f;
            // 球形：群收敌人
            Collider[] enemies = Physics.OverlapSphere(target_pos, attr.AttackRange * 2, 1 << enemyLayer);
            foreach (Collider item in enemies)
            {
              CouldAttack sub_hurt = item.GetComponent<CouldAttack>(); // 获取子部件的实例
              if (null != sub_hurt)
              {
                sub_hurt.beAttack(attr.Damage, SerializationId, Debuffs);
              }
            }
          }
          else if ("effective" == type[1])
          {
            // The upon attack hands damage, source and debuffs to the weapon and switches it on;
            // "upon_invalid" switches it off again.
            weapon.Damage = attr.Damage;
            weapon.SourceSerializationId = SerializationId;
            // debuff
            int index_upstripping = Debuffs.FindIndex(item => item.damageType == DamageType.Physical && DebuffType.Stun == item.debuffType);
            Debuffs[index_upstripping].centerPos = transform.position;
            Debuffs[index_upstripping].radius = 1f;
            weapon.Debuffs = Debuffs;
            weapon.InUse = true;
          }
          else
          {
            weapon.InUse = false;
          }
          break;
        case "end":
          // Any "_end" event clears IsAttacking, whatever its first part.
          IsAttacking = false;
          break;
      }
    }

    public override void BeBackUp(Vector3 a_CenterPos, float a_Radius)
    {
    }

    public override void onMovementDie()
    {
      // Removes the reused burst effect, if one was ever created.
      if (null != _instanceBoomAttack)
      {
        Object.Destroy(_instanceBoomAttack);
      }
    }
    #endregion
  }
}
