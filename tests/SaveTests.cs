using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Example;
using NodeCanvas.StateMachines;
using Rewired;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // Issue 11: the realm written to storage.dat (by itself once safe, or on demand) and continued
    // from it when the program is started again.
    public class SaveTests : WorldTest
    {
        static string SaveFile => Path.Combine(Application.persistentDataPath, "storage.dat");
        static Director director => Controllers.director;
        static Kingdom kingdom => Controllers.kingdom;
        static Wallet purse => ruler.GetComponent<Wallet>();
        static float Now => director.currentDay * 24 + director.currentTime;

        static object Field(object data, string name) => data.GetType().GetField(name).GetValue(data);

        static Storage ReadSave()
        {
            using var file = File.OpenRead(SaveFile);
            return (Storage)new BinaryFormatter().Deserialize(file);
        }

        // A new game whose ruler has crossed the start line, so the clock runs.
        void StartDay()
        {
            StartPlaying();
            Set("Horizontal", 1f);
            RunUntil(() => director.playing, 10f, "the clock");
            Set("Horizontal", 0f);
        }

        // Skips to just before that day's dawn and runs until the realm is safe in its morning.
        void Morning(int day)
        {
            director.AdvanceTime(day * 24 + kingdom.dayStart - 0.05f - Now);
            RunUntil(() => director.currentDay == day && kingdom.isDaytime && kingdom.isSafe, 10f, "the morning of day " + day);
        }

        // The program started again over the same data folder, up to the ruler in his realm.
        void StartAgain()
        {
            Host.Reset();
            ReInput.Reset();
            Program.Launch();
            RunUntil(() => Controllers.kingdom != null && Controllers.kingdom.player != null && Controllers.game.gameState == Game.GameState.Game
                || Program.InIntro(), 60f, "the game after starting again");
        }

        static void Key(KeyCode key)
        {
            Host.SetKey(key, true);
            Host.Step();
            Host.SetKey(key, false);
            Host.Step();
        }

        static void ClickInDevPanel(string entry)
        {
            for (int i = 0; i < 3; i++)
                Key(KeyCode.Tab);
            Assert.True(Program.Click(entry), "click " + entry);
        }

        static void Spawn(Character prefab, float x)
        {
            var citizen = Object.Instantiate(prefab);
            citizen.transform.SetParent(kingdom.gameLayer, false);
            citizen.transform.position = new Vector3(x, 1f, 0f);
        }


        // What persists in the level, each object with the state its components save, the timeline's
        // pending events and the controllers' saved state; aside: beggars, whom their camps spawn
        // again, and the ruler, whose look his Start applies.
        static string[] Realm() =>
            Object.FindObjectOfType<Level>().contentLayers
                .SelectMany(layer => layer.Value.transform.Cast<Transform>().Select(t => (layer.Key, t)))
                .Where(o => o.t.GetComponent<Persistent>() != null && o.t.GetComponent<Beggar>() == null && o.t.GetComponent<Player>() == null)
                .Select(o => o.Key + " " + o.t.name + " " + o.t.localPosition.x.ToString("0.00") + string.Concat(
                    o.t.GetComponents<IPersistent>().Select(c => " " + Describe(c.RetrieveData()))))
                .Concat(director.GetComponentsInChildren<TimelineEvent>().Select(e => e.name + " on day " + e.startDay))
                .Append(string.Join(" ", director.GetComponent<FSMOwner>().currentStateName, kingdom.isSafe, kingdom.isDaytime,
                    kingdom.coatOfArms.secondaryColor, kingdom.coatOfArms.patternIndex, kingdom.coatOfArms.emblemIndex,
                    Controllers.techUpgrades.stoneBuilding, string.Join(",", Controllers.achievementController.counters)))
                .OrderBy(s => s, StringComparer.Ordinal).ToArray();

        // The citizens by kind, walls, fields and portals.
        static int[] Census() => new[] { typeof(Peasant), typeof(Archer), typeof(Worker), typeof(Farmer), typeof(Knight), typeof(Wall), typeof(Farmland), typeof(EnemySpawner) }
            .Select(kind => Object.FindObjectsOfType(kind).Length).ToArray();

        static string Describe(object data) => data.GetType().Name + "(" + string.Join(",", data.GetType().GetFields().Select(f =>
            f.GetValue(data) is System.Collections.IEnumerable list && !(f.GetValue(data) is string)
                ? string.Join("/", list.Cast<object>()) : f.GetValue(data))) + ")";

        static float TowerBy(Archer archer) =>
            All<Tower>().Select(t => t.transform.position.x).OrderBy(x => Mathf.Abs(x - archer.transform.position.x)).First();

        [Fact]
        public void TheRealmSavesItselfAFewSecondsAfterItIsSafeOnALaterDay()
        {
            StartDay();
            // The first morning is day 0's: nothing is saved.
            Morning(0);
            Host.Run(6f);
            Assert.False(File.Exists(SaveFile));

            Morning(1);
            float safe = Time.time;
            RunUntil(() => File.Exists(SaveFile), 6f, "the autosave");
            Assert.InRange(Time.time - safe, 4.9f, 5.2f);
            Assert.True(Controllers.persistentController.ShouldLoadLevel());
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheMenusSaveWritesEveryPersistentObjectAndTheControllersState()
        {
            StartDay();
            purse.coins = 5;
            Press("Start");
            Assert.True(Program.Click("Save"));

            var storage = ReadSave();
            Assert.Equal(Controllers.persistentController.version, storage.version);
            // Each layer's persistent objects in order, each under a prefab path a continued game loads.
            foreach (var layer in Object.FindObjectOfType<Level>().contentLayers)
            {
                var objects = storage.layers[layer.Key].objects;
                Assert.Equal(layer.Value.transform.Cast<Transform>().Where(t => t.GetComponent<Persistent>() != null).Select(t => t.name),
                    objects.Select(o => o.name));
                Assert.All(objects, o => Assert.True(Resources.Load<GameObject>(o.prefabPath) != null, o.prefabPath));
            }
            var player = storage.layers[ContentLayers.GameLayer.ToString()].objects.Single(o => o.prefabPath == "Prefabs/Player");
            Assert.Equal(ruler.transform.localPosition.x, player.localPositionX);
            Assert.Equal(5, Field(player.componentsData[nameof(Wallet)], "coins"));
            Assert.Equal((int)ruler.model, Field(player.componentsData[nameof(Player)], "model"));
            Assert.Equal(director.currentTime, Field(storage.directorData, "currentTime"));
            Assert.Equal(kingdom.coatOfArms.patternIndex, Field(storage.kingdomData, "bannerMidIndex"));
            Assert.NotNull(storage.techUpgradesData);
            Assert.Equal(Controllers.achievementController.counters, ((AchievementControllerData)storage.achievementControllerData).counters);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void StartedAgainWithASaveTheProgramContinuesTheRealm()
        {
            StartDay();
            Controllers.tutorialController.CompleteTutorial();
            var holder = Controllers.holder;
            foreach (var citizen in new[] { holder.peasantPrefab, holder.archerPrefab, holder.workerPrefab, holder.farmerPrefab, holder.knightPrefab })
                Spawn(citizen, Blocks.CampfireX);
            var foundation = All<PayableUpgrade>().Single(p => p.transform.position.x == -Blocks.WallX);
            Buy(-Blocks.WallX, foundation.price, () => foundation == null, "the wall's foundation");
            RunUntil(() => All<Wall>().Any(w => !w.GetComponent<WorkableBuilding>().isBuilding), 60f, "the wall built");
            // A morning two days on, with the day's wave and the portal it opens ahead.
            Morning(2);
            // The events the skip left overdue fire, one a frame.
            Host.Run(1f);
            All<Wall>()[0].ReceiveHit(3);
            purse.coins = 9;
            Controllers.techUpgrades.stoneBuilding = true;
            var look = (ruler.transform.position.x, ruler.model, ruler.GetComponent<SpriteFX>().recolorA, ruler.GetComponent<SpriteFX>().recolorB);
            Press("Start");
            var realm = Realm();
            var census = Census();
            var time = (director.currentDay, director.currentTime);
            Assert.True(Program.Click("Save"));
            Assert.Contains(realm, o => o.Contains(" Spawn "));

            StartAgain();
            Assert.Equal(Game.GameState.Game, Controllers.game.gameState);
            // The hour as saved (the clock runs on in the frame the save is loaded).
            Assert.Equal(time.currentDay, director.currentDay);
            Assert.InRange(director.currentTime, time.currentTime, time.currentTime + 0.01f);
            Assert.Equal(realm, Realm());
            Assert.Equal(9, purse.coins);
            Host.Step();
            Assert.Equal(look, (ruler.transform.position.x, ruler.model, ruler.GetComponent<SpriteFX>().recolorA, ruler.GetComponent<SpriteFX>().recolorB));
            Assert.Equal(census, Census());
            // Each field is linked to the farmhouse again; the damaged wall shows its crumbling.
            Assert.All(All<Farmland>(), f => Assert.True(f.farmhouse != null));
            Assert.False(All<Wall>()[0].GetComponent<SpriteRenderer>().enabled);

            // Play goes on, without the intro: the clock runs and the ruler rides.
            Assert.True(ruler.controlsEnabled);
            float x = ruler.transform.position.x, hour = Now;
            Hold("Horizontal", 1f, 2f);
            Assert.True(ruler.transform.position.x > x + 1f);
            Assert.True(Now > hour);
            Assert.Equal(0, All<Deer>().Count(d => Mathf.Abs(d.transform.position.x - GameScene.IntroTargetX) < 3f));
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ContinuedArchersManTheirTowerTheCatapultKnowsItsWorkshopAndTheKeepItsShields()
        {
            StartDay();
            Controllers.tutorialController.CompleteTutorial();
            Buy(Blocks.CampfireX, Prefabs.Campfire.price, () => All<Castle>().Length > 0, "the campfire lit");
            while (All<Castle>()[0].level < CastleLevel.Castle6)
            {
                var stage = All<Castle>()[0];
                Host.Run(0.5f);
                Buy(Blocks.CampfireX, stage.GetComponent<PayableUpgrade>().price, () => stage == null && All<Castle>().Length > 0, "the next stage");
            }
            var shields = All<Castle>()[0].leftShop;
            RunUntil(shields.CanPay, 10f, "the keep built");
            Buy(shields.transform.position.x, shields.price, () => All<DroppableShield>().Length > 0, "a shield");
            var workshop = All<PayableWorkshop>().Single();
            Buy(workshop.transform.position.x, workshop.price, () => All<WorkableCatapult>().Length > 0, "a catapult");
            // The towers the last stages raised are built by a worker, then manned.
            Spawn(Controllers.holder.workerPrefab, Blocks.CampfireX);
            Spawn(Controllers.holder.archerPrefab, Blocks.CampfireX);
            RunUntil(() => All<Archer>().Single().inGuardSlot, 60f, "the archer in a tower");
            float tower = TowerBy(All<Archer>().Single());
            Press("Start");
            Assert.True(Program.Click("Save"));

            StartAgain();
            Assert.True(All<Archer>().Single().inGuardSlot);
            Assert.Equal(tower, TowerBy(All<Archer>().Single()));
            Assert.Equal(Kingdom.Side.Left, All<WorkableCatapult>().Single().side);
            Host.Step();
            Assert.False(All<PayableWorkshop>().Single().CanPay());
            // The keep rises again, then its stand shows the shield bought.
            RunUntil(() => All<Castle>()[0].GetShieldIndicator(0, Kingdom.Side.Left).status == ShieldIndicator.Status.Available, 10f, "the shield back");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void AContinuedGameSavesItselfOnlyFromTheDayAfterTheSavedOne()
        {
            StartDay();
            // Saved at night, with the developer panel (the menu saves only a safe realm).
            Morning(0);
            director.AdvanceTime(24 + 3 - Now);
            RunUntil(() => director.currentDay == 1 && !kingdom.isSafe, 2f, "the night of day 1");
            ClickInDevPanel("Save Game");
            Assert.Equal(1, Field(ReadSave().directorData, "currentDay"));

            StartAgain();
            File.Delete(SaveFile);
            RunUntil(() => kingdom.isDaytime && kingdom.isSafe, 30f, "the dawn of day 1");
            Host.Run(6f);
            Assert.False(File.Exists(SaveFile));

            Morning(2);
            RunUntil(() => File.Exists(SaveFile), 6f, "the autosave on day 2");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ASaveOfAnotherVersionOrAnUnreadableFileStartsANewGame()
        {
            StartPlaying();
            Press("Start");
            Assert.True(Program.Click("Save"));
            var storage = ReadSave();
            storage.version++;
            using (var file = File.Create(SaveFile))
                new BinaryFormatter().Serialize(file, storage);

            StartAgain();
            Assert.True(Program.InIntro());
            Assert.Contains(log, l => l.Contains("is too old"));

            File.WriteAllText(SaveFile, "not a saved game");
            StartAgain();
            Assert.True(Program.InIntro());
            Assert.Contains(log, l => l.StartsWith("Warning: Error deserializing save file"));
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheReignsEndDeletesTheSaveAndNoAutosaveFollowsTheFinalWave()
        {
            StartDay();
            Morning(1);
            RunUntil(() => File.Exists(SaveFile), 6f, "the autosave");

            // The last portals fall, the final wave comes and goes home: the reign ends in victory.
            ClickInDevPanel("Destroy Portals");
            RunUntil(() => Controllers.enemyController.finalWaveSpawned, 3f, "the final wave");
            Assert.True(Program.Click("Retreat"));
            Assert.Equal(Game.GameState.GameOver, Controllers.game.gameState);
            Assert.False(File.Exists(SaveFile));
            // The realm is safe again, but nothing is saved.
            Assert.True(kingdom.isSafe);
            Host.Run(6f);
            Assert.False(File.Exists(SaveFile));
            Assert.Empty(exceptions);
        }
    }
}
