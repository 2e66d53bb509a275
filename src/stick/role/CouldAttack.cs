using System.Collections.Generic;
using UnityEngine;
using stick.ai;
using stick.dao;

namespace stick.role
{
    /// <summary>
    /// Health of a unit or castle. A blow is cut by the owner's armour (a share: 100 / (100 + armor))
    /// and block (flat) and is at least 1; the hit's debuffs then land. At zero health a unit leaves
    /// its king and plays "die", a castle ends the game.
    /// </summary>
    public class CouldAttack : MonoBehaviour
    {
        public BloodStrip bloodStrip;

        public float CurrHP { get; private set; }
        public int TotalHP { get { return ownerAttr().TotalHP; } }

        private bool _dead;

        void Awake()
        {
            findBloodStrip();
        }

        void findBloodStrip()
        {
            if (bloodStrip) return;
            bloodStrip = GetComponentInChildren<BloodStrip>();
            if (!bloodStrip) bloodStrip = gameObject.AddComponent<BloodStrip>();
        }

        private AIAttribute ownerAttr()
        {
            IMovement movement = GetComponent<IMovement>();
            return null != movement ? movement.attr : GetComponent<AIManager>().attr;
        }

        /// <summary>
        /// Full health from the owner's attributes.
        /// </summary>
        public void reset()
        {
            findBloodStrip();
            _dead = false;
            CurrHP = TotalHP;
            bloodStrip.setValue(1f);
        }

        /// <summary>
        /// Heals (or, negative, hurts without armour), within 0..TotalHP; reaching 0 kills.
        /// </summary>
        public void addHP(float a_HP)
        {
            if (_dead) return;
            CurrHP = Mathf.Clamp(CurrHP + a_HP, 0, TotalHP);
            bloodStrip.setValue(TotalHP > 0 ? CurrHP / TotalHP : 0);
            if (CurrHP <= 0)
            {
                die();
            }
        }

        public void beAttack(float a_Damage, int a_SourceSerializationId, List<Debuff> a_Debuffs)
        {
            if (_dead) return;
            AIAttribute attr = ownerAttr();
            float harm = a_Damage * 100f / (100f + attr.Armor) - attr.Block;
            addHP(-Mathf.Max(1f, harm));
            if (_dead || null == a_Debuffs) return;

            IMovement movement = GetComponent<IMovement>();
            foreach (Debuff debuff in a_Debuffs)
            {
                if (debuff.debuffType == DebuffType.Stun)
                {
                    // A castle cannot be knocked back or stunned.
                    if (null == movement) continue;
                    movement.BeBackUp(debuff.centerPos, debuff.radius);
                }
                addDebuff(debuff);
            }
        }

        /// <summary>
        /// The same debuff landing again refreshes its time instead of stacking.
        /// </summary>
        void addDebuff(Debuff a_Debuff)
        {
            foreach (BuffComponent item in GetComponents<BuffComponent>())
            {
                if (item.enabled && item.buffType == BuffComponent.BufferType.Debuff && item.debuffInfo == a_Debuff)
                {
                    item.restart();
                    return;
                }
            }
            BuffComponent component = gameObject.AddComponent<BuffComponent>();
            component.buffType = BuffComponent.BufferType.Debuff;
            component.debuffInfo = a_Debuff;
        }

        void die()
        {
            _dead = true;
            IMovement movement = GetComponent<IMovement>();
            if (null == movement)
            {
                GetComponent<AIManager>().die();
                return;
            }
            movement._king.dieMovement(movement);
            movement.onMovementDie();
            // The body stays until dieMovement's delayed Destroy, with no behaviour and no collider.
            movement.enabled = false;
            CharacterController character = GetComponent<CharacterController>();
            if (character) character.enabled = false;
            Animator animator = GetComponent<Animator>();
            if (animator) animator.Play("die");
        }
    }
}
