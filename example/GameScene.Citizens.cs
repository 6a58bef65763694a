using UnityEngine;

namespace Example
{
    public static partial class GameScene
    {
        // Holder's character prefabs and farmland, the beggar spawner at the forest edges, and the
        // project's layer collisions for citizens: arrows pass through the people who shoot them (the
        // bodies that keep citizens on the ground touch nothing but the ground, as BuildRuler sets).
        static partial void BuildCitizens()
        {
            holder.beggarPrefab = Prefabs.Beggar.GetComponent<Character>();
            holder.peasantPrefab = Prefabs.Peasant.GetComponent<Character>();
            holder.archerPrefab = Prefabs.Archer.GetComponent<Character>();
            holder.workerPrefab = Prefabs.Worker.GetComponent<Character>();
            holder.farmerPrefab = Prefabs.Farmer.GetComponent<Character>();
            holder.knightPrefab = Prefabs.Knight.GetComponent<Character>();
            holder.farmlandPrefab = Prefabs.Farmland;
            // Persisted prefabs a continued game re-creates.
            _ = Prefabs.Farmhouse;
            _ = Prefabs.BeggarCamp;
            _ = Prefabs.MerchantSpawner;

            Scenes.Object("Beggar Spawner").AddComponent<BeggarController>().minBeggars = 3;

            int projectiles = LayerMask.NameToLayer(Layers.Projectiles);
            Physics2D.IgnoreLayerCollision(projectiles, LayerMask.NameToLayer(Layers.Citizens));
            Physics2D.IgnoreLayerCollision(projectiles, LayerMask.NameToLayer(Layers.Beggars));
        }
    }
}
