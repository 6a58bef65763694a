using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Example;
using NodeCanvas.StateMachines;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // Issue 11: the realm written to storage.dat (by itself once safe, or on demand) and continued
    // from it when the program is started again.
    public class SaveTests : WorldTest
    {
        static object Field(object data, string name) => data.GetType().GetField(name).GetValue(data);

        static Storage ReadSave()
        {
            using var file = File.OpenRead(SaveFile);
            return (Storage)new BinaryFormatter().Deserialize(file);
        }

        // Skips to just before that day's dawn and runs until the realm is safe in its morning.
        void Morning(int day)
        {
            SkipTo(day * 24 + kingdom.dayStart - 0.05f);
            RunUntil(() => director.currentDay == day && kingdom.isDaytime && kingdom.isSafe, 10f, "the morning of day " + day);
        }

        // What persists in the level, each object with the state its components save, the timeline's
        // pending events and the controllers' saved state; aside: beggars, whom their camps spawn
        // again, and the ruler, whose look his Start applies.
        static string[] Realm() =>
            One<Level>().contentLayers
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
        public void TheRealmSavesItselfAFewSecondsAfterItIsSafeOnALaterDayUntilTheFinalWave()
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

            // The last portals fall, the final wave comes and goes home: the reign ends in victory.
            ShowDevPanel();
            Click("Destroy Portals");
            RunUntil(() => Controllers.enemyController.finalWaveSpawned, 3f, "the final wave");
            Click("Retreat");
            Assert.Equal(Game.GameState.GameOver, Controllers.game.gameState);
            Assert.False(File.Exists(SaveFile));
            // The realm is safe again, but nothing is saved.
            Assert.True(kingdom.isSafe);
            Host.Run(6f);
            Assert.False(File.Exists(SaveFile));
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheMenusSaveWritesEveryPersistentObjectAndTheControllersState()
        {
            StartDay();
            purse.coins = 5;
            OpenMenu();
            Click("Save");

            var storage = ReadSave();
            Assert.Equal(Controllers.persistentController.version, storage.version);
            // Each layer's persistent objects in order, each under a prefab path a continued game loads.
            foreach (var layer in One<Level>().contentLayers)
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
                Spawn<Character>(citizen, Blocks.CampfireX);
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
            OpenMenu();
            var realm = Realm();
            var census = Census();
            var time = (director.currentDay, director.currentTime);
            Click("Save");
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

        // A field farmed through to its payout (back at stage zero) is continued as shown, not hidden.
        [Fact]
        public void AFieldBackAtStageZeroAfterItsPayoutIsContinuedAsShown()
        {
            StartPlaying();
            RunUntil(() => All<Farmland>().Length == 2, 6f, "the farmhouse's seeds");
            var field = All<Farmland>()[0];
            for (int i = 0; i < field.farmPoints; i++)
                field.ReceiveFarming();
            float x = field.transform.position.x;
            int frame = field.frames.IndexOf(field.GetComponent<SpriteRenderer>().sprite);
            OpenMenu();
            Click("Save");

            StartAgain();
            var continued = All<Farmland>().Single(f => f.transform.position.x == x);
            Assert.True(continued.GetComponent<SpriteRenderer>().enabled);
            Assert.Equal(frame, continued.frames.IndexOf(continued.GetComponent<SpriteRenderer>().sprite));
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ContinuedArchersManTheirTowerTheCatapultKnowsItsWorkshopAndTheKeepItsShields()
        {
            StartDay();
            Controllers.tutorialController.CompleteTutorial();
            UpgradeCastleTo(CastleLevel.Castle6);
            var shields = One<Castle>().leftShop;
            RunUntil(shields.CanPay, 10f, "the keep built");
            Buy(shields, () => All<DroppableShield>().Length > 0, "a shield");
            Buy(One<PayableWorkshop>(), () => All<WorkableCatapult>().Length > 0, "a catapult");
            // The towers the last stages raised are built by a worker, then manned.
            Spawn<Worker>(Controllers.holder.workerPrefab, Blocks.CampfireX);
            Spawn<Archer>(Controllers.holder.archerPrefab, Blocks.CampfireX);
            RunUntil(() => All<Archer>().Single().inGuardSlot, 60f, "the archer in a tower");
            float tower = TowerBy(All<Archer>().Single());
            OpenMenu();
            Click("Save");

            StartAgain();
            Assert.True(All<Archer>().Single().inGuardSlot);
            Assert.Equal(tower, TowerBy(All<Archer>().Single()));
            Assert.Equal(Kingdom.Side.Left, All<WorkableCatapult>().Single().side);
            Host.Step();
            Assert.False(All<PayableWorkshop>().Single().CanPay());
            // The keep rises again, then its stand shows the shield bought.
            RunUntil(() => One<Castle>().GetShieldIndicator(0, Kingdom.Side.Left).status == ShieldIndicator.Status.Available, 10f, "the shield back");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void AContinuedGameSavesItselfOnlyFromTheDayAfterTheSavedOne()
        {
            StartDay();
            // Saved at night, with the developer panel (the menu saves only a safe realm).
            Morning(0);
            SkipTo(24 + 3);
            RunUntil(() => director.currentDay == 1 && !kingdom.isSafe, 2f, "the night of day 1");
            ShowDevPanel();
            Click("Save Game");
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
            OpenMenu();
            Click("Save");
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
    }
}
