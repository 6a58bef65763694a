using System;
using System.Collections.Generic;
using NodeCanvas.StateMachines;
using ParticlePlayground;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    // The prefabs a new game needs, built in code the way the editor would have saved them: assets made
    // with Host.CreatePrefab, carrying only the components and fields their scripts read; art is blank.
    // Each is built once per world (Host.Reset destroys them, and the next call builds them again).
    // Area files add their own prefabs as Prefabs.<Area>.cs, using Get, New, Child, Persist and Sound.
    public static partial class Prefabs
    {
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        // The prefab built under key, built again once it was destroyed.
        public static T Get<T>(string key, Func<T> build) where T : Object
        {
            if (!_cache.TryGetValue(key, out var o) || o == null)
                _cache[key] = o = build();
            return (T)o;
        }

        public static GameObject New(string name, string tag = null, string layer = null, Transform parent = null)
        {
            var go = Host.CreatePrefab(name, parent);
            if (tag != null) go.tag = tag;
            if (layer != null) go.layer = LayerMask.NameToLayer(layer);
            return go;
        }

        public static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f)
        {
            var go = New(name, null, null, parent.transform);
            go.layer = parent.layer;
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        // A saved game re-creates the object from this path (PersistentController), so the prefab is
        // registered as a resource under it.
        public static void Persist(GameObject prefab, string path, bool components = true)
        {
            var persistent = prefab.AddComponent<Persistent>();
            persistent.path = path;
            persistent.serializeComponents = components;
            Host.RegisterResource(path, prefab);
        }

        // Touches every persisted prefab, so a continued game finds them before any block exists.
        public static void RegisterPersisted()
        {
            _ = Player;
            _ = Coin;
            _ = Campfire;
            _ = Tile;
        }

        public static SpriteRenderer Look(GameObject go, float width, float height, float pivotX = 0.5f, float pivotY = 0f)
        {
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = Art.Sprite(width, height, pivotX, pivotY);
            return renderer;
        }

        // A box standing on the object's feet (offset half its height up).
        public static BoxCollider2D Box(GameObject go, float width, float height, bool trigger)
        {
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, height);
            box.offset = new Vector2(0f, height / 2f);
            box.isTrigger = trigger;
            return box;
        }

        // A solid child on that layer (by default it touches only the ground) under an object whose
        // root trigger is what scanners and pick-ups see.
        static GameObject Physical(GameObject go, string layer = Layers.CollideWithGround)
        {
            var physical = Child(go, "Physical");
            physical.layer = LayerMask.NameToLayer(layer);
            return physical;
        }

        // What lies about to be picked up (coins, the crown): a trigger that reaches the scanners'
        // floor (y 0.5) from the ground, over a small solid child that lands.
        static void Pickup(GameObject go)
        {
            Physical(go).AddComponent<CircleCollider2D>().radius = 0.15f;
            var trigger = go.AddComponent<CircleCollider2D>();
            trigger.radius = 0.4f;
            trigger.isTrigger = true;
        }

        // An empty purse (the starting coins lie on the ground); its coins show at that height.
        static Wallet Wallet(GameObject go, float height)
        {
            var wallet = go.AddComponent<Wallet>();
            wallet._coins = 0;
            wallet.position = new Vector3(0f, height, 0f);
            wallet.pickupSound = Sound("CoinPickup", 0.3f);
            wallet.payTaxesSound = Sound("PayTaxes", 0.5f);
            return wallet;
        }

        // A one-shot sound (AudioEmitter plays a copy of it).
        public static AudioEmitter Sound(string name, float length = 1f) => Get("Sound " + name, () =>
        {
            var go = New(name);
            go.AddComponent<AudioSource>();
            var emitter = go.AddComponent<AudioEmitter>();
            emitter.clips = new[] { Art.Clip(name, length) };
            return emitter;
        });

        public static Player Player => Get("Player", BuildPlayer);
        public static Coin Coin => Get("Coin", BuildCoin);
        public static PayableUpgrade Campfire => Get("Campfire", BuildCampfire);
        public static Tile Tile => Get("Tile", BuildTile);

        static Player BuildPlayer()
        {
            var go = New("Player", "Player", "Player");
            go.AddComponent<Rigidbody2D>();
            Box(go, 1f, 1.5f, false);
            Look(go, 2f, 2f);
            var animator = go.AddComponent<Animator>();
            go.AddComponent<Mover>();
            go.AddComponent<SpriteFX>();
            // Enemies that run into the ruler knock coins, or the crown, off him.
            go.AddComponent<Bumpable>();
            Wallet(go, 1.5f).showCoinBag = true;

            // A hoof step sounds with each loop of the walk or the run, none while the horse stands.
            var steps = ScriptableObject.CreateInstance<SoundBehaviour>();
            steps.clip = Sound("HoofStep", 0.3f);
            steps.syncToAnimation = true;
            var king = Art.Animations("King");
            var queen = Art.Animations("Queen");
            // The horse stands, walks or runs by the Speed the Mover sets; each step raises dust.
            var gaits = new[]
            {
                Art.Animation("Idle", 1f, true),
                Art.Animation("Walk", 0.8f, true, (0.1f, "FootstepsFrontFromAnimation"), (0.5f, "FootstepsBackFromAnimation")),
                Art.Animation("Run", 0.5f, true, (0.05f, "FootstepsFrontFromAnimation"), (0.3f, "FootstepsBackFromAnimation"))
            };
            foreach (var controller in new[] { king, queen })
            {
                controller.clips.AddRange(gaits);
                controller.AddBehaviour(steps, "Walk", "Run");
                controller.transitions.AddRange(new[]
                {
                    new AnimatorTransition { from = "Idle", to = "Walk", parameter = "Speed", threshold = 0.1f },
                    new AnimatorTransition { from = "Walk", to = "Idle", parameter = "Speed", threshold = 0.1f, below = true },
                    new AnimatorTransition { from = "Walk", to = "Run", parameter = "Speed", threshold = 2.5f },
                    new AnimatorTransition { from = "Run", to = "Walk", parameter = "Speed", threshold = 2.5f, below = true }
                });
            }
            animator.runtimeAnimatorController = king;

            var player = go.AddComponent<Player>();
            player.torchBrightnessThreshold = 0.35f;
            player.walkSpeed = 1.5f;
            player.runSpeed = 4f;
            player.forestSpeedMultiplier = 0.75f;
            player.walkStaminaRate = 0.02f;
            player.runStaminaRate = -0.08f;
            player.standStaminaRate = 0.05f;
            player.eatDelay = 2f;
            player.eatDuration = 3f;
            player.doubleTapThreshold = 0.3f;
            player.rearingCooldown = 2f;
            player.rearingDuration = 1f;
            player.wellFedDuration = 20f;
            player.tiredDuration = 5f;
            player.reserveStamina = 0.2f;
            player.reserveProbability = 0.3f;
            player.keyDownThreshold = 0.2f;
            player.timeBetweenCoins = 0.25f;
            player.timeBeforeTransaction = 0.5f;
            player.coinDropSound = Sound("CoinDrop", 0.3f);
            player.coinLaunchSound = Sound("CoinLaunch", 0.3f);
            player.lostCrownSound = Sound("LostCrown");
            player.pickupCrownSound = Sound("PickupCrown");
            player.horseRearsSound = Sound("HorseRears");
            player.walkSounds = new[] { Sound("StepsNormal", 0.3f), Sound("StepsGrass", 0.3f), Sound("StepsForest", 0.3f) };
            player.kingController = king;
            player.queenController = queen;
            player.kingCrown = Art.Sprite(0.5f, 0.25f);
            player.queenCrown = Art.Sprite(0.5f, 0.25f);

            player.crownSprite = Look(Child(go, "Crown", 0f, 1.8f), 0.5f, 0.25f);
            player.crownSprite.sprite = player.kingCrown;
            player.puff = Child(go, "Puff", 0.8f, 0.8f).AddComponent<Animator>();
            player.puff.gameObject.SetActive(false);
            player.torch = Child(go, "Torch", 0.3f, 1.5f);
            player.footstepsFront = Child(go, "FootstepsFront", 0.5f, 0f).AddComponent<ObjectPoolSpawner>();
            player.footstepsBack = Child(go, "FootstepsBack", -0.5f, 0f).AddComponent<ObjectPoolSpawner>();
            player.footstepsFront.prefab = player.footstepsBack.prefab = HoofDust;
            player.hoofFront = Child(go, "HoofFront", 0.5f, 0f).AddComponent<PlaygroundParticlesC>();
            player.hoofBack = Child(go, "HoofBack", -0.5f, 0f).AddComponent<PlaygroundParticlesC>();
            player.brakeDust = Child(go, "BrakeDust").AddComponent<PlaygroundParticlesC>();
            player.hoofFront.emit = player.hoofBack.emit = false;
            player.brakeDust.gameObject.SetActive(false);

            Persist(go, "Prefabs/Player");
            return player;
        }

        // The pooled coin.
        static Coin BuildCoin()
        {
            var go = New("Coin", "Coin", "Coins");
            Pickup(go);
            go.AddComponent<Rigidbody2D>();
            Look(go, 0.3f, 0.3f, 0.5f, 0.5f);
            go.AddComponent<SpriteFX>();
            var coin = go.AddComponent<Coin>();
            coin.exceptDropperCooldown = 1f;
            coin.nobodyCooldown = 0.5f;
            coin.onlyReceiverCooldown = 2f;
            coin.splashSound = Sound("CoinSplash");
            Persist(go, "Prefabs/Coin", false);
            return coin;
        }

        // What a sinking coin or crown leaves on the water (ObjectPool in the game scene).
        public static GameObject SplashMid => Get("SplashMid", () =>
        {
            var go = New("SplashMid");
            Look(go, 1f, 0.5f);
            go.AddComponent<Animator>();
            return go;
        });

        // The coins a payable's price shows (Payable.Start).
        public static SpriteRenderer CoinIndicator => Get("CoinIndicator", () => Look(New("CoinIndicator"), 0.25f, 0.25f, 0.5f, 0.5f));

        // Unlit camp; paying turns it into its nextPrefab (the castle stages come with the ruler's area).
        static PayableUpgrade BuildCampfire()
        {
            var go = New("Campfire", "Campfire", "Payable");
            Box(go, 2f, 2f, true);
            Look(go, 2f, 1f);
            var campfire = go.AddComponent<PayableUpgrade>();
            campfire.price = 3;
            Persist(go, "Prefabs/Campfire");
            return campfire;
        }

        // A ground tile: its sprite's left edge is its position, so tiles of equal width tile a block.
        static Tile BuildTile()
        {
            var go = New("Tile");
            go.AddComponent<SpriteRenderer>().sprite = Art.Sprite(Blocks.TileWidth, 1f, 0f, 1f);
            var randomize = go.AddComponent<RandomizeSprite>();
            randomize.sprites = new List<Sprite>(Art.Sprites(3, Blocks.TileWidth, 1f, 0f, 1f));
            var tile = go.AddComponent<Tile>();
            tile.noGroundSprite = Art.Sprite(Blocks.TileWidth, 1f, 0f, 1f);
            Persist(go, "Prefabs/Tile");
            return tile;
        }

        // Level.GenerateForests clones it over each run of trees; its box tells the ruler he rides in forest.
        public static Forest Forest => Get("Forest", () =>
        {
            var go = New("Forest", "Forest", "Forest");
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            return go.AddComponent<Forest>();
        });

        // Kingdom reads minCampfireDistance and places a copy beyond a far wall.
        public static PayableBorder Border => Get("Border", () =>
        {
            var go = New("Border", null, "Payable");
            Box(go, 1.5f, 3f, true);
            var banner = Child(go, "Banner", 0f, 2f);
            Look(banner, 0.8f, 1.5f);
            var border = go.AddComponent<PayableBorder>();
            border.banner = banner.AddComponent<SpriteFX>();
            border.price = 4;
            border.knightRange = 8f;
            return border;
        });

        // Carries the ruler's look from the loading scene into the game (LoadManager, Kingdom).
        public static GameObject DataCarrier => Get("DataCarrier", () =>
        {
            var go = New("DataCarrier", "DataCarrier");
            var carrier = go.AddComponent<DataCarrier>();
            carrier.numberOfBannerPatterns = GameScene.BannerPatterns;
            carrier.numberOfBannerEmblems = GameScene.BannerEmblems;
            return go;
        });

        // Crossing it starts the clock.
        public static TriggerGameStart StartTrigger => Get("StartTrigger", () =>
        {
            var go = New("StartTrigger");
            Box(go, 0.5f, 4f, true);
            return go.AddComponent<TriggerGameStart>();
        });

        // The deer grazing in the intro, run by the Deer graph.
        public static Deer Deer => Get("Deer", () =>
        {
            var go = New("Deer", "Wildlife", "Wildlife");
            go.AddComponent<Rigidbody2D>();
            Box(go, 1.2f, 1.2f, false);
            Look(go, 1.5f, 1.5f);
            go.AddComponent<Animator>();
            go.AddComponent<Mover>();
            go.AddComponent<SpriteFX>();
            var tasks = go.AddComponent<TaskManager>();
            tasks.walkSpeed = 1f;
            tasks.runSpeed = 5f;
            var living = go.AddComponent<Living>();
            living.hitSound = Sound("DeerHit");
            living.dieSound = Sound("DeerDie");
            var deer = go.AddComponent<Deer>();
            go.AddComponent<FSMOwner>().graph = Resources.Load<FSM>("Graphs/Deer");
            return deer;
        });

        // The sparkles that lead the ruler to a hint (HintText.SpawnTrail).
        public static TutorialTrail Trail => Get("Trail", () =>
        {
            var go = New("TutorialTrail");
            Look(go, 0.3f, 0.3f, 0.5f, 0.5f);
            go.AddComponent<SpriteFX>();
            Child(go, "Particles").AddComponent<PlaygroundParticlesC>();
            var trail = go.AddComponent<TutorialTrail>();
            trail.speed = 4f;
            return trail;
        });

        // The dust of the horse's steps (an ObjectPool of it is in the game scene).
        public static GameObject HoofDust => Particles("HoofDust").gameObject;

        public static ParticleSystem Particles(string name) => Get("Particles " + name, () => New(name).AddComponent<ParticleSystem>());
    }
}
