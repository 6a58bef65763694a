namespace Example
{
    public static partial class Blocks
    {
        public static Block beggarCamp, farm, merchant;

        // A beggar camp just outside the woods on each side, a farmhouse in the open land, and the
        // merchant's spawner by the woods on one side.
        static partial void BuildCitizens()
        {
            beggarCamp = Make("BeggarCamp", 1, LevelBlockSide.Distribute, 0.55f, 0.58f, 2, 2);
            beggarCamp.Add(Prefabs.BeggarCamp, beggarCamp.width / 2f);

            farm = Make("Farm", 3, LevelBlockSide.Any, 0.3f, 0.5f, 1, 1);
            farm.Add(Prefabs.Farmhouse, farm.width / 2f);

            merchant = Make("Merchant", 1, LevelBlockSide.Any, 0.585f, 0.59f, 1, 1);
            merchant.Add(Prefabs.MerchantSpawner, merchant.width / 2f);
        }
    }
}
