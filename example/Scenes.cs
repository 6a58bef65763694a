using UnityEngine;

namespace Example
{
    // The game's scenes, built in code the way the engine would load them from their scene files.
    public static class Scenes
    {
        public const string Splash = "splash";
        public const string Loading = "loading";
        public const string BlocksScene = "blocks";

        // The scene built last (the blocks scene is additive and does not count).
        public static string current { get; private set; }

        public static void Register()
        {
            current = null;
            Host.RegisterScene(Splash, 0, () => Build(Splash, BuildSplash));
            Host.RegisterScene(BlocksScene, Level.BlocksSceneIndex, Blocks.Build);
            Host.RegisterScene(Loading, 2, () => Build(Loading, BuildLoading));
            Host.RegisterScene(Game.SceneName, 3, () => Build(Game.SceneName, GameScene.Build));
        }

        static void Build(string name, System.Action build)
        {
            current = name;
            build();
        }

        // A scene object (its Awake waits until the scene is built).
        public static GameObject Object(string name, Transform parent = null, float x = 0f, float y = 0f, string tag = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            if (tag != null) go.tag = tag;
            return go;
        }

        public static SpriteRenderer Sprite(string name, Transform parent, float width, float height)
        {
            var renderer = Object(name, parent).AddComponent<SpriteRenderer>();
            renderer.sprite = Art.Sprite(width, height, 0.5f, 0.5f);
            return renderer;
        }

        // The first-launch screen: the settings check on the camera, four studio logos, a black curtain.
        static void BuildSplash()
        {
            var camera = Object("Main Camera", null, 0f, 0f, "MainCamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<ScreenManager>();
            var manager = Object("Splashscreen Manager").AddComponent<SplashscreenManager>();
            var t = manager.transform;
            manager.licoriceLogo = Sprite("Licorice", t, 6f, 3f);
            manager.ixbelorLogo = Sprite("Ixbelor", t, 6f, 3f);
            manager.jalreRenLogo = Sprite("JalreRen", t, 6f, 3f);
            manager.nordicGameLogo = Sprite("NordicGame", t, 6f, 3f);
            manager.curtain = Sprite("Curtain", t, 20f, 12f);
            manager.curtain.color = Color.black;
        }

        // The ruler and banner preview under a curtain, and the carrier that takes them to the game.
        static void BuildLoading()
        {
            Object("Main Camera", null, 0f, 0f, "MainCamera").AddComponent<Camera>();
            var manager = Object("Load Manager").AddComponent<LoadManager>();
            var t = manager.transform;
            manager.kingController = Art.Animations("King");
            manager.queenController = Art.Animations("Queen");
            manager.kingCrown = Art.Sprite(0.5f, 0.25f);
            manager.queenCrown = Art.Sprite(0.5f, 0.25f);
            var ruler = Sprite("Ruler", t, 2f, 2f);
            manager.animator = ruler.gameObject.AddComponent<Animator>();
            manager.spriteFX = ruler.gameObject.AddComponent<SpriteFX>();
            manager.crown = Sprite("Crown", ruler.transform, 0.5f, 0.25f);
            manager.curtain = Sprite("Curtain", t, 20f, 12f);
            manager.cover = Sprite("Cover", t, 20f, 12f);
            manager.cover.color = new Color(0f, 0f, 0f, 0f);
            manager.dataCarrierPrefab = Prefabs.DataCarrier;
        }
    }
}
