using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    // The living world around the ruler: fire and what it sets alight, the ambient regions, the
    // backdrops the level scatters, the sky's clouds.
    public static partial class Prefabs
    {
        // The game's name standing at the start, which crumbles when the ruler or a beggar comes near.
        public static Title Title => Get("Title", () =>
        {
            var go = DebrisInto(New("Title"), 3f, 1.5f);
            // From 2.2 s, as its sound starts (Title.Crumble), the pieces fall a quarter at a time (DebrisGroup).
            var crumble = Art.Animation("Crumble", 3.2f, false);
            crumble.events = System.Array.ConvertAll(new[] { 0.25f, 0.5f, 0.75f, 1f },
                p => new AnimationEvent { time = 2.2f + (p - 0.25f) * 1.2f, functionName = "CrumblePercentage", floatParameter = p });
            go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = "Title",
                clips = { Art.Animation("Static", 1f, true), crumble }
            };
            var title = go.AddComponent<Title>();
            title.crumblingSound = Sound("TitleCrumbles", 3f);
            Persist(go, "Prefabs/World/Title", false);
            return title;
        });

        public static AnimationCurve Curve(float t0, float v0, float t1, float v1) =>
            new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));

        // What a Flammable gets when it catches (Holder.firePrefab): the flame that fits its size.
        public static Fire Fire => Get("Fire", () => FireOn(New("Fire"), false, 2f));

        static Fire FireOn(GameObject go, bool atNightOnly, float heat)
        {
            Child(go, "Light").AddComponent<Light>();
            var fire = go.AddComponent<Fire>();
            fire.burnsAtNightOnly = atNightOnly;
            fire.heat = heat;
            fire.flamePrefabs = new List<Flame> { Flame("Small", 1f), Flame("Large", 2.5f) };
            fire.sizeToStrengthCurve = Curve(0f, 0.2f, 4f, 1f);
            fire.intensityCurve = Curve(0f, 0.5f, 1f, 2f);
            fire.rangeCurve = Curve(0f, 3f, 1f, 10f);
            fire.zCurve = Curve(0f, -0.5f, 1f, -1.5f);
            // Brighter in the dark.
            fire.ambientIntensity = Curve(0f, 1f, 1f, 0.3f);
            return fire;
        }

        static Flame Flame(string name, float size) => Get("Flame " + name, () =>
        {
            var flame = Look(New("Flame" + name), size * 0.8f, size).gameObject.AddComponent<Flame>();
            flame.size = new Vector2(size, size);
            return flame;
        });

        // A beacon's woodpile: its kindling lights at dusk and sets the pile alight.
        public static Flammable Woodpile => Get("Woodpile", () =>
        {
            var pile = Flammable("Woodpile", 1.5f, 1f, 1f);
            FireOn(Child(pile.gameObject, "Kindling", 0f, 0.3f), true, 1.5f);
            Persist(pile.gameObject, "Prefabs/World/Woodpile", false);
            return pile;
        });

        // Catches only from a fire hotter than the kindling.
        public static Flammable Brushwood => Get("Brushwood", () =>
        {
            var brush = Flammable("Brushwood", 1f, 0.6f, 2f);
            brush.gameObject.AddComponent<AffectedByWind>();
            Persist(brush.gameObject, "Prefabs/World/Brushwood", false);
            return brush;
        });

        static Flammable Flammable(string name, float width, float height, float minHeat)
        {
            var go = New(name, null, Layers.Flammable);
            Look(go, width, height);
            Box(go, width, height, true);
            var flammable = go.AddComponent<Flammable>();
            flammable.minIgnitionHeat = minHeat;
            return flammable;
        }

        // The camera's place in these sets the ambience and the forest's light (AmbientController).
        public static AmbientRegion ForestAmbience => Get("ForestAmbience", () => Region("ForestAmbience", AmbientController.Region.Forest, 4f));
        public static AmbientRegion CastleAmbience => Get("CastleAmbience", () => Region("CastleAmbience", AmbientController.Region.Castle, 8f));

        static AmbientRegion Region(string name, AmbientController.Region kind, float edgeWidth)
        {
            var go = New(name);
            var region = go.AddComponent<AmbientRegion>();
            region.region = kind;
            region.edgeWidth = edgeWidth;
            var gaps = go.GetComponent<GAPS>();
            gaps.size = new Vector2(1f, 8f);
            gaps.offset = new Vector2(0f, 4f);
            Persist(go, "Prefabs/World/" + name, false);
            return region;
        }

        // Hills the level scatters over every tile (Tile.scatter<name>) into a parallax layer.
        public static ScatteredObject BackdropFar => Backdrop("BackdropFar", ContentLayers.BackdropFarLayer, 12f, 6f, 16f);
        public static ScatteredObject BackdropNear => Backdrop("BackdropNear", ContentLayers.BackdropNearLayer, 8f, 4f, 10f);

        static ScatteredObject Backdrop(string name, ContentLayers layer, float width, float height, float spacing) => Get(name, () =>
        {
            var go = New(name);
            Look(go, width, height);
            var scattered = go.AddComponent<ScatteredObject>();
            scattered.layer = layer;
            scattered.spacing = spacing;
            scattered.avoidOverlapWith = new List<string>();
            Persist(go, "Prefabs/World/" + name, false);
            return scattered;
        });

        public static Cloud Cloud => Get("Cloud", () =>
        {
            var cloud = Look(New("Cloud"), 4f, 1.5f, 0.5f, 0.5f).gameObject.AddComponent<Cloud>();
            cloud.lifetime = 120f;
            cloud.baseColor = new BlenderColorReference();
            return cloud;
        });
    }
}
