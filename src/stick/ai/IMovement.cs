using UnityEngine;
using System.Collections.Generic;
using stick.role;
using stick.dao;
using utils;

namespace stick.ai
{
    /// <summary>
    /// Base of every unit behaviour. Update and FixedUpdate advance the attack and back-up timers and
    /// run the subclass's state machine; Initialize runs once, on the first frame after the king is set.
    /// </summary>
    public abstract class IMovement : MonoBehaviour
    {
        public enum EMovementInstruction
        {
            MoveTo,
            Attack
        }

        /// <summary>
        /// Formation links the king writes: the unit one row ahead in the same lane, the grid row the
        /// map grid found it in, and the row it was given.
        /// </summary>
        public class Assist
        {
            public IMovement front;
            public int gridY;
            public int destY;
        }

        /// <summary>
        /// Seconds a knock-back slides the unit; the movements themselves hold still for 2 seconds.
        /// </summary>
        private const float _BackUpTime = 0.25f;

        [HideInInspector]
        public RoleType type;
        [HideInInspector]
        public AIManager _king;
        [HideInInspector]
        public AIManager _enemyKing;
        public int SerializationId { get; set; }
        public AIAttribute attr;
        public Assist assist { get; private set; }
        public List<Vector3> patrolPoints { get; private set; }
        public EMovementInstruction CurrInstruction { get; set; }
        public Transform AttackAim { get; set; }
        public bool ShouldBesiege { get; set; }
        public Vector3 MoveDir { get; protected set; }
        public float speed { get; protected set; }
        public bool IsAttacking { get; protected set; }
        /// <summary>
        /// Stunned: true while a stun debuff is active; the state machine does not run meanwhile.
        /// </summary>
        public bool OutOfControl { get; private set; }
        /// <summary>
        /// The debuffs this unit's hits carry.
        /// </summary>
        public List<Debuff> Debuffs { get; private set; }

        public Instruction ManagerInstruction { get { return _king.currInstruction; } }
        public bool IsLeft { get { return _king.isLeft; } }
        public int weaponLayer { get { return LayerMask.NameToLayer(_king.isLeft ? "MineWeapon" : "EnemyWeapon"); } }
        public int enemyLayer { get { return LayerMask.NameToLayer(_king.isLeft ? "Enemy" : "Mine"); } }

        protected float _elapseAttack = 0f;
        // Starts high so that a new unit is not held as if just knocked back.
        protected float _elapseBackUp = 100f;
        protected Animator _animator;
        protected CharacterController _character;
        /// <summary>
        /// The child named "shadow" (the kite's shadow on the floor), null when there is none.
        /// </summary>
        protected Transform _shadow;
        protected AudioClient _audioClient;
        protected System.Random _random;

        private bool _initialized;
        private Vector3 _backUpVelocity;

        protected IMovement()
        {
            assist = new Assist();
            patrolPoints = new List<Vector3>();
            Debuffs = new List<Debuff>();
        }

        void Awake()
        {
            _animator = GetComponent<Animator>();
            _character = GetComponent<CharacterController>();
            _shadow = transform.Find("shadow");
            _audioClient = GetComponent<AudioClient>();
            _random = new System.Random(GetInstanceID());
        }

        /// <summary>
        /// Runs Initialize once the king is known; false while it is not.
        /// </summary>
        private bool ensureInitialized()
        {
            if (_initialized) return true;
            if (null == _king) return false;
            _initialized = true;
            Initialize();
            return true;
        }

        void Update()
        {
            if (!ensureInitialized()) return;
            _elapseAttack += Time.deltaTime;
            _elapseBackUp += Time.deltaTime;
            if (_elapseBackUp < _BackUpTime)
            {
                _character.SimpleMove(_backUpVelocity);
            }
            if (OutOfControl)
            {
                MoveDir = Vector3.zero;
                speed = 0;
                return;
            }
            FSMUpdate();
        }

        void FixedUpdate()
        {
            if (!ensureInitialized()) return;
            FSMFixedUpdate();
        }

        protected abstract void Initialize();
        protected abstract void FSMUpdate();
        protected abstract void FSMFixedUpdate();
        public abstract void notifyComputePatrol(Vector3 a_DestinationPos);
        public abstract void BeBackUp(Vector3 a_CenterPos, float a_Radius);
        public abstract void onMovementDie();

        /// <summary>
        /// Pushes the unit a_Radius further away from the centre (over _BackUpTime seconds) and
        /// restarts _elapseBackUp.
        /// </summary>
        protected void be_back_up(Vector3 a_CenterPos, float a_Radius)
        {
            Vector3 dir = transform.position - a_CenterPos;
            dir.y = 0;
            if (dir == Vector3.zero)
            {
                dir = -transform.forward;
            }
            _backUpVelocity = dir.normalized * (a_Radius / _BackUpTime);
            _elapseBackUp = 0f;
            MoveDir = Vector3.zero;
            speed = 0;
        }

        /// <summary>
        /// Rebuilds attr from the enabled BuffComponents (disabled ones are removed), as the castle's
        /// AIManager.BufferUpdateNotify does, and sets OutOfControl from the stuns among them.
        /// </summary>
        internal void BufferUpdateNotify()
        {
            List<Buff> buffs = new List<Buff>();
            List<Debuff> debuffs = new List<Debuff>();
            foreach (BuffComponent component in GetComponents<BuffComponent>())
            {
                if (!component.enabled)
                {
                    Destroy(component);
                }
                else if (component.buffType == BuffComponent.BufferType.Buff)
                {
                    buffs.Add(component.buffInfo);
                }
                else
                {
                    debuffs.Add(component.debuffInfo);
                }
            }
            OutOfControl = debuffs.Exists(item => item.debuffType == DebuffType.Stun);
            attr.updateAttribute(buffs, debuffs);
        }
    }
}
