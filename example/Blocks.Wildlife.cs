namespace Example
{
    public static partial class Blocks
    {
        // Deer in the woods; rabbits and a shrub of birds on the grassy outskirts. Called from
        // BuildEnemies, once the ruler's outskirts exist.
        static void BuildWildlife()
        {
            Across(forest, Prefabs.DeerPopulation);

            Across(outskirts, Prefabs.RabbitPopulation);
            outskirts.Add(Prefabs.BirdsShrub, outskirts.width - 1.5f);
        }
    }
}
