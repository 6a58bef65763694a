using System.Collections.Generic;
using NodeCanvas.StateMachines;
using UnityEngine;

namespace Example
{
    // Citizens (Holder's character prefabs, each run by its graph in Resources/Graphs), their arrows,
    // beggar camps, the farmhouse and its farmland, the merchant with his mule and spawner.
    public static partial class Prefabs
    {
        public static Beggar Beggar => Get("Beggar", () => Citizen<Beggar>("Beggar", "Beggars", 0.6f, 1.4f, b =>
        {
            // Beggars take only the coins the ruler drops for them.
            b.GetComponent<Wallet>().onlyGrabPlayerCoins = true;
        }));

        public static Peasant Peasant => Get("Peasant", () => Citizen<Peasant>("Peasant", "Citizens", 0.8f, 1.6f, null));

        public static Archer Archer => Get("Archer", () => Citizen<Archer>("Archer", "Citizens", 0.9f, 2f, a =>
        {
            a.gameObject.AddComponent<FixedTransform>();
            a.gameObject.AddComponent<Stunnable>();
            a.shootPrepTime = 0.5f;
            a.shootIntervalTime = 1f;
            a.shootCooldownTime = 2f;
            a.minAttempts = 1;
            a.maxAttempts = 3;
            a.maxError = 0.05f;
            a.maxForce = 10f;
            a.arrowPrefab = Arrow;
            a.climbTowerSound = Sound("ClimbTower");
            a.shootSound = Sound("BowShot", 0.5f);
            // Tells what each archer sets out to do (hunting grounds, bounty, posts).
            a.GetComponent<TaskManager>().logToConsole = true;
        }));

        public static Worker Worker => Get("Worker", () => Citizen<Worker>("Worker", "Citizens", 0.8f, 1.8f, w =>
        {
            w.buildingSound = Sound("Hammering", 0.5f);
            // Each strike of the hammer sounds; Work and Push (Workable.workAnimation) last until Done, and
            // a new step in the same work carries on.
            w.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = "Worker",
                clips = { Art.Animation("Idle", 1f, true), Art.Animation("Work", 0.5f, true, (0.25f, "PlayBuildingSound")), Art.Animation("Push", 1f, true) },
                transitions =
                {
                    new AnimatorTransition { from = "Work", to = "Work", trigger = "Work" },
                    new AnimatorTransition { from = "Push", to = "Push", trigger = "Push" },
                    new AnimatorTransition { to = "Work", trigger = "Work" },
                    new AnimatorTransition { to = "Push", trigger = "Push" },
                    new AnimatorTransition { from = "Work", to = "Idle", trigger = "Done" },
                    new AnimatorTransition { from = "Push", to = "Idle", trigger = "Done" }
                }
            };
        }));

        public static Farmer Farmer => Get("Farmer", () => Citizen<Farmer>("Farmer", "Citizens", 0.8f, 1.6f, f =>
        {
            f.farmSound = Sound("Hoeing");
        }));

        public static Knight Knight => Get("Knight", () => Citizen<Knight>("Knight", "Citizens", 0.8f, 1.8f, k =>
        {
            k.maxStamina = 3;
            k.staminaRegenInterval = 10f;
            k.attackCooldown = 1f;
            k.attackDamage = 1;
            k.attackSound = Sound("Slash", 0.5f);
            k.distanceFromWall = 1.5f;
            k.maxArchers = 3;
            k.awarenessRange = 6f;
            k.lockRange = 3f;
            k.attackTrollRange = 0.8f;
            k.attackOgreRange = 1.2f;
        }));

        // Characters stand Feet above the ground (their prefabs, and the spawners, place them that high),
        // so their scans (from y 0.5 up to half a unit above them) cover what lies on the ground or
        // hangs in a shop.
        const float Feet = 0.875f;

        static BoxCollider2D Body(GameObject go, float width, float height, bool trigger)
        {
            var box = Box(go, width, height, trigger);
            box.offset = new Vector2(0f, height / 2f - Feet);
            return box;
        }

        // A root trigger (hit box, taxes, pick-ups, what scanners see) on the kind's layer and a
        // solid child on the ground-only layer that keeps the body on the ground (Living.Die turns
        // the hit box off). Every kind but the beggar can be bumped by enemies.
        static T Citizen<T>(string kind, string layer, float walk, float run, System.Action<T> setup) where T : Component
        {
            var go = New(kind, kind, layer);
            go.transform.localPosition = new Vector3(0f, Feet, 0f);
            go.AddComponent<Rigidbody2D>();
            Body(go, 0.6f, 1.4f, true);
            Body(Physical(go), 0.4f, 1.2f, false);
            Look(go, 1.5f, 1.5f, 0.5f, Feet / 1.5f);
            go.AddComponent<Animator>();
            go.AddComponent<Mover>();
            go.AddComponent<SpriteFX>();
            Wallet(go, 1.2f);
            var tasks = go.AddComponent<TaskManager>();
            tasks.walkSpeed = walk;
            tasks.runSpeed = run;
            go.AddComponent<Living>().dieSound = Sound("CitizenDie");
            go.AddComponent<Character>().spawnSound = Sound("Transform");
            if (kind != "Beggar")
                go.AddComponent<Bumpable>();
            var role = go.AddComponent<T>();
            setup?.Invoke(role);
            go.AddComponent<FSMOwner>().graph = Resources.Load<FSM>("Graphs/" + kind);
            Persist(go, "Prefabs/" + kind);
            return role;
        }

        // Hits what lives (wildlife, enemies) on its trigger and sticks in the ground.
        public static Arrow Arrow => Get("Arrow", () =>
        {
            var go = New("Arrow", null, Layers.Projectiles);
            go.AddComponent<Rigidbody2D>();
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.4f, 0.1f);
            box.isTrigger = true;
            Look(go, 0.5f, 0.1f, 0.5f, 0.5f);
            go.AddComponent<SpriteFX>();
            var arrow = go.AddComponent<Arrow>();
            arrow.wallHitSound = Sound("ArrowWall", 0.3f);
            arrow.groundHitSound = Sound("ArrowGround", 0.3f);
            arrow.waterHitSound = Sound("ArrowWater", 0.3f);
            return arrow;
        });

        public static BeggarCamp BeggarCamp => Get("BeggarCamp", () =>
        {
            var go = New("BeggarCamp");
            Look(go, 2f, 1f);
            var camp = go.AddComponent<BeggarCamp>();
            camp.maxBeggars = 2;
            camp.spawnInterval = 40f;
            camp.hungerInterval = 10f;
            Persist(go, "Prefabs/BeggarCamp", false);
            return camp;
        });

        // Level 1 stands in the farm block; paying turns it into level 2, where farmers rest.
        public static Farmhouse Farmhouse => Get("Farmhouse", () => BuildFarmhouse(1));

        static Farmhouse BuildFarmhouse(int level)
        {
            var go = New("Farmhouse" + level, "Farmhouse", Layers.Payable);
            Box(go, 3f, 3f, true);
            Look(go, 3f, 3f);
            var farmhouse = go.AddComponent<Farmhouse>();
            farmhouse.level = level;
            farmhouse.updateInterval = 5f;
            farmhouse.maxFarmlandsPerSide = 3;
            farmhouse.leftSeedOffset = -3.5f;
            farmhouse.rightSeedOffset = 3.5f;
            if (level == 1)
            {
                var upgrade = go.AddComponent<PayableUpgrade>();
                upgrade.price = 6;
                upgrade.nextPrefab = Get("Farmhouse2", () => BuildFarmhouse(2)).gameObject;
            }
            else
                farmhouse.wheel = Child(go, "Wheel", 0f, 2f);
            Persist(go, "Prefabs/Farmhouse" + level);
            return farmhouse;
        }

        // Hidden until first farmed; its trigger on NotFarmable marks the taken ground.
        public static Farmland Farmland => Get("Farmland", () =>
        {
            var go = New("Farmland", null, Layers.NotFarmable);
            Box(go, 3f, 0.5f, true);
            go.AddComponent<GAPS>().size = new Vector2(3f, 1f);
            var clear = go.AddComponent<ClearSpaceOnStart>();
            clear.clearGrass = true;
            clear.clearOnStart = false;
            Look(go, 3f, 0.5f);
            var farmland = go.AddComponent<Farmland>();
            farmland.backgroundRenderer = Look(Child(go, "Background"), 3f, 0.5f);
            farmland.frames = new List<Sprite>(Art.Sprites(6, 3f, 0.5f));
            farmland.backgroundFrames = new List<Sprite>(Art.Sprites(6, 3f, 0.5f));
            // Stages 0..farmPoints map onto frames 0..4 (frame 5 is stumps).
            farmland.stages = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 4f));
            farmland.farmPoints = 5;
            farmland.coinYield = 3;
            farmland.coinDropForce = new Vector2(1f, 3f);
            farmland.decayInterval = 90f;
            Persist(go, "Prefabs/Farmland");
            return farmland;
        });

        // Sends a merchant once the tutorial is done.
        public static MerchantSpawner MerchantSpawner => Get("MerchantSpawner", () =>
        {
            var go = New("MerchantSpawner");
            var spawner = go.AddComponent<MerchantSpawner>();
            spawner.merchantPrefab = Merchant.gameObject;
            spawner.spawnInterval = 30f;
            Persist(go, "Prefabs/MerchantSpawner", false);
            return spawner;
        });

        public static Merchant Merchant => Get("Merchant", () =>
        {
            var go = New("Merchant", "Merchant", Layers.Payable);
            go.AddComponent<Rigidbody2D>();
            Body(go, 0.8f, 1.5f, false);
            Look(go, 1.5f, 1.5f, 0.5f, Feet / 1.5f);
            go.AddComponent<Animator>();
            go.AddComponent<Mover>();
            go.AddComponent<SpriteFX>();
            var tasks = go.AddComponent<TaskManager>();
            tasks.walkSpeed = 1f;
            var merchant = go.AddComponent<Merchant>();
            merchant.price = 4;
            merchant.playerSpotRange = 3f;
            merchant.mulePrefab = Get("Mule", () =>
            {
                var mule = New("Mule");
                mule.AddComponent<Rigidbody2D>();
                Box(mule, 1.2f, 1.2f, false).gameObject.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
                Look(mule, 1.5f, 1.5f);
                mule.AddComponent<Animator>();
                mule.AddComponent<Mover>();
                mule.AddComponent<TaskManager>().walkSpeed = 1f;
                return mule.AddComponent<Mule>();
            });
            go.AddComponent<FSMOwner>().graph = Resources.Load<FSM>("Graphs/Merchant");
            return merchant;
        });
    }
}
