using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using NodeCanvas.StateMachines;
using Rewired;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test gets a reset engine, input and achievements service, its own data folder (PlayerPrefs,
    // saves) and a fixed random seed; the game's log is kept in `log`.
    public abstract class WorldTest : IDisposable
    {
        protected const int Seed = 20240611;

        protected readonly List<string> log = new List<string>();
        readonly string _dataPath;

        protected WorldTest()
        {
            Host.Reset();
            ReInput.Reset();
            Steam.SteamUserStats.Reset();
            _dataPath = Path.Combine(Path.GetTempPath(), "kingdom-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dataPath);
            Host.persistentDataPath = _dataPath;
            Host.quietLog = true;
            Host.OnLog += log.Add;
            Random.InitState(Seed);
        }

        public virtual void Dispose()
        {
            Host.OnLog -= log.Add;
            Host.Reset();
            ReInput.Reset();
            Directory.Delete(_dataPath, true);
        }

        protected static Rewired.Player input => ReInput.players.GetPlayer(0);
        protected static Kingdom kingdom => Controllers.kingdom;
        protected static Director director => Controllers.director;
        protected static Player ruler => kingdom.player;
        protected static Wallet purse => ruler.GetComponent<Wallet>();
        protected static string SaveFile => Path.Combine(Application.persistentDataPath, "storage.dat");

        // Hours since day 0.
        protected static float Now => director.currentDay * 24 + director.currentTime;

        protected static void SkipTo(float date) => director.AdvanceTime(date - Now);

        protected IEnumerable<string> exceptions => log.Where(line => line.StartsWith("Exception:"));

        // Starts the program as Main does (scenes registered, splash loaded) and runs until the new
        // game's intro plays.
        protected void StartNewGame()
        {
            Program.Launch();
            RunUntil(Program.InIntro, 60f, "a new game's intro");
        }

        // Starts a new game and skips its intro by holding the action.
        protected void StartPlaying()
        {
            StartNewGame();
            Hold("Pay", 1f, Controllers.game.introSequence.skipButtonHoldDuration + 0.2f);
            RunUntil(() => ruler.controlsEnabled, 2f, "the ruler's controls");
        }

        // Rides right over the start line, which starts the clock.
        protected void StartClock()
        {
            Set("Horizontal", 1f);
            RunUntil(() => director.playing && ruler.transform.position.x > Blocks.StartTriggerX + 0.5f, 10f, "the clock");
            Set("Horizontal", 0f);
        }

        // A new game whose clock runs.
        protected void StartDay()
        {
            StartPlaying();
            StartClock();
        }

        // The program quit and started again over the same data folder, up to the ruler in his realm
        // (a continued game) or a new game's intro.
        protected void StartAgain()
        {
            Host.Reset();
            ReInput.Reset();
            Program.Launch();
            RunUntil(() => kingdom != null && kingdom.player != null && Controllers.game.gameState == Game.GameState.Game
                || Program.InIntro(), 60f, "the game after starting again");
        }

        // Fails with the game's first errors when the condition is not met in time.
        protected void RunUntil(Func<bool> condition, float seconds, string what) =>
            Assert.True(Host.RunUntil(condition, seconds), "timed out waiting for " + what + "\n" + string.Join("\n", exceptions.Take(3)));

        protected static void Set(string action, float value)
        {
            if (action == "Horizontal" || action == "Vertical")
                input.SetAxis(action, value);
            else
                input.SetButton(action, value != 0f);
        }

        // Holds an action for some seconds of game time, then releases it.
        protected static void Hold(string action, float value, float seconds)
        {
            Set(action, value);
            Host.Run(seconds);
            Set(action, 0f);
            Host.Step();
        }

        // Down for one frame, then up.
        protected static void Press(string action)
        {
            Set(action, 1f);
            Host.Step();
            Set(action, 0f);
            Host.Step();
        }

        // The pause menu, opened with the Start action.
        protected static void OpenMenu()
        {
            Press("Start");
            Assert.True(Controllers.game.menu.activeSelf);
        }

        protected static void Key(KeyCode key)
        {
            Host.SetKey(key, true);
            Host.Step();
            Host.SetKey(key, false);
            Host.Step();
        }

        // Three quick presses of Tab unlock the developer panel.
        protected static void ShowDevPanel()
        {
            for (int i = 0; i < 3; i++)
                Key(KeyCode.Tab);
        }

        // A menu or developer panel entry, as the example's `click` command reaches it.
        protected static void Click(string name, string value = null) => Assert.True(Program.Click(name, value), "click " + name);

        protected static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();

        protected static T One<T>() where T : Object => Object.FindObjectOfType<T>();

        protected static T Named<T>(string name) where T : Component => All<T>().Single(c => c.name == name);

        protected static string State(Component c) => c.GetComponent<FSMOwner>().currentStateName;

        // A copy in the game layer, as Character.ReplaceBy makes a citizen or a portal an enemy.
        protected static T Spawn<T>(Component prefab, float x) where T : Component
        {
            var copy = Object.Instantiate(prefab);
            copy.transform.SetParent(kingdom.gameLayer, false);
            copy.transform.position = new Vector3(x, 1f, 0f);
            return copy.GetComponent<T>();
        }

        // Coins lying about are loot the trolls would take home before anything else.
        protected static void NoLooseCoins()
        {
            foreach (var coin in All<Coin>())
                Object.Destroy(coin.gameObject);
            Host.Step();
        }

        protected static void AssertColor(Color expected, Color actual) =>
            Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) < 0.02f
                && Mathf.Abs(expected.a - actual.a) < 0.02f, "expected " + expected + ", got " + actual);

        // Rides (walking) until the ruler reaches the place (which may move), then lets him stop.
        protected void RideTo(Func<float> place)
        {
            float dir = Mathf.Sign(place() - ruler.transform.position.x);
            Set("Horizontal", dir);
            RunUntil(() => (ruler.transform.position.x - place()) * dir >= 0f, 60f, "the ruler at the place");
            Set("Horizontal", 0f);
            Host.Run(0.6f);
        }

        protected void RideTo(float x) => RideTo(() => x);

        // Rides there with the price in the purse and holds the action until it is bought.
        protected void Buy(Func<float> x, int price, Func<bool> bought, string what)
        {
            RideTo(x);
            purse.coins = price;
            Set("Pay", 1f);
            RunUntil(bought, 10f, what);
            Set("Pay", 0f);
            Host.Step();
        }

        protected void Buy(float x, int price, Func<bool> bought, string what) => Buy(() => x, price, bought, what);

        protected void Buy(Payable payable, Func<bool> bought, string what) => Buy(payable.transform.position.x, payable.price, bought, what);

        // Lights the campfire if need be and buys the castle's stages up to that one.
        protected void UpgradeCastleTo(CastleLevel level)
        {
            if (One<Castle>() == null)
                Buy(Blocks.CampfireX, Prefabs.Campfire.price, () => One<Castle>() != null, "the campfire lit");
            while (One<Castle>().level < level)
            {
                var stage = One<Castle>();
                Host.Run(0.5f);
                Buy(stage.GetComponent<PayableUpgrade>(), () => stage == null && One<Castle>() != null, "castle stage " + (stage.level + 1));
                Host.Step();
            }
        }
    }
}
