using System.Collections.Generic;
using ParticlePlayground;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    public static partial class GameScene
    {
        // The world's persisted prefabs, the achievements line on screen, pooled sounds, Holder's fire,
        // the parallax layers and the backdrops the level scatters into them, the sky, the hourly
        // ambience, and the printing of what the screen shows.
        static partial void BuildWorld()
        {
            // A continued game re-creates these (and the backdrops, touched below).
            _ = Prefabs.Woodpile;
            _ = Prefabs.Brushwood;
            _ = Prefabs.ForestAmbience;
            _ = Prefabs.CastleAmbience;
            _ = Prefabs.Title;

            var achievements = Object.FindObjectOfType<AchievementController>();
            achievements.logOnScreen = true;
            achievements.logText = Ui<Text>("Achievement Log", overlay);
            // The sounds heard most often come from pools (their prefabs exist by now).
            foreach (var sound in new[] { "HintStarted", "CoinPickup", "CoinDrop" })
                Prefabs.Sound(sound).usePool = true;

            holder.firePrefab = Prefabs.Fire;
            // Grass patches and the ground kept free of grass are there for queries: they touch nothing.
            int notGrassable = LayerMask.NameToLayer(Layers.NotGrassable);
            for (int layer = 0; layer < 32; layer++)
                Physics2D.IgnoreLayerCollision(notGrassable, layer);

            // The farther the layer, the less of the camera's motion it shows.
            Parallax(ContentLayers.BackdropFarLayer, 0.1f);
            Parallax(ContentLayers.BackdropNearLayer, 0.3f);
            Parallax(ContentLayers.BackgroundFarLayer, 0.6f);
            level.scatterableObjects.Add(Prefabs.BackdropFar);
            level.scatterableObjects.Add(Prefabs.BackdropNear);

            BuildSky();
            TimedLoop("Birdsong", 5f, 10f);
            TimedLoop("Crickets", 19f, 5f);
            Scenes.Object("Screen Texts").AddComponent<ScreenTexts>();
        }

        static void Parallax(ContentLayers layer, float ratio) =>
            level.transform.Find(layer.ToString()).gameObject.AddComponent<Parallax2D>().ratio = new Vector2(ratio, 1f);

        // Follows the camera across: clouds (as dense as the rain), sun and moon, stars, rain, water.
        static void BuildSky()
        {
            var sky = Scenes.Object("Sky");
            sky.AddComponent<Parallax2D>().ratio = new Vector2(0f, 1f);
            var clouds = sky.AddComponent<CloudController>();
            clouds.cloudPrefab = Prefabs.Cloud;
            clouds.depth = 10f;
            clouds.width = 16f;
            clouds.maxClouds = 8;
            clouds.density = new BlenderFloatReference();
            clouds.yCurve = Prefabs.Curve(0f, 6f, 1f, 4.5f);
            clouds.scaleCurve = Prefabs.Curve(0f, 0.5f, 1f, 1.5f);
            clouds.parallaxRatioCurve = Prefabs.Curve(0f, 0.1f, 1f, 0.6f);

            CelestialBody("Sun", sky.transform, 6f, 19f);
            CelestialBody("Moon", sky.transform, 19f, 6f);
            var stars = Scenes.Object("Stars", sky.transform, 0f, 4f).AddComponent<Stars>();
            Scenes.Object("Field", stars.transform).AddComponent<PlaygroundParticlesC>().particleCount = 200;

            var rain = Scenes.Object("Rain", sky.transform, 0f, 7f);
            var drops = rain.AddComponent<PlaygroundParticlesC>();
            drops.particleCount = 1000;
            drops.emit = false;
            drops.manipulators.Add(new ManipulatorObjectC());
            rain.AddComponent<Precipitation>();

            var water = Scenes.Sprite("Water", sky.transform, 24f, 1.5f);
            water.transform.localPosition = new Vector3(0f, -0.75f, 0f);
            water.sharedMaterial = Art.Material("Water");
            water.sharedMaterial.mainTexture = new Texture2D(256, 32);
            var reflection = water.gameObject.AddComponent<Water>();
            reflection.screenTexture = new RenderTexture(384, 216, 0);
            reflection.waterBuffer = new RenderTexture(384, 216, 0);
            reflection.maxDisplacement = new Vector2(4f, 2f);
        }

        static void CelestialBody(string name, Transform sky, float risesAt, float setsAt)
        {
            var body = Scenes.Sprite(name, sky, 1f, 1f).gameObject.AddComponent<CelestialBody>();
            Scenes.Sprite("Glow", body.transform, 3f, 3f);
            body.orbitScale = new Vector2(9f, 4.5f);
            body.orbitCenter = new Vector2(0f, 0.5f);
            body.risesAt = risesAt;
            body.setsAt = setsAt;
            body.tintColor = new BlenderColorReference();
            body.glowColor = new BlenderColorReference();
        }

        // A loop heard between two hours (TimeBasedAudio).
        static void TimedLoop(string name, float startTime, float endTime)
        {
            var go = Scenes.Object(name);
            var source = go.AddComponent<AudioSource>();
            source.clip = Art.Clip(name, 20f);
            source.loop = true;
            source.playOnAwake = false;
            var timed = go.AddComponent<TimeBasedAudio>();
            timed.startTime = startTime;
            timed.endTime = endTime;
        }
    }

    // Logs each text the screen shows as it appears or changes (hints, the overlay's texts, the
    // achievements line), so the console shows what a player would read.
    public class ScreenTexts : MonoBehaviour
    {
        readonly List<Text> _texts = new List<Text>();
        readonly Dictionary<Text, string> _shown = new Dictionary<Text, string>();

        void Start()
        {
            foreach (var hint in FindObjectsOfType<HintText>())
                _texts.Add(hint.GetComponentInChildren<Text>());
            var overlay = Controllers.game.textOverlay;
            _texts.AddRange(new[] { overlay.dayCounter, overlay.gameOverDays, overlay.gameOverText, overlay.restartHint,
                Controllers.achievementController.logText });
        }

        void LateUpdate()
        {
            foreach (var text in _texts)
            {
                bool shown = text != null && text.shownAlpha > 0f && text.text != "";
                if (shown && (!_shown.TryGetValue(text, out var was) || was != text.text))
                    Debug.Log((text.GetComponentInParent<HintText>() != null ? "Hint" : text.name) + ": " + text.text);
                _shown[text] = shown ? text.text : null;
            }
        }
    }
}
