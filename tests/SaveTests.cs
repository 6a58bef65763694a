using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

namespace Tests
{
    public class SaveTests : WorldTest
    {
        readonly ITestOutputHelper _out;
        public SaveTests(ITestOutputHelper o) { _out = o; }
        static Wallet purse => ruler.GetComponent<Wallet>();
        static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();

        static void RideTo(float x)
        {
            float dir = Mathf.Sign(x - ruler.transform.position.x);
            Set("Horizontal", dir);
            Host.RunUntil(() => (ruler.transform.position.x - x) * dir >= 0f, 60f);
            Set("Horizontal", 0f);
            Host.Run(0.6f);
        }

        void Buy(float x, int coins, Func<bool> bought, string what)
        {
            RideTo(x);
            purse.coins = coins;
            Set("Pay", 1f);
            RunUntil(bought, 10f, what);
            Set("Pay", 0f);
            Host.Step();
        }

        static T Spawn<T>(Character prefab, float x) where T : Component
        {
            var c = Object.Instantiate(prefab);
            c.transform.parent = Controllers.kingdom.gameLayer;
            c.transform.position = new Vector3(x, 1f, 0f);
            return c.GetComponent<T>();
        }

        static string Dump(object o)
        {
            if (o == null) return "null";
            if (o is string || o.GetType().IsPrimitive || o.GetType().IsEnum) return o.ToString();
            if (o is System.Collections.IEnumerable e) return "[" + string.Join(",", e.Cast<object>().Select(Dump)) + "]";
            return o.GetType().Name + "{" + string.Join(",", o.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Select(f => f.Name + "=" + Dump(f.GetValue(o)))) + "}";
        }

        static List<string> Snapshot()
        {
            var list = new List<string>();
            foreach (var pair in Object.FindObjectOfType<Level>().contentLayers)
                foreach (Transform t in pair.Value.transform)
                {
                    var p = t.GetComponent<Persistent>();
                    if (p == null) continue;
                    var s = pair.Key + " " + t.name + " @" + t.localPosition.x.ToString("0.0") + " s" + t.localScale.x;
                    if (p.serializeComponents)
                        foreach (var c in t.GetComponents<IPersistent>())
                            s += " " + c.GetType().Name + ":" + Dump(c.RetrieveData());
                    list.Add(s);
                }
            list.Sort();
            return list;
        }

        void Restart()
        {
            Host.Reset();
            ReInput.Reset();
            Program.Launch();
            RunUntil(() => Controllers.game != null && Controllers.kingdom != null && Controllers.kingdom.player != null && Controllers.game.gameState == Game.GameState.Game, 60f, "the continued game");
        }

        static string State()
        {
            var k = Controllers.kingdom;
            var parts = new List<string>();
            parts.Add("castle " + All<Castle>().Select(c => c.level).FirstOrDefault());
            parts.Add("archers in slots " + All<Archer>().Count(a => a.inGuardSlot) + "/" + All<Archer>().Length);
            parts.Add("knight archers " + string.Join(",", All<Knight>().Select(n => n.numberOfArchers)));
            parts.Add("catapults " + string.Join(",", All<WorkableCatapult>().Select(c => c.side + ":" + c.transform.position.x.ToString("0.0"))));
            parts.Add("walls " + string.Join(",", All<Wall>().OrderBy(w => w.transform.position.x).Select(w => w.level + ":" + w.hitPoints + "@" + w.transform.position.x.ToString("0"))));
            parts.Add("towers " + string.Join(",", All<Tower>().OrderBy(w => w.transform.position.x).Select(w => w.level + "@" + w.transform.position.x.ToString("0"))));
            parts.Add("buildings " + string.Join(",", All<WorkableBuilding>().Select(b => b.name + ":" + b.isBuilding + ":" + b.gameObject.activeSelf)));
            parts.Add("scaffoldings " + All<Scaffolding>().Length);
            parts.Add("farmlands " + string.Join(",", All<Farmland>().OrderBy(f => f.transform.position.x).Select(f => f.stage + (f.farmhouse == null ? "-" : "+"))));
            parts.Add("shields " + string.Join(",", All<ShieldIndicator>().Select(i => i.status)));
            parts.Add("chest " + string.Join(",", All<Chest>().Select(c => c.name)));
            parts.Add("coat " + k.coatOfArms.primaryColor + " " + k.coatOfArms.patternIndex + " " + k.coatOfArms.emblemIndex);
            parts.Add("safe " + k.isSafe + " day " + k.isDaytime + " borders " + k.leftBorder + " " + k.rightBorder);
            parts.Add("stone " + Controllers.techUpgrades.stoneBuilding + " counters " + string.Join(",", Controllers.achievementController.counters));
            parts.Add("portals " + string.Join(",", All<EnemySpawner>().Select(e => e.outerSpawner + "@" + e.transform.position.x.ToString("0"))));
            parts.Add("pops " + All<PopulationController>().Length + " shrubs " + All<BirdsShrub>().Length);
            parts.Add("fsm " + Controllers.director.GetComponent<NodeCanvas.StateMachines.FSMOwner>().currentStateName);
            return string.Join("\n", parts);
        }

        [Fact]
        public void Diag()
        {
            StartPlaying();
            Controllers.tutorialController.CompleteTutorial();
            Buy(Blocks.CampfireX, Prefabs.Campfire.price, () => All<Castle>().Length > 0, "the campfire lit");
            while (All<Castle>()[0].level < CastleLevel.Castle6)
            {
                var stage = All<Castle>()[0];
                Host.Run(0.5f);
                Buy(Blocks.CampfireX, stage.GetComponent<PayableUpgrade>().price, () => stage == null && All<Castle>().Length > 0, "the next castle stage");
            }
            _out.WriteLine("AFTER CASTLE\n" + State());
            Spawn<Worker>(Controllers.holder.workerPrefab, -2f);
            Spawn<Worker>(Controllers.holder.workerPrefab, 2f);
            Spawn<Knight>(Controllers.holder.knightPrefab, 0f);
            Spawn<Archer>(Controllers.holder.archerPrefab, 1f);
            Spawn<Archer>(Controllers.holder.archerPrefab, 1f);
            Spawn<Archer>(Controllers.holder.archerPrefab, 1f);
            Spawn<Farmer>(Controllers.holder.farmerPrefab, All<Farmhouse>()[0].transform.position.x);
            var workshop = All<PayableWorkshop>().Single();

            var stand = All<Castle>()[0].leftShop;
            RunUntil(stand.CanPay, 20f, "the shield stand open");
            Buy(stand.transform.position.x, stand.price, () => All<DroppableShield>().Length > 0, "a shield");
            _out.WriteLine("AFTER SHIELD\n" + State());
            Host.Run(40f);
            _out.WriteLine("STATE " + Controllers.game.gameState + " crown " + ruler.hasCrown + " time " + Controllers.director.currentTime + " day " + Controllers.director.currentDay);
            All<Wall>()[0].ReceiveHit(5);
            var foundation = All<PayableUpgrade>().Where(p => p.CompareTag("WallFoundation")).OrderBy(p => Mathf.Abs(p.transform.position.x - ruler.transform.position.x)).First();
            _out.WriteLine("foundation at " + foundation.transform.position.x);
            RideTo(foundation.transform.position.x);
            _out.WriteLine("STATE2 " + Controllers.game.gameState + " crown " + ruler.hasCrown + " time " + Controllers.director.currentTime + " day " + Controllers.director.currentDay);
            foreach (var l in log.Where(l => !l.StartsWith("Exception") && !l.StartsWith("   ") && !l.Contains("TaskManager")).TakeLast(40)) _out.WriteLine("LOG " + l);
            Buy(foundation.transform.position.x, foundation.price, () => foundation == null, "the foundation");
            Host.Run(2f);
            _out.WriteLine("day " + Controllers.director.currentDay + " " + Controllers.director.currentTime);
            Controllers.persistentController.Save();
            var before = Snapshot();
            var state = State();
            var look = (ruler.model, ruler.GetComponent<SpriteFX>().recolorB);
            int coins = purse.coins;
            var day = (Controllers.director.currentDay, Controllers.director.currentTime);
            var events = Controllers.director.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToList();
            foreach (var l in exceptions.Distinct().Take(6)) _out.WriteLine(string.Join("\n", l.Split("\n").Take(6)));
            log.Clear();
            Restart();
            Host.Run(0.1f);
            var after = Snapshot();
            _out.WriteLine("ONLY BEFORE:\n" + string.Join("\n", before.Except(after)));
            _out.WriteLine("ONLY AFTER:\n" + string.Join("\n", after.Except(before)));
            _out.WriteLine($"look {look} -> {(ruler.model, ruler.GetComponent<SpriteFX>().recolorB)}; coins {coins} -> {purse.coins}; day {day} -> {(Controllers.director.currentDay, Controllers.director.currentTime)}");
            var events2 = Controllers.director.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToList();
            _out.WriteLine("events " + string.Join(";", events) + "\n -> " + string.Join(";", events2));
            Host.Run(10f);
            _out.WriteLine("STATE BEFORE\n" + state + "\nSTATE AFTER\n" + State());
            foreach (var l in exceptions.Distinct().Take(6)) _out.WriteLine(string.Join("\n", l.Split("\n").Take(6)));
        }
    }
}
