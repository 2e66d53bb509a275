using stick.ai;
using stick.role;
using stick.ui;
using stick.weapon;
using UnityEngine;
using utils;

namespace player
{
    /// <summary>
    /// The unit prefabs MovementFactory loads (Prefabs/miner ... Prefabs/kite, Prefabs/wizard_son)
    /// and the castle preview of the upgrade screen (Prefabs/statue_normal). Each unit's clip table
    /// fires the animation events its movement handles; a strike's last event sits at the very end
    /// of its state, so the state has moved on before the unit may strike again.
    /// </summary>
    public static class Units
    {
        public static void Register()
        {
            Engine.RegisterResource("Prefabs/miner", miner);
            Engine.RegisterResource("Prefabs/swordsman", () => fighter<MovementSword>("swordsman", 1.8f, "walk", "run"));
            Engine.RegisterResource("Prefabs/wizard_son", () => fighter<MovementSword>("wizard_son", 1.2f, "walk", "run"));
            Engine.RegisterResource("Prefabs/warrior", warrior);
            Engine.RegisterResource("Prefabs/archer", archer);
            Engine.RegisterResource("Prefabs/wizard", wizard);
            Engine.RegisterResource("Prefabs/giant", giant);
            Engine.RegisterResource("Prefabs/kite", kite);
            Engine.RegisterResource("Prefabs/statue_normal", statue);
        }

        /// <summary>
        /// A unit body: movement, CouldAttack, an upright capsule of that height, an Animator whose
        /// layer 0 starts in idle and has the given looping moves and die, AudioClient, ChangeClothes
        /// with body_1..3 and weapon_1..3 (level 1 shown) and a blood strip over the head.
        /// </summary>
        static GameObject unit<T>(string name, float height, params string[] moves) where T : IMovement
        {
            GameObject go = new GameObject(name);
            go.AddComponent<T>();
            go.AddComponent<CouldAttack>();
            CharacterController character = go.AddComponent<CharacterController>();
            character.height = height;
            character.radius = 0.4f;
            character.center = new Vector3(0, height / 2, 0);
            Animator animator = go.AddComponent<Animator>();
            animator.AddState("idle", 1f);
            foreach (string move in moves) animator.AddState(move, 0.8f);
            animator.AddState("die", 1f);
            go.AddComponent<AudioSource>();
            go.AddComponent<AudioClient>();
            go.AddComponent<ChangeClothes>();
            for (int i = 1; i <= 3; i++)
            {
                Build.Node(go, "body_" + i, false).SetActive(i == 1);
                Build.Node(go, "weapon_" + i, false).SetActive(i == 1);
            }
            Strip(go, height + 0.4f);
            return go;
        }

        /// <summary>
        /// The health bar (blood) and the gold brought home (gold, hidden) over a unit or castle.
        /// </summary>
        public static BloodStrip Strip(GameObject owner, float height)
        {
            GameObject node = Build.Node(owner, "blood_strip");
            node.transform.localPosition = new Vector3(0, height, 0);
            BloodStrip strip = node.AddComponent<BloodStrip>();
            strip.blood = Build.Img(node, "blood");
            strip.gold = Build.Txt(node, "gold");
            Build.Hidden(strip.gold.gameObject);
            return strip;
        }

        /// <summary>
        /// A strike state: onAttackAction(1) (the hit) half way, onAttackAction(2) (the end) at its end.
        /// </summary>
        static void strike(Animator animator, string state, float length)
        {
            animator.AddState(state, length, "idle");
            animator.AddEvent(state, length / 2, "onAttackAction", 1);
            animator.AddEvent(state, length, "onAttackAction", 2);
        }

        /// <summary>
        /// A shot state: the arrow shows in the hand, then flies.
        /// </summary>
        static void shot(Animator animator, string state, float length, float getArrow, float attack, string next, int layer)
        {
            animator.AddState(state, length, next, layer);
            if (getArrow >= 0) animator.AddEvent(state, getArrow, "onArchidonAttack", "getArrow");
            if (attack >= 0) animator.AddEvent(state, attack, "onArchidonAttack", "attack");
        }

        /// <summary>
        /// The arrow held before a shot (hidden until "getArrow").
        /// </summary>
        static void hand(GameObject go, IMovement movement, float height)
        {
            GameObject arrow = Build.Hidden(Build.Node(go, "arrow_on_hand", false));
            arrow.transform.localPosition = new Vector3(0.3f, height, 0.4f);
            Build.Set(movement, "arrow_on_hand", arrow);
        }

        static Object miner()
        {
            GameObject go = unit<MovementMiner>("miner", 1.6f, "walk");
            Animator animator = go.GetComponent<Animator>();
            animator.AddState("attack", 1f, "idle");
            animator.AddEvent("attack", 0.5f, "onAttackAction", "dig_effective");
            animator.AddEvent("attack", 1f, "onAttackAction", "dig_end");
            return go;
        }

        static GameObject fighter<T>(string name, float height, params string[] moves) where T : IMovement
        {
            GameObject go = unit<T>(name, height, moves);
            Animator animator = go.GetComponent<Animator>();
            strike(animator, "stab_attack", 0.6f);
            strike(animator, "hew_attack", 0.7f);
            return go;
        }

        static Object warrior()
        {
            GameObject go = fighter<MovementWarrior>("warrior", 2f, "run", "walk_Front", "walk_UP");
            GameObject spear = Build.Node(go, "weapon_spear", false);
            spear.transform.localPosition = new Vector3(0.3f, 1.2f, 0.8f);
            Build.Set(go.GetComponent<MovementWarrior>(), "weapon_spear", spear);
            return go;
        }

        static Object archer()
        {
            GameObject go = unit<MovementArcher>("archer", 1.8f, "run", "walk");
            hand(go, go.GetComponent<MovementArcher>(), 1.4f);
            // Layer 1: the bow over the legs (draw, hold, release), back to empty when done.
            Animator animator = go.GetComponent<Animator>();
            animator.AddState("empty", 1f, null, 1);
            shot(animator, "attack_stage_0", 0.3f, 0.1f, -1, "attack_stage_1", 1);
            shot(animator, "attack_stage_1", 0.5f, -1, -1, "attack_stage_2", 1);
            shot(animator, "attack_stage_2", 0.2f, -1, 0.05f, "empty", 1);
            return go;
        }

        static Object wizard()
        {
            GameObject go = unit<MovementWizard>("wizard", 1.8f, "run");
            go.GetComponent<Animator>().AddState("attack", 0.8f, "idle");
            return go;
        }

        static Object giant()
        {
            GameObject go = unit<MovementGiant>("giant", 3.5f);
            MovementGiant movement = go.GetComponent<MovementGiant>();
            Animator animator = go.GetComponent<Animator>();
            animator.AddState("run", 1f);
            animator.AddEvent("run", 0.25f, "onGiantWalk");
            animator.AddEvent("run", 0.75f, "onGiantWalk");
            // Slams on the floor in front ("<kind>_effective"), or, against a kite, the weapon swung
            // upward: armed on upon_effective, striking what it touched on upon_invalid. The last
            // event of a strike comes at 0.7 s, one before it at 0.3 s.
            string[][] attacks =
            {
                new[] { "attack_1", "slam_effective" },
                new[] { "attack_2", "sweep_invalid", "sweep_effective" },
                new[] { "attack_tread", "tread_effective" },
                new[] { "attack_upon", "upon_effective", "upon_invalid" },
            };
            foreach (string[] attack in attacks)
            {
                animator.AddState(attack[0], 1.2f, "idle");
                for (int i = 1; i < attack.Length; i++) animator.AddEvent(attack[0], i == attack.Length - 1 ? 0.7f : 0.3f, "onAttackAction", attack[i]);
                animator.AddEvent(attack[0], 1.2f, "onAttackAction", "attack_end");
            }

            GameObject weapon = Build.Node(go, "weapon", false);
            weapon.transform.localPosition = new Vector3(0, 2.5f, 1.5f);
            weapon.AddComponent<WeaponNormal>();
            SphereCollider hitbox = weapon.AddComponent<SphereCollider>();
            hitbox.radius = 1.5f;
            hitbox.isTrigger = true;
            Build.Set(movement, "weaponObj", weapon);

            GameObject boom = new GameObject("effect_boom");
            ParticleSystem particle = boom.AddComponent<ParticleSystem>();
            particle.playOnAwake = false;
            particle.duration = 0.8f;
            Build.Set(movement, "_prefabBoomAttack", boom);
            return go;
        }

        static Object kite()
        {
            GameObject go = unit<MovementKite>("kite", 1.2f, "run");
            hand(go, go.GetComponent<MovementKite>(), 0.6f);
            Build.Node(go, "shadow", false);
            shot(go.GetComponent<Animator>(), "attack", 0.8f, 0.2f, 0.6f, "idle", 0);
            return go;
        }

        /// <summary>
        /// The castle as the upgrade screen shows it: its mesh and its looks body_1..3.
        /// </summary>
        static Object statue()
        {
            GameObject go = new GameObject("statue_normal");
            go.AddComponent<MeshFilter>().mesh = new Mesh("statue_normal");
            go.AddComponent<ChangeClothes>();
            for (int i = 1; i <= 3; i++) Build.Node(go, "body_" + i, false).SetActive(i == 1);
            return go;
        }
    }
}
