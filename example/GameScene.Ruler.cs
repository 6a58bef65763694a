using UnityEngine;

namespace Example
{
    public static partial class GameScene
    {
        const int BagCoins = 44;

        // The chains the ruler buys along (campfire → castle stages, wreck → wall), his crown, Holder's
        // walls, towers and grass, the pools of leaves felled trees shed and of perfect arrows' trails,
        // the coins in his bag, and the layer collisions his things need.
        static partial void BuildRuler()
        {
            Prefabs.Campfire.nextPrefab = Prefabs.Castle(1).gameObject;
            Prefabs.WallWreck.nextPrefab = Prefabs.Wall(1).gameObject;
            Prefabs.Player.crownPrefab = Prefabs.Crown;
            holder.wallPrefabs = new[] { Prefabs.Wall(1), Prefabs.Wall(2), Prefabs.Wall(3), Prefabs.Wall(4) };
            holder.towerPrefabs = new[] { Prefabs.Tower(2), Prefabs.Tower(3), Prefabs.Tower(4) };
            holder.grassPrefab = Prefabs.Grass;
            holder.grassSprites.AddRange(Art.Sprites((Grass.MaxStage + 1) * 8, 0.5f, 0.5f, 0f));
            // Persisted prefabs a continued game re-creates.
            _ = Prefabs.WallFoundation;
            _ = Prefabs.TowerFoundation;
            foreach (var tag in new[] { "ShopBow", "ShopHammer", "ShopScythe", "Workshop" })
                _ = Prefabs.Placeholder(tag);
            _ = Prefabs.FellableTree;
            _ = Prefabs.BannerStand;
            _ = Prefabs.Shrine;
            _ = Prefabs.MasonShrineFoundation;
            _ = Prefabs.StatueFoundation(Statue.Deity.Archer);
            _ = Prefabs.StatueFoundation(Statue.Deity.Worker);
            _ = Prefabs.GrassEdge;
            _ = Prefabs.Edge(Kingdom.Side.Left);
            _ = Prefabs.Edge(Kingdom.Side.Right);

            Scenes.Object("Leaves Pool").AddComponent<ObjectPool>().prefab = Prefabs.Leaves;
            Scenes.Object("HoofDust Pool").AddComponent<ObjectPool>().prefab = Prefabs.HoofDust;
            Prefabs.Arrow.trailPrefab = Prefabs.ArrowTrail;
            Scenes.Object("ArrowTrail Pool").AddComponent<ObjectPool>().prefab = Prefabs.ArrowTrail;

            // The bag: stacked coins rest on its bottom, the ones past capacity fall through into the
            // trigger under it and are dropped from the wallet (BagCoin, CoinBag.CoinFell).
            var bag = Object.FindObjectOfType<CoinBag>().gameObject;
            for (int i = 0; i < BagCoins; i++)
                Object.Instantiate(Prefabs.BagCoin).transform.SetParent(bag.transform, false);
            var bottom = Scenes.Object("Bottom", bag.transform, 0f, -0.1f);
            bottom.layer = LayerMask.NameToLayer("CoinBag");
            bottom.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.2f);
            var spill = Scenes.Object("Spill", bag.transform, 0f, -0.6f);
            spill.layer = LayerMask.NameToLayer("CoinBagSpill");
            var trigger = spill.AddComponent<BoxCollider2D>();
            trigger.size = new Vector2(1f, 0.4f);
            trigger.isTrigger = true;

            // Bag coins and debris touch only each other, the bag and the ground (moved off the default
            // layer, where the start line's trigger is); the ruler rides through walls, and only he is
            // stopped at the world's ends.
            level.ground.layer = LayerMask.NameToLayer("Ground");
            int[] debris = { LayerMask.NameToLayer(Layers.Debris1), LayerMask.NameToLayer(Layers.Debris2) };
            int bagLayer = bottom.layer, spillLayer = spill.layer, loose = LayerMask.NameToLayer(Layers.CollideWithGround);
            for (int layer = 0; layer < 32; layer++)
            {
                bool touchesDebris = layer == debris[0] || layer == debris[1] || layer == bagLayer || layer == level.ground.layer;
                foreach (int d in debris)
                    Physics2D.IgnoreLayerCollision(d, layer, !touchesDebris);
                Physics2D.IgnoreLayerCollision(bagLayer, layer, layer != debris[0] && layer != debris[1]);
                Physics2D.IgnoreLayerCollision(spillLayer, layer, layer != loose);
                // What falls (coins, tools, the crown, the dying) lands on the ground alone.
                Physics2D.IgnoreLayerCollision(loose, layer, layer != level.ground.layer && layer != spillLayer);
            }
            int player = LayerMask.NameToLayer(Layers.Player), playerObstacles = LayerMask.NameToLayer(Layers.CollideWithPlayerObstacles);
            Physics2D.IgnoreLayerCollision(player, LayerMask.NameToLayer(Layers.Obstacles));
            for (int layer = 0; layer < 32; layer++)
                Physics2D.IgnoreLayerCollision(playerObstacles, layer, layer != player);
        }
    }
}
