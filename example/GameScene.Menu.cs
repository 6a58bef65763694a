/*
 * Builds the pause menu, the credits and the developer panel as UI objects, and hooks each
 * widget's event to a handler on its component. Widget makes a Selectable through Ui and gives it
 * a child Text named "Label" that holds the widget's name. The Add* helpers set a widget's
 * starting value first and attach its listener after. Entry also tags a widget with its
 * Menu.Buttons id. The developer panel reads prefabs from holder and enemyController, and looks up
 * a Language and an AudioController with FindObjectOfType, so all of these must exist before
 * BuildMenu runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    // The pause menu (in Game.menu), the credits it shows and the developer panel, wired as the scene
    // wires them: each Button, Toggle, Slider and InputField calls its script's public handler. Entries
    // are named for the `click` command; labels come from the language texts (MenuButton).
    public static partial class GameScene
    {
        static partial void BuildMenu()
        {
            // The pause menu must come first because it turns game.menu into a canvas. The
            // developer panel builds its own canvas.
            BuildPauseMenu();
            BuildCredits();
            BuildDevPanel();
        }

        /// <summary>
        /// A bare object with a RectTransform, so it can be laid out under a canvas. It has no
        /// graphic and no layout component of its own.
        /// </summary>
        static GameObject Panel(string name, Transform parent)
        {
            var go = Scenes.Object(name, parent);
            go.AddComponent<RectTransform>();
            return go;
        }

        /// <summary>
        /// The label starts as the widget's name. On dev panel widgets it stays that way.
        /// </summary>
        static T Widget<T>(Transform parent, string name) where T : Selectable
        {
            var widget = Ui<T>(name, parent);
            Ui<Text>("Label", widget.transform).text = name;
            return widget;
        }

        /// <summary>
        /// Some buttons get no handler here, such as "Blender State", "Language Choice" and "Sound
        /// Choice". Their scripts keep the returned Button in a field instead.
        /// </summary>
        static Button AddButton(Transform parent, string name, UnityAction onClick = null)
        {
            var button = Widget<Button>(parent, name);
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        static Toggle AddToggle(Transform parent, string name, bool isOn, UnityAction<bool> onChanged)
        {
            var toggle = Widget<Toggle>(parent, name);
            // Setting isOn before AddListener means the starting value never reaches onChanged.
            toggle.isOn = isOn;
            toggle.onValueChanged.AddListener(onChanged);
            return toggle;
        }

        static Slider AddSlider(Transform parent, string name, float min, float max, float value, UnityAction<float> onChanged)
        {
            var slider = Widget<Slider>(parent, name);
            // The range is set before the value because Slider clamps value to its current range.
            // With the default 0..1 range, setting 5 first would store 1.
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            slider.onValueChanged.AddListener(onChanged);
            return slider;
        }

        static InputField AddField(Transform parent, string name, string text, UnityAction<string> onEndEdit)
        {
            var field = Widget<InputField>(parent, name);
            // The text is set before the listener, and onEndEdit fires only when the user finishes
            // editing, so the default text does not call the handler.
            field.text = text;
            field.onEndEdit.AddListener(onEndEdit);
            return field;
        }

        static T Entry<T>(Transform parent, Menu.Buttons id) where T : Selectable
        {
            // The object takes the enum's name, so Menu.Buttons.Resume becomes a widget named
            // "Resume".
            var widget = Widget<T>(parent, id.ToString());
            widget.gameObject.AddComponent<MenuButton>().button = id;
            return widget;
        }

        static void BuildPauseMenu()
        {
            var go = game.menu;
            go.AddComponent<RectTransform>();
            // The scene's own camera (Camera.main finds it only once the built scene is enabled).
            go.AddComponent<Canvas>().worldCamera = camera;
            var menu = go.AddComponent<Menu>();
            // Runs 0.4 → 1 → 0.4 across 0..1, a symmetric pulse that peaks halfway.
            menu.lightIntensityCurve = new AnimationCurve(new Keyframe(0f, 0.4f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.4f));
            menu.selectSound = Prefabs.Sound("MenuSelect", 0.2f);
            var t = go.transform;
            Scenes.Object("Light A", t).AddComponent<Light>();
            Scenes.Object("Light B", t).AddComponent<Light>();
            // The stored banner's preview (Menu.UpdateShieldButton recolours the pattern's own material).
            menu.pattern = Ui<Image>("Banner Pattern", t);
            menu.pattern.material = Art.Material("Sprites/Recolor");
            menu.emblem = Ui<Image>("Banner Emblem", t);
            menu.shine = Ui<Image>("Banner Shine", t);

            Entry<Button>(t, Menu.Buttons.Resume).onClick.AddListener(menu.ResumeButton);
            Entry<Button>(t, Menu.Buttons.Save).onClick.AddListener(menu.SaveButton);
            Entry<Button>(t, Menu.Buttons.Restart).onClick.AddListener(menu.RestartButton);
            // Entry sets no range, so the sound slider keeps Slider's default range of 0..1.
            var sound = Entry<Slider>(t, Menu.Buttons.Sound);
            sound.onValueChanged.AddListener(menu.SetSoundSlider);
            Entry<Toggle>(t, Menu.Buttons.FullScreen).onValueChanged.AddListener(menu.SetFullScreenToggle);
            Entry<Button>(t, Menu.Buttons.Language).onClick.AddListener(menu.LanguageButton);
            Entry<Button>(t, Menu.Buttons.Credits).onClick.AddListener(menu.CreditsButton);
            // Clear has no text of its own in the languages: its label stays as set here.
            Entry<Button>(t, Menu.Buttons.Clear).onClick.AddListener(menu.ClearButton);
            Entry<Button>(t, Menu.Buttons.Exit).onClick.AddListener(menu.ExitButton);
        }

        // Rows as CreditType lays them out; an action closes them (Game).
        static void BuildCredits()
        {
            // The RectTransform that AddComponent returns is the parent for every credit row.
            var t = game.credits.AddComponent<RectTransform>();
            Ui<Text>(CreditType.Title.ToString(), t).text = "Kingdom";
            Ui<Text>(CreditType.SingleColumn.ToString(), t).text = "The game's scripts, run by a console host";
            // The two-column row is an empty panel holding a "Left" text and a "Right" text.
            var columns = Panel(CreditType.TwoColumns.ToString(), t).transform;
            Ui<Text>("Left", columns).text = "Engine and packages";
            Ui<Text>("Right", columns).text = "stand-ins";
        }

        // Hidden until Tab is pressed three times (DevPanel); one part per script.
        static void BuildDevPanel()
        {
            // The null parent makes this a root object with its own Canvas, separate from the
            // pause menu's canvas.
            var panel = Panel("Dev Panel", null);
            panel.AddComponent<Canvas>();
            panel.AddComponent<CanvasGroup>();
            panel.AddComponent<DevPanel>();
            var root = panel.transform;

            var blender = Panel("Blender", root).AddComponent<DevPanelBlender>();
            blender.blenderButton = AddButton(blender.transform, "Blender State");
            blender.blendTimeField = AddField(blender.transform, "Blend Time", "1", blender.SetBlendTime);

            var cam = Panel("Camera", root).AddComponent<DevPanelCamera>();
            var t = cam.transform;
            // These toggles and the slider write straight into the camera script's fields through
            // lambdas. All of them start off or at zero.
            cam.lockToggle = AddToggle(t, "Lock On Player", false, on => cam.lockOnPlayer = on);
            cam.autoPanToggle = AddToggle(t, "Auto Pan", false, on => cam.autoPan = on);
            AddSlider(t, "Auto Pan Speed", -10f, 10f, 0f, speed => cam.autoPanSpeed = speed);
            AddButton(t, "Lock On Spawn", cam.LockCameraToLastSpawn);
            AddButton(t, "Camera Left", () => cam.MoveCamera(-4f));
            AddButton(t, "Camera Right", () => cam.MoveCamera(4f));

            var clock = Panel("Director", root).AddComponent<DevPanelDirector>();
            // Copying director into a local means the Play toggle controls the director as it was
            // at build time.
            var timeline = director;
            t = clock.transform;
            clock.timeField = Ui<Text>("Time", t);
            clock.infoField = Ui<Text>("Next Event", t);
            clock.playToggle = AddToggle(t, "Play", false, on => timeline.playing = on);
            AddButton(t, "Skip Hour", clock.SkipHour);
            AddButton(t, "Skip Day", clock.SkipDay);

            var language = Panel("Language", root).AddComponent<DevPanelLanguage>();
            language.languageButton = AddButton(language.transform, "Language Choice");
            var presets = Object.FindObjectOfType<Language>();
            // The array order is default, keyboard, XBOX, PS. Without a Language in the scene,
            // presets is null and this line throws.
            language.controlSchemes = new[] { presets.defaultControls, presets.keyboardControls, presets.XBOXControls, presets.PSControls };

            var other = Panel("Other", root).AddComponent<DevPanelOther>();
            t = other.transform;
            // Needs an AudioController already in the scene, for the same reason.
            other.mainMixer = Object.FindObjectOfType<AudioController>().mainMixer;
            AddSlider(t, "Time Scale", 0f, 10f, 1f, scale => other.timeScale = scale);
            AddToggle(t, "Suppress Wind", false, on => other.suppressWind = on);
            // The toggle starts from wavesEnabled and skipSpecialWaves as they stand when the
            // panel is built. It does not follow later changes.
            AddToggle(t, "Enable Enemies", enemyController.wavesEnabled, on => other.enableEnemies = on);
            AddToggle(t, "Auto Upgrade", false, on => other.autoUpgrade = on);
            AddToggle(t, "No Upgrade Cooldown", false, on => other.disableUpgradeCooldown = on);
            AddToggle(t, "Hide Coin Bag", false, on => other.hideCoinBag = on);
            AddToggle(t, "Infinite Stamina", false, on => other.infiniteStamina = on);
            other.specialWaveToggle = AddToggle(t, "Skip Special Waves", enemyController.skipSpecialWaves, on => other.skipSpecialWaves = on);
            // Each key becomes a button's name and label. A repeated key would throw while the
            // dictionary is being built.
            var actions = new Dictionary<string, UnityAction>
            {
                { "Get Coins", other.GetCoins }, { "Just 1 Coin", other.Just1Coin }, { "Just 2 Coins", other.Just2Coins },
                { "Random Appearance", other.RandomAppearance }, { "Spawn Wave", other.SpawnWave },
                { "Complete Tutorial", other.CompleteTutorial }, { "Complete Step", other.CompleteCurrentStep },
                { "Clear PlayerPrefs", other.ClearPlayerPrefs }, { "Reset Achievements", other.ResetAchievements },
                { "Send Achievement", other.SendAchievement }, { "Reset Title", other.ResetTitle }, { "Retreat", other.Retreat },
                { "Destroy Portals", other.DestroyPortals }, { "Unlock Stone Tech", other.UnlockStoneTech }, { "Mute Music", other.MuteMusic },
            };
            foreach (var action in actions)
                AddButton(t, action.Key, action.Value);

            var saves = Panel("Saved Games", root).AddComponent<DevPanelSavedGames>();
            AddButton(saves.transform, "Save Game", saves.Save);
            AddButton(saves.transform, "Load Game", saves.Load);
            AddButton(saves.transform, "Delete Game", saves.Delete);

            var sounds = Panel("Sounds", root).AddComponent<DevPanelSounds>();
            sounds.audioButton = AddButton(sounds.transform, "Sound Choice");
            sounds.speakerPrefab = Prefabs.Speaker;

            // The characters and creatures the other areas have built.
            var spawning = Panel("Spawning", root).AddComponent<DevPanelSpawning>();
            spawning.spawnButton = AddButton(spawning.transform, "Spawn Choice");
            // The spawn distance offset starts at "0". SetSpawnDistanceOffset gets the text only
            // when editing ends.
            spawning.spawnPositionInputField = AddField(spawning.transform, "Spawn Distance", "0", spawning.SetSpawnDistanceOffset);
            // The nine components are turned into their GameObjects. A prefab not yet set on
            // holder or enemyController would make p.gameObject throw here.
            spawning.spawnablePrefabs = System.Array.ConvertAll(new Component[] { Prefabs.Deer, holder.beggarPrefab, holder.peasantPrefab, holder.archerPrefab,
                holder.workerPrefab, holder.farmerPrefab, holder.knightPrefab, enemyController.trollPrefab, enemyController.ogrePrefab }, p => p.gameObject);
        }
    }
}
