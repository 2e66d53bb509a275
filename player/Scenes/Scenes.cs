using UnityEngine;
using utils;

namespace player
{
    /// <summary>
    /// Registers every scene and prefab of the game, and the parts each scene holds: the main
    /// camera, the AudioManager and the uiAudio client. Project settings (layers and the layer
    /// collision matrix) are set here as Unity's project files would.
    /// </summary>
    public static class Scenes
    {
        public static readonly string[] Layers = { "Mine", "Enemy", "MineWeapon", "EnemyWeapon", "ArcherCastle", "Floor" };

        /// <summary>
        /// Every sound the game plays by name, registered as blank clips.
        /// </summary>
        public static readonly string[] Sounds =
        {
            "musics/effect_btn_click", "musics/effect_buy_success", "musics/effect_map_click", "musics/effect_miner_put",
            "musics/effect_miner_attack", "musics/effect_giant_walk", "musics/effect_giant_attack",
        };

        public static void RegisterAll()
        {
            setLayers();
            foreach (string sound in Sounds)
            {
                string name = sound;
                Engine.RegisterResource(name, () => new AudioClip(name));
            }
            MenuScenes.Register();
            MapScene.Register();
            BattleScene.Register();
        }

        private static void setLayers()
        {
            for (int i = 0; i < Layers.Length; i++) Engine.LayerNames[8 + i] = Layers[i];
            int mine = LayerMask.NameToLayer("Mine"), enemy = LayerMask.NameToLayer("Enemy");
            int mineWeapon = LayerMask.NameToLayer("MineWeapon"), enemyWeapon = LayerMask.NameToLayer("EnemyWeapon");
            // A side's weapons hit the other side and the floor, nothing else.
            for (int layer = 0; layer < 32; layer++)
            {
                Physics.IgnoreLayerCollision(mineWeapon, layer, layer != enemy && layer != LayerMask.NameToLayer("Floor"));
                Physics.IgnoreLayerCollision(enemyWeapon, layer, layer != mine && layer != LayerMask.NameToLayer("Floor"));
            }
        }

        /// <summary>
        /// The camera, AudioManager and uiAudio objects every scene holds; returns the camera.
        /// </summary>
        public static GameObject Common(Vector3 cameraPosition)
        {
            GameObject audio = new GameObject("AudioManager");
            audio.AddComponent<AudioSource>();
            AudioManager manager = audio.AddComponent<AudioManager>();
            foreach (string music in new[] { "bg_music", "bg_music_shop", "bg_music_game" })
            {
                Build.Set(manager, music, new AudioClip(music));
            }

            GameObject ui = Build.Root("uiAudio", "uiAudio");
            ui.AddComponent<AudioSource>();
            ui.AddComponent<AudioClient>();

            GameObject camera = Build.Root("Main Camera", "MainCamera");
            camera.AddComponent<Camera>();
            camera.transform.position = cameraPosition;
            return camera;
        }
    }
}
