using System.Linq;
using Example;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Issue 12: language, the text overlay, the tutorial, achievements, sound and the living world.
    public class PresentationTests : WorldTest
    {
        static Text Label(Hint hint) =>
            All<HintText>().First(h => h.hint == hint).GetComponentInChildren<Text>();

        // Launches the program again over the same settings and saves.
        void Relaunch()
        {
            StartAgain();
            Host.Step();
        }

        [Fact]
        public void TheChosenLanguageIsBuiltWithTheRulersGenderAndTheControlsInUse()
        {
            StartNewGame();
            Host.Step();
            var language = Controllers.language;
            Assert.Equal("English", language.current.languageName);
            Assert.StartsWith(ruler.model == Player.CharacterModel.King ? "A king rides" : "A queen rides", language.current.introduction);
            var hint = Label(Hint.LightFire);
            Assert.Equal("Hold ↓ to drop coins and light the fire", hint.text);
            const string german = "Halte {0}, um Münzen fallen zu lassen und das Feuer zu entzünden";

            // The menu's Language button: the next language, remembered; hints and menu labels follow.
            language.SetNextLanguage();
            Assert.Equal("German", PlayerPrefs.GetString("language"));
            Assert.Equal(string.Format(german, "↓"), hint.text);

            // A pad connecting switches the control names to its own.
            ReInput.ConnectJoystick("Xbox Wireless Controller");
            Assert.Equal(string.Format(german, "A"), hint.text);

            Relaunch();
            Assert.Equal("Deutsch", Controllers.language.current.languageName);
            Assert.Equal(string.Format(german, "↓"), Label(Hint.LightFire).text);
            // A pad found at start gives its hints once the check has waited for it.
            ReInput.ConnectJoystick("Wireless Controller");
            Host.Run(5.5f);
            Assert.Equal(string.Format(german, "✕"), Label(Hint.LightFire).text);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheOverlayTellsTheEndWithTheDaysInRomanNumerals()
        {
            // A day on (the day counter at dawn: DayNightTests).
            StartDay();
            SkipTo(24.5f);
            Host.Step();
            var overlay = Controllers.game.textOverlay;

            // As a sinking crown or a troll carrying it off ends the reign.
            Controllers.game.StartGameOverSequence();
            Host.Run(7.5f);
            Assert.Equal(0.6f, overlay.vignette.color.a, 3);
            Assert.Equal("ii", overlay.gameOverDays.text);
            Assert.Equal(1f, overlay.gameOverDays.shownAlpha);
            Assert.Equal("The crown is lost and your reign is over", overlay.gameOverText.text);
            Assert.Equal(1f, overlay.gameOverText.shownAlpha);
            Assert.Same(overlay.standardFont, overlay.gameOverText.font);
            Assert.Equal("Press ↓ to rule again", overlay.restartHint.text);
            Assert.True(overlay.restartHint.shownAlpha > 0f);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void AWinInALanguageOutsideTheStandardAlphabetTakesTheAlternateFont()
        {
            PlayerPrefs.SetString("language", "Russian");
            StartPlaying();
            var overlay = Controllers.game.textOverlay;
            bool king = ruler.model == Player.CharacterModel.King;

            // As the last wave beaten after the final one came ends the game.
            Controllers.game.StartWinSequence();
            Host.Run(1.5f);
            Assert.Equal("i", overlay.gameOverDays.text);
            Assert.Equal("Порталов больше нет. Да здравствует " + (king ? "король" : "королева") + "!", overlay.gameOverText.text);
            Assert.Same(overlay.altFont, overlay.gameOverText.font);
            Assert.Equal(overlay.altSize, overlay.gameOverText.fontSize);
        }

        [Fact]
        public void AFirstGameWalksThroughTheTutorialAndAFinishedOneIsSkippedNextTime()
        {
            StartPlaying();
            var tutorial = Controllers.tutorialController;
            var payables = Controllers.payableController;

            // Light the fire: only the campfire takes coins, none may be dropped; its hint shows near it.
            Assert.True(payables.IsEnabled("Campfire"));
            Assert.False(payables.IsEnabled("ShopBow") || payables.IsEnabled("ShopHammer") || payables.IsEnabled("WallFoundation"));
            Assert.False(ruler.coinDroppingEnabled);
            var hint = Label(Hint.LightFire);
            Assert.Equal(0f, hint.shownAlpha);
            Buy(Blocks.CampfireX, Prefabs.Campfire.price, () => All<Castle>().Length > 0, "the campfire lit");
            Assert.True(hint.shownAlpha > 0f);
            RunUntil(() => hint == null, 3f, "the fire's hint to go");

            // Recruit two beggars with dropped coins.
            Assert.True(ruler.coinDroppingEnabled);
            hint = Label(Hint.PromoteBeggar);
            RunUntil(() => hint.shownAlpha > 0f, 3f, "the beggars' hint");
            while (All<Peasant>().Length < 2)
            {
                // Where the nearest beggar stands now (they wander).
                var beggar = All<Beggar>().OrderBy(b => Mathf.Abs(b.transform.position.x - ruler.transform.position.x)).First();
                RideTo(beggar.transform.position.x);
                int count = All<Peasant>().Length;
                purse.coins = 1;
                Press("Pay");
                Hold("Horizontal", 1f, 1f);
                Host.RunUntil(() => All<Peasant>().Length > count, 5f);
            }

            // Buy a bow, which a peasant takes up as an archer; then a hammer, for a builder.
            Assert.False(payables.IsEnabled("ShopHammer"));
            Buy(Blocks.ShopBowX, Prefabs.ShopBow.price, () => All<DroppableTool>().Any(t => t.CompareTag("Bow")), "a bow");
            RunUntil(() => payables.IsEnabled("ShopHammer") && !payables.IsEnabled("ShopBow"), 30f, "an archer, and the hammers");
            RideTo(Blocks.ShopHammerX);
            hint = Label(Hint.BuyHammer);
            RunUntil(() => hint.shownAlpha > 0f, 3f, "the hammer's hint");
            Buy(Blocks.ShopHammerX, Prefabs.ShopHammer.price, () => All<DroppableTool>().Any(t => t.CompareTag("Hammer")), "a hammer");
            RunUntil(() => All<Worker>().Length > 0, 30f, "a builder");

            // Order a wall (the shops open again), wait for the builder to raise it.
            RunUntil(() => payables.IsEnabled("WallFoundation"), 1f, "the wall foundations open");
            RideTo(-Blocks.WallX);
            hint = Label(Hint.BuildWall);
            RunUntil(() => hint.shownAlpha > 0f, 1f, "the wall's hint");
            Buy(-Blocks.WallX, Prefabs.WallFoundation.price, () => payables.IsEnabled("ShopBow"), "the wall ordered");
            RunUntil(() => All<Wall>().Length > 0, 60f, "the wall");

            // Gallop, then the last hint, and the tutorial is done: everything takes coins.
            Set("Horizontal", 1f);
            Host.Run(0.5f);
            Hold("Gallop", 1f, 0.5f);
            Set("Horizontal", 0f);
            RunUntil(tutorial.IsCompleted, 20f, "the tutorial's end");
            Assert.True(payables.IsEnabled("ShopBow") && payables.IsEnabled("Campfire") && payables.IsEnabled("Workshop"));
            Assert.Equal(1, PlayerPrefs.GetInt("tutorialCompleted"));

            // The next game skips it: only the intro's own hints show, the skip hint among them.
            Relaunch();
            Assert.True(Controllers.tutorialController.IsCompleted());
            Assert.True(Controllers.payableController.IsEnabled("WallFoundation"));
            Assert.True(ruler.coinDroppingEnabled);
            Host.Run(10f);
            var intro = new[] { Hint.Introduction, Hint.SkipIntro, Hint.Move };
            Assert.All(All<HintText>(), h => Assert.Equal(intro.Contains(h.hint), h.GetComponentInChildren<Text>().shownAlpha > 0f));
            // Skipped, the intro takes its hints away.
            Hold("Pay", 1f, Controllers.game.introSequence.skipButtonHoldDuration + 0.2f);
            RunUntil(() => All<HintText>().All(h => h.GetComponentInChildren<Text>().shownAlpha == 0f), 3f, "the intro's hints gone");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void GallopingUnlocksItsAchievementOnceOnSteamAndOnScreenAndTheFlagIsSavedWithTheGame()
        {
            StartPlaying();
            var achievements = Controllers.achievementController;
            var kingdom = Controllers.kingdom;
            Assert.Equal(Mathf.RoundToInt(kingdom.rightForest - kingdom.leftForest), achievements.counters[(int)AchievementController.Counter.ClearedLand]);
            Assert.Empty(Steam.SteamUserStats.unlocked);

            Set("Horizontal", -1f);
            Host.Run(0.5f);
            Hold("Gallop", 1f, 0.5f);
            Assert.True(achievements.flags[(int)AchievementController.Flag.Galloped]);
            Assert.Equal(new[] { "ACH_Gallop" }, Steam.SteamUserStats.unlocked);
            Assert.Equal("Gallop", achievements.logText.text);
            Hold("Gallop", 1f, 0.5f);
            Set("Horizontal", 0f);
            Host.Run(10f);
            Assert.Equal("", achievements.logText.text);
            Assert.Single(log, line => line == "Achievement unlocked: ACH_Gallop");

            Controllers.persistentController.Save();
            StartAgain();
            Assert.True(Controllers.achievementController.flags[(int)AchievementController.Flag.Galloped]);

            // A save from before the last counter and flag were appended still takes them.
            achievements = Controllers.achievementController;
            achievements.OnLevelLoaded(new Storage { achievementControllerData = new AchievementControllerData { counters = new int[2], flags = new bool[2] } });
            achievements.IncrementCounter(AchievementController.Counter.ClearedLand);
            achievements.SetFlag(AchievementController.Flag.CoinFellOut);
            Assert.True(achievements.flags[(int)AchievementController.Flag.CoinFellOut]);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void MusicCrossFadesQueuedTracksWaitAndTheHourChoosesTheAmbience()
        {
            StartNewGame();
            var audio = Controllers.audioController;
            var sources = audio.GetComponents<AudioSource>();
            var mixer = audio.mainMixer;
            var intro = sources.Single(s => s.isPlaying);
            float introStart = Time.unscaledTime - intro.time;
            Assert.Equal("Intro", intro.clip.name);
            var crickets = Named<TimeBasedAudio>("Crickets").GetComponent<AudioSource>();
            var birdsong = Named<TimeBasedAudio>("Birdsong").GetComponent<AudioSource>();
            Assert.True(crickets.isPlaying);
            Assert.False(birdsong.isPlaying);

            // Skipping the intro fades its track out: the crossfader turns to the silent source.
            Hold("Pay", 1f, Controllers.game.introSequence.skipButtonHoldDuration + 0.2f);
            var other = sources.Single(s => s != intro);
            Assert.False(other.isPlaying);
            Assert.Same(audio.crossfaderSnapshots[System.Array.IndexOf(sources, other)], mixer.currentSnapshot);

            // The morning's track, queued at half past six, waits for the intro's to end.
            StartClock();
            RunUntil(() => director.currentTime >= 6.6f, 60f, "the morning");
            Assert.Equal("Intro", intro.clip.name);
            RunUntil(() => intro.clip.name == "Morning", 30f, "the morning track");
            Assert.True(Time.unscaledTime - introStart >= intro.clip.length - 0.1f);
            Assert.True(intro.isPlaying);
            Assert.Same(audio.crossfaderSnapshots[System.Array.IndexOf(sources, intro)], mixer.currentSnapshot);

            // Birdsong in the morning; the crickets fade away.
            Assert.True(birdsong.isPlaying);
            Assert.Equal(0f, crickets.volume);

            // The menu pauses the sound and resumes it.
            float played = intro.time;
            Press("Start");
            Host.Run(1f);
            Assert.True(AudioListener.pause);
            Assert.Equal(played, intro.time, 3);
            Controllers.game.HideMenu();
            Host.Run(1f);
            Assert.True(intro.time > played + 0.9f);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheVolumeIsAppliedAndRememberedAndSoundsPlayPooledWhereTheyHappen()
        {
            StartPlaying();
            var audio = Controllers.audioController;
            Assert.Equal(1f, audio.soundVolume);

            // The menu's slider.
            OpenMenu();
            Click("Sound", "0.5");
            Assert.Equal(0.5f, audio.soundVolume);
            Assert.True(audio.mainMixer.GetFloat("MasterVol", out float db));
            Assert.Equal(20f * Mathf.Log10(0.5001f), db, 3);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("soundVolume"));
            Click("Resume");

            // Each coin the ruler picks up rings where he is, from pooled copies of the sound.
            var wallet = ruler.GetComponent<Wallet>();
            wallet.coins = 0;
            var pickup = wallet.pickupSound;
            AudioEmitter[] Rings() => All<AudioEmitter>().Where(e => e.name.StartsWith(pickup.name)).ToArray();
            Set("Horizontal", -1f);
            RunUntil(() => wallet.coins > 0, 20f, "a coin");
            var ring = Rings().First();
            Assert.True(ring.GetComponent<AudioSource>().isPlaying);
            Assert.InRange(ring.transform.position.x, ruler.transform.position.x - 1f, ruler.transform.position.x + 1f);
            var pool = All<Lean.LeanPool>().Single(p => p.prefab == pickup.gameObject);
            RunUntil(() => Rings().Length == 0, 2f, "the rings to end");
            int copies = pool.transform.childCount, coins = wallet.coins;
            RunUntil(() => wallet.coins > coins, 30f, "another coin");
            Set("Horizontal", 0f);
            Assert.NotEmpty(Rings());
            Assert.Equal(copies, Rings().Length + pool.transform.childCount);

            // Restarting mutes all until the new game's sound comes up, at the volume chosen.
            Controllers.game.Restart();
            Assert.Same(audio.mutedSnapshot, audio.mainMixer.currentSnapshot);
            RunUntil(Program.InIntro, 30f, "the new game");
            Assert.Equal(0.5f, Controllers.audioController.soundVolume);

            // Started again, the mixer takes the remembered volume before the slider is touched.
            StartAgain();
            Assert.True(Controllers.audioController.mainMixer.GetFloat("MasterVol", out db));
            Assert.Equal(20f * Mathf.Log10(0.5001f), db, 3);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ASoundLastsItsOwnClipAndAPooledPlayerLeavesItsCopyAsItFoundIt()
        {
            StartPlaying();
            // The second clip outlasts the first.
            var emitter = Prefabs.Sound("Two");
            emitter.clips = new[] { Art.Clip("Short", 0.2f), Art.Clip("Long", 1f) };
            var copy = emitter.Play(Vector3.zero, 1);
            Host.Run(0.5f);
            Assert.True(copy != null && copy.GetComponent<AudioSource>().isPlaying);

            // A pooled sound, faded out and back in the pool, then played again by another player.
            var sound = Prefabs.Sound("CoinPickup");
            AudioPlayer Play()
            {
                var player = new GameObject("Hum").AddComponent<AudioPlayer>();
                player.sound = sound;
                return player;
            }
            AudioSource Playing() => All<AudioEmitter>().Single(e => e.name.StartsWith(sound.name)).GetComponent<AudioSource>();
            var first = Play();
            Host.Step();
            first.FadeOut(0.1f);
            Host.Run(0.2f);
            Object.Destroy(first.gameObject);
            Host.Step();
            Play();
            Host.Run(0.1f);
            Assert.Equal(1f, Playing().volume);

            // Its player gone after the clip ended, a copy playing for another one plays on.
            Host.Run(sound.clip.length + 0.1f);
            var ended = Play();
            Host.Step();
            Host.Run(sound.clip.length + 0.1f);
            Play();
            Host.Step();
            Object.Destroy(ended.gameObject);
            Host.Step();
            Assert.True(Playing().isPlaying);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheForestFadesInWithTheCameraAndTheLayersFollowIt()
        {
            StartPlaying();
            var ambient = Controllers.ambientController;
            var camera = Camera.main.transform;
            var backdrop = One<Level>().GetLayer(ContentLayers.BackdropFarLayer).transform;
            float camera0 = camera.position.x, backdrop0 = backdrop.position.x;
            Assert.Same(ambient.snapshots[(int)AmbientController.Region.Castle], ambient.ambientMixer.currentSnapshot);
            var forest = ambient.forestState.ambientColor.value;
            Assert.NotEqual(forest, Controllers.blender.state.ambientColor.value);

            Set("Horizontal", -1f);
            Host.Run(0.5f);
            Hold("Gallop", 1f, 0.5f);
            RunUntil(() => Controllers.blender.state.ambientColor.value == forest, 40f, "the forest's light");
            Set("Horizontal", 0f);
            Assert.True(camera.position.x < Controllers.kingdom.leftForest);
            Assert.Same(ambient.snapshots[(int)AmbientController.Region.Forest], ambient.ambientMixer.currentSnapshot);
            Host.Step();
            Assert.Equal(0.9f * (camera.position.x - camera0), backdrop.position.x - backdrop0, 1);
            // A castle region's report keeps the forest the camera is still in.
            ambient.SetRegionWeight(AmbientController.Region.Castle, 0f);
            Host.Run(1f);
            Assert.Same(ambient.snapshots[(int)AmbientController.Region.Forest], ambient.ambientMixer.currentSnapshot);
            Assert.Equal(forest, Controllers.blender.state.ambientColor.value);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheSkyFollowsTheHourAndTheWeatherAndFireFollowsTheWind()
        {
            StartPlaying();
            var stars = One<Stars>();
            var sun = Named<CelestialBody>("Sun").transform;
            var moon = Named<CelestialBody>("Moon");
            var rain = One<Precipitation>().GetComponent<ParticlePlayground.PlaygroundParticlesC>();
            var water = One<Water>().GetComponent<Renderer>().material;
            // Midnight in the light of the coming dawn: the moon up, the sun down, no stars, no rain.
            Assert.True(moon.transform.localPosition.y > moon.orbitCenter.y);
            Assert.True(sun.localPosition.y < moon.orbitCenter.y);
            Assert.False(stars.on);
            Assert.Equal(Controllers.blender.state.ambientColor.value, moon.GetComponent<SpriteRenderer>().color);
            Assert.False(rain.emit);
            Assert.Empty(All<Cloud>());

            // The beacons: the kindling lit at night set the woodpile alight, whose fire caught the brush.
            var fires = All<Flammable>();
            Assert.NotEmpty(fires);
            Assert.All(fires, f => Assert.True(f.burning));
            var flame = fires[0].GetComponentInChildren<Flame>();
            Assert.True(flame.GetComponent<SpriteRenderer>().enabled);
            Assert.Equal(0f, flame.wind);
            // Grass and trees in the camera's view sway with the wind; those out of it stay still.
            float view = Camera.main.transform.position.x;
            var near = All<AffectedByWind>().First(w => Mathf.Abs(w.transform.position.x - view) < 3f).GetComponent<Renderer>().material;
            var far = All<AffectedByWind>().First(w => Mathf.Abs(w.transform.position.x - view) > 20f).GetComponent<Renderer>().material;

            // A storm blows in, as the developer panel's weather buttons push it.
            Controllers.blender.AddState(Resources.Load<BlenderState3>("Blender/Storm"), 1f);
            Host.Run(2f);
            Assert.NotEqual(0f, near.GetVector("_WindParams").x);
            Assert.Equal(0f, far.GetVector("_WindParams").x);
            Assert.Equal(1f, Controllers.windController.Wind());
            Assert.True(rain.emit);
            Assert.NotEqual(0f, rain.manipulators[0].property.velocity.x);
            Assert.Equal(8, All<Cloud>().Length);
            Assert.Equal(0.2f, water.GetVector("_ReflectionRange").w, 3);
            Assert.Equal(Controllers.blender.state.waterColor.value, water.GetColor("_Color"));
            Assert.NotEqual(0f, flame.transform.localEulerAngles.z);
            Assert.True(Controllers.ambientController.ambientMixer.GetFloat("RainVol", out float rainVolume));
            Assert.Equal(0f, rainVolume, 2);

            // Night falls, as the timeline pushes it at dusk.
            Controllers.blender.AddState(Resources.Load<BlenderState3>("Blender/Night"), 0f);
            Host.Step();
            Assert.True(stars.on);
            Assert.All(stars.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>(), p => Assert.True(p.enabled));
            Assert.Empty(exceptions);
        }

        [Fact]
        public void GrassGrowsAndTheRabbitsEatIt()
        {
            StartPlaying();
            // Rabbits graze it down (a stage a bite; a patch at none goes) and it grows back.
            var stages = All<Grass>().ToDictionary(g => g, g => g.stage);
            Assert.NotEmpty(stages);
            bool eaten = false, grown = false;
            for (float t = 0f; t < 150f && !grown; t += 0.5f)
            {
                Host.Run(0.5f);
                eaten |= stages.Keys.Any(g => g == null);
                foreach (var g in All<Grass>())
                {
                    bool known = stages.TryGetValue(g, out int was);
                    eaten |= known && g.stage < was;
                    grown |= eaten && (!known || g.stage > was);
                    stages[g] = g.stage;
                }
            }
            Assert.True(eaten && grown, eaten ? "the grass did not grow back" : "no grass was eaten");
            Assert.Empty(exceptions);
        }
    }
}
