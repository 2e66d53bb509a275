/*
 * Melee hitbox that gathers colliders touching it while InUse is true and damages all of them at
 * once when InUse is set false. Setting InUse true clears the set to open a swing. Setting it
 * false passes Damage, SourceSerializationId and Debuffs to each CouldAttack found, then clears
 * the set. The HashSet limits each collider to one hit per swing, however many trigger callbacks
 * it sends.
 */
using System.Collections.Generic;
using UnityEngine;
using stick.role;
using stick.dao;

namespace stick.weapon
{
    public class WeaponNormal : MonoBehaviour
    {
        public float Damage { get; set; }
        public int SourceSerializationId { get; set; }
        public List<Debuff> Debuffs { get; set; }

        HashSet<Collider> allColliders = new HashSet<Collider>();

        bool _inUse;
        public bool InUse
        {
            get { return _inUse; }
            set
            {
                _inUse = value;
                if (_inUse)
                {
                    allColliders.Clear();
                }
                else
                {
                    effectiveDamage();
                }
            }
        }

        void effectiveDamage()
        {
            foreach (Collider other in allColliders)
            {
                // Skips colliders destroyed after they were recorded.
                if (other == null) continue;
                CouldAttack beAttack = other.GetComponent<CouldAttack>();
                if (null != beAttack)
                {
                    beAttack.beAttack(Damage, SourceSerializationId, Debuffs);
                }
            }
            allColliders.Clear();
        }

        void OnTriggerEnter(Collider other)
        {
            if (!InUse) return;
            if (!allColliders.Contains(other))
            {
                allColliders.Add(other);
            }
        }

        void OnTriggerStay(Collider other)
        {
            if (!InUse) return;
            if (!allColliders.Contains(other))
            {
                allColliders.Add(other);
            }
        }
    }
}
