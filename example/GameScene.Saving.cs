namespace Example
{
    public static partial class GameScene
    {
        // A continued game re-creates what the save lists from the prefabs registered under their
        // paths, and never loads the blocks: the wildlife's spawners are touched here (the other
        // areas touch theirs in their own hooks).
        static partial void BuildSaving()
        {
            _ = Prefabs.DeerPopulation;
            _ = Prefabs.RabbitPopulation;
            _ = Prefabs.BirdsShrub;
        }
    }
}
