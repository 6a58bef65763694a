namespace Example
{
    public static partial class Blocks
    {
        public static Block portal, outerPortal;

        // A portal in a clearing among the woods on each side (Day.EventsWave needs one per side),
        // and an outer portal at each end of the land, where the final wave also comes from.
        static partial void BuildEnemies()
        {
            portal = Make("Portal", 3, LevelBlockSide.Distribute, 0.75f, 0.85f, 2, 2);
            portal.Add(Prefabs.Portal, portal.width / 2f);

            outerPortal = Make("OuterPortal", 2, LevelBlockSide.Distribute, 1.05f, 1.1f, 2, 2);
            outerPortal.Add(Prefabs.Portal, outerPortal.width / 2f).outerSpawner = true;

            BuildWildlife();
        }
    }
}
