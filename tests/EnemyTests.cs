using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // Issue 10: waves from the portals, trolls, ogres, the crown lost, portals falling, and wildlife,
    // each run by its graph from the program's start.
    public class EnemyTests : WorldTest
    {
        static EnemyController enemies => Controllers.enemyController;

        // What a portal does for each of its enemies (EnemySpawner.SpawnEnemyLater).
        static Enemy Spawn(EnemyType type, float x)
        {
            var enemy = enemies.InstantiateEnemy(type, new Vector3(x, 0.875f, 0f));
            enemy.transform.parent = kingdom.gameLayer;
            return enemy;
        }

        // A wall as the workers leave it once built.
        Wall BuiltWall(int level, float x)
        {
            var wall = Object.Instantiate(Prefabs.Wall(level));
            wall.transform.SetParent(kingdom.gameLayer, false);
            wall.transform.localPosition = new Vector3(x, 0f, 0f);
            wall.GetComponent<WorkableBuilding>().autoBuildRate = 100f;
            RunUntil(() => wall.gameObject.activeSelf, 2f, "the wall built");
            Host.Run(0.2f);
            return wall;
        }

        static void Kill(Component c) => c.GetComponent<Living>().ReceiveHit(100, ruler.gameObject);

        // The starting coins lie between the woods and the campfire.
        void PickUpCoins(int coins)
        {
            Set("Horizontal", 1f);
            Host.RunUntil(() => ruler.transform.position.x > Blocks.CampfireX - 3.5f, 10f);
            Set("Horizontal", -1f);
            RunUntil(() => purse.coins >= coins, 60f, "the starting coins");
            Set("Horizontal", 0f);
        }

        [Fact]
        public void AWaveLeavesThePortalAsAHordeThatRetreatsWhenTooWeak()
        {
            StartPlaying();
            NoLooseCoins();
            // The developer panel's wave: the counts of the day from the wave's curves, out of the
            // portal on one side within waveSpawnWindow.
            ShowDevPanel();
            Click("Spawn Wave");
            var wave = enemies.debugWave;
            var expected = enemies.GetEnemies(wave, 0);
            float start = Time.time;
            RunUntil(() => All<Enemy>().Length == expected.Count, enemies.waveSpawnWindow + 1f, "the wave");
            Assert.True(Time.time - start <= enemies.waveSpawnWindow + 0.5f);
            var wave1 = All<Enemy>();
            var portal = wave1.Select(e => kingdom.ClosestSpawner((int)Mathf.Sign(e.transform.position.x))).Distinct().Single();
            Assert.InRange(portal.portal.alpha, 1.5f, 2f);
            Host.Run(1f);
            Assert.True(enemies.wavesAttacking);
            Assert.All(wave1, e => Assert.Same(wave1[0].horde, e.horde));
            Assert.Equal(expected.Select(t => enemies.enemyHealth[(int)t]).OrderBy(h => h), wave1.Select(e => e.GetComponent<Living>().maxHitPoints).OrderBy(h => h));

            // Killed one by one, the rest turn back once their strength is down to retreatAtStrength.
            int total = wave1.Sum(e => e.GetComponent<Living>().maxHitPoints);
            var alive = wave1.OrderByDescending(e => e.GetComponent<Living>().maxHitPoints).ToList();
            while (enemies.wavesAttacking)
            {
                Assert.True(alive.Sum(e => e.GetComponent<Living>().maxHitPoints) > total * wave.retreatAtStrength);
                Kill(alive[0]);
                alive.RemoveAt(0);
                Host.RunUntil(() => !enemies.wavesAttacking, 5f);
            }
            Assert.NotEmpty(alive);
            Assert.True(alive.Sum(e => e.GetComponent<Living>().maxHitPoints) <= total * wave.retreatAtStrength);
            Assert.All(alive, e => Assert.True(e.orderedToRetreat));
            RunUntil(() => All<Enemy>().Length == 0, 60f, "the rest gone home");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void APortalOpensWhenHitAndDefendsItself()
        {
            StartPlaying();
            NoLooseCoins();
            var portal = kingdom.ClosestSpawner(-1);
            RideTo(portal.transform.position.x + 4f);
            Host.Run(portal.spawnDelay.max + 2f);
            Assert.Empty(All<Enemy>());

            portal.GetComponent<Living>().ReceiveHit(1, ruler.gameObject);
            RunUntil(() => All<Enemy>().Length > 0, portal.spawnDelay.max + 3f, "the portal's defenders");
            Assert.InRange(portal.portal.alpha, 0.9f, 2f);
            Assert.All(All<Enemy>(), e => Assert.False(e.partOfHorde));
            Assert.False(enemies.wavesAttacking);
        }

        [Fact]
        public void TrollsBatterAWallToAWreckAndWorkersMendIt()
        {
            StartPlaying();
            NoLooseCoins();
            var wall = BuiltWall(1, -14f);
            var troll = Spawn(EnemyType.TrollTough, -24f);
            RunUntil(() => wall.hitPoints < wall.maxHitPoints - 2, 60f, "the troll at the wall");
            Assert.InRange(troll.transform.position.x, -17f, -14f);
            Kill(troll);

            // The kingdom is safe, so the damaged wall is offered as work.
            Spawn<Worker>(Controllers.holder.workerPrefab, -8f);
            RunUntil(() => wall.hitPoints == wall.maxHitPoints, 60f, "the wall mended");

            for (int i = 0; i < 3; i++)
                Spawn(EnemyType.TrollTough, -26f - i);
            RunUntil(() => wall == null, 120f, "the wall down");
            var wreck = GameObject.FindGameObjectsWithTag("WallWreck").Single(w => Mathf.Abs(w.transform.position.x + 14f) < 0.1f);
            Assert.NotNull(wreck.GetComponent<PayableUpgrade>());
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TrollsBumpPeopleAndCarryLootHome()
        {
            StartPlaying();
            PickUpCoins(2);
            NoLooseCoins();
            int coins = purse.coins;
            float x = ruler.transform.position.x;
            var peasant = Spawn<Peasant>(Controllers.holder.peasantPrefab, x - 4f);
            var troll = Spawn(EnemyType.TrollTough, x - 8f);
            RunUntil(() => peasant == null, 30f, "the peasant bumped");
            Host.Step();
            Assert.Contains(All<Beggar>(), b => Mathf.Abs(b.transform.position.x - (x - 4f)) < 3f);

            // The ruler loses a coin, which the troll takes back through its portal.
            RunUntil(() => purse.coins < coins, 30f, "the ruler bumped");
            RunUntil(() => State(troll) == "Retreat", 10f, "the troll off with the coin");
            var coin = troll.GetComponentInChildren<Coin>();
            Assert.NotNull(coin);
            RunUntil(() => !troll.gameObject.activeInHierarchy, 60f, "the troll home");
            Assert.False(coin.gameObject.activeInHierarchy);

            // A knight bumped loses stamina.
            var knight = Spawn<Knight>(Controllers.holder.knightPrefab, x);
            Host.Run(1f);
            Spawn(EnemyType.TrollTough, x - 6f);
            RunUntil(() => knight.stamina < knight.maxStamina, 30f, "the knight bumped");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ATrollThatTakesTheCrownEndsTheReign()
        {
            StartPlaying();
            NoLooseCoins();
            purse.coins = 0;
            Controllers.persistentController.Save();
            Assert.True(File.Exists(SaveFile));

            // The ruler has no coins, so the bump costs him the crown.
            Spawn(EnemyType.TrollWeak, ruler.transform.position.x - 6f);
            RunUntil(() => !ruler.hasCrown, 30f, "the crown lost");
            // He gallops off past the troll, leaving the crown behind.
            Set("Gallop", 1f);
            Hold("Horizontal", -1f, 3f);
            Set("Gallop", 0f);
            RunUntil(() => Controllers.game.gameState == Game.GameState.GameOver, 20f, "the game over");
            Assert.Contains(All<Troll>(), t => t.GetComponentInChildren<Crown>() != null);
            Assert.Equal("i", Controllers.game.textOverlay.gameOverDays.text);
            Assert.Equal(Controllers.language.current.gameOver, Controllers.game.textOverlay.gameOverText.text);
            Assert.False(File.Exists(SaveFile));

            // Once the hint shows, the action starts a new reign.
            Host.Run(6.5f);
            Press("Pay");
            RunUntil(Program.InIntro, 30f, "a new game");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void OgresCloseInOnTheCrownSwingAtWallsAndThrowStuckBoulders()
        {
            StartPlaying();
            NoLooseCoins();
            var wall = BuiltWall(2, -14f);
            var ogre = Spawn(EnemyType.Ogre, -30f).GetComponent<Ogre>();
            int hitPoints = wall.hitPoints;

            // At the wall it stops and swings: the blow knocks the wall.
            RunUntil(() => State(ogre) == "Attack", 40f, "the ogre's swing");
            Assert.InRange(ogre.transform.position.x, -16.5f, -14f);
            RunUntil(() => wall.hitPoints == hitPoints - ogre.hitDamage, 2f, "the blow");

            // A boulder stuck in the ground at its feet it takes up and throws.
            var boulder = Object.Instantiate(Prefabs.Catapult.boulderPrefab, ogre.transform.position + Vector3.up, Quaternion.identity).GetComponent<Boulder>();
            RunUntil(() => boulder.transform.parent == ogre.hand, 10f, "the boulder in the ogre's hand");
            RunUntil(() => boulder.transform.parent != ogre.hand, 3f, "the boulder thrown");
            Assert.False(boulder.GetComponent<Rigidbody2D>().isKinematic);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void AKnightAndHisArchersBringDownAPortal()
        {
            StartPlaying();
            Controllers.tutorialController.CompleteTutorial();
            PickUpCoins(4);
            NoLooseCoins();
            // The wall beyond the border raises the border banner before it, which is not paid at once.
            var wall = BuiltWall(1, -20f);
            var banner = kingdom.leftBorderBanner;
            Assert.NotNull(banner);
            Assert.Equal(wall.transform.position.x - banner.distanceFromWall, banner.transform.position.x);
            Assert.False(banner.CanPay());
            Spawn<Archer>(Controllers.holder.archerPrefab, banner.transform.position.x);
            var knight = Spawn<Knight>(Controllers.holder.knightPrefab, banner.transform.position.x);
            Host.Run(1f);
            Assert.Equal(1, knight.numberOfArchers);

            var portal = kingdom.ClosestSpawner(-1);
            RideTo(banner.transform.position.x);
            RunUntil(() => banner.CanPay(), 20f, "the banner ready");
            Set("Pay", 1f);
            RunUntil(() => knight.inKamikazeMode, 10f, "the knight's charge");
            Set("Pay", 0f);
            Assert.Equal("Kamikaze", State(knight));
            // A second knight, with no archers, is none the banner could send.
            Spawn<Knight>(Controllers.holder.knightPrefab, banner.transform.position.x);
            Host.Step();
            Assert.False(banner.CanPay());
            // The ruler rides home, out of the way of the portal's last trolls.
            RideTo(Blocks.CampfireX);
            RunUntil(() => portal.GetComponent<Living>().isDead, 120f, "the portal down");
            Assert.Equal(1, kingdom.NumRegularSpawners());
            RunUntil(() => portal == null, 40f, "the portal gone");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheLastPortalsFallBringsTheFinalWaveAndBeatingItWins()
        {
            StartPlaying();
            // The regular portals go (after 2 s), the outer ones stay.
            ShowDevPanel();
            Assert.Contains(All<EnemySpawner>(), p => !p.outerSpawner);
            Click("Destroy Portals");
            RunUntil(() => enemies.finalWaveSpawned, 3f, "the final wave");
            Assert.All(All<EnemySpawner>(), p => Assert.True(p.outerSpawner));
            Assert.False(kingdom.isSafe);
            RunUntil(() => All<Enemy>().Length > 0, enemies.waveSpawnWindow, "the final wave's enemies");
            float spawned = Time.time;
            while (Controllers.game.gameState != Game.GameState.GameOver)
            {
                foreach (var enemy in All<Enemy>())
                    if (!enemy.GetComponent<Living>().isDead)
                        Kill(enemy);
                Host.Step();
                Assert.True(Time.time - spawned < 30f, "no win");
            }
            Assert.Equal(Controllers.language.current.portalsDestroyed, Controllers.game.textOverlay.gameOverText.text);
            Assert.True(Time.time - spawned > enemies.waveSpawnWindow);
            Assert.Empty(exceptions);
        }

        static int Stocked(PopulationController population) =>
            All<Wildlife>().Count(w => w.habitat == population.GetComponent<GAPS>().GetRegion() && w.name.StartsWith(population.prefab.name));

        [Fact]
        public void WildlifeKeepsItsRegionsDeerGrazeBirdsPeckAndScatter()
        {
            StartPlaying();

            // Birds peck in their shrub and take off as the ruler (or a deer fleeing him) comes by.
            var shrub = All<BirdsShrub>().OrderByDescending(s => Mathf.Abs(s.transform.position.x - GameScene.IntroTargetX)).First();
            var birds = All<Bird>().Where(b => Vector3.Distance(b.transform.position, shrub.transform.position) < 2f).ToList();
            Assert.Equal(shrub.maxBirds, birds.Count);
            RunUntil(() => birds.Any(b => b.GetComponent<Animator>().GetBool("Peck")), 10f, "a peck");
            Set("Horizontal", Mathf.Sign(shrub.transform.position.x - ruler.transform.position.x));
            RunUntil(() => birds.All(b => b.GetComponent<Animator>().GetBool("Flying")), 40f, "the birds off");
            Set("Horizontal", 0f);
            RunUntil(() => birds.All(b => b == null), 6f, "the birds gone");

            // Each population fills its region up to width x density, one animal an interval.
            RunUntil(() => All<PopulationController>().All(p => Stocked(p) == Mathf.CeilToInt(p.GetComponent<GAPS>().GetRegion().width * p.density)), 40f, "the populations");
            Assert.Contains(All<PopulationController>(), p => p.prefab is Deer);
            Assert.Contains(All<PopulationController>(), p => p.prefab.GetComponent<GrassEater>() != null);

            // Deer graze (fleeing the ruler: RuleTests; shot by an archer: CitizenTests).
            var herd = All<Deer>().Where(d => d.habitat.width > 0).ToList();
            RunUntil(() => herd.Any(d => d.GetComponent<Animator>().GetBool("Eating")), 20f, "a deer grazing");
            Assert.Empty(exceptions);
        }
    }
}
