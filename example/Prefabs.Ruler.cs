using ParticlePlayground;
using UnityEngine;

namespace Example
{
    // What the ruler buys and rides among: the castle stages the campfire grows into and their chest,
    // the shops and the tools they sell, wall and tower foundations, walls, towers and their
    // scaffolding, trees to fell, the knights' shield stands, the catapult workshop, the banner stand,
    // the shrine, the crown, the grass he grazes, the edges where his horse rears, the coins in his bag.
    public static partial class Prefabs
    {
        // Campfire 3, then 4, 6, 8, 10 and 12 coins a stage.
        public static Castle Castle(int stage) => Get("Castle" + stage, () => BuildCastle(stage));

        static Castle BuildCastle(int stage)
        {
            var go = New("Castle" + stage, "Campfire", Layers.Payable);
            Look(go, 3f, 1f + stage * 0.5f);
            var castle = go.AddComponent<Castle>();
            castle.level = (CastleLevel)(stage - 1);
            castle.fireKindledSound = Sound("FireKindled", 2f);
            castle.fireBurningSound = Sound("FireBurning", 10f);
            castle.fireBurningSound.GetComponent<AudioSource>().loop = true;
            castle.setupSound = Sound("CastleSetup");
            castle.chestPrefab = Chest;
            if (stage < 6)
            {
                Box(go, 2f, 2f, true);
                var upgrade = go.AddComponent<PayableUpgrade>();
                upgrade.price = 2 + stage * 2;
                upgrade.nextPrefab = Castle(stage + 1).gameObject;
            }
            else
            {
                // The keep rises by itself; the shield stands beside it sell the knights' shields.
                var keep = Child(go, "Keep");
                var building = keep.AddComponent<WorkableBuilding>();
                building.buildPoints = 8;
                building.autoBuildRate = 2f;
                building.buildingCompleteSound = Sound("BuildingComplete");
                Scaffolding(keep, "Untagged", 4f, 4f);
                Look(keep, 4f, 4f);
                castle.leftShop = ShieldStand(go, Kingdom.Side.Left, -2.5f);
                castle.rightShop = ShieldStand(go, Kingdom.Side.Right, 2.5f);
            }
            Persist(go, "Prefabs/Castle" + stage);
            return castle;
        }

        static PayableShield ShieldStand(GameObject castle, Kingdom.Side side, float x)
        {
            var go = Child(castle, side + " Shields", x);
            Box(go, 1.5f, 2f, true);
            var stand = go.AddComponent<PayableShield>();
            stand.price = 6;
            stand.side = side;
            stand.shieldBoughtSound = Sound("ShieldBought");
            for (int i = 0; i < 2; i++)
            {
                var banner = Child(go, "Shield " + i, i * 0.6f - 0.3f, 1.5f);
                Look(banner, 0.5f, 0.8f);
                banner.AddComponent<SpriteFX>();
                banner.AddComponent<Banner>();
                var indicator = banner.AddComponent<ShieldIndicator>();
                indicator.shieldPrefab = Shield;
                indicator.shieldPosition = Child(banner, "Spot", 0f, -0.8f).transform;
                indicator.bannerSprite = Art.Sprite(0.5f, 0.8f);
                indicator.bannerSpriteTorn = Art.Sprite(0.5f, 0.6f);
            }
            return stand;
        }

        // Beside each castle stage (Castle.Start); refilled every safe morning.
        public static Chest Chest => Get("Chest", () =>
        {
            var go = New("Chest");
            Box(go, 1f, 1f, true);
            Look(go, 1f, 0.8f);
            go.AddComponent<Animator>();
            go.AddComponent<SpriteFX>();
            var chest = go.AddComponent<Chest>();
            chest.spillRange = new FloatRange(-1.5f, 1.5f);
            chest.dropCoinSound = Sound("ChestCoins");
            Persist(go, "Prefabs/Chest", false);
            return chest;
        });

        // Scaffolding under a building prefab: a grid of modules that fill as it is built.
        public static Scaffolding Scaffolding(GameObject building, string tag, float width, float height)
        {
            var go = Child(building, "Scaffolding");
            go.tag = tag;
            for (float x = 0.25f - width / 2f; x < width / 2f; x += 0.5f)
                for (float y = 0.25f; y < height; y += 0.5f)
                {
                    var module = Child(go, "Module", x, y);
                    Look(module, 0.5f, 0.5f, 0.5f, 0.5f);
                    module.AddComponent<ScaffoldModule>().fillSprite = Art.Sprite(0.5f, 0.5f, 0.5f, 0.5f);
                }
            return go.AddComponent<Scaffolding>();
        }

        // Tools wait on a shop's stand for a peasant (Character.Promote reads the tag).
        public static DroppableTool Bow => Get("Bow", () => Tool<DroppableTool>("Bow"));
        public static DroppableTool Hammer => Get("Hammer", () => Tool<DroppableTool>("Hammer"));
        public static DroppableTool Scythe => Get("Scythe", () => Tool<DroppableTool>("Scythe"));
        public static DroppableShield Shield => Get("Shield", () => Tool<DroppableShield>("Shield"));

        static T Tool<T>(string name) where T : DroppableTool
        {
            var go = New(name, name, Layers.Tools);
            go.AddComponent<Rigidbody2D>();
            Box(go, 0.6f, 0.6f, true);
            Box(Physical(go), 0.3f, 0.3f, false);
            Look(go, 0.6f, 0.6f);
            go.AddComponent<SpriteFX>();
            return go.AddComponent<T>();
        }

        public static PayableShop ShopBow => Get("ShopBow", () => Shop("ShopBow", Bow, 2));
        public static PayableShop ShopHammer => Get("ShopHammer", () => Shop("ShopHammer", Hammer, 3));
        public static PayableShop ShopScythe => Get("ShopScythe", () => Shop("ShopScythe", Scythe, 4));

        static PayableShop Shop(string tag, DroppableTool item, int price)
        {
            var go = New(tag, tag, Layers.Payable);
            Box(go, 1.5f, 2.5f, true);
            Look(go, 2f, 2.5f);
            var shop = go.AddComponent<PayableShop>();
            shop.price = price;
            shop.itemPrefab = item;
            shop.maxItems = 4;
            shop.itemSpacing = 0.3f;
            shop.itemPlacement = new Vector2(-0.45f, 0.9f);
            shop.itemBoughtSound = Sound("ItemBought");
            Persist(go, "Prefabs/" + tag);
            return shop;
        }

        // Where a castle stage will open a shop or the workshop (Castle.StartCastle1, 3, 4): tagged
        // ShopBow, ShopHammer, ShopScythe or Workshop.
        public static PrefabPlaceholder Placeholder(string tag) => Get("Placeholder" + tag, () =>
        {
            var go = New("Placeholder" + tag, tag);
            Look(go, 2f, 2f);
            var placeholder = go.AddComponent<PrefabPlaceholder>();
            placeholder.prefab = tag == "Workshop" ? Workshop : tag == "ShopBow" ? ShopBow.gameObject
                : tag == "ShopHammer" ? ShopHammer.gameObject : ShopScythe.gameObject;
            placeholder.doNotSwap = true;
            Persist(go, "Prefabs/Placeholder" + tag, false);
            return placeholder;
        });

        // The workshop left of the campfire; its catapults go to the left border.
        public static GameObject Workshop => Get("Workshop", () =>
        {
            var go = New("Workshop");
            Look(go, 3f, 2.5f);
            var payable = Child(go, "Catapults");
            payable.tag = "LeftWorkshop";
            payable.layer = LayerMask.NameToLayer(Layers.Payable);
            Box(payable, 2f, 2f, true);
            var workshop = payable.AddComponent<PayableWorkshop>();
            workshop.price = 8;
            workshop.side = Kingdom.Side.Left;
            workshop.catapultPrefab = Catapult;
            Persist(go, "Prefabs/Workshop", false);
            return go;
        });

        public static WorkableCatapult Catapult => Get("Catapult", () =>
        {
            var go = New("Catapult", null, Layers.CollideWithGround);
            go.AddComponent<Rigidbody2D>();
            Box(go, 2f, 1f, false);
            // The shot: the cranked arm swings up, the boulder leaves the spoon, the arm hits its stop, and the
            // catapult reloads.
            var fire = Art.Animation("Fire", 1.2f, false, (0.3f, "ReleaseProjectileFromAnimation"), (0.35f, "ArmImpactFromAnimation"),
                (1.2f, "FiringDoneFromAnimation"));
            fire.SetCurve("Frame/Arm", typeof(Transform), "localEulerAngles.z", new AnimationCurve(new Keyframe(0f, 85f), new Keyframe(0.3f, 0f)));
            go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = "Catapult",
                clips = { Art.Animation("Ready", 1f, true), fire },
                transitions = { new AnimatorTransition { to = "Fire", trigger = "Fire" } }
            };
            go.AddComponent<FixedTransform>().z = 0.1f;
            var flippable = Child(go, "Frame");
            Look(flippable, 2.5f, 1.5f);
            var catapult = go.AddComponent<WorkableCatapult>();
            catapult.flippable = flippable.transform;
            catapult.frontWheel = Wheel(go, 0.8f);
            catapult.rearWheel = Wheel(go, -0.8f);
            catapult.arm = Child(flippable, "Arm", 0.3f, 0.8f).transform;
            // The arm stands up at rest; cranked, it lies back with the spoon behind.
            catapult.spoon = Child(catapult.arm.gameObject, "Spoon", 0f, 1f).transform;
            catapult.rope = Child(flippable, "Rope", -0.5f, 0.5f).transform;
            catapult.crankRate = 0.25f;
            catapult.boulderPrefab = Get("CatapultBoulder", () =>
            {
                var boulder = New("CatapultBoulder", null, Layers.Projectiles);
                // Heavy enough that a shot lands in the catapult's band (7 to 8 units ahead).
                boulder.AddComponent<Rigidbody2D>().mass = 1.35f;
                boulder.AddComponent<CircleCollider2D>().radius = 0.25f;
                Look(boulder, 0.5f, 0.5f, 0.5f, 0.5f);
                boulder.AddComponent<SpriteFX>();
                boulder.AddComponent<Boulder>();
                return boulder;
            });
            catapult.windingUpSound = Sound("CatapultWinding", 2f);
            catapult.fireSound = Sound("CatapultFire");
            Persist(go, "Prefabs/Catapult");
            return catapult;
        });

        static Rigidbody2D Wheel(GameObject catapult, float x)
        {
            // The catapult's own body carries them (WorkableCatapult makes them dynamic).
            var wheel = Child(catapult, x > 0f ? "Front Wheel" : "Rear Wheel", x, 0.3f).AddComponent<Rigidbody2D>();
            wheel.gravityScale = 0f;
            return wheel;
        }

        // Paying a foundation raises a wall's scaffolding, which workers build into the wall.
        public static PayableUpgrade WallFoundation => Get("WallFoundation", () =>
            Foundation("WallFoundation", "WallFoundation", 2, Wall(1).gameObject));

        // Paying a wreck raises the wall again (its next prefab is set in GameScene.Ruler).
        public static PayableUpgrade WallWreck => Get("WallWreck", () => Foundation("WallWreck", "WallWreck", 3, null));

        static PayableUpgrade Foundation(string name, string tag, int price, GameObject next)
        {
            var go = New(name, tag, Layers.Payable);
            Box(go, 1.5f, 1.5f, true);
            Look(go, 1.5f, 0.3f);
            var upgrade = go.AddComponent<PayableUpgrade>();
            upgrade.price = price;
            upgrade.nextPrefab = next;
            Persist(go, "Prefabs/" + name);
            return upgrade;
        }

        // Paying raises the mason's shrine (stone building) or a deity's statue (its blessing charged
        // while it stands: perfect shots for archers, walls reinforced past their maximum by workers).
        public static PayableUpgrade MasonShrineFoundation => Get("MasonShrineFoundation", () =>
            Foundation("MasonShrineFoundation", null, 6, Monument<MasonShrine>("MasonShrine", 1.5f, 2f).gameObject));

        public static PayableUpgrade StatueFoundation(Statue.Deity deity) => Get("StatueFoundation" + deity, () =>
        {
            var statue = Monument<Statue>("Statue" + deity, 1f, 2.5f);
            statue.deity = deity;
            return Foundation("StatueFoundation" + deity, null, 5, statue.gameObject);
        });

        static T Monument<T>(string name, float width, float height) where T : Component
        {
            var go = New(name);
            Look(go, width, height);
            Persist(go, "Prefabs/" + name, false);
            return go.AddComponent<T>();
        }

        // A perfect shot's trail (Arrow.ShowPerfectShot; an ObjectPool of them is in the game scene).
        public static GameObject ArrowTrail => Get("ArrowTrail", () =>
        {
            var go = New("ArrowTrail");
            go.AddComponent<PlaygroundParticlesC>().emit = false;
            return go;
        });

        // Levels 1 to 4 (Holder.wallPrefabs); levels 3 and 4 need stone building.
        public static Wall Wall(int level) => Get("Wall" + level, () =>
        {
            var go = Building("Wall" + level, null, "ScaffoldingWall", 3 + level, 1.5f, 1.5f + level * 0.5f);
            var stones = Child(go, "Stones");
            stones.tag = "Wall";
            stones.layer = LayerMask.NameToLayer(Layers.Obstacles);
            Box(stones, 1f, 1.5f + level * 0.5f, false);
            var wall = go.AddComponent<Wall>();
            wall.level = level;
            wall.maxHitPoints = wall.hitPoints = 10 * level;
            wall.debrisPrefab = Debris("WallDebris" + level, 1f, 1.5f + level * 0.5f).GetComponent<DebrisGroup>();
            wall.wreckPrefab = WallWreck.gameObject;
            wall.sparklesPrefab = Get("Sparkles", () =>
            {
                var sparkles = New("Sparkles").AddComponent<PlaygroundParticlesC>();
                sparkles.emit = false;
                return sparkles;
            });
            if (level < 4)
                Upgrade(go, level * 2 + 2, Wall(level + 1).gameObject, level >= 2);
            Persist(go, "Prefabs/Wall" + level);
            return wall;
        });

        // Its Tower (level 0) lets Castle.StartCastle5 raise it like a built tower.
        public static PayableUpgrade TowerFoundation => Get("TowerFoundation", () =>
        {
            var foundation = Foundation("TowerFoundation", "Tower", 3, Tower(1).gameObject);
            foundation.gameObject.AddComponent<Tower>();
            return foundation;
        });

        // Levels 1 to 4 (Holder.towerPrefabs holds 2 to 4), a guard slot per level.
        public static Tower Tower(int level) => Get("Tower" + level, () =>
        {
            var go = Building("Tower" + level, "Tower", "ScaffoldingTower", 4 + level * 2, 2f, 3f + level * 0.5f);
            go.AddComponent<Tower>().level = level;
            for (int i = 0; i < level; i++)
                Child(go, "Guard Slot " + i, (i - (level - 1) / 2f) * 0.5f, 3f + level * 0.5f).AddComponent<GuardSlot>();
            if (level < 4)
                Upgrade(go, level * 2 + 4, Tower(level + 1).gameObject, level >= 2);
            Persist(go, "Prefabs/Tower" + level);
            return go.GetComponent<Tower>();
        });

        // Hidden behind its scaffolding until built (WorkableBuilding starts first and hides it).
        static GameObject Building(string name, string tag, string scaffoldingTag, int buildPoints, float width, float height)
        {
            var go = New(name, tag, Layers.Payable);
            var building = go.AddComponent<WorkableBuilding>();
            building.buildPoints = buildPoints;
            building.buildingAcknowledgedSound = Sound("BuildingAcknowledged");
            building.buildingSound = Sound("Building", 0.5f);
            building.buildingCompleteSound = Sound("BuildingComplete");
            Scaffolding(go, scaffoldingTag, width, height);
            Look(go, width, height);
            return go;
        }

        static void Upgrade(GameObject go, int price, GameObject next, bool stone)
        {
            Box(go, 1.5f, 2f, true);
            var upgrade = go.AddComponent<PayableUpgrade>();
            upgrade.price = price;
            upgrade.nextPrefab = next;
            upgrade.requiresStoneTech = stone;
        }

        // Pieces that fall apart in order (walls when hit, the shrine's base).
        static GameObject Debris(string name, float width, float height) => Get(name, () => DebrisInto(New(name), width, height));

        static GameObject DebrisInto(GameObject go, float width, float height)
        {
            go.AddComponent<DebrisGroup>();
            for (int i = 0; i < 4; i++)
            {
                var piece = Child(go, "Piece " + i, (i % 2 - 0.5f) * width / 2f, (i / 2 + 0.5f) * height / 2f);
                piece.layer = LayerMask.NameToLayer(i % 2 == 0 ? Layers.Debris1 : Layers.Debris2);
                Look(piece, width / 2f, height / 2f, 0.5f, 0.5f);
                piece.AddComponent<PolygonCollider2D>().points = new[]
                {
                    new Vector2(-width / 4f, -height / 4f), new Vector2(width / 4f, -height / 4f),
                    new Vector2(width / 4f, height / 4f), new Vector2(-width / 4f, height / 4f),
                };
                piece.AddComponent<Rigidbody2D>().isKinematic = true;
                var debris = piece.AddComponent<Debris>();
                debris.crumbleForce = 2f;
                debris.crumbleOrder = (3 - i) / 4f;
            }
            return go;
        }

        // A tree of the woods: paying marks one near the edge for a worker to fell (PayableTree, WorkableTree).
        public static PayableTree FellableTree => Get("FellableTree", () =>
        {
            var go = New("FellableTree", null, Layers.Payable);
            Box(go, 1f, 2f, true);
            // Its roots reach under the ground, and so does its forest (where the ruler's feet are).
            Look(go, 2.5f, 5.5f, 0.5f, 0.5f / 5.5f);
            // The crown sways, the trunk stands.
            go.AddComponent<AffectedByWind>().fixtureY = 2.5f;
            // The fall sheds the last leaves, then the tree fades away.
            var falling = Art.Animation("Falling", 2.5f, false, (1.5f, "StopLeaves"), (2f, "FadeOutTree"));
            go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = "FellableTree",
                clips = { Art.Animation("Standing", 1f, true), falling }
            };
            go.AddComponent<SpriteFX>();
            var moss = Child(go, "Moss", 0f, 0.5f);
            Look(moss, 1f, 0.5f);
            var mark = Child(go, "Chop Mark", 0f, 1f);
            Look(mark, 0.3f, 0.3f);
            var leaves = Child(go, "Leaves", 0f, 3f).AddComponent<ObjectPoolSpawner>();
            leaves.prefab = Leaves;
            go.AddComponent<ForestItem>();
            var tree = go.AddComponent<WorkableTree>();
            tree.fallingAnimation = falling;
            tree.coinYield = new IntRange { min = 2, max = 4 };
            tree.coinDropForce = new Vector2(1.5f, 3f);
            tree.leavesSpawner = leaves;
            tree.moss = moss.AddComponent<SpriteFX>();
            tree.chopMark = mark.GetComponent<SpriteRenderer>();
            var payable = go.AddComponent<PayableTree>();
            payable.price = 3;
            payable.chopAcknowledgedSound = Sound("ChopAcknowledged");
            Persist(go, "Prefabs/FellableTree", false);
            return payable;
        });

        // The leaves a felled tree sheds (an ObjectPool of them is in the game scene).
        public static GameObject Leaves => Particles("Leaves").gameObject;

        // Stores the banner for later runs.
        public static PayableBanner BannerStand => Get("BannerStand", () =>
        {
            var go = New("BannerStand", null, Layers.Payable);
            Box(go, 1f, 2.5f, true);
            Look(go, 0.2f, 2.5f);
            var cloth = Child(go, "Cloth", 0.45f, 1.2f);
            Look(cloth, 0.8f, 1.2f);
            cloth.AddComponent<SpriteFX>();
            cloth.AddComponent<Banner>();
            var stand = go.AddComponent<PayableBanner>();
            stand.price = 5;
            stand.glowOnSelect = true;
            Persist(go, "Prefabs/BannerStand", false);
            return stand;
        });

        // The easter egg: its logo glows, its base crumbles and a game controller floats.
        public static PayableXbox Shrine => Get("Shrine", () =>
        {
            var go = DebrisInto(New("Shrine", null, Layers.Payable), 1.5f, 1f);
            Box(go, 1.5f, 2f, true);
            var logo = Child(go, "Logo", 0f, 1.2f);
            Look(logo, 0.6f, 0.6f);
            var controller = Child(go, "Controller", 0f, 1.5f);
            Look(controller, 0.6f, 0.4f);
            controller.SetActive(false);
            var shrine = go.AddComponent<PayableXbox>();
            shrine.price = 4;
            shrine.controller = controller;
            shrine.logo = logo.AddComponent<SpriteFX>();
            shrine.crumbleSound = Sound("Crumble");
            shrine.glowCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 2f), new Keyframe(1f, 1f));
            Persist(go, "Prefabs/Shrine", false);
            return shrine;
        });

        // Player.crownPrefab: falls while nobody may take it, then hovers until the ruler rides over it.
        public static Droppable Crown => Get("Crown", () =>
        {
            var go = New("Crown", "Crown", Layers.Tools);
            go.AddComponent<Rigidbody2D>();
            Pickup(go);
            Look(go, 0.5f, 0.25f, 0.5f, 0.5f);
            go.AddComponent<SpriteFX>();
            var droppable = go.AddComponent<Droppable>();
            droppable.nobodyCooldown = 1f;
            var crown = go.AddComponent<Crown>();
            crown.finalTimescale = 0.3f;
            crown.transitionDuration = 0.5f;
            crown.transition = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            crown.particles = Child(go, "Particles").AddComponent<PlaygroundParticlesC>();
            var glow = Child(go, "Glow");
            Look(glow, 1f, 1f, 0.5f, 0.5f);
            crown.glow = glow.AddComponent<SpriteFX>();
            return droppable;
        });

        // A patch of grass from its x to the next patch's (Grass.spacing); patches spread sideways until
        // something not grassable is in the way.
        public static Grass Grass => Get("Grass", () =>
        {
            var go = New("Grass");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<AffectedByWind>();
            var patch = Child(go, "Patch");
            patch.layer = LayerMask.NameToLayer(Layers.NotGrassable);
            Box(patch, 0.5f, 0.75f, true).offset = new Vector2(0.25f, 0.125f);
            var grass = go.AddComponent<Grass>();
            grass.updateInterval = 10f;
            grass.tallGrassPrefab = Get("TallGrass", () =>
            {
                var tall = New("TallGrass");
                Look(tall, 0.5f, 1f);
                tall.AddComponent<AffectedByWind>();
                return tall;
            });
            Persist(go, "Prefabs/Grass", false);
            return grass;
        });

        // Where grass stops spreading.
        public static GameObject GrassEdge => Get("GrassEdge", () =>
        {
            var go = New("GrassEdge", null, Layers.NotGrassable);
            Box(go, 1f, 1f, true);
            Persist(go, "Prefabs/GrassEdge", false);
            return go;
        });

        // At the world's ends: the horse rears when it faces out, and a wall only he touches stops him.
        public static TriggerRearing Edge(Kingdom.Side side) => Get("Edge" + side, () =>
        {
            var go = New("Edge" + side);
            Box(go, 1f, 3f, true);
            var wall = Child(go, "Wall", side == Kingdom.Side.Left ? -1.5f : 1.5f);
            wall.layer = LayerMask.NameToLayer(Layers.CollideWithPlayerObstacles);
            Box(wall, 0.5f, 4f, false);
            var edge = go.AddComponent<TriggerRearing>();
            edge.blockDirection = side;
            Persist(go, "Prefabs/Edge" + side, false);
            return edge;
        });

        public static BagCoin BagCoin => Get("BagCoin", () =>
        {
            var go = New("BagCoin");
            Look(go, 0.2f, 0.2f, 0.5f, 0.5f);
            go.AddComponent<SpriteFX>();
            go.AddComponent<Rigidbody2D>();
            Child(go, "Edge").AddComponent<CircleCollider2D>().radius = 0.1f;
            var coin = go.AddComponent<BagCoin>();
            coin.colors = new[] { new Color(1f, 0.85f, 0.3f), new Color(0.95f, 0.75f, 0.2f) };
            coin.coinTouchSound = Sound("BagCoinTouch", 0.2f);
            return coin;
        });
    }
}
