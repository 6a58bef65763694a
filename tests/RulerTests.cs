using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Issue 8: the ruler rides, carries and drops coins, pays, and buys what coins buy (the tools, a
    // shield, a tree's felling, a catapult and the border banner in the tests of those who use them,
    // the stored banner in RuleTests), the mason's shrine and the deities' statues among them.
    public class RulerTests : WorldTest
    {
        static float x => ruler.transform.position.x;
        static float speed => Mathf.Abs(ruler.GetComponent<Rigidbody2D>().velocity.x);

        static T Tagged<T>(string tag) where T : Component => GameObject.FindGameObjectWithTag(tag).GetComponent<T>();

        // The tutorial keeps every payable but its current step's locked (the dev panel's button).
        static void EndTutorial() => Controllers.tutorialController.CompleteTutorial();

        [Fact]
        public void TheRulerWalksGallopsOnADoubleTapTiresAndRears()
        {
            StartPlaying();
            float start = x;
            Hold("Horizontal", 1f, 1f);
            Assert.InRange(x - start, 1f, 1.6f);
            Assert.Equal(1f, ruler.transform.localScale.x);
            // Each step raises dust.
            Assert.Contains(All<ParticleSystem>(), p => p.name.StartsWith("HoofDust"));

            Press("Horizontal");
            Set("Horizontal", 1f);
            Host.Run(1f);
            Assert.InRange(speed, ruler.runSpeed - 0.1f, ruler.runSpeed + 0.1f);
            Assert.True(ruler.stamina < 1f);

            // Out of stamina the horse slows to a tired walk; asked to gallop then, it rears.
            RunUntil(() => speed < ruler.walkSpeed + 0.1f, 30f, "the horse tired");
            Assert.True(ruler.brakeDust.gameObject.activeSelf);
            Press("Gallop");
            Assert.Equal(0f, ruler.GetComponent<Mover>().speed);
            Assert.True(ruler.GetComponent<Animator>().GetBool("Rear"));
            Host.Run(ruler.rearingDuration + 0.2f);
            Assert.Equal(ruler.walkSpeed, ruler.GetComponent<Mover>().speed);
        }

        [Fact]
        public void StandingOnGrassTheHorseEatsAndRunsWellFed()
        {
            StartPlaying();
            RideTo((Blocks.GrassLeftX + Blocks.GrassRightX) / 2f);
            Host.Run(ruler.eatDelay + ruler.eatDuration + 0.5f);
            Assert.True(ruler.GetComponent<Animator>().GetBool("Eat"));

            // Well fed, he gallops kicking up dust and it costs no stamina.
            Set("Gallop", 1f);
            Set("Horizontal", 1f);
            Host.Run(3f);
            Assert.InRange(speed, ruler.runSpeed - 0.1f, ruler.runSpeed + 0.1f);
            Assert.True(ruler.hoofFront.emit);
            Assert.Equal(1f, ruler.stamina);
        }

        [Fact]
        public void TheForestSlowsTheRideAndTheWorldsEndStopsIt()
        {
            StartPlaying();
            RideTo(kingdom.leftForest + 2f);
            Set("Horizontal", -1f);
            Host.Run(0.5f);
            float open = speed;
            RunUntil(() => x < kingdom.leftForest - 1.5f, 10f, "the ruler in the forest");
            Host.Run(0.5f);
            Assert.InRange(speed / open, ruler.forestSpeedMultiplier - 0.05f, ruler.forestSpeedMultiplier + 0.05f);

            var end = All<TriggerRearing>().Single(t => t.blockDirection == Kingdom.Side.Left);
            RunUntil(() => ruler.GetComponent<Animator>().GetBool("Rear"), 60f, "the horse rearing at the world's end");
            Host.Run(5f);
            Assert.InRange(x, end.transform.position.x - 2f, end.transform.position.x + 1f);
        }

        [Fact]
        public void ATapOfPayAwayFromPayablesDropsACoinWhichTheRulerPicksUpAgain()
        {
            StartPlaying();
            // Coins are dropped once the campfire burns (tutorial); away from payables a tap drops one.
            UpgradeCastleTo(CastleLevel.Castle1);
            RideTo(Blocks.CampfireX + 2.5f);
            purse.coins = 2;
            Press("Pay");
            Assert.Equal(1, purse.coins);
            var dropped = All<Coin>().Single(c => c.droppedByPlayer && !c.pickedUp);
            Assert.True(dropped.CanBePickedUp(kingdom.castle));
            Assert.False(dropped.CanBePickedUp(ruler.gameObject));
            RunUntil(() => purse.coins == 2, 5f, "the dropped coin picked up again");
        }

        [Fact]
        public void AFullBagSpillsEveryCoinPastItsCapacity()
        {
            StartPlaying();
            var bag = One<CoinBag>();
            purse.coins = bag.capacity + 1;
            RunUntil(() => purse.coins == bag.capacity, 5f, "the coin past the bag's capacity fallen out");
            Assert.Single(All<Coin>(), c => c.droppedByPlayer);
            Host.Run(3f);
            Assert.Equal(bag.capacity, purse.coins);
            // A coin picked up drops into the bag from rest, however fast its bag coin last fell (spilling
            // again and again), and spills too.
            foreach (var fallen in bag.GetComponentsInChildren<BagCoin>(true).Where(c => !c.gameObject.activeSelf))
                fallen.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, -30f);
            var coin = Spawn<Coin>(Prefabs.Coin, ruler.transform.position.x);
            RunUntil(() => coin == null || coin.pickedUp, 5f, "the coin picked up");
            RunUntil(() => purse.coins == bag.capacity, 3f, "the picked-up coin fallen out");

            // More than the bag has coins to show spill too.
            purse.coins = bag.capacity + 10;
            RunUntil(() => purse.coins == bag.capacity, 10f, "the coins past the bag's capacity fallen out");
        }

        [Fact]
        public void HoldingPayLaunchesCoinsOneByOneAndLightsTheCampfire()
        {
            StartPlaying();
            var campfire = Tagged<PayableUpgrade>("Campfire");
            RideTo(Blocks.CampfireX);
            purse.coins = campfire.price + 1;

            Set("Pay", 1f);
            Host.Run(ruler.keyDownThreshold);
            Assert.Equal(campfire.price + 1, purse.coins);
            RunUntil(() => purse.coins == campfire.price, 0.2f, "the first coin launched");
            Host.Run(ruler.timeBetweenCoins + 0.05f);
            Assert.Equal(campfire.price - 1, purse.coins);
            RunUntil(() => campfire == null, 5f, "the campfire paid");
            Set("Pay", 0f);
            Host.Step();

            Assert.Equal(1, purse.coins);
            var castle = One<Castle>();
            Assert.Equal(CastleLevel.Castle1, castle.level);
            Assert.Same(castle.gameObject, kingdom.castle);
            Assert.Equal(Blocks.CampfireX, castle.transform.position.x);
            // Lit, it opens the bow and hammer shops and puts a chest beside itself.
            Assert.Equal(Blocks.ShopBowX, Tagged<PayableShop>("ShopBow").transform.position.x);
            Assert.Equal(Blocks.ShopHammerX, Tagged<PayableShop>("ShopHammer").transform.position.x);
            Assert.NotNull(One<Chest>());
            Assert.Empty(exceptions);
        }

        [Fact]
        public void LettingGoEarlyBringsTheCoinsBackAndWithoutCoinsNothingStarts()
        {
            StartPlaying();
            RideTo(Blocks.CampfireX);
            purse.coins = 2;
            Hold("Pay", 1f, ruler.keyDownThreshold + ruler.timeBetweenCoins + 0.1f);
            Assert.Equal(0, purse.coins);
            RunUntil(() => purse.coins == 2, 5f, "the coins back in the purse");

            purse.coins = 0;
            Hold("Pay", 1f, 2f);
            Assert.Null(One<Castle>());
            Assert.DoesNotContain(All<Coin>(), c => c.droppedByPlayer && !c.pickedUp);
        }

        // Issue 25: a payable destroyed as paying starts takes no coin; one destroyed once every coin
        // floats gives them back.
        [Fact]
        public void APayableGoneAsPayingStartsTakesNoCoin()
        {
            var campfire = StartPayingTheCampfireWith(3);
            Host.Step();
            Object.Destroy(campfire.gameObject);
            Host.Run(ruler.keyDownThreshold + 0.1f);
            Assert.Equal(3, purse.coins);
            Assert.DoesNotContain(log, line => line.StartsWith("Exception:") || line.StartsWith("Error:"));
        }

        [Fact]
        public void APayableGoneBeforeItsPaymentEndsGivesTheCoinsBack()
        {
            var campfire = StartPayingTheCampfireWith(3);
            RunUntil(() => purse.coins == 0, 2f, "every coin floating");
            Object.Destroy(campfire.gameObject);
            Set("Pay", 0f);
            RunUntil(() => purse.coins == 3, 5f, "the coins back in the purse");
        }

        // Starts a game and holds Pay at the campfire with that many coins in the purse.
        PayableUpgrade StartPayingTheCampfireWith(int coins)
        {
            StartPlaying();
            var campfire = Tagged<PayableUpgrade>("Campfire");
            RideTo(Blocks.CampfireX);
            purse.coins = coins;
            Set("Pay", 1f);
            return campfire;
        }

        [Fact]
        public void TheCampfireGrowsThroughTheCastleStages()
        {
            StartPlaying();
            UpgradeCastleTo(CastleLevel.Castle3);
            // The third stage opens the scythe shop and raises the nearest walls.
            Assert.Equal(2, GameObject.FindGameObjectsWithTag("ScaffoldingWall").Length);
            var scythes = Tagged<PayableShop>("ShopScythe");
            EndTutorial();
            Buy(scythes, () => scythes.GetItemCount() == 1, "a scythe");
            // The tool is dropped at the shop for a peasant to take.
            var scythe = Assert.Single(All<DroppableTool>(), t => t.CompareTag("Scythe"));
            Assert.Same(scythes.gameObject, scythe.dropper);
            Assert.True(scythe.GetComponent<Rigidbody2D>().isKinematic);
            UpgradeCastleTo(CastleLevel.Castle4);
            Assert.Equal(Blocks.WorkshopX, One<PayableWorkshop>().transform.parent.position.x);
            // The fifth raises walls to stone and towers to their second level.
            UpgradeCastleTo(CastleLevel.Castle5);
            Assert.Equal(new[] { 3, 3 }, GameObject.FindGameObjectsWithTag("ScaffoldingWall").Select(s => s.GetComponent<Scaffolding>().building.GetComponent<Wall>().level));
            Assert.Equal(new[] { 2, 2 }, GameObject.FindGameObjectsWithTag("ScaffoldingTower").Select(s => s.GetComponent<Scaffolding>().building.GetComponent<Tower>().level));
            // The last one's keep rises by itself.
            UpgradeCastleTo(CastleLevel.Castle6);
            var keep = One<Castle>().GetComponentInChildren<WorkableBuilding>(true);
            RunUntil(() => keep.gameObject.activeSelf, 10f, "the keep built");
            Assert.Empty(exceptions);
        }

        // With no tower near it on one side, the fifth stage raises the other side's.
        [Fact]
        public void TheFifthStageRaisesTheOneTowerNearIt()
        {
            StartPlaying();
            UpgradeCastleTo(CastleLevel.Castle4);
            Object.Destroy(All<Tower>().Single(t => t.transform.position.x == -Blocks.TowerX).gameObject);
            UpgradeCastleTo(CastleLevel.Castle5);
            var tower = Assert.Single(GameObject.FindGameObjectsWithTag("ScaffoldingTower"));
            Assert.Equal(2, tower.GetComponent<Scaffolding>().building.GetComponent<Tower>().level);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void PayingAFoundationRaisesAWallOrATowerForWorkersToBuild()
        {
            StartPlaying();
            EndTutorial();
            foreach (var (tag, place) in new[] { ("ScaffoldingWall", Blocks.WallX), ("ScaffoldingTower", Blocks.TowerX) })
            {
                var foundation = All<PayableUpgrade>().Single(p => p.transform.position.x == place);
                Buy(foundation, () => foundation == null, "the foundation at " + place);
                Host.Step();
                var scaffolding = Tagged<Scaffolding>(tag);
                Assert.Equal(place, scaffolding.transform.position.x);
                var building = scaffolding.building.GetComponent<WorkableBuilding>();
                Assert.False(building.gameObject.activeSelf);
                Assert.True(building.isBuilding && building.WorkAvailable());
                Assert.Equal(1, tag == "ScaffoldingWall" ? building.GetComponent<Wall>().level : building.GetComponent<Tower>().level);
            }
        }

        [Fact]
        public void TheShrineCrumblesAndShowsItsController()
        {
            StartPlaying();
            EndTutorial();
            var shrine = One<PayableXbox>();
            Buy(shrine, () => shrine.controller.activeSelf, "the shrine's controller shown");
            Assert.All(shrine.GetComponentsInChildren<Debris>(), d => Assert.False(d.GetComponent<Rigidbody2D>().isKinematic));
            Assert.False(shrine.CanPay());
        }

        // Buys the foundation that raises the monument (the mason's shrine, a deity's statue).
        void Raise(GameObject monument)
        {
            var foundation = All<PayableUpgrade>().Single(p => p.nextPrefab == monument);
            Buy(foundation, () => foundation == null, monument.name);
            Host.Step();
        }

        // The left wall raised from its foundation to that level, each stage built by a worker.
        Wall BuildWall(int level)
        {
            Spawn<Worker>(Controllers.holder.workerPrefab, -Blocks.WallX + 2f);
            Payable payable = All<PayableUpgrade>().Single(p => p.transform.position.x == -Blocks.WallX);
            for (int built = 1; ; built++)
            {
                Buy(payable, () => payable == null, "wall level " + built);
                Wall wall = null;
                RunUntil(() => (wall = All<Wall>().SingleOrDefault(w => w.level == built)) != null, 60f, "wall level " + built + " built");
                Host.Step();
                if (built == level)
                    return wall;
                payable = wall.GetComponent<PayableUpgrade>();
            }
        }

        [Fact]
        public void TheMasonsShrineUnlocksStoneWalls()
        {
            StartPlaying();
            EndTutorial();
            var wall = BuildWall(2);
            // Its next level is stone: not for sale until the mason's shrine stands.
            var stone = wall.GetComponent<PayableUpgrade>();
            Assert.False(stone.CanPay());
            Raise(Prefabs.MasonShrineFoundation.nextPrefab);
            Assert.True(Controllers.techUpgrades.stoneBuilding);
            Buy(stone, () => stone == null, "the stone wall");
            Host.Step();
            Assert.Equal(3, Tagged<Scaffolding>("ScaffoldingWall").building.GetComponent<Wall>().level);
        }

        [Fact]
        public void TheArchersStatueGivesArchersPerfectShots()
        {
            StartPlaying();
            EndTutorial();
            Raise(Prefabs.StatueFoundation(Statue.Deity.Archer).nextPrefab);
            Assert.True(Controllers.techUpgrades.GetCharged(Statue.Deity.Archer));
            // Half his shots at the deer he hunts are perfect: they fly trailing sparkles.
            var archer = Spawn<Archer>(Controllers.holder.archerPrefab, kingdom.leftBorder - 2f);
            Host.Run(1f);
            for (int i = 0; i < 3; i++)
                Spawn<Deer>(Prefabs.Deer, archer.transform.position.x + 5f + i);
            RunUntil(() => All<Arrow>().Any(a => a.archer == archer.gameObject && a.GetComponentInChildren<ParticlePlayground.PlaygroundParticlesC>() is { emit: true }),
                30f, "a perfect shot");
        }

        [Fact]
        public void TheWorkersStatueLetsWorkersReinforceWallsPastTheirMaximum()
        {
            StartPlaying();
            EndTutorial();
            var wall = BuildWall(1);
            Host.Run(2f);
            Assert.Equal(wall.maxHitPoints, wall.hitPoints);
            // The worker tops it up to its bonus cap.
            Raise(Prefabs.StatueFoundation(Statue.Deity.Worker).nextPrefab);
            RunUntil(() => wall.hitPoints == Mathf.FloorToInt(wall.maxHitPoints * wall.bonusHitPointsMultiplier), 60f, "the wall reinforced");
        }

        [Fact]
        public void TheCastleChestGivesItsCoinsOnceADay()
        {
            StartPlaying();
            UpgradeCastleTo(CastleLevel.Castle2);
            var chest = One<Chest>();
            Assert.True(chest.isEmpty);
            RideTo(Blocks.CampfireX - 3f);
            // Each morning after the first, the kingdom's curve fills it for the castle's level.
            SkipTo(kingdom.dayStart - 0.1f);
            RunUntil(() => kingdom.isDaytime, 2f, "the first dawn");
            Assert.True(chest.isEmpty);
            SkipTo(24 + kingdom.dayStart - 0.1f);
            RunUntil(() => !chest.isEmpty, 2f, "the chest filled in the morning");
            Assert.Equal(1, director.currentDay);
            int coins = purse.coins, inChest = chest.coins;
            RideTo(chest.transform.position.x);
            RunUntil(() => purse.coins == coins + inChest, 5f, "the chest's coins in the purse");
            Assert.True(chest.isEmpty);
        }

        [Fact]
        public void TheCrownLostIsPickedUpAgain()
        {
            StartPlaying();
            ruler.LoseCrown(new Vector2(2f, 4f));
            Assert.False(ruler.hasCrown);
            var crown = kingdom.droppedCrown;
            Host.Run(0.3f);
            Assert.True(Time.timeScale < 1f);
            Assert.False(crown.GetComponent<Droppable>().CanBePickedUp(ruler.gameObject));
            RunUntil(() => Time.timeScale == 1f, 10f, "the crown hovering");
            Assert.False(ruler.hasCrown);

            RideTo(crown.transform.position.x);
            RunUntil(() => ruler.hasCrown, 3f, "the crown back on the ruler's head");
            Assert.Null(kingdom.droppedCrown);
            Host.Run(1f);
            Assert.True(crown == null);
        }

        // A crown that lands while time is still slowing down brings back normal speed all the same.
        [Fact]
        public void ACrownLandingBeforeTheSlowDownEndsBringsBackNormalSpeed()
        {
            StartPlaying();
            ruler.LoseCrown(Vector2.zero);
            var crown = kingdom.droppedCrown;
            crown.transitionDuration = 3f;
            RunUntil(() => crown.GetComponent<Collider2D>().enabled, 3f, "the crown landed");
            Host.Run(3f);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void CitizensCarryingCoinsPayTaxes()
        {
            StartPlaying();
            var wallet = Spawn<Wallet>(Controllers.holder.peasantPrefab, x + 3f);
            wallet.coins = 5;
            int coins = purse.coins;
            Set("Horizontal", 1f);
            RunUntil(() => wallet.coins == 1, 10f, "the taxes paid");
            Set("Horizontal", 0f);
            RunUntil(() => purse.coins >= coins + 4, 5f, "the taxes in the ruler's purse");
        }
    }
}
