using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    // The level blocks scene (build index 1), loaded additively by Level.Generate: a root tagged
    // LevelBlocks holding inactive LevelBlock templates. Each block is a row of ground tiles plus child
    // containers named after the content layers; Level clones every container's children into its own
    // layer of that name, shifted to where the block lands. Area files add blocks, or content to the
    // blocks below, in Blocks.<Area>.cs by implementing one of the Build* hooks with Make and Block.Add.
    public static partial class Blocks
    {
        public const float TileWidth = 4f;
        // World x of what the centre block holds (the block is centred on the campfire).
        public const float CampfireX = 0f;
        public const float PlayerX = -10f;
        public const float StartTriggerX = -7f;

        public sealed class Block
        {
            public readonly LevelBlock levelBlock;
            public readonly int width;

            internal Block(LevelBlock levelBlock, int width)
            {
                this.levelBlock = levelBlock;
                this.width = width;
            }

            public Transform Layer(ContentLayers layer)
            {
                var found = levelBlock.transform.Find(layer.ToString());
                return found != null ? found : Scenes.Object(layer.ToString(), levelBlock.transform).transform;
            }

            // A copy of the prefab at x from the block's left edge, in the game layer unless told.
            public T Add<T>(T prefab, float x, ContentLayers layer = ContentLayers.GameLayer) where T : Object
            {
                var copy = Object.Instantiate(prefab);
                var t = copy is GameObject go ? go.transform : (copy as Component).transform;
                t.SetParent(Layer(layer), false);
                t.localPosition = new Vector3(x, 0f, t.localPosition.z);
                return copy;
            }

            // The x from the left edge where a world x falls, for a block centred on the campfire.
            public float Local(float worldX) => worldX - CampfireX + width / 2f;
        }

        public static Transform root;
        public static Block center, forest, plains;

        static partial void BuildDays();
        static partial void BuildRuler();
        static partial void BuildCitizens();
        static partial void BuildEnemies();
        static partial void BuildSaving();
        static partial void BuildWorld();

        // A block of `tiles` ground tiles. Placement: `side`, a distance from the centre rolled in
        // [minDistance, maxDistance] (only the order counts), and how many copies a level takes (a
        // LevelBlockPool; maxCount < 0 means any number).
        public static Block Make(string name, int tiles, LevelBlockSide side, float minDistance, float maxDistance, int minCount = 0, int maxCount = -1)
        {
            var go = Scenes.Object(name, root);
            // A template never runs; Level activates the copies it places.
            go.SetActive(false);
            var levelBlock = go.AddComponent<LevelBlock>();
            levelBlock.pools = new List<LevelBlockPool>();
            levelBlock.side = side;
            levelBlock.minDistance = minDistance;
            levelBlock.maxDistance = maxDistance;
            if (maxCount >= 0)
            {
                var pool = go.AddComponent<LevelBlockPool>();
                pool.minCount = minCount;
                pool.maxCount = maxCount;
            }
            var block = new Block(levelBlock, Mathf.RoundToInt(tiles * TileWidth));
            foreach (ContentLayers layer in Enum.GetValues(typeof(ContentLayers)))
                block.Layer(layer);
            for (int i = 0; i < tiles; i++)
                block.Add(Prefabs.Tile, i * TileWidth);
            return block;
        }

        public static void Build()
        {
            root = Scenes.Object("Blocks", null, 0f, 0f, "LevelBlocks").transform;

            // The campfire with the ruler to its left, the start line between them.
            center = Make("Center", 8, LevelBlockSide.Any, 0f, 0f, 1, 1);
            center.levelBlock.absoluteCenter = true;
            center.Add(Prefabs.Campfire, center.Local(CampfireX));
            center.Add(Prefabs.Player, center.Local(PlayerX));
            center.Add(Prefabs.StartTrigger, center.Local(StartTriggerX));

            // Woods at both ends: their edges bound the open land (Kingdom.leftForest, rightForest).
            // Its trees are fellable (BuildRuler): felling the edge tree moves the edge to the next.
            forest = Make("Forest", 4, LevelBlockSide.Distribute, 0.6f, 1f, 2, 4);

            // Open land between the centre and the woods.
            plains = Make("Plains", 2, LevelBlockSide.Any, 0.1f, 0.5f);

            BuildDays();
            BuildRuler();
            BuildCitizens();
            BuildEnemies();
            BuildSaving();
            BuildWorld();
        }
    }
}
