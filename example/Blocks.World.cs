using UnityEngine;

namespace Example
{
    public static partial class Blocks
    {
        // The forests' and the castle's ambience, a woodcutter's beacon in each wood, and the title.
        static partial void BuildWorld()
        {
            Stretch(forest.Add(ContentLayers.GameLayer, Prefabs.ForestAmbience, forest.width / 2f), forest.width);
            Stretch(center.Add(ContentLayers.GameLayer, Prefabs.CastleAmbience, center.Local(CampfireX)), center.width);
            forest.Add(ContentLayers.GameLayer, Prefabs.Woodpile, forest.width / 2f - 1f);
            forest.Add(ContentLayers.GameLayer, Prefabs.Brushwood, forest.width / 2f + 0.6f);
            center.Add(ContentLayers.GameLayer, Prefabs.Title, center.Local(GameScene.IntroTargetX + 1f));
        }

        // Regions are one unit wide; their scale (which a saved game keeps) sets the width.
        static void Stretch(Component c, float width) => c.transform.localScale = new Vector3(width, 1f, 1f);
    }
}
