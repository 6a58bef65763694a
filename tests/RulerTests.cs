using System;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // Issue 8: the ruler rides, carries and drops coins, pays, and buys what coins buy.
    public class RulerTests : WorldTest
    {
        static Wallet purse => ruler.GetComponent<Wallet>();
        static float x => ruler.transform.position.x;
        static float speed => Mathf.Abs(ruler.GetComponent<Rigidbody2D>().velocity.x);
        static Kingdom kingdom => Controllers.kingdom;

        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
        static T Tagged<T>(string tag) where T : Component => GameObject.FindGameObjectWithTag(tag).GetComponent<T>();

        void Buy(Payable payable, Func<bool> bought, string what) => Buy(payable.transform.position.x, payable.price, bought, what);

        void UpgradeCastleTo(CastleLevel level)
        {
            var campfire = Tagged<PayableUpgrade>("Campfire");
            if (Find<Castle>() == null)
                Buy(campfire, () => campfire == null, "the campfire lit");
            while (Find<Castle>().level < level)
            {
                var stage = Find<Castle>();
                Host.Run(0.5f);
                Buy(stage.GetComponent<PayableUpgrade>(), () => stage == null && Find<Castle>() != null, "castle stage " + (stage.level + 1));
                Host.Step();
            }
        }

        // The tutorial keeps every payable but its current step's locked (the dev panel's button).
        static void EndTutorial() => Controllers.tutorialController.CompleteTutorial();

        // A citizen as Character.ReplaceBy makes one.
        static T Spawn<T>(Character prefab, float place) where T : Component
        {
            var citizen = Object.Instantiate(prefab);
            citizen.transform.SetParent(kingdom.gameLayer, false);
            citizen.transform.position = new Vector3(place, 1f, 0f);
            return citizen.GetComponent<T>();
        }

        [Fact]
        public void TheRulerWalksGallopsOnADoubleTapTiresAndRears()
        {
            StartPlaying();
            float start = x;
            Hold("Horizontal", 1f, 1f);
            Assert.InRange(x - start, 1f, 1.6f);
            Assert.Equal(1f, ruler.transform.localScale.x);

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
        public void TheRulerPicksUpCoinsAndATapOfPayDropsOne()
        {
            StartPlaying();
            var coins = kingdom.gameLayer.GetComponentsInChildren<Coin>();
            RideTo(coins.Min(c => c.transform.position.x) - 1f);
            RideTo(coins.Max(c => c.transform.position.x) + 1f);
            Assert.Equal(kingdom.startingCoins, purse.coins);
            Assert.All(coins, c => Assert.False(c.gameObject.activeSelf));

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
        public void AFullBagSpillsACoin()
        {
            StartPlaying();
            var bag = Find<CoinBag>();
            purse.coins = bag.capacity + 1;
            RunUntil(() => purse.coins == bag.capacity, 5f, "the coin past the bag's capacity fallen out");
            Assert.Single(All<Coin>(), c => c.droppedByPlayer);
            Host.Run(3f);
            Assert.Equal(bag.capacity, purse.coins);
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
            var castle = Find<Castle>();
            Assert.Equal(CastleLevel.Castle1, castle.level);
            Assert.Same(castle.gameObject, kingdom.castle);
            Assert.Equal(Blocks.CampfireX, castle.transform.position.x);
            // Lit, it opens the bow and hammer shops and puts a chest beside itself.
            Assert.Equal(Blocks.ShopBowX, Tagged<PayableShop>("ShopBow").transform.position.x);
            Assert.Equal(Blocks.ShopHammerX, Tagged<PayableShop>("ShopHammer").transform.position.x);
            Assert.NotNull(Find<Chest>());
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
            Assert.Null(Find<Castle>());
            Assert.DoesNotContain(All<Coin>(), c => c.droppedByPlayer && !c.pickedUp);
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
            Assert.Single(All<DroppableTool>(), t => t.CompareTag("Scythe"));
            UpgradeCastleTo(CastleLevel.Castle4);
            Assert.Equal(Blocks.WorkshopX, Find<PayableWorkshop>().transform.parent.position.x);
            // The fifth raises walls to stone and towers to their second level.
            UpgradeCastleTo(CastleLevel.Castle5);
            Assert.Equal(new[] { 3, 3 }, GameObject.FindGameObjectsWithTag("ScaffoldingWall").Select(s => s.GetComponent<Scaffolding>().building.GetComponent<Wall>().level));
            Assert.Equal(new[] { 2, 2 }, GameObject.FindGameObjectsWithTag("ScaffoldingTower").Select(s => s.GetComponent<Scaffolding>().building.GetComponent<Tower>().level));
            // The last one's keep rises by itself.
            UpgradeCastleTo(CastleLevel.Castle6);
            var keep = Find<Castle>().GetComponentInChildren<WorkableBuilding>(true);
            RunUntil(() => keep.gameObject.activeSelf, 10f, "the keep built");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ShopsSellTheToolsTheTutorialAsksForToPeasants()
        {
            StartPlaying();
            UpgradeCastleTo(CastleLevel.Castle1);
            var bows = Tagged<PayableShop>("ShopBow");
            Assert.False(bows.CanPay());
            // Two beggars given a coin become peasants; then the bow shop opens.
            for (int i = 0; i < 2; i++)
            {
                var beggar = All<Beggar>().OrderBy(b => Mathf.Abs(b.transform.position.x - x)).First();
                int peasants = All<Peasant>().Length;
                RideTo(beggar.transform.position.x);
                purse.coins = 1;
                Press("Pay");
                Hold("Horizontal", -Mathf.Sign(x), 1f);
                RunUntil(() => All<Peasant>().Length > peasants, 15f, "a beggar recruited");
            }
            foreach (var tag in new[] { "Bow", "Hammer" })
            {
                var shop = Tagged<PayableShop>("Shop" + tag);
                Buy(shop, () => shop.GetItemCount() == 1, "a " + tag);
                var tool = All<DroppableTool>().Single(t => t.CompareTag(tag));
                Assert.Same(shop.gameObject, tool.dropper);
                Assert.True(tool.GetComponent<Rigidbody2D>().isKinematic);
                RunUntil(() => tool == null, 30f, "a peasant taking the " + tag);
            }
            Assert.Single(All<Archer>());
            Assert.Single(All<Worker>());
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
        public void ATreeAtTheForestEdgeIsMarkedForFelling()
        {
            StartPlaying();
            EndTutorial();
            var tree = All<PayableTree>().Where(t => t.transform.position.x < 0f).OrderBy(t => -t.transform.position.x).First();
            Assert.True(tree.GetComponent<ForestItem>().DistanceFromForestEdge() < 4f);
            var work = tree.GetComponent<WorkableTree>();
            Buy(tree, () => work.IsMarked(), "the tree marked");
            Assert.True(work.chopMark.gameObject.activeSelf);
            Assert.True(work.WorkAvailable());
            Assert.False(tree.CanPay());
        }

        [Fact]
        public void TheLastCastleStageSellsKnightsShields()
        {
            StartPlaying();
            UpgradeCastleTo(CastleLevel.Castle6);
            EndTutorial();
            var stand = Find<Castle>().leftShop;
            RunUntil(stand.CanPay, 10f, "the shield stand open");
            Buy(stand, () => Find<DroppableShield>() != null, "a shield");
            var shield = Find<DroppableShield>();
            Assert.Equal(ShieldIndicator.Status.Available, shield.shieldIndicator.status);
            Assert.Equal(Kingdom.Side.Left, shield.shieldIndicator.side);
            Assert.Equal(shield.shieldIndicator.shieldPosition.position.x, shield.transform.position.x);
            Assert.Equal(1, stand.shields.Count(s => s.CanBuy()));
        }

        [Fact]
        public void TheWorkshopRollsOutACatapult()
        {
            StartPlaying();
            UpgradeCastleTo(CastleLevel.Castle4);
            EndTutorial();
            var workshop = Tagged<PayableWorkshop>("LeftWorkshop");
            Buy(workshop, () => Find<WorkableCatapult>() != null, "a catapult");
            var catapult = Find<WorkableCatapult>();
            Assert.Equal(Kingdom.Side.Left, catapult.side);
            Assert.Equal(Blocks.WorkshopX - 1.2f, catapult.transform.position.x, 1);
            Assert.True(catapult.WorkAvailable());
            Assert.False(workshop.CanPay());
        }

        [Fact]
        public void TheBannerStandStoresTheCoatOfArms()
        {
            StartPlaying();
            EndTutorial();
            var stand = Find<PayableBanner>();
            Buy(stand, () => kingdom.coatOfArms.stored, "the banner stored");
            var stored = new CoatOfArms();
            stored.Load();
            Assert.True(stored.stored);
            Assert.Equal(kingdom.coatOfArms.primaryColor, stored.primaryColor);
            Assert.False(stand.CanPay());
        }

        [Fact]
        public void TheBorderBannerSendsKnightsWithArchersToChargeThePortal()
        {
            StartPlaying();
            EndTutorial();
            var foundation = All<PayableUpgrade>().Where(p => p.CompareTag("WallFoundation") && p.transform.position.x < -kingdom.borderPrefab.minCampfireDistance)
                .OrderBy(p => -p.transform.position.x).First();
            float wallX = foundation.transform.position.x;
            Spawn<Worker>(Controllers.holder.workerPrefab, wallX + 1f);
            Buy(foundation, () => foundation == null, "the far wall");
            RunUntil(() => kingdom.leftBorderBanner != null, 60f, "the far wall built and its banner raised");
            var banner = kingdom.leftBorderBanner;
            Assert.Equal(wallX - banner.distanceFromWall, banner.transform.position.x);
            Assert.False(banner.CanPay());

            var knight = Spawn<Knight>(Controllers.holder.knightPrefab, banner.transform.position.x);
            Spawn<Archer>(Controllers.holder.archerPrefab, banner.transform.position.x);
            Buy(banner, () => knight.inKamikazeMode, "the knights charging");
            Assert.Equal(1, knight.numberOfArchers);
            Assert.NotNull(kingdom.ClosestSpawnerOnSameSideOfCampfire(knight.transform));
        }

        [Fact]
        public void TheShrineCrumblesAndShowsItsController()
        {
            StartPlaying();
            EndTutorial();
            var shrine = Find<PayableXbox>();
            Buy(shrine, () => shrine.controller.activeSelf, "the shrine's controller shown");
            Assert.All(shrine.GetComponentsInChildren<Debris>(), d => Assert.False(d.GetComponent<Rigidbody2D>().isKinematic));
            Assert.False(shrine.CanPay());
        }

        [Fact]
        public void TheCastleChestGivesItsCoinsOnceADay()
        {
            StartPlaying();
            UpgradeCastleTo(CastleLevel.Castle2);
            var chest = Find<Chest>();
            Assert.True(chest.isEmpty);
            RideTo(Blocks.CampfireX - 3f);
            // Each morning after the first, the kingdom's curve fills it for the castle's level.
            RunUntil(() => !chest.isEmpty, 200f, "the chest filled in the morning");
            Assert.Equal(1, Controllers.director.currentDay);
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
