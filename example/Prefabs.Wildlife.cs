using NodeCanvas.StateMachines;
using UnityEngine;

namespace Example
{
    // Wildlife (the deer is in Prefabs.cs): rabbits that graze (the GrassEater graph), birds and the
    // shrubs they peck in, and the populations that keep a region stocked.
    public static partial class Prefabs
    {
        public static Wildlife Rabbit => Get("Rabbit", () =>
        {
            var go = New("Rabbit", "Wildlife", Layers.Wildlife);
            go.AddComponent<Rigidbody2D>();
            Box(go, 0.5f, 0.5f, false);
            Look(go, 0.6f, 0.6f);
            go.AddComponent<Animator>();
            go.AddComponent<Mover>();
            var tasks = go.AddComponent<TaskManager>();
            tasks.walkSpeed = 1f;
            tasks.runSpeed = 3f;
            var living = go.AddComponent<Living>();
            living.hitSound = Sound("RabbitHit");
            living.dieSound = Sound("RabbitDie");
            var eater = go.AddComponent<GrassEater>();
            eater.offset = new Vector2(0.3f, 0.1f);
            eater.duration = 4f;
            eater.biteInterval = 1f;
            eater.minimumGrassState = 1;
            eater.needsGrass = true;
            go.AddComponent<FSMOwner>().graph = Resources.Load<FSM>("Graphs/GrassEater");
            return go.AddComponent<Wildlife>();
        });

        public static Bird Bird => Get("Bird", () =>
        {
            var go = New("Bird");
            Look(go, 0.3f, 0.3f);
            go.AddComponent<Animator>();
            return go.AddComponent<Bird>();
        });

        public static BirdsShrub BirdsShrub => Get("BirdsShrub", () =>
        {
            var go = New("BirdsShrub");
            Look(go, 1.5f, 1.2f);
            var shrub = go.AddComponent<BirdsShrub>();
            shrub.birdPrefab = Bird;
            shrub.spawnInterval = 30f;
            shrub.maxBirds = 4;
            Persist(go, "Prefabs/BirdsShrub", false);
            return shrub;
        });

        // The populations Blocks.Wildlife places (touched at game-scene build, so a continued game finds them).
        public static PopulationController DeerPopulation => Population(Deer, 0.1f);
        public static PopulationController RabbitPopulation => Population(Rabbit, 0.25f);

        // Stocks the region of its GAPS (one unit wide, stretched by its scale to the block's width,
        // which a saved game keeps; 4 high) with the animal, one more every interval.
        static PopulationController Population(Wildlife animal, float density) =>
            Get("Population " + animal.name + " " + density, () =>
            {
                var go = New(animal.name + " Population");
                go.AddComponent<GAPS>().size = new Vector2(1f, 4f);
                var population = go.AddComponent<PopulationController>();
                population.prefab = animal;
                population.density = density;
                population.updateInterval = 15f;
                population.minimumRegionSize = 4f;
                Persist(go, "Prefabs/" + animal.name + "Population", false);
                return population;
            });
    }
}
