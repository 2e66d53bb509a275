using stick;
using stick.ai;
using stick.role;
using stick.tool;
using stick.ui;
using stick.weapon;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace player
{
    /// <summary>
    /// The battle scenes GameScene_0 and GameScene_1 (the map types of the level data) and the
    /// prefabs they use. The field runs along x from -43 to 43 with the four lanes at z -10.4 to
    /// -5.1 (MapGrid at z -7.75); the left statue is the player's.
    /// </summary>
    public static class BattleScene
    {
        public static readonly int[] MapTypes = { 0, 1 };
        public const string ArrowPath = "Prefabs/arrow";
        public const string GoldEffectPath = "Prefabs/effect_add_gold";
        public const float LaneZ = -7.75f;

        /// <summary>
        /// The x of the lines AIManager reads: home (spawn, garrison), spike (gold drop-off, the
        /// castle archers' line), idle (the defending army) and alarm (an enemy past it is attacked).
        /// </summary>
        static readonly string[] lines = { "home", "spike", "idle", "alarm" };
        static readonly float[] lineX = { 37f, 33f, 26f, 12f };

        public static void Register()
        {
            Units.Register();
            Engine.RegisterResource(ArrowPath, arrow);
            Engine.RegisterResource(GoldEffectPath, () =>
            {
                GameObject go = new GameObject("effect_add_gold");
                go.AddComponent<ParticleSystem>().playOnAwake = false;
                return go;
            });
            foreach (int type in MapTypes) Engine.RegisterScene("GameScene_" + type, build);
        }

        /// <summary>
        /// A pooled arrow: Arrow, its mesh and trail, and a small trigger that finds what it hits.
        /// </summary>
        static Object arrow()
        {
            GameObject go = new GameObject("arrow");
            go.AddComponent<MeshRenderer>();
            go.AddComponent<TrailRenderer>();
            SphereCollider tip = go.AddComponent<SphereCollider>();
            tip.radius = 0.25f;
            tip.isTrigger = true;
            go.AddComponent<Arrow>();
            return go;
        }

        static void build()
        {
            // Looks down at the lanes from the player's side; SmoothMove drags it along x.
            GameObject camera = Scenes.Common(new Vector3(-30, 6, -21));
            camera.transform.rotation = Quaternion.Euler(25, 0, 0);

            terrain();
            Build.Root("MapGrid", "MapGrid").AddComponent<MapGrid>().transform.position = new Vector3(0, 0, LaneZ);
            AIManager king = statues();
            mines();
            Build.Set(Build.Root("ArrowManager").AddComponent<ArrowManager>(), "prefabArrow", Resources.Load<GameObject>(ArrowPath));
            canvas(king);
            Build.Root("ShowFPS").AddComponent<ShowFPS>();
        }

        /// <summary>
        /// Terrain with the line markers of both sides and the floor; the floor's top lies just
        /// under y 0, so that a ray cast down from a unit standing at y 0 (the kite's height probe)
        /// starts above it.
        /// </summary>
        static void terrain()
        {
            GameObject terrain = Build.Root("Terrain", "Terrain");
            for (int i = 0; i < lines.Length; i++)
            {
                Build.Node(terrain, "position_assistant/" + lines[i] + "_left", false).transform.position = new Vector3(-lineX[i], 0, LaneZ);
                Build.Node(terrain, "position_assistant/" + lines[i] + "_right", false).transform.position = new Vector3(lineX[i], 0, LaneZ);
            }
            GameObject floor = Build.Node(terrain, "floor", false);
            floor.layer = LayerMask.NameToLayer("Floor");
            floor.transform.position = new Vector3(0, -0.02f, LaneZ);
            BoxCollider box = floor.AddComponent<BoxCollider>();
            box.center = new Vector3(0, -0.5f, 0);
            box.size = new Vector3(200, 1, 60);
        }

        /// <summary>
        /// statue_left (the player's king) and statue_right (the AI) under one parent; returns the left king.
        /// </summary>
        static AIManager statues()
        {
            GameObject parent = Build.Root("statues");
            AIManager left = statue(parent, "statue_left", -40, "Mine");
            left.isLeft = true;
            AIManager right = statue(parent, "statue_right", 40, "Enemy");
            Build.Set(right.gameObject.AddComponent<AIDecision>(), "_statueMeshes", new[] { new Mesh("statue_0"), new Mesh("statue_1"), new Mesh("statue_2") });
            right.gameObject.AddComponent<MeshFilter>();
            return left;
        }

        static AIManager statue(GameObject parent, string name, float x, string layer)
        {
            GameObject go = Build.Node(parent, name, false);
            go.layer = LayerMask.NameToLayer(layer);
            go.transform.position = new Vector3(x, 0, LaneZ);
            CapsuleCollider body = go.AddComponent<CapsuleCollider>();
            body.radius = 1.2f;
            body.height = 6;
            body.center = new Vector3(0, 3, 0);
            go.AddComponent<CouldAttack>().bloodStrip = Units.Strip(go, 6.5f);
            go.AddComponent<AudioSource>();
            go.AddComponent<AudioClient>();
            AIManager king = go.AddComponent<AIManager>();
            Build.Set(king, "_prefabAddGoldEffect", Resources.Load<GameObject>(GoldEffectPath));
            return king;
        }

        /// <summary>
        /// Two gold mines a side, beyond the outer lanes, between the spike and idle lines.
        /// </summary>
        static void mines()
        {
            GameObject parent = Build.Root("gold_mines");
            float[] zs = { LaneZ - 5, LaneZ + 5 };
            for (int i = 0; i < 4; i++)
            {
                GameObject mine = Build.Node(parent, "mine_" + i, false);
                mine.tag = "GoldMine";
                mine.AddComponent<GoldMine>();
                mine.transform.position = new Vector3(i < 2 ? -29 : 29, 0, zs[i % 2]);
            }
        }

        /// <summary>
        /// The battle screen (Canvas tagged GameMainUI with GameBaseLayer): the camera-drag area
        /// behind everything, gold, the train, order and prop buttons, pause, and the two dialogs.
        /// </summary>
        static void canvas(AIManager king)
        {
            GameObject canvas = Build.UiRoot("Canvas", typeof(Canvas));
            canvas.tag = "GameMainUI";

            GameObject drag = Build.Img(canvas, "panel_drag").gameObject;
            drag.AddComponent<LineRenderer>();
            drag.AddComponent<SmoothMove>();

            Build.Txt(canvas, "img_gold/text");
            for (int i = 0; i < 7; i++)
            {
                GameObject btn = Build.Btn(canvas, "panel_train/btn_" + i).gameObject;
                Build.Img(btn, "shadow").fillAmount = 0;
                Build.Hidden(Build.Btn(btn, "btn_cancel").gameObject);
                Build.Txt(btn, "text_count", "0");
            }
            for (int i = 0; i < 4; i++) Build.Btn(canvas, "panel_order/btn_" + i);
            for (int i = 0; i < 8; i++) Build.Txt(Build.Btn(canvas, "panel_prop/btn_" + i).gameObject, "text_count");
            Build.Btn(canvas, "btn_pause");

            GameBaseLayer layer = canvas.AddComponent<GameBaseLayer>();
            Build.Set(layer, "_king", king);
            Build.Set(layer, "_dialogPause", dialogPause(canvas));
            Build.Set(layer, "_dialogResult", dialogResult(canvas));
            Build.Set(layer, "_prefabShop", MenuScenes.ShopPrefab());
        }

        static DialogPause dialogPause(GameObject canvas)
        {
            GameObject go = Build.Hidden(Build.Img(canvas, "dialog_pause").gameObject);
            DialogPause dialog = go.AddComponent<DialogPause>();
            Build.Set(dialog, "img_bg", Build.Img(go, "img_bg").transform);
            foreach (string btn in new[] { "btn_resume", "btn_retry", "btn_exit", "btn_close" }) Build.Set(dialog, btn, Build.Btn(go, "img_bg/" + btn));
            Build.Set(dialog, "_toggleMusic", Build.Tgl(go, "img_bg/toggle_music"));
            Build.Set(dialog, "_toggleEffect", Build.Tgl(go, "img_bg/toggle_effect"));
            return dialog;
        }

        static DialogResult dialogResult(GameObject canvas)
        {
            GameObject go = Build.Hidden(Build.Img(canvas, "dialog_result").gameObject);
            GameObject bg = Build.Img(go, "image_bg").gameObject;
            Build.Img(bg, "flag_success");
            Build.Img(bg, "flag_failed");
            foreach (string text in new[] { "img_prompt", "img_diamond", "img_time" }) Build.Txt(bg, text + "/text");
            foreach (string btn in new[] { "btn_next", "btn_home", "btn_retry", "btn_shop", "btn_double" }) Build.Btn(bg, btn);
            DialogResult dialog = go.AddComponent<DialogResult>();
            Build.Set(dialog, "_img_bg", bg.transform);
            return dialog;
        }
    }
}
