namespace Example
{
    public static partial class Blocks
    {
        // World x of the ruler's things in the centre block.
        public const float WorkshopX = -6f, ShopBowX = -4f, ShopHammerX = 4f, ShopScytheX = 6.5f;
        public const float TowerX = 8.5f, WallX = 11f, BannerStandX = -13.5f, ShrineX = 13.5f;
        public const float GrassLeftX = -15.5f, GrassRightX = -11.5f;

        public static Block outskirts, monuments;

        // Around the campfire: where the castle stages open the shops and the workshop, wall and tower
        // foundations on both sides, grass by the ruler's start, the banner stand and the shrine outside
        // the walls. A wall foundation and grass in the open land and on the outskirts next to the
        // centre (walls there are far enough for border banners); the foundations of the mason's
        // shrine and of a statue of each deity between the centre and the left outskirts; a tree to
        // fell at each end of the woods; the horse rears at the world's ends.
        static partial void BuildRuler()
        {
            Add(center, Prefabs.Placeholder("Workshop"), WorkshopX);
            Add(center, Prefabs.Placeholder("ShopBow"), ShopBowX);
            Add(center, Prefabs.Placeholder("ShopHammer"), ShopHammerX);
            Add(center, Prefabs.Placeholder("ShopScythe"), ShopScytheX);
            foreach (float side in new[] { -1f, 1f })
            {
                Add(center, Prefabs.TowerFoundation, side * TowerX);
                Add(center, Prefabs.WallFoundation, side * WallX);
            }
            Add(center, Prefabs.BannerStand, BannerStandX);
            Add(center, Prefabs.Shrine, ShrineX);
            Grass(center, center.Local(GrassLeftX), center.Local(GrassRightX));

            plains.Add(Prefabs.WallFoundation, plains.width / 2f);
            Grass(plains, 0.5f, plains.width / 2f - 1f);
            outskirts = Make("Outskirts", 2, LevelBlockSide.Distribute, 0.2f, 0.3f, 2, 2);
            outskirts.Add(Prefabs.WallFoundation, outskirts.width / 2f);
            Grass(outskirts, 0.5f, outskirts.width / 2f - 1f);
            monuments = Make("Monuments", 3, LevelBlockSide.Left, 0.15f, 0.15f, 1, 1);
            monuments.Add(Prefabs.MasonShrineFoundation, 2f);
            monuments.Add(Prefabs.StatueFoundation(Statue.Deity.Archer), 6f);
            monuments.Add(Prefabs.StatueFoundation(Statue.Deity.Worker), 10f);

            for (float x = 1f; x < forest.width; x += 2f)
                forest.Add(Prefabs.FellableTree, x);

            foreach (var side in new[] { Kingdom.Side.Left, Kingdom.Side.Right })
            {
                var end = Make("Edge" + side, 1, side == Kingdom.Side.Left ? LevelBlockSide.Left : LevelBlockSide.Right, 10f, 10f, 1, 1);
                end.Add(Prefabs.Edge(side), end.width / 2f);
            }
        }

        static void Add<T>(Block block, T prefab, float worldX) where T : UnityEngine.Object =>
            block.Add(prefab, block.Local(worldX));

        // A seed that spreads between two edges (local x).
        static void Grass(Block block, float left, float right)
        {
            block.Add(Prefabs.GrassEdge, left - 0.75f);
            block.Add(Prefabs.GrassEdge, right + 0.75f);
            block.Add(Prefabs.Grass, (left + right) / 2f).quickExpansionSeed = true;
        }
    }
}
