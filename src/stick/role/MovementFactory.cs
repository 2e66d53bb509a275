using System.Collections.Generic;
using UnityEngine;
using stick.ai;
using stick.dao;

namespace stick.role
{
    /// <summary>
    /// Makes units from their prefabs under Resources/Prefabs: inactive, with type, attributes and
    /// facing set. The king places, parents and activates them.
    /// </summary>
    public class MovementFactory
    {
        private static MovementFactory _instance;
        public static MovementFactory Instance
        {
            get
            {
                if (null == _instance) _instance = new MovementFactory();
                return _instance;
            }
        }

        // Archer castles are archers standing at home; wizard sons have their own prefab.
        private readonly Dictionary<RoleType, string> _prefabNames = new Dictionary<RoleType, string>
        {
            { RoleType.Miner, "miner" },
            { RoleType.Swordsman, "swordsman" },
            { RoleType.Archer, "archer" },
            { RoleType.Warrior, "warrior" },
            { RoleType.Wizard, "wizard" },
            { RoleType.Giant, "giant" },
            { RoleType.Kite, "kite" },
            { RoleType.Wizard_son, "wizard_son" },
            { RoleType.Archer_Castle, "archer" },
        };

        private MovementFactory()
        {
        }

        public IMovement getMovement(RoleType a_Type, bool a_FaceLeft, AIAttribute a_Attr)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/" + _prefabNames[a_Type]);
            GameObject obj = Object.Instantiate<GameObject>(prefab);
            obj.SetActive(false);
            obj.name = _prefabNames[a_Type];
            obj.transform.rotation = Quaternion.LookRotation(a_FaceLeft ? Vector3.left : Vector3.right);

            IMovement movement = obj.GetComponent<IMovement>();
            movement.type = a_Type;
            movement.attr = a_Attr;
            return movement;
        }
    }
}
