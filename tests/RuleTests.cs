using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Tests
{
    // Issues 2, 4 and 5: the rules the jobs rest on, through the game code that uses them.
    public class RuleTests : WorldTest
    {
        // GameScene.BuildLevel's Level.levelWidth.
        const int LevelWidth = 96;

        // Issue 2: LevelLayout over the program's own blocks, loaded as Level.Generate loads them.
        [Fact]
        public void TheLayoutPlacesEveryPoolsMinimumReachesTheWidthAndKeepsEachBlocksSide()
        {
            Scenes.Register();
            var loading = Application.LoadLevelAdditiveAsync(Level.BlocksSceneIndex);
            Host.Step();
            Assert.True(loading.isDone);
            var blocks = (Resources.FindObjectsOfTypeAll(typeof(LevelBlock)) as LevelBlock[]).ToList();
            var layout = new LevelLayout(blocks);
            var plains = Blocks.plains.levelBlock;
            Assert.Contains(blocks, b => b.side == LevelBlockSide.Distribute);

            // The program's width (its blocks' minimums may exceed it) and a width only more blocks reach.
            var sides = new Dictionary<LevelBlockSide, HashSet<int>>();
            for (int seed = 0; seed < 60; seed++)
            {
                Random.InitState(seed);
                int width = seed % 2 == 0 ? LevelWidth : LevelWidth * 6;
                plains.side = (LevelBlockSide)(seed / 2 % 3);
                Assert.True(layout.Generate(width));
                var placed = layout.layout;

                Assert.True(placed.Sum(p => p.block.GetWidth()) >= width);
                Assert.Equal(placed.OrderBy(p => p.position).Select(p => p.position), placed.Select(p => p.position));
                foreach (var block in blocks)
                {
                    var mine = placed.Where(p => p.block == block).ToList();
                    foreach (var pool in block.AllPools())
                    {
                        Assert.Equal(mine.Count, pool.currentCount);
                        Assert.InRange(mine.Count, pool.minCount, pool.maxCount);
                    }
                    int left = mine.Count(p => p.position < 0f), right = mine.Count(p => p.position > 0f);
                    if (block.side == LevelBlockSide.Left)
                        Assert.Equal(0, right);
                    else if (block.side == LevelBlockSide.Right)
                        Assert.Equal(0, left);
                    else if (block.side == LevelBlockSide.Distribute)
                        Assert.InRange(left - right, -1, 1);
                    Assert.All(mine, p => Assert.InRange(Mathf.Abs(p.position), block.minDistance, block.maxDistance));
                }
                if (!sides.ContainsKey(plains.side))
                    sides[plains.side] = new HashSet<int>();
                sides[plains.side].UnionWith(placed.Where(p => p.block == plains).Select(p => Math.Sign(p.position)));
            }
            Assert.Equal(new[] { -1 }, sides[LevelBlockSide.Left]);
            Assert.Equal(new[] { 1 }, sides[LevelBlockSide.Right]);
            Assert.Equal(new[] { -1, 1 }, sides[LevelBlockSide.Any].OrderBy(x => x));
        }

        // Level.Scatter: hills kept from overlapping hills are still scattered (a fresh one is not
        // in its own way).
        [Fact]
        public void ScatteredObjectsAvoidingTheirOwnKindAreStillPlaced()
        {
            StartNewGame();
            var level = One<Level>();
            var hills = level.GetLayer(ContentLayers.BackdropFarLayer).transform;
            foreach (var hill in hills.Cast<Transform>().ToList())
                Object.DestroyImmediate(hill.gameObject);
            var prefab = Prefabs.BackdropFar;
            prefab.tag = "Hill";
            prefab.avoidOverlapWith.Add("Hill");
            level.scatterableObjects = new List<ScatteredObject> { prefab };
            level.Scatter();
            Assert.NotEqual(0, hills.childCount);
        }

        // ObjectGroup: a group whose scene is loaded again is found by name, without a duplicate error.
        [Fact]
        public void AGroupLoadedAgainReplacesTheGoneOne()
        {
            StartNewGame();
            Object.Destroy(new GameObject("Group").AddComponent<ObjectGroup>().gameObject);
            Host.Step();
            var again = new GameObject("Group").AddComponent<ObjectGroup>();
            Assert.Same(again, ObjectGroup.Get("Group"));
        }

        // Issue 4, the blender: the Director's first lighting preset in full at load, the next one
        // fading in over its transition, the forest preset the AmbientController holds weighted on top.
        [Fact]
        public void TheBlenderWeighsTheDirectorsPresetsAndTheForestOnTop()
        {
            StartNewGame();
            var blended = Controllers.blender.state;
            var dawn = Resources.Load<BlenderState3>("Blender/Dawn");
            var day = Resources.Load<BlenderState3>("Blender/Day");
            var forest = Resources.Load<BlenderState3>("Blender/Forest");
            Assert.False(forest.waterColor.enabled || forest.stars.enabled);
            AssertColor(dawn.waterColor.value, blended.waterColor.value);
            Assert.Equal(dawn.stars.value, blended.stars.value, 3);

            // The clock runs once the ruler crosses the start line.
            Hold("Pay", 1f, Controllers.game.introSequence.skipButtonHoldDuration + 0.2f);
            StartClock();
            RunUntil(() => director.currentTime >= 7.75f, 60f, "07:45");
            var halfway = Color.Lerp(dawn.waterColor.value, day.waterColor.value, (director.currentTime - 7f) / 1.5f);
            AssertColor(halfway, blended.waterColor.value);
            Assert.NotEqual(dawn.waterColor.value.b, blended.waterColor.value.b, 2);
            RunUntil(() => director.currentTime >= 8.6f, 10f, "08:36");
            AssertColor(day.waterColor.value, blended.waterColor.value);
            Assert.Equal(day.stars.value, blended.stars.value, 3);

            // A forest region reports the camera halfway in: the forest tints the day by half; out again, none.
            Controllers.ambientController.SetRegionWeight(AmbientController.Region.Forest, 0.5f);
            Host.Step();
            Host.Step();
            AssertColor(Color.Lerp(day.ambientColor.value, forest.ambientColor.value, 0.5f), blended.ambientColor.value);
            Controllers.ambientController.SetRegionWeight(AmbientController.Region.Forest, 0f);
            Host.Step();
            Host.Step();
            AssertColor(day.ambientColor.value, blended.ambientColor.value);
            AssertColor(day.waterColor.value, blended.waterColor.value);
            Assert.Empty(exceptions);
        }

        // Issue 4, Require: a prefab missing a component its script requires fails in that script's
        // Awake, naming the component and the object.
        [Fact]
        public void AnIntroDeerWithoutItsAnimatorFailsInAwakeNamingIt()
        {
            Object.DestroyImmediate(Prefabs.Deer.GetComponent<Animator>());
            StartNewGame();
            var error = exceptions.FirstOrDefault(e => e.Contains("Deer.Awake"));
            Assert.NotNull(error);
            Assert.Contains("Required Animator on Deer", error);
            Assert.Contains("KingdomException.Throw", error);
        }

        // Issue 4, CoatOfArms: a banner stored at the banner stand (PayableBanner) comes back in the next
        // run's game (through the loading scene's DataCarrier and Kingdom); once cleared, the next run
        // gets a new one.
        [Fact]
        public void AStoredCoatOfArmsIsTheNextRunsBannerUntilCleared()
        {
            StartPlaying();
            Controllers.tutorialController.CompleteTutorial();
            var first = kingdom.coatOfArms;
            Assert.False(first.stored);
            var stand = One<PayableBanner>();
            Buy(stand, () => first.stored, "the banner stored");
            Assert.False(stand.CanPay());
            var banner = (first.primaryColor, first.secondaryColor, first.emblemColor, first.patternIndex, first.emblemIndex);

            NextRun(1);
            var second = kingdom.coatOfArms;
            Assert.True(second.stored);
            Assert.Equal(banner, (second.primaryColor, second.secondaryColor, second.emblemColor, second.patternIndex, second.emblemIndex));
            Assert.Equal(banner.primaryColor, ruler.GetComponent<SpriteFX>().recolorA);
            second.Clear();

            NextRun(2);
            var third = kingdom.coatOfArms;
            Assert.False(third.stored);
            Assert.NotEqual(banner.primaryColor, third.primaryColor);
            Assert.Empty(exceptions);
        }

        // The program quits and starts again with the same data folder, rolling other dice.
        void NextRun(int run)
        {
            Random.InitState(Seed + run);
            StartAgain();
            Host.Step();
        }

        // Issue 4, land: the trees that overlap make one forest, the Kingdom's forest edges are the
        // nearest forests' sides, and felled trees shrink a forest or, all gone, remove it.
        [Fact]
        public void OverlappingTreesMakeOneForestAndFelledTreesMoveTheForestEdges()
        {
            StartNewGame();
            var trees = One<Level>().GetComponentsInChildren<ForestItem>().Where(t => t.enabled).ToList();
            var forests = All<Forest>().OrderBy(f => f.GetRegion().x).ToList();
            Assert.True(forests.Count >= 2);
            List<ForestItem> TreesOf(Forest f) => trees.Where(t => t != null && f.GetRegion().xMin <= t.rect.center.x && t.rect.center.x <= f.GetRegion().xMax).ToList();

            foreach (var f in forests)
            {
                var mine = TreesOf(f).OrderBy(t => t.rect.x).ToList();
                Assert.Equal(mine.Min(t => t.rect.xMin), f.GetRegion().xMin, 3);
                Assert.Equal(mine.Max(t => t.rect.xMax), f.GetRegion().xMax, 3);
                for (int i = 1; i < mine.Count; i++)
                    Assert.True(mine[i].rect.xMin <= mine[i - 1].rect.xMax, "a gap inside one forest");
            }
            Assert.Equal(trees.Count, forests.Sum(f => TreesOf(f).Count));
            for (int i = 1; i < forests.Count; i++)
                Assert.True(forests[i].GetRegion().xMin > forests[i - 1].GetRegion().xMax, "overlapping trees in two forests");

            var left = forests.Last(f => f.GetRegion().xMax < kingdom.campfirePosition);
            var right = forests.First(f => f.GetRegion().xMin > kingdom.campfirePosition);
            Assert.Equal(left.GetRegion().xMax, kingdom.leftForest);
            Assert.Equal(right.GetRegion().xMin, kingdom.rightForest);

            // The trees at the edge of the left forest are felled.
            float edge = kingdom.leftForest;
            var edgeTrees = TreesOf(left).Where(t => t.rect.center.x > edge - 2f).ToList();
            var rest = TreesOf(left).Except(edgeTrees).ToList();
            foreach (var tree in edgeTrees)
                Object.Destroy(tree.gameObject);
            Host.Step();
            Assert.Equal(rest.Max(t => t.rect.xMax), kingdom.leftForest, 3);
            Assert.True(kingdom.leftForest < edge);

            // The whole right forest is felled: the edge moves to the next forest beyond, or the fallback.
            var beyond = forests.FirstOrDefault(f => f.GetRegion().xMin > right.GetRegion().xMax);
            foreach (var tree in TreesOf(right))
                Object.Destroy(tree.gameObject);
            Host.Step();
            Assert.True(right == null);
            Assert.Equal(beyond != null ? beyond.GetRegion().xMin : 5000f, kingdom.rightForest);
            Assert.Empty(exceptions);
        }

        // Issue 5, Coin and Wallet: every coin the ruler rides over flies into his wallet and is counted
        // there once, up to the wallet's maximum; beyond it coins are still taken in but not counted.
        [Fact]
        public void CoinsFlyingIntoTheRulersWalletAreCountedUpToItsMaximum()
        {
            StartNewGame();
            var coins = kingdom.gameLayer.GetComponentsInChildren<Coin>();
            Assert.Equal(kingdom.startingCoins, coins.Length);
            Assert.Equal(0, purse.coins);
            Hold("Pay", 1f, Controllers.game.introSequence.skipButtonHoldDuration + 0.2f);
            purse.maxCoins = coins.Length - 2;
            int Taken() => coins.Count(c => !c.gameObject.activeInHierarchy || c.pickedUp);

            void RideUntil(float direction, Func<bool> there)
            {
                Set("Horizontal", direction);
                Assert.True(Host.RunUntil(() =>
                {
                    Assert.Equal(Math.Min(Taken(), purse.maxCoins), purse.coins);
                    return there();
                }, 30f));
                Set("Horizontal", 0f);
            }
            float right = coins.Max(c => c.transform.position.x) + 1f, left = coins.Min(c => c.transform.position.x) - 1f;
            RideUntil(1f, () => ruler.transform.position.x > right);
            RideUntil(-1f, () => ruler.transform.position.x < left);
            Host.Run(0.5f);

            Assert.Equal(coins.Length, Taken());
            Assert.Equal(purse.maxCoins, purse.coins);
            Assert.All(coins, c => Assert.False(c.gameObject.activeInHierarchy));
            Assert.Empty(exceptions);
        }

        // Issue 5, TaskMoveInDirection: an intro deer startled by the ruler runs for its run time, then
        // the task ends.
        [Fact]
        public void AFleeingDeerRunsAwayForItsRunTimeThenStops()
        {
            StartNewGame();
            var deer = All<Deer>().OrderBy(d => Mathf.Abs(d.transform.position.x - GameScene.IntroTargetX)).First();
            var tasks = deer.GetComponent<TaskManager>();
            Host.Run(Controllers.game.introSequence.unresponsivePeriod + 2.1f);
            Hold("Horizontal", 1f, 0.1f);
            RunUntil(() => deer.isRunningAway, 1f, "the deer to flee");

            float start = Time.time, x = deer.transform.position.x;
            var flight = Assert.IsType<TaskMoveInDirection>(tasks.task);
            RunUntil(() => !deer.isRunningAway, 10f, "the flight to end");
            float ran = Time.time - start;
            Assert.InRange(ran, deer.runTime.min, deer.runTime.max + 0.2f);
            Assert.NotSame(flight, tasks.task);
            // The way the deer chose, at a run, all that time.
            Assert.True((deer.transform.position.x - x) * flight.direction > tasks.runSpeed * ran * 0.8f);
            Assert.Empty(exceptions);
        }
    }
}
