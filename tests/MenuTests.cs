/*
 * Exercises the pause menu, the screen-mode settings and the developer panel by pressing their
 * entries and keys through the inherited test helpers, then checking game state, PlayerPrefs, the
 * screen and the Steam stub. Each test begins by starting a game: either StartPlaying, or
 * Program.Launch after a Screen.SetResolution. Tests that touch the panel call ShowDevPanel before
 * their first Click. The static accessors below look up the live menu and language on every use,
 * so they follow a restarted game or a switched language. Host.Step, Run and Reset advance or tear
 * down the simulated player loop between assertions.
 */
using System.IO;
using System.Linq;
using Example;
using Steam;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Issue 13: the pause menu, the screen settings and the developer panel, driven as the example's
    // `click` and `key` commands drive them.
    public class MenuTests : WorldTest
    {
        /// <summary>
        /// Resolved again on each access, so after the restart in the second test OpenMenu and
        /// Entry reach the new game's menu, not the destroyed one.
        /// </summary>
        static Menu menu => Controllers.game.menu.GetComponent<Menu>();
        /// <summary>
        /// Read through Controllers on every use, so after a language switch it returns the new
        /// language's texts.
        /// </summary>
        static Texts texts => Controllers.language.current;

        /// <summary>
        /// Button, Toggle and Slider all derive from Selectable, so one accessor serves every
        /// entry, and tests cast it when they need the toggle's or slider's value.
        /// </summary>
        static Selectable Entry(Menu.Buttons id) => menu.FindButton(id).GetComponent<Selectable>();
        /// <summary>
        /// Takes the first Text under the entry, which is the label the confirm question rewrites.
        /// </summary>
        static string Label(Menu.Buttons id) => menu.FindButton(id).GetComponentInChildren<Text>().text;

        // Issue 6's job too: the world stands still while the menu is open.
        [Fact]
        public void StartOpensTheMenuOnResumeWhichClosesItAndSaveIsOfferedOnceWhileTheRealmIsSafe()
        {
            StartPlaying();
            OpenMenu();
            // The menu selects Resume when it opens, so keyboard and pad navigation start there.
            Assert.Same(menu.FindButton(Menu.Buttons.Resume).gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.True(Entry(Menu.Buttons.Resume).interactable);
            Assert.True(Entry(Menu.Buttons.Save).interactable);
            Assert.Equal(Controllers.audioController.soundVolume, ((Slider)Entry(Menu.Buttons.Sound)).value);
            Assert.Equal(texts.menuResume, Label(Menu.Buttons.Resume));
            Assert.Equal(0f, Time.timeScale);
            Assert.True(AudioListener.pause);
            // Holding right for a second while paused must move neither scaled time nor the ruler,
            // because timeScale is 0.
            float time = Time.time, x = ruler.transform.position.x;
            Hold("Horizontal", 1f, 1f);
            Assert.Equal(time, Time.time);
            Assert.Equal(x, ruler.transform.position.x);

            // Save writes the game and greys itself until the menu opens again.
            Click("Save");
            Assert.True(File.Exists(SaveFile));
            Assert.False(Entry(Menu.Buttons.Save).interactable);

            Click("Resume");
            Assert.False(Controllers.game.menu.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(AudioListener.pause);
            Assert.True(ruler.controlsEnabled);
            Hold("Horizontal", 1f, 1f);
            // The margins of 0.9 s and 0.5 units leave room for frame steps and the ruler's
            // acceleration after resuming.
            Assert.True(Time.time > time + 0.9f);
            Assert.True(ruler.transform.position.x > x + 0.5f);
            OpenMenu();
            Assert.True(Entry(Menu.Buttons.Save).interactable);
            Click("Resume");

            // As an opened portal leaves it (EnemySpawner).
            kingdom.isSafe = false;
            OpenMenu();
            Assert.True(Entry(Menu.Buttons.Resume).interactable);
            Assert.False(Entry(Menu.Buttons.Save).interactable);
            // Program.Click reports false here, so the greyed Save can't be pressed through the
            // click command either.
            Assert.False(Program.Click("Save"));
            Click("Resume");

            // After the game-over sequence, Resume is off and only Restart-type actions stay
            // usable.
            Controllers.game.StartGameOverSequence();
            OpenMenu();
            Assert.False(Entry(Menu.Buttons.Resume).interactable);
            Assert.True(Entry(Menu.Buttons.Restart).interactable);
            // A question taken back leaves them as the menu opened.
            Click("Restart");
            // Cancelling the pending Restart restores the entries to their state when the menu
            // opened, so the game-over greying stays in place rather than everything being
            // re-enabled.
            menu.OnCancel();
            Assert.False(Entry(Menu.Buttons.Resume).interactable);
            Assert.False(Entry(Menu.Buttons.Save).interactable);
            Assert.False(Entry(Menu.Buttons.Clear).interactable);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void RestartExitAndClearAskForASecondPressAndCancelBacksOut()
        {
            // A banner bought in an earlier game is kept.
            new CoatOfArms().Store();
            StartPlaying();
            OpenMenu();
            Assert.True(Entry(Menu.Buttons.Clear).interactable);
            Assert.True(menu.pattern.gameObject.activeSelf);

            Click("Restart");
            // A first press only swaps the label for the confirm text and greys every other entry.
            Assert.Equal(texts.menuConfirm, Label(Menu.Buttons.Restart));
            // Buttons and the toggle; Menu.SetInteractable leaves the sound slider alone.
            Assert.All(menu.GetComponentsInChildren<MenuButton>().Where(b => b.button != Menu.Buttons.Restart && b.button != Menu.Buttons.Sound),
                b => Assert.False(b.GetComponent<Selectable>().interactable, b.name));
            // The UI's cancel, as the entries' event triggers pass it on.
            menu.OnCancel();
            Assert.Equal(texts.menuRestart, Label(Menu.Buttons.Restart));
            Assert.True(Entry(Menu.Buttons.Resume).interactable);
            Assert.True(Controllers.game.menu.activeSelf);

            // The pointer entering another entry takes Clear's question back, so Resume closes the menu.
            Click("Clear");
            Assert.Equal(texts.menuConfirm, Label(Menu.Buttons.Clear));
            Click("Resume");
            Assert.False(Controllers.game.menu.activeSelf);
            OpenMenu();
            Click("Clear");
            // After one press the banner is still stored; the second press at 108 deletes it,
            // empties the PlayerPrefs key, hides the pattern and greys Clear.
            Assert.True(kingdom.coatOfArms.stored);
            Click("Clear");
            Assert.False(kingdom.coatOfArms.stored);
            Assert.Equal("", PlayerPrefs.GetString("coatOfArms"));
            Assert.False(menu.pattern.gameObject.activeSelf);
            Assert.False(Entry(Menu.Buttons.Clear).interactable);

            // The reference is captured first because Controllers.game is replaced once the
            // restart finishes, and the wait compares the two.
            var game = Controllers.game;
            Click("Restart");
            Click("Restart");
            Assert.True(game.isRestarting);
            RunUntil(() => Controllers.game != game && Program.InIntro(), 10f, "the new game");

            OpenMenu();
            Click("Exit");
            // The first Exit press only asks; quitRequested is set only by the second press.
            Assert.False(Host.quitRequested);
            Assert.Equal(texts.menuConfirm, Label(Menu.Buttons.Exit));
            Click("Exit");
            Assert.True(Host.quitRequested);
        }

        [Fact]
        public void CreditsShowInsteadOfTheMenuUntilAnAction()
        {
            StartPlaying();
            OpenMenu();
            Click("Credits");
            var game = Controllers.game;
            Assert.True(game.credits.activeSelf);
            Assert.False(game.menu.activeSelf);
            // The credits are shown in place of the menu, and any game action, here Pay, returns
            // to the menu.
            Assert.Contains("Kingdom", game.credits.GetComponentsInChildren<Text>().Select(t => t.text));

            Press("Pay");
            Assert.False(game.credits.activeSelf);
            Assert.True(game.menu.activeSelf);
        }

        [Fact]
        public void LanguageSwitchesAndEveryLabelFollows()
        {
            StartPlaying();
            OpenMenu();
            var languages = Controllers.language.includedLanguages;
            Assert.Equal(texts.menuLanguage, Label(Menu.Buttons.Language));

            // Each press moves to the next language, the last back to the first.
            for (int i = 1; i <= languages.Count; i++)
            {
                // The index wraps with modulo. With three languages, i = 1, 2, 3 gives indices 1,
                // 2, 0, so the last press lands back on the first language, which the test assumes
                // is current at start.
                var next = languages[i % languages.Count];
                Click("Language");
                Assert.Equal(next.name, PlayerPrefs.GetString("language"));
                // Every entry's label must equal the Texts field named "menu" plus the enum name,
                // read by reflection from the next language. Clear is the exception and keeps the
                // literal "Clear".
                foreach (Menu.Buttons id in System.Enum.GetValues(typeof(Menu.Buttons)))
                    Assert.Equal(id == Menu.Buttons.Clear ? "Clear" : (string)typeof(Texts).GetField("menu" + id).GetValue(next), Label(id));
            }
        }

        [Fact]
        public void TheFullScreenToggleGoesThroughScreenManagerWhichKeepsTheResolutionsAndRestoresThemAtStart()
        {
            // A first start on a low full-screen mode goes to the highest one.
            Screen.SetResolution(800, 600, true);
            StartPlaying();
            // Started full screen at 800×600, the game jumps to the highest mode, 1920×1080, and
            // remembers its height.
            Assert.Equal(1920, Screen.width);
            Assert.Equal(1080, PlayerPrefs.GetInt("HeightInFullscreen"));
            OpenMenu();
            var toggle = (Toggle)Entry(Menu.Buttons.FullScreen);
            Assert.True(toggle.isOn);

            // Without a window size kept, half the desktop.
            Click("FullScreen");
            // With no window size kept, windowed mode takes half the desktop: 1920/2 = 960 and
            // 1080/2 = 540.
            Assert.False(Screen.fullScreen);
            Assert.Equal(960, Screen.width);
            Assert.Equal(540, Screen.height);

            Click("FullScreen");
            Assert.True(Screen.fullScreen);
            Assert.Equal(1920, Screen.width);
            // Returning to full screen keeps the 960 window width for the next switch.
            Assert.Equal(960, PlayerPrefs.GetInt("WidthInWindowMode"));

            // The toggle shows the real state.
            Screen.SetResolution(1280, 720, false);
            // One frame lets the toggle notice a resolution changed outside the menu.
            Host.Step();
            Assert.False(toggle.isOn);
            Assert.Equal(1280, Screen.width);

            Click("Exit");
            Click("Exit");
            Assert.True(Host.quitRequested);
            // Quitting destroys the scene, which keeps the window.
            Assert.Equal(0, PlayerPrefs.GetInt("full screen"));
            Assert.Equal(1280, PlayerPrefs.GetInt("WidthInWindowMode"));
            Host.Reset();

            // Although the screen is full screen at launch, the saved window state wins, giving
            // 1280×720 windowed.
            Screen.SetResolution(1920, 1080, true);
            Program.Launch();
            Assert.False(Screen.fullScreen);
            Assert.Equal(1280, Screen.width);
            Assert.Equal(720, Screen.height);
        }

        [Fact]
        public void AGameLeftInAWindowWithNoFullScreenSizeKeptStartsInTheWindowAgain()
        {
            Screen.SetResolution(1280, 720, false);
            // The first launch records the window and Host.Reset tears the game down, so the
            // second launch reads only what the first one saved.
            Program.Launch();
            Host.Reset();
            Program.Launch();
            Assert.False(Screen.fullScreen);
            Assert.Equal(1280, Screen.width);
        }

        [Fact]
        public void ThreeQuickTabsUnlockTheDevPanelAndLaterTabsToggleIt()
        {
            StartPlaying();
            var group = One<DevPanel>().GetComponent<CanvasGroup>();
            Assert.Equal(0f, group.alpha);
            // While the panel is hidden, its buttons refuse clicks.
            Assert.False(Program.Click("Skip Hour"));

            Key(KeyCode.Tab);
            Key(KeyCode.Tab);
            // The one-second gap breaks the run, so the third Tab starts a new count and the panel
            // stays hidden until two more quick presses.
            Host.Run(1f);
            Key(KeyCode.Tab);
            Assert.Equal(0f, group.alpha);
            Key(KeyCode.Tab);
            Key(KeyCode.Tab);
            Assert.Equal(1f, group.alpha);
            Assert.True(group.interactable && group.blocksRaycasts);

            // Once unlocked, each Tab toggles alpha, interactable and raycast blocking together.
            Key(KeyCode.Tab);
            Assert.Equal(0f, group.alpha);
            Assert.False(group.interactable);
            Key(KeyCode.Tab);
            Assert.Equal(1f, group.alpha);
        }

        [Fact]
        public void DevBlenderBlendsAWeatherPresetOverTheTypedTime()
        {
            StartPlaying();
            ShowDevPanel();
            var panel = One<DevPanelBlender>();
            Click("Blend Time", "2");
            // A non-numeric entry is ignored and the earlier value of 2 is kept.
            Click("Blend Time", "soon");
            Assert.Equal(2, panel.blendTime);

            var storm = Resources.Load<BlenderState3>("Blender/Storm");
            float before = Controllers.blender.state.wind.value;
            Click("Storm");
            Host.Run(1f);
            // Halfway through the 2 s blend, wind lies strictly between the start and the Storm
            // value. This assumes Storm's wind is the higher of the two.
            Assert.InRange(Controllers.blender.state.wind.value, before + 0.01f, storm.wind.value - 0.01f);
            // At 2.2 s in total the blend is complete, so wind matches the preset to three
            // decimals.
            Host.Run(1.2f);
            Assert.Equal(storm.wind.value, Controllers.blender.state.wind.value, 3);
        }

        [Fact]
        public void DevCameraMovesPansAndLocksOntoTheRuler()
        {
            StartPlaying();
            ShowDevPanel();
            var camera = Camera.main.transform;
            var dolly = camera.GetComponent<CameraDolly>();
            float x = camera.position.x;
            Click("Camera Right");
            // One Camera Right press moves the camera by 4 units.
            Assert.Equal(x + 4f, camera.position.x, 2);

            // Setting a speed also switches the Auto Pan toggle on. One second at speed 3 should
            // move the camera about 3 units, checked as 2.8–3.2.
            Click("Auto Pan Speed", "3");
            Assert.Equal(3f, dolly.autoPan);
            Assert.True(Named<Toggle>("Auto Pan").isOn);
            x = camera.position.x;
            Host.Run(1f);
            Assert.InRange(camera.position.x, x + 2.8f, x + 3.2f);

            Click("Auto Pan");
            Assert.Equal(0f, dolly.autoPan);
            Click("Lock On Player");
            // Three seconds give the locked camera time to settle on the ruler.
            Host.Run(3f);
            Assert.Equal(ruler.transform.position.x, camera.position.x, 1);
        }

        [Fact]
        public void DevDirectorPlaysSkipsAndShowsTheClock()
        {
            StartPlaying();
            ShowDevPanel();
            var panel = One<DevPanelDirector>();
            Assert.False(director.playing);
            Assert.False(panel.playToggle.isOn);

            Click("Play");
            Assert.True(director.playing);
            float hour = director.currentTime;
            int day = director.currentDay;
            Click("Skip Hour");
            // Up to 0.1 h of slack is allowed because the clock keeps running while Play is on.
            Assert.InRange(director.currentTime, hour + 1f, hour + 1.1f);
            Click("Skip Day");
            Assert.Equal(day + 1, director.currentDay);
            // The clock reads modulo 24; for example, a currentTime of 30.5 shows as 6.5 h on the
            // following day.
            Assert.Equal("Day " + director.currentDay + " " + HelperFunctions.TimeToString(director.currentTime % 24), panel.timeField.text);
            // Slashes in the event name become line breaks in the info field.
            Assert.Equal(director.nextEventName.Replace("/", "\n"), panel.infoField.text);

            Click("Play");
            Assert.False(director.playing);
        }

        [Fact]
        public void DevLanguageForcesALanguageAndAControlScheme()
        {
            StartPlaying();
            ShowDevPanel();
            Click("German");
            Assert.Equal("German", PlayerPrefs.GetString("language"));
            // Comparing with the German asset's text shows that the live texts were rebuilt for
            // German.
            Assert.Equal(Resources.Load<Texts>("Texts/German").menuResume, texts.menuResume);
            Click("English");
            Click("XBOX");
            // The XBOX scheme names the stick in hints.
            Assert.Equal("LS to ride", texts.hintMove);
        }

        [Fact]
        public void DevOtherTogglesHotkeysAndActionsActOnTheGame()
        {
            StartPlaying();
            ShowDevPanel();
            // Every payable that can be paid upgrades itself within 10 to 20 s: the campfire first.
            var campfire = kingdom.castle;
            Click("Auto Upgrade");
            Click("Suppress Wind");
            Assert.True(Controllers.windController.suppressed);
            bool waves = Controllers.enemyController.wavesEnabled;
            Click("Enable Enemies");
            // Enable Enemies flips the flag rather than setting it, so the test compares against
            // the value it had before.
            Assert.Equal(!waves, Controllers.enemyController.wavesEnabled);
            Click("No Upgrade Cooldown");
            Assert.True(PayableUpgrade.disableCooldown);
            Click("No Upgrade Cooldown");
            Assert.False(PayableUpgrade.disableCooldown);
            Click("Hide Coin Bag");
            Assert.True(GameObject.FindWithTag("CoinBag").GetComponent<CoinBag>().hide);
            Click("Infinite Stamina");
            Assert.True(ruler.infiniteStamina);

            // The hotkeys work with the panel shown or hidden.
            Key(KeyCode.Alpha1);
            Assert.Equal(1, purse.coins);
            Key(KeyCode.Alpha2);
            Assert.Equal(2, purse.coins);
            Key(KeyCode.Tab);
            Key(KeyCode.Alpha0);
            // From 2 coins, Alpha0 brings the purse to 12 even with the panel hidden by the Tab at
            // 351; Get Coins then adds the same 10, giving 22.
            Assert.Equal(12, purse.coins);
            Key(KeyCode.Alpha8);
            Assert.True(Controllers.enemyController.skipSpecialWaves);
            Assert.True(Named<Toggle>("Skip Special Waves").isOn);
            // This Tab shows the panel again so its buttons can be clicked.
            Key(KeyCode.Tab);
            Click("Get Coins");
            Assert.Equal(22, purse.coins);
            Click("Just 1 Coin");
            // Just 1 Coin sets the purse to exactly 1 instead of adding.
            Assert.Equal(1, purse.coins);

            var coat = kingdom.coatOfArms;
            var color = coat.primaryColor;
            Click("Random Appearance");
            Assert.NotEqual(color, coat.primaryColor);
            Assert.Equal(coat.primaryColor, ruler.GetComponent<SpriteFX>().recolorA);

            // The title stands until the ruler rides to it, then falls apart; resetting stands it up again.
            var title = One<Title>().GetComponent<Animator>();
            var pieces = title.GetComponentsInChildren<Debris>();
            // The local positions are kept so Reset Title can be checked for putting every piece
            // back exactly.
            var places = pieces.Select(p => p.transform.localPosition).ToArray();
            Assert.False(title.GetCurrentAnimatorStateInfo(0).IsName("Crumble"));
            RideTo(title.transform.position.x - 10f);
            RunUntil(() => title.GetCurrentAnimatorStateInfo(0).IsName("Crumble"), 1.5f, "the title crumbling");
            RunUntil(() => pieces.All(p => !p.GetComponent<Rigidbody2D>().isKinematic), 4f, "the title's pieces falling");
            Host.Run(1f);
            // At least one piece must have dropped more than 0.3 units below its starting place.
            Assert.Contains(pieces, p => p.transform.localPosition.y < places[System.Array.IndexOf(pieces, p)].y - 0.3f);
            Click("Reset Title");
            Assert.True(title.GetCurrentAnimatorStateInfo(0).IsName("Static"));
            Assert.Equal(places, pieces.Select(p => p.transform.localPosition));

            // Steps are counted from log lines, so Complete Step must start at least one new step.
            int steps = log.Count(l => l.StartsWith("Starting Step"));
            Click("Complete Step");
            Assert.True(log.Count(l => l.StartsWith("Starting Step")) > steps);
            Click("Complete Tutorial");
            Assert.True(Controllers.tutorialController.IsCompleted());
            Assert.Equal(1, PlayerPrefs.GetInt("tutorialCompleted"));
            Click("Clear PlayerPrefs");
            // Clearing PlayerPrefs drops the tutorial flag that Complete Tutorial just set.
            Assert.False(PlayerPrefs.HasKey("tutorialCompleted"));

            Click("Send Achievement");
            Assert.Contains("ON_THE_FIRST_DAY", SteamUserStats.unlocked);
            Click("Reset Achievements");
            Assert.Empty(SteamUserStats.unlocked);
            // Resetting empties the stub's unlocked list and records the cleared achievement.
            Assert.Contains("ON_THE_FIRST_DAY", SteamUserStats.cleared);

            Click("Unlock Stone Tech");
            Assert.True(Controllers.techUpgrades.stoneBuilding);
            Click("Mute Music");
            Assert.Same(Controllers.audioController.soundOnlySnapshot, Controllers.audioController.mainMixer.currentSnapshot);

            // Scaled time runs the delays too.
            Click("Time Scale", "10");
            // At ten times speed, the 2.1 s wait covers the campfire's upgrade delay of up to 20
            // s. The old campfire object compares equal to null once it has been replaced.
            RunUntil(() => campfire == null, 2.1f, "the campfire's upgrade");
            // Time scale is put back to 1 so the remaining checks run at normal speed.
            Click("Time Scale", "1");

            Assert.Empty(exceptions);
        }

        [Fact]
        public void DevSavedGamesSaveLoadAndDelete()
        {
            StartPlaying();
            ShowDevPanel();
            Click("Save Game");
            Assert.True(File.Exists(SaveFile));
            float x = ruler.transform.position.x;
            Hold("Horizontal", 1f, 1.5f);
            Assert.True(ruler.transform.position.x > x + 1f);

            Click("Load Game");
            // Loading restores the saved position to within 0.1 units, undoing the ride of more
            // than 1 unit.
            Assert.Equal(x, ruler.transform.position.x, 1);
            Click("Delete Game");
            Assert.False(File.Exists(SaveFile));
            Assert.Empty(exceptions);

            // Without a save, loading throws: the error is logged and the next frame runs.
            int frame = Time.frameCount;
            Click("Load Game");
            // The failed load leaves exactly one logged exception, and the frame counter shows the
            // loop advanced one frame.
            Assert.Contains("FileNotFoundException", Assert.Single(exceptions));
            Assert.Equal(frame + 1, Time.frameCount);
        }

        [Fact]
        public void DevSoundsPlayAnyEmitterAtASpeakerInView()
        {
            StartPlaying();
            ShowDevPanel();
            Click("LostCrown");
            var speaker = All<SpriteFX>().Single(s => s.name.StartsWith("Speaker"));
            // The speaker is placed at the camera's x, which keeps it in view.
            Assert.Equal(Camera.main.transform.position.x, speaker.transform.position.x, 1);
            Assert.Contains(All<AudioSource>(), s => s.isPlaying && s.clip.name == "LostCrown");
            Host.Run(5.5f);
            // After 5.5 s the speaker has been destroyed, so Unity's equality reports it as null.
            Assert.True(speaker == null);
        }

        [Fact]
        public void DevSpawningSpawnsAPrefabAtTheTypedDistanceAndTheCameraCanFollowIt()
        {
            StartPlaying();
            ShowDevPanel();
            Click("Spawn Distance", "6");
            // As with the blend time, text that isn't a number leaves the distance at 6.
            Click("Spawn Distance", "far");
            float x = Camera.main.transform.position.x;
            Click("Spawn Deer Button");
            var deer = One<DevPanelSpawning>().lastSpawned;
            Assert.NotNull(deer.GetComponent<Deer>());
            Assert.Equal(x + 6f, deer.transform.position.x, 0);
            // The deer keeps its prefab's height, so only x is offset from the camera.
            Assert.Equal(Prefabs.Deer.transform.localPosition.y, deer.transform.position.y, 1);

            Click("Lock On Spawn");
            Host.Run(3f);
            Assert.Equal(deer.transform.position.x, Camera.main.transform.position.x, 0);

            // A peasant spawned beside a shop's bow takes it.
            Click("Lock On Player");
            Controllers.tutorialController.CompleteTutorial();
            UpgradeCastleTo(CastleLevel.Castle1);
            Buy(Blocks.ShopBowX, Prefabs.ShopBow.price, () => All<DroppableTool>().Any(t => t.CompareTag("Bow")), "a bow");
            // A distance of 0 spawns the peasant beside the camera. Lock On Player is set at 467,
            // so the peasant appears by the ruler at the bow shop, where the bow was bought.
            Click("Spawn Distance", "0");
            Click("Spawn Peasant Button");
            RunUntil(() => All<Archer>().Length == 1, 30f, "the peasant to take the bow");
        }
    }
}
