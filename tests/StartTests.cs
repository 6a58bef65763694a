/*
 * Tests how the program launches a new game: the splash, loading and game scenes, the intro, the
 * ways the intro ends, and how crossing the start line starts the clock. Each test drives
 * simulated time through the WorldTest helpers. The WorldTest constructor resets the engine, input
 * and achievements, and seeds the random generator, so no test depends on another one having run
 * first.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Issue 6: the program starts a new game, its intro and the start line (the pause menu: MenuTests).
    public class StartTests : WorldTest
    {
        [Fact]
        public void TheProgramGoesFromTheSplashThroughLoadingToANewGame()
        {
            Program.Launch();
            Assert.Equal(Scenes.Splash, Scenes.current);
            RunUntil(() => Scenes.current == Scenes.Loading, 30f, "the loading scene");
            // The carrier is found while the loading scene runs and is checked again after the
            // game scene loads, so it must survive the scene change.
            var carrier = GameObject.FindGameObjectWithTag("DataCarrier");
            Assert.True(carrier != null);
            RunUntil(() => Scenes.current == Game.SceneName, 15f, "the game scene");
            RunUntil(Program.InIntro, 5f, "the intro");

            // The carrier came along and gave the kingdom its banner.
            Assert.True(carrier != null);
            // Assert.Same checks that both hold the same object, so a copied coat of arms would
            // fail.
            Assert.Same(carrier.GetComponent<DataCarrier>().coatOfArms, Controllers.kingdom.coatOfArms);

            // The sequence comparison also checks order, so adding, removing or reordering a
            // controller breaks this assertion.
            Assert.Equal(new[]
            {
                typeof(AchievementController), typeof(Kingdom), typeof(Director), typeof(PayableController),
                typeof(TutorialController), typeof(Game), typeof(TechUpgrades), typeof(AudioController), typeof(Blender),
                typeof(AmbientController), typeof(PersistentController), typeof(Language), typeof(SteamController),
            }, Controllers.controllers.Select(c => c.GetType()));
            Assert.True(Controllers.holder && Controllers.enemyController && Controllers.particleFX && Controllers.windController
                && Controllers.grassController && Controllers.screenManager);

            // The level is made of the blocks' clones: ruler and campfire in the game layer, ground as wide as the tiles.
            var level = One<Level>();
            var gameLayer = level.GetLayer(ContentLayers.GameLayer).transform;
            Assert.Same(gameLayer, kingdom.player.transform.parent);
            Assert.Same(gameLayer, kingdom.castle.transform.parent);
            Assert.True(GameObject.FindWithTag("LevelBlocks") == null);
            // The ground must cover every tile. For example, 10 tiles with a tile width of 4 give
            // 40, which must be at least levelWidth and exactly the collider's width.
            float width = level.GetComponentsInChildren<Tile>().Length * Blocks.TileWidth;
            Assert.True(width >= level.levelWidth);
            Assert.Equal(width, level.ground.GetComponent<BoxCollider2D>().size.x);
            Assert.Equal(Blocks.CampfireX, kingdom.campfirePosition);
            // The borders sit minKingdomExtents on either side of the campfire, so the starting
            // realm is centred on it.
            Assert.Equal(kingdom.campfirePosition - kingdom.minKingdomExtents, kingdom.leftBorder);
            Assert.Equal(kingdom.campfirePosition + kingdom.minKingdomExtents, kingdom.rightBorder);
            Assert.InRange(kingdom.leftForest, -width, kingdom.campfirePosition - 1f);
            Assert.InRange(kingdom.rightForest, kingdom.campfirePosition + 1f, width);
            Assert.True(kingdom.isSafe);

            // The starting coins fall onto the ground left of the campfire.
            var coins = gameLayer.GetComponentsInChildren<Coin>();
            Assert.Equal(kingdom.startingCoins, coins.Length);
            // These positions are checked before time runs, so this tests where the coins spawn,
            // not where they land.
            Assert.All(coins, c => Assert.InRange(c.transform.position.x, kingdom.leftForest + 2f, kingdom.campfirePosition - 4f));
            Host.Run(3f);
            // Coins that are no longer active are skipped. A height between 0 and 0.5 means the
            // rest have settled on the ground.
            Assert.All(coins.Where(c => c.gameObject.activeInHierarchy), c => Assert.InRange(c.transform.position.y, 0f, 0.5f));

            // The intro: clock stopped, two deer at the intro spot, the camera on them.
            Assert.Equal(Game.GameState.Intro, Controllers.game.gameState);
            Assert.False(director.playing);
            Assert.Equal(2, All<Deer>().Length);
            Assert.InRange(Camera.main.transform.position.x, GameScene.IntroTargetX - 0.5f, GameScene.IntroTargetX + 0.5f);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void MovingEndsTheIntroOnlyAfterItsUnresponsivePeriod()
        {
            StartNewGame();
            var intro = Controllers.game.introSequence;
            float start = Time.time;

            Hold("Horizontal", 1f, 1.5f);
            // This run tops up the time elapsed since start to 2 seconds plus unresponsivePeriod
            // plus 0.1. For example, with a period of 3 and about 1.5 seconds already spent
            // holding, it runs about 3.6 more seconds. The earlier hold must not have ended the
            // intro.
            Host.Run(2f + intro.unresponsivePeriod - (Time.time - start) + 0.1f);
            Assert.Equal(Game.GameState.Intro, Controllers.game.gameState);
            Assert.False(ruler.controlsEnabled);

            Hold("Horizontal", 1f, 0.1f);
            Assert.Equal(Game.GameState.Game, Controllers.game.gameState);
            // Controls come back only after the camera pan, so the wait is panDelay plus a 0.5
            // second margin.
            RunUntil(() => ruler.controlsEnabled, intro.panDelay + 0.5f, "the ruler's controls after the pan");
            float x = ruler.transform.position.x;
            Hold("Horizontal", 1f, 1f);
            Assert.True(ruler.transform.position.x > x + 0.5f);
        }

        [Fact]
        public void HoldingTheActionAbortsTheIntro()
        {
            StartNewGame();
            var intro = Controllers.game.introSequence;

            // Holding for half of skipButtonHoldDuration must leave the intro running.
            Hold("Pay", 1f, intro.skipButtonHoldDuration / 2f);
            Assert.Equal(Game.GameState.Intro, Controllers.game.gameState);

            Hold("Pay", 1f, intro.skipButtonHoldDuration + 0.2f);
            Assert.Equal(Game.GameState.Game, Controllers.game.gameState);
            Assert.True(ruler.controlsEnabled);
            // Skipping the intro puts the camera within 1 unit of the ruler.
            Assert.InRange(Camera.main.transform.position.x, ruler.transform.position.x - 1f, ruler.transform.position.x + 1f);
        }

        [Fact]
        public void CrossingTheStartLineStartsTheClock()
        {
            StartPlaying();
            float hour = director.currentTime;
            // Waiting one and a half in-game hours without crossing the line must leave
            // currentTime unchanged.
            Host.Run(director.secondsPerInGameHour * 1.5f);
            Assert.Equal(hour, director.currentTime);
            Assert.True(ruler.transform.position.x < Blocks.StartTriggerX);

            Set("Horizontal", 1f);
            RunUntil(() => ruler.transform.position.x > Blocks.StartTriggerX + 0.5f, 10f, "the ruler past the start line");
            Set("Horizontal", 0f);
            Assert.True(director.playing);
            // The trigger object is gone once it has fired.
            Assert.True(One<TriggerGameStart>() == null);
            Host.Run(director.secondsPerInGameHour * 1.2f);
            // Running 1.2 in-game hours must advance the clock by at least one hour.
            Assert.True(director.currentTime >= hour + 1f);
        }
    }
}
