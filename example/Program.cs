using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    // Launches the game as the engine would (scenes registered, `splash` loaded) and runs the world frame
    // by frame. Prints the game's log, the scenes as they load and a status line every in-game hour.
    // Commands from standard input, one a line, start once the new game's intro waits for the ruler:
    //   <Action> <value> [seconds]   Horizontal, Vertical (axes), Pay, Gallop, Start (buttons); held for that
    //                                much game time, then released (without seconds: set and kept)
    //   wait <seconds>               let the world run
    //   click <name> [value]         the menu's or the shown developer panel's entry of that name: a button
    //                                is pressed, a toggle flips (or takes the value, 0 = off), a slider or
    //                                text field takes the value; only what is shown and enabled
    //   cancel                       the menu's cancel (Escape or a pad's back button)
    //   key <KeyCode> [seconds]      a keyboard key (one frame without seconds)
    //   status                       print the status line now
    //   quit
    // Piped input runs as fast as it can and ends with the input; at a terminal the world keeps real time.
    public static class Program
    {
        static readonly string[] Actions = { "Horizontal", "Vertical", "Pay", "Gallop", "Start" };

        static bool _realTime;
        static Stopwatch _clock;
        static double _simulated;
        static string _scene;
        static int _lastDay = -1, _lastHour = -1;
        static string _menuState = "menu closed";
        static Selectable _pointerOn;   // the menu entry the pointer was last moved onto

        public static int Main(string[] args)
        {
            _realTime = !Console.IsInputRedirected;
            _clock = Stopwatch.StartNew();
            // The engine seeds its randomness from the clock; KINGDOM_SEED makes a run (the level's
            // layout first of all) repeatable.
            if (int.TryParse(Environment.GetEnvironmentVariable("KINGDOM_SEED"), out int seed))
                UnityEngine.Random.InitState(seed);
            Launch();

            Say(_realTime ? "Starting; commands apply once the ruler can ride (type 'quit' to end)." : "Starting.");
            double started = -1;
            while (!Host.quitRequested)
            {
                if (InIntro() && started < 0)
                    started = Time.time;
                // The intro ignores the ruler for its first seconds; commands wait for them to pass.
                if (Controllers.kingdom != null && Controllers.kingdom.player != null && Controllers.game.gameState == Game.GameState.Game
                    || started >= 0 && Time.time - started >= 2f + Controllers.game.introSequence.unresponsivePeriod)
                    break;
                if (!_realTime && Time.unscaledTime > 300f)
                {
                    Say("no game started within 300 s");
                    return 1;
                }
                Step();
            }
            Say("Ready.");

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            while (!Host.quitRequested)
            {
                if (lines.TryTake(out var line))
                {
                    if (!Execute(line))
                        break;
                }
                else if (lines.IsCompleted)
                    break;
                else if (_realTime)
                    Step();
                // Piped input waits for its next line (and runs it: a line taken is never dropped).
                else if (lines.TryTake(out line, 10) && !Execute(line))
                    break;
            }
            Say("Ended.");
            Status(true);
            return 0;
        }

        // What Main does before its loop, as the engine launches the game: scenes registered, splash loaded.
        public static void Launch()
        {
            Scenes.Register();
            Host.LoadScene(Scenes.Splash);
        }

        // A new game is playing its intro (the ruler's controls are off until it ends).
        public static bool InIntro() =>
            Controllers.game != null && Controllers.kingdom != null && Controllers.kingdom.player != null
            && Controllers.game.gameState == Game.GameState.Intro && !Controllers.kingdom.player.controlsEnabled;

        static void Say(string text) => Console.WriteLine("> " + text);

        static void Step()
        {
            Host.Step();
            if (Scenes.current != _scene)
            {
                _scene = Scenes.current;
                Say("scene " + _scene);
            }
            Status(false);
            string menuState = MenuState();
            if (menuState != _menuState)
                Say(_menuState = menuState);
            if (_realTime)
            {
                _simulated += Host.frameTime;
                int ahead = (int)((_simulated - _clock.Elapsed.TotalSeconds) * 1000);
                if (ahead > 0)
                    Thread.Sleep(ahead);
            }
        }

        static void Run(float seconds)
        {
            double end = Time.unscaledTime + seconds - 1e-6;
            while (Time.unscaledTime < end && !Host.quitRequested)
                Step();
        }

        // False to stop.
        static bool Execute(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return true;
            string command = words[0];
            float Number(int i, float fallback) =>
                words.Length > i && float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;

            string action = Array.Find(Actions, a => string.Equals(a, command, StringComparison.OrdinalIgnoreCase));
            if (action != null)
            {
                float value = Number(1, 1f);
                Set(action, value);
                if (words.Length > 2)
                {
                    Run(Number(2, 0f));
                    Set(action, 0f);
                }
                return true;
            }
            switch (command.ToLowerInvariant())
            {
                case "quit":
                    return false;
                case "wait":
                    Run(Number(1, 1f));
                    return true;
                case "status":
                    Status(true);
                    return true;
                case "click":
                    // The last word is a value when the whole line names nothing.
                    if (FindSelectable(string.Join(" ", words, 1, words.Length - 1)) == null && words.Length > 2)
                        Click(string.Join(" ", words, 1, words.Length - 2), words[words.Length - 1]);
                    else
                        Click(string.Join(" ", words, 1, words.Length - 1));
                    return true;
                case "cancel":
                    if (Controllers.game != null && Controllers.game.menu.activeInHierarchy)
                    {
                        Controllers.game.menu.GetComponent<Menu>().OnCancel();
                        Step();
                    }
                    else
                        Say("no menu open");
                    return true;
                case "key":
                    if (words.Length < 2 || !Enum.TryParse(words[1], true, out KeyCode key))
                    {
                        Say("no key '" + (words.Length > 1 ? words[1] : "") + "'");
                        return true;
                    }
                    Host.SetKey(key, true);
                    if (words.Length > 2)
                        Run(Number(2, 0f));
                    else
                        Step();
                    Host.SetKey(key, false);
                    return true;
                default:
                    Say("unknown command '" + command + "' (actions: " + string.Join(", ", Actions) + "; wait, click, key, status, quit)");
                    return true;
            }
        }

        static void Set(string action, float value)
        {
            var player = ReInput.players.GetPlayer(0);
            if (action == "Horizontal" || action == "Vertical")
                player.SetAxis(action, value);
            else
                player.SetButton(action, value != 0f);
        }

        // Clicks the entry as a pointer would, then runs a frame; false when it is missing, hidden or disabled.
        public static bool Click(string name, string value = null)
        {
            var target = FindSelectable(name);
            // The pointer moves onto another menu entry first, and the menu hears it enter (the scene's
            // pointer-enter trigger on each entry), which takes back a pending "Are you sure?".
            if (target != null && target != _pointerOn && target.GetComponent<MenuButton>() != null && target.gameObject.activeInHierarchy)
            {
                _pointerOn = target;
                Controllers.game.menu.GetComponent<Menu>().OnPointerEnter();
            }
            if (target == null || !Clickable(target))
            {
                Say(target == null ? "no button '" + name + "'" : "'" + name + "' is not shown or not enabled");
                return false;
            }
            float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number);
            switch (target)
            {
                case Button button:
                    button.onClick.Invoke();
                    break;
                case Toggle toggle:
                    toggle.isOn = value == null ? !toggle.isOn : number != 0f;
                    break;
                case Slider slider:
                    slider.value = number;
                    break;
                case InputField field:
                    field.text = value;
                    field.onEndEdit.Invoke(field.text);
                    break;
            }
            Step();
            return true;
        }

        // The menu's entries first (Clear is also a weather preset's name in the developer panel).
        static Selectable FindSelectable(string name)
        {
            var all = new List<Selectable>();
            if (Controllers.game != null)
                foreach (var root in new[] { Controllers.game.menu, Controllers.game.credits })
                    all.AddRange(root.GetComponentsInChildren<Selectable>(true));
            all.AddRange(Object.FindObjectsOfType<Selectable>());
            all = all.FindAll(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));
            return all.Find(Clickable) ?? (all.Count > 0 ? all[0] : null);
        }

        // Shown, enabled and not in a group that blocks it (the hidden developer panel), as uGUI decides.
        static bool Clickable(Selectable selectable)
        {
            if (!selectable.interactable || !selectable.gameObject.activeInHierarchy)
                return false;
            for (var t = selectable.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                    return false;
            }
            return true;
        }

        // What the menu or the credits show: entries by name with their labels (">" selected).
        static string MenuState()
        {
            var game = Controllers.game;
            if (game == null || !game.menu.activeSelf && !game.credits.activeSelf)
                return "menu closed";
            if (game.credits.activeSelf)
                return "credits: " + string.Join(" | ", Array.ConvertAll(game.credits.GetComponentsInChildren<Text>(), t => t.text));
            var entries = new List<string>();
            foreach (var entry in game.menu.GetComponentsInChildren<MenuButton>())
            {
                var selectable = entry.GetComponent<Selectable>();
                string text = (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == entry.gameObject ? ">" : "")
                    + entry.name + " '" + entry.GetComponentInChildren<Text>().text + "'";
                if (selectable is Slider slider)
                    text += " " + slider.value.ToString("0.##", CultureInfo.InvariantCulture);
                if (selectable is Toggle toggle)
                    text += toggle.isOn ? " on" : " off";
                entries.Add(selectable.interactable ? text : text + " (disabled)");
            }
            return "menu: " + string.Join(" | ", entries);
        }

        // Day, hour, the ruler's coins and place, citizens by kind, walls (with their hit points), the
        // woods' edges, the boulders lying about, enemies, stone building and the charged statues; once
        // per in-game hour.
        static void Status(bool now)
        {
            var director = Controllers.director;
            if (director == null || Controllers.kingdom == null || Controllers.kingdom.player == null)
                return;
            int day = director.currentDay, hour = (int)director.currentTime;
            if (!now && day == _lastDay && hour == _lastHour)
                return;
            _lastDay = day;
            _lastHour = hour;
            var player = Controllers.kingdom.player;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "[day {0} {1:00}:00] coins {2} | ruler x {3:0.0}{4} | beggars {5} peasants {6} archers {7} workers {8} farmers {9} knights {10} | walls {11} | woods to x {14:0} and {15:0} | boulders landed {16} | enemies {12}{13}",
                day + 1, hour, player.GetComponent<Wallet>().coins, player.transform.position.x,
                player.controlsEnabled ? "" : " (waiting)",
                Count<Beggar>(), Count<Peasant>(), Count<Archer>(), Count<Worker>(), Count<Farmer>(), Count<Knight>(),
                Walls(), Count<Enemy>(), Tech(), Controllers.kingdom.leftForest, Controllers.kingdom.rightForest,
                Array.FindAll(Object.FindObjectsOfType<Boulder>(), b => b.isStuck).Length));
        }

        // e.g. " | stone building | Archer statue" once the mason's shrine and that statue stand.
        static string Tech()
        {
            var tech = Controllers.techUpgrades;
            string text = tech.stoneBuilding ? " | stone building" : "";
            foreach (Statue.Deity deity in Enum.GetValues(typeof(Statue.Deity)))
                if (tech.GetCharged(deity))
                    text += " | " + deity + " statue";
            return text;
        }

        static int Count<T>() where T : Object => Object.FindObjectsOfType<T>().Length;

        // e.g. "2 (x -11: 7/10, x 11: 10/10)"
        static string Walls()
        {
            var walls = Object.FindObjectsOfType<Wall>();
            var each = new List<string>();
            foreach (var wall in walls)
                each.Add(string.Format(CultureInfo.InvariantCulture, "x {0:0}: {1}/{2}", wall.transform.position.x, wall.hitPoints, wall.maxHitPoints));
            each.Sort();
            return walls.Length == 0 ? "0" : walls.Length + " (" + string.Join(", ", each) + ")";
        }
    }
}
