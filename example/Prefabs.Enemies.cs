/*
 * Builds the enemy prefabs: the portal that spawns waves, trolls and ogres, and the troll mask and
 * ogre bash dust those two use. Each property passes a builder to Get. Troll and Ogre reach
 * TrollMask and OgreBashParticles from inside their builders, so those are produced while the
 * enemy is built. Enemy<T> lays out the shared body: a root trigger, a solid tagged child named
 * Physical, Living and Enemy, then the role, then the kind's graph. Of these properties, only
 * Portal calls Persist.
 */
using NodeCanvas.StateMachines;
using ParticlePlayground;
using UnityEngine;

namespace Example
{
    // The enemies: the portal (EnemySpawner) the waves come from, trolls and ogres run by their
    // graphs.
    public static partial class Prefabs
    {
        public static EnemySpawner Portal => Get("Portal", () =>
        {
            var go = New("Portal", "EnemySpawn", Layers.Enemies);
            Box(go, 2f, 3f, true);
            var living = go.AddComponent<Living>();
            // The portal takes 12 hits before Living counts it dead.
            living.maxHitPoints = 12;
            // Crumble takes its time before it destroys the portal itself.
            living.destroyOnDeath = false;
            living.hitSound = Sound("PortalHit");
            go.AddComponent<AudioPlayer>().sound = Sound("PortalHum", 30f);
            var spawner = go.AddComponent<EnemySpawner>();
            spawner.portal = Child(go, "Portal").AddComponent<SpriteFX>();
            Look(spawner.portal.gameObject, 2f, 3f);
            spawner.cracks = Child(go, "Cracks").AddComponent<SpriteFX>();
            Look(spawner.cracks.gameObject, 2f, 3f);
            var frame = Look(Child(go, "Frame"), 3f, 3.5f);
            // Only the frame renderer is listed here; portal and cracks are reached through their
            // SpriteFX instead.
            spawner.sprites = new[] { frame };
            spawner.debris = new DebrisGroup[0];
            spawner.particles = Child(go, "Particles", 0f, 1.5f).AddComponent<PlaygroundParticlesC>();
            spawner.particles.gameObject.SetActive(false);
            // Rises to full at 0.3, dips to 0.2 at 0.6 and returns to 1 at 1. Because the tangents
            // are zero, each key's value is hit exactly, so 0.6 gives 0.2.
            spawner.crackAlpha = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f), new Keyframe(0.6f, 0.2f), new Keyframe(1f, 1f));
            spawner.provokedSound = Sound("PortalProvoked", 2f);
            spawner.spawnInterval = 10f;
            spawner.spawnDelay = new FloatRange(2f, 6f);
            spawner.spawnTriggerRange = 6f;
            // Both waves come from Resources/Waves, the folder Holder also lists by name.
            spawner.defenseWave = Resources.Load<Wave>("Waves/Defense");
            spawner.collapseWave = Resources.Load<Wave>("Waves/Collapse");
            Persist(go, "Prefabs/Portal");
            return spawner;
        });

        // A root trigger on the Enemies layer (hit box; loot and bumps touch it), a solid child that
        // walls stop (Troll.cs finds it by its tag), and the kind's graph.
        static T Enemy<T>(string kind, float width, float height, float walk, float run) where T : Component
        {
            var go = New(kind, null, Layers.Enemies);
            go.transform.localPosition = new Vector3(0f, Feet, 0f);
            go.AddComponent<Rigidbody2D>();
            Box(go, width, height, true);
            var physical = Physical(go, Layers.CollideWithObstacles);
            physical.tag = "PhysicalCollider";
            // The solid box is 75% as wide and 90% as tall as the trigger: 0.525 by 0.99 for a
            // troll, and 1.05 by 1.98 for an ogre.
            Box(physical, width * 0.75f, height * 0.9f, false);
            // The sprite is 1.5 times wider and 1.2 times taller than the trigger, so a troll's is
            // 1.05 by 1.32.
            Look(go, width * 1.5f, height * 1.2f);
            go.AddComponent<Animator>();
            go.AddComponent<Mover>();
            go.AddComponent<SpriteFX>();
            var tasks = go.AddComponent<TaskManager>();
            tasks.walkSpeed = walk;
            tasks.runSpeed = run;
            var living = go.AddComponent<Living>();
            living.hitSound = Sound(kind + "Hit");
            living.dieSound = Sound(kind + "Die");
            go.AddComponent<Enemy>();
            var role = go.AddComponent<T>();
            // The graph is added last, after Enemy and the role component, the same order Citizen
            // uses.
            go.AddComponent<FSMOwner>().graph = Resources.Load<FSM>("Graphs/" + kind);
            return role;
        }

        public static Troll Troll => Get("Troll", () =>
        {
            var troll = Enemy<Troll>("Troll", 0.7f, 1.1f, 1.8f, 3f);
            // Relies on Physical naming its child "Physical"; if that name changes, Find returns
            // null and this line throws.
            troll.transform.Find("Physical").gameObject.AddComponent<TrollPhysicalCollider>();
            // The head sits at 1.1, the troll's trigger height.
            troll.head = Child(troll.gameObject, "Head", 0f, 1.1f).transform;
            troll.maskPrefab = TrollMask;
            troll.maskSprites = Art.Sprites(3, 0.5f, 0.5f, 0.5f, 0.5f);
            troll.bigMaskSprites = Art.Sprites(2, 0.8f, 0.8f, 0.5f, 0.5f);
            troll.hitDamage = 1;
            // Away from the target it faced (scaled by its facing).
            troll.wallBouncingForce = new Vector2(-3f, 2.5f);
            troll.knightBouncingForce = new Vector2(-4f, 3f);
            troll.chargeRange = 3f;
            troll.lootRange = 4f;
            // Faster than the troll's run speed of 3, set through Enemy<T>.
            troll.chargeSpeed = 3.5f;
            troll.attackCooldown = 1.5f;
            troll.jumpForce = new Vector2(1.5f, 2f);
            troll.wallHitSound = Sound("TrollWallHit", 0.5f);
            troll.knightHitSound = Sound("TrollKnightHit", 0.5f);
            troll.citizenHitSound = Sound("TrollCitizenHit", 0.5f);
            troll.playerHitSound = Sound("TrollPlayerHit", 0.5f);
            troll.chargeSound = Sound("TrollCharge", 0.5f);
            troll.coinPickupSound = Sound("TrollCoinPickup", 0.3f);
            troll.toolPickupSound = Sound("TrollToolPickup", 0.3f);
            return troll;
        });

        // What flies off a troll's head when it is down to its last hit point.
        public static SpriteRenderer TrollMask => Get("TrollMask", () =>
        {
            var go = New("TrollMask");
            // A kinematic body means the mask is not pushed by forces or gravity until its own
            // code changes that.
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            return Look(go, 0.5f, 0.5f, 0.5f, 0.5f);
        });

        public static Ogre Ogre => Get("Ogre", () =>
        {
            // Width 1.4, height 2.2, walk 1.2 and run 1.6: twice the troll's size, but slower.
            var ogre = Enemy<Ogre>("Ogre", 1.4f, 2.2f, 1.2f, 1.6f);
            // The bash lands halfway through the swing; the boulder leaves the hand well within the 2.6 s
            // the throw waits.
            ogre.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = "Ogre",
                clips =
                {
                    Art.Animation("Walk", 1f, true),
                    Art.Animation("Bash", 1.2f, false, (0.6f, "BashFromAnimation")),
                    Art.Animation("Throw", 1.5f, false, (1f, "ReleaseBoulderFromAnimation"))
                },
                transitions =
                {
                    new AnimatorTransition { to = "Bash", trigger = "Bash" },
                    new AnimatorTransition { to = "Throw", trigger = "Throw" }
                }
            };
            ogre.hand = Child(ogre.gameObject, "Hand", 0.6f, 1.6f).transform;
            // The dust spawns 0.8 in front of the ogre at ground level, from the prefab below.
            var bash = Child(ogre.gameObject, "BashParticles", 0.8f, 0f).AddComponent<ObjectPoolSpawner>();
            bash.prefab = OgreBashParticles;
            ogre.bashParticles = bash;
            // Three times the troll's hitDamage of 1.
            ogre.hitDamage = 3;
            ogre.bashSpotRange = 1.2f;
            ogre.bashHeight = 1.75f;
            ogre.bashEffectRange = 1.5f;
            ogre.throwForce = new FloatRange(6f, 8f);
            ogre.bashCooldown = 3f;
            ogre.bashPlayerSpotRange = 2.5f;
            ogre.bashSound = Sound("OgreBash");
            ogre.throwSound = Sound("OgreThrow", 0.5f);
            return ogre;
        });

        // The dust of a bash; an ObjectPool in the game scene hands it out.
        public static GameObject OgreBashParticles => Get("OgreBashParticles", () =>
        {
            var go = New("OgreBash");
            // Only a bare ParticleSystem; all of its settings are left at their defaults.
            go.AddComponent<ParticleSystem>();
            return go;
        });
    }
}
