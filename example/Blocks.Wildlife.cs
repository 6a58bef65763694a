namespace Example
{
    public static partial class Blocks
    {
        // Deer in the woods; rabbits and a shrub of birds on the grassy outskirts. Called from
        // BuildEnemies, once the ruler's outskirts exist.
        static void BuildWildlife()
        {
            Stretch(forest.Add(ContentLayers.GameLayer, Prefabs.DeerPopulation, forest.width / 2f), forest.width);

            Stretch(outskirts.Add(ContentLayers.GameLayer, Prefabs.RabbitPopulation, outskirts.width / 2f), outskirts.width);
            outskirts.Add(ContentLayers.GameLayer, Prefabs.BirdsShrub, outskirts.width - 1.5f);
        }
    }
}
