using UnityEngine;

namespace Example
{
    public static partial class Blocks
    {
        // The forests' and the castle's ambience, a woodcutter's beacon in each wood, and the title (right
        // of the campfire, out of its scan's reach of the ruler's start and of the beggars' camps).
        static partial void BuildWorld()
        {
            Across(forest, Prefabs.ForestAmbience);
            Across(center, Prefabs.CastleAmbience);
            forest.Add(Prefabs.Woodpile, forest.width / 2f - 1f);
            forest.Add(Prefabs.Brushwood, forest.width / 2f + 0.6f);
            center.Add(Prefabs.Title, center.Local(5f));
        }

        // A region over the whole block: one unit wide, stretched by its scale (which a saved game
        // keeps) to the block's width.
        static void Across(Block block, Component region) =>
            block.Add(region, block.width / 2f).transform.localScale = new Vector3(block.width, 1f, 1f);
    }
}
