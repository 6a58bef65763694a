using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Rewired;
using UnityEngine;
using Xunit;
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
        protected static Player ruler => Controllers.kingdom.player;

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

        protected static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

        protected void NoExceptions() => Assert.False(exceptions.Any(), string.Join("\n", exceptions.Take(2)));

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
            ruler.GetComponent<Wallet>().coins = price;
            Set("Pay", 1f);
            RunUntil(bought, 10f, what);
            Set("Pay", 0f);
            Host.Step();
        }

        protected void Buy(float x, int price, Func<bool> bought, string what) => Buy(() => x, price, bought, what);

        // Down for one frame, then up.
        protected static void Press(string action)
        {
            Set(action, 1f);
            Host.Step();
            Set(action, 0f);
            Host.Step();
        }
    }
}
