/*
 * Builds the whole game scene from code, one GameObject at a time, and keeps the key objects in
 * static fields for the area hooks. Build first registers persisted prefabs and loads the lighting
 * presets, then creates the Controllers hub and its controllers. Holder, Level, camera, coin bag,
 * event system, overlay, hints, menu, credits and intro follow, and the Build* hooks come last.
 * Order matters: later steps write into game and parent to overlay, so BuildControllers and
 * BuildOverlay must run before them.
 */
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using ParticlePlayground;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    // The game scene (Game.SceneName): the Controllers hub first, then every controller, Holder, Level,
    // the camera, coin bag, overlay, hints, menu and intro. Level.Generate loads the blocks scene into it.
    // Area files add their part in GameScene.<Area>.cs by implementing one of the Build* hooks below,
    // which run at the end of the build (their objects awake after the hub, in creation order).
    public static partial class GameScene
    {
        /// <summary>
        /// Count of banner pattern sprites that BuildHolder asks Art.Sprites to make; BannerEmblems
        /// does the same for emblems.
        /// </summary>
        public const int BannerPatterns = 4;
        public const int BannerEmblems = 4;
        // Where the intro's camera looks and the deer graze (left of the ruler's start, Blocks).
        public const float IntroTargetX = -15f;

        // The scene being built (or last built), for the hooks.
        public static Holder holder;
        public static Level level;
        /// <summary>
        /// Set in BuildControllers; BuildOverlay, the menu and credits lines in Build, and
        /// BuildIntro all assign into it, so it must be set before any of them run.
        /// </summary>
        public static Game game;
        public static Kingdom kingdom;
        public static Director director;
        public static EnemyController enemyController;
        public static TutorialController tutorial;
        /// <summary>
        /// Set by BuildOverlay; Build parents the menu and credits to it, so it stays null until
        /// that step has run.
        /// </summary>
        public static Transform overlay;
        /// <summary>
        /// Set by BuildCamera, before any hook runs.
        /// </summary>
        public static Camera camera;

        /// <summary>
        /// These are declared without bodies; under C# partial method rules, a hook that no area
        /// file implements is dropped together with its call, so Build works with any subset of
        /// area files.
        /// </summary>
        static partial void BuildDays();
        static partial void BuildRuler();
        static partial void BuildCitizens();
        static partial void BuildEnemies();
        static partial void BuildSaving();
        static partial void BuildWorld();
        static partial void BuildMenu();

        public static void Build()
        {
            Prefabs.RegisterPersisted();
            // Holder.Awake indexes every lighting preset loaded by then.
            Resources.LoadAll<BlenderState3>("Blender");

            // The hub is created before anything else so every controller below can be made as its
            // child.
            var hub = Scenes.Object("Controllers").AddComponent<Controllers>();
            hub.enableSteamworks = true;
            // Fills game, kingdom, director, tutorial and enemyController, which the remaining
            // steps and the hooks read.
            BuildControllers(hub.transform);
            BuildHolder();
            BuildLevel();
            BuildCamera();
            Scenes.Object("Coin Bag", null, 0f, 0f, "CoinBag").AddComponent<CoinBag>();
            Scenes.Object("Event System", null, 0f, 0f, "EventSystem").AddComponent<EventSystem>();
            // Must precede the menu and credits lines, which parent to overlay, and it also sets
            // game.textOverlay.
            BuildOverlay();
            BuildHints();
            // Menu and credits are created inactive, so they stay hidden until something activates
            // them.
            game.menu = Scenes.Object("Menu", overlay);
            game.menu.SetActive(false);
            game.credits = Scenes.Object("Credits", overlay);
            game.credits.SetActive(false);
            BuildIntro();

            // The hooks run in this fixed order, after every static field above has been set.
            BuildDays();
            BuildRuler();
            BuildCitizens();
            BuildEnemies();
            BuildSaving();
            BuildWorld();
            BuildMenu();
        }

        /// <summary>
        /// Creates a named child of parent and returns the component of type T added to it, so each
        /// controller gets its own GameObject.
        /// </summary>
        static T Add<T>(Transform parent, string name) where T : Component => Scenes.Object(name, parent).AddComponent<T>();

        /// <summary>
        /// A snapshot is tied to its mixer only by these two fields, so "Default" on the main mixer
        /// and "Default" on the ambient mixer are separate objects.
        /// </summary>
        static AudioMixerSnapshot Snapshot(AudioMixer mixer, string name) => new AudioMixerSnapshot { name = name, audioMixer = mixer };

        static void BuildControllers(Transform hub)
        {
            game = Add<Game>(hub, "Game");
            game.gameOverTrack = Resources.Load<AudioClip>("Music/GameOver");
            game.winTrack = Resources.Load<AudioClip>("Music/Win");

            kingdom = Add<Kingdom>(hub, "Kingdom");
            kingdom.coatOfArms = new CoatOfArms();
            kingdom.borderPrefab = Prefabs.Border;
            kingdom.dataCarrierPrefab = Prefabs.DataCarrier;
            kingdom.waveDefeatedSound = Prefabs.Sound("WaveDefeated", 2f);
            // Keyframe(time, value) gives zero tangents, so the curve eases in and out rather than
            // running straight. An input of 3 gives 3, but an input of 1 gives only about 0.44.
            kingdom.dailyCoinsByCastle = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(6f, 6f));

            director = Add<Director>(hub, "Director");
            var timeline = director.gameObject.AddComponent<FSMOwner>();
            // Director starts the timeline itself once the level is loaded.
            timeline.enableAction = GraphOwner.EnableAction.DoNothing;
            timeline.graph = Resources.Load<FSM>("Graphs/Timeline");

            Add<Blender>(hub, "Blender");
            Add<PayableController>(hub, "Payables");
            tutorial = Add<TutorialController>(hub, "Tutorial");
            Add<TechUpgrades>(hub, "Tech");

            var audio = Add<AudioController>(hub, "Audio");
            audio.gameObject.AddComponent<AudioSource>();
            audio.gameObject.AddComponent<AudioSource>();
            audio.mainMixer = new AudioMixer { name = "Main" };
            audio.defaultSnapshot = Snapshot(audio.mainMixer, "Default");
            audio.mutedSnapshot = Snapshot(audio.mainMixer, "Muted");
            audio.musicOnlySnapshot = Snapshot(audio.mainMixer, "MusicOnly");
            audio.soundOnlySnapshot = Snapshot(audio.mainMixer, "SoundOnly");
            audio.crossfaderSnapshots = new[] { Snapshot(audio.mainMixer, "TrackA"), Snapshot(audio.mainMixer, "TrackB") };

            var ambient = Add<AmbientController>(hub, "Ambient");
            ambient.ambientMixer = new AudioMixer { name = "Ambient" };
            ambient.snapshots = new[] { Snapshot(ambient.ambientMixer, "Default"), Snapshot(ambient.ambientMixer, "Forest"), Snapshot(ambient.ambientMixer, "Castle") };
            // This path lies inside the Blender folder that Build loads in full, so the asset is
            // one of the presets Holder indexes.
            ambient.forestState = Resources.Load<BlenderState3>("Blender/Forest");
            ambient.ambientEmitters = new[] { AmbientLoop("Wind"), AmbientLoop("Rain"), AmbientLoop("ForestBirds") };
            Scenes.Object("Ambient Emitters", null, 0f, 0f, "AmbientEmitters");

            var persistent = Add<PersistentController>(hub, "Persistence");
            persistent.version = 1;

            var language = Add<Language>(hub, "Language");
            language.defaultTexts = Resources.Load<Texts>("Texts/English");
            // LoadAll covers the whole Texts folder, so this list also holds the English texts
            // already set as the default.
            language.includedLanguages = new List<Texts>(Resources.LoadAll<Texts>("Texts"));
            language.defaultControls = Resources.Load<ControlTexts>("Controls/Default");
            language.keyboardControls = Resources.Load<ControlTexts>("Controls/Keyboard");
            language.XBOXControls = Resources.Load<ControlTexts>("Controls/XBOX");
            language.PSControls = Resources.Load<ControlTexts>("Controls/PS");

            Add<AchievementController>(hub, "Achievements").achievements = Resources.LoadAll<Achievement>("Achievements");
            Add<SteamController>(hub, "Steam");

            enemyController = Add<EnemyController>(hub, "Enemies");
            enemyController.enemyHealth = new[] { 1, 2, 3, 10, 6 };

            var particles = Add<ParticleFX>(hub, "Particles");
            particles.buildingDust = Prefabs.Particles("BuildingDust");
            particles.transformSparkles = Prefabs.Particles("TransformSparkles");
            particles.trollPunch = Prefabs.Particles("TrollPunch");

            Add<WindController>(hub, "Wind");
            Add<GrassController>(hub, "Grass");
        }

        /// <summary>
        /// The key passed to Prefabs.Get has an "Ambient " prefix, while the object is named by the
        /// bare name; for example, Wind is keyed "Ambient Wind".
        /// </summary>
        static AudioSource AmbientLoop(string name) => Prefabs.Get("Ambient " + name, () =>
        {
            var source = Prefabs.New(name).AddComponent<AudioSource>();
            source.clip = Art.Clip(name, 30f);
            source.loop = true;
            return source;
        });

        static void BuildHolder()
        {
            holder = Scenes.Object("Holder").AddComponent<Holder>();
            holder.bannerPatterns = Art.Sprites(BannerPatterns, 1f, 2f);
            holder.bannerEmblems = Art.Sprites(BannerEmblems, 0.5f, 0.5f);
            holder.coinPrefab = Prefabs.Coin;
            holder.splashMidPrefab = Prefabs.SplashMid;
            holder.coinIndicator = Prefabs.CoinIndicator;
            holder.grassSprites = new List<Sprite>();
            holder.wallPrefabs = new Wall[0];
            holder.towerPrefabs = new Tower[0];
            var waves = Resources.LoadAll<Wave>("Waves");
            // Pairs each loaded Wave with its asset name, so Waves/Defense, which the portal also
            // loads, is listed under "Defense".
            holder.namedWaves = Array.ConvertAll(waves, w => new NamedWave { name = w.name, wave = w });
            var clips = Resources.LoadAll<AudioClip>("Music");
            // The whole Music folder is listed, so GameOver, Win and Intro, loaded one by one
            // elsewhere here, are also in this list.
            holder.namedClips = Array.ConvertAll(clips, c => new NamedClip { name = c.name, clip = c });

            // Droppable.Awake looks up the pool for the splash every coin, tool or crown may leave.
            var pool = Scenes.Object("SplashMid Pool").AddComponent<ObjectPool>();
            // The pool uses the same splash prefab that Holder keeps, so both refer to one object.
            pool.prefab = holder.splashMidPrefab;
        }

        static void BuildLevel()
        {
            level = Scenes.Object("Level").AddComponent<Level>();
            level.levelWidth = 96;
            level.forestPrefab = Prefabs.Forest;
            level.scatterableObjects = new List<ScatteredObject>();
            // Makes one child of Level per ContentLayers value, named after it; only GameLayer is
            // tagged, so that is the only one findable by tag.
            foreach (ContentLayers layer in Enum.GetValues(typeof(ContentLayers)))
                Scenes.Object(layer.ToString(), level.transform, 0f, 0f, layer == ContentLayers.GameLayer ? "GameLayer" : null);

            // Its top is at y 0; Level.GenerateInternal sets its width and centre.
            var ground = Scenes.Object("Ground", null, 0f, 0f, "Ground");
            var box = ground.AddComponent<BoxCollider2D>();
            // With levelWidth 96 the box is 96 by 1, centred at y -0.5, and spans x -48 to 48
            // until Level.GenerateInternal resizes it.
            box.size = new Vector2(level.levelWidth, 1f);
            box.offset = new Vector2(0f, -0.5f);
            level.ground = ground;
        }

        static void BuildCamera()
        {
            var go = Scenes.Object("Main Camera", null, 0f, 2f, "MainCamera");
            // Scenes.Object is given only x and y here, so z is set afterwards; at -10 the camera
            // sits back from the z 0 plane, since Unity cameras look along +z.
            go.transform.position = new Vector3(0f, 2f, -10f);
            camera = go.AddComponent<Camera>();
            // In orthographic mode this half-height of 4 shows 8 units, y -2 to 6, around the
            // camera's y of 2.
            camera.orthographicSize = 4f;
            go.AddComponent<CameraDolly>();
            go.AddComponent<ScreenManager>().inMainScene = true;
            Scenes.Object("ScreenQuad", go.transform, 0f, 0f, "ScreenQuad").AddComponent<MeshFilter>();
            // The listener is a child of the camera, so it moves with the view.
            Scenes.Object("Listener", go.transform).AddComponent<AudioListener>();
        }

        /// <summary>
        /// RectTransform is added before T, so Text or Image lands on a UI-shaped object under the
        /// overlay canvas.
        /// </summary>
        static T Ui<T>(string name, Transform parent) where T : Component
        {
            var go = Scenes.Object(name, parent);
            go.AddComponent<RectTransform>();
            return go.AddComponent<T>();
        }

        // Day counter and game-over texts over the view.
        static void BuildOverlay()
        {
            var go = Scenes.Object("Overlay");
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>();
            overlay = go.transform;
            var text = go.AddComponent<TextOverlay>();
            text.vignette = Scenes.Sprite("Vignette", overlay, 20f, 12f);
            // Alpha 0 makes the vignette fully transparent at the start.
            text.vignette.color = new Color(0f, 0f, 0f, 0f);
            text.dayCounter = Ui<Text>("Day Counter", overlay);
            text.gameOverDays = Ui<Text>("Game Over Days", overlay);
            text.gameOverText = Ui<Text>("Game Over Text", overlay);
            text.gameOverDaysPanel = Ui<Image>("Game Over Panel", overlay);
            text.restartHint = Ui<Text>("Restart Hint", overlay);
            text.particles = Scenes.Object("Days Particles", overlay).AddComponent<PlaygroundParticlesC>();
            // The particles are created inactive and stay off until TextOverlay turns them on.
            text.particles.gameObject.SetActive(false);
            text.textGlow = new Color(1f, 0.9f, 0.6f, 1f);
            text.textDark = new Color(0.2f, 0.15f, 0.1f, 1f);
            text.daysAppearSound = Prefabs.Sound("DaysAppear", 2f);
            text.standardFont = Art.Font("Standard");
            text.standardSize = 16;
            text.altFont = Art.Font("Alternate");
            text.altSize = 14;
            // Needs game from BuildControllers; without it this line would throw.
            game.textOverlay = text;
        }

        // One hint text per tutorial hint: the intro's at the intro spot, the shops' and the wall's over
        // them, the rest over the campfire.
        static void BuildHints()
        {
            var hints = Scenes.Object("Hints");
            foreach (Hint hint in Enum.GetValues(typeof(Hint)))
            {
                // For example, Hint.BuildWall goes to -Blocks.WallX, the negated wall position,
                // and any hint not listed falls back to CampfireX.
                float x = hint switch
                {
                    Hint.Introduction or Hint.Move or Hint.SkipIntro => IntroTargetX,
                    Hint.BuyBow => Blocks.ShopBowX,
                    Hint.BuyHammer => Blocks.ShopHammerX,
                    Hint.BuildWall or Hint.WaitForWall => -Blocks.WallX,
                    _ => Blocks.CampfireX,
                };
                // Every hint text sits at height 3.5; a new Hint value gets a text at the campfire
                // with no change here.
                var text = Scenes.Object(hint.ToString(), hints.transform, x, 3.5f).AddComponent<HintText>();
                text.hint = hint;
                text.stepStartedSound = Prefabs.Sound("HintStarted");
                text.trailPrefab = Prefabs.Trail;
                // Each HintText gets a RectTransform child named Label carrying its Text.
                Ui<Text>("Label", text.transform);
            }
        }

        static void BuildIntro()
        {
            // Tagged CameraTargetIntro and placed at the same IntroTargetX as the intro hints, so
            // the camera and those hints line up.
            Scenes.Object("Intro Camera Target", null, IntroTargetX, 0f, "CameraTargetIntro");
            var intro = Scenes.Object("Intro").AddComponent<IntroSequence>();
            intro.unresponsivePeriod = 3f;
            intro.skipButtonHoldDuration = 1.5f;
            intro.moveHintDelay = 2f;
            intro.panDelay = 1f;
            intro.showSkipHintIfTutorialComplete = true;
            intro.playerMovesSound = Prefabs.Sound("DeerStartled");
            intro.soundTrack = Resources.Load<AudioClip>("Music/Intro");
            intro.deerPrefab = Prefabs.Deer;
            // Needs game from BuildControllers, like the other game assignments.
            game.introSequence = intro;
        }
    }
}
