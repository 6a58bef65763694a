using UnityEngine;

namespace Example
{
    public static partial class GameScene
    {
        // EnemyController's enemies and waves (its enemyHealth is set with the hub), their pools, and
        // the layer collisions enemies need: their solid bodies meet walls and ground, a retreating
        // troll's only the ground.
        static partial void BuildEnemies()
        {
            _ = Prefabs.Portal;
            enemyController.trollPrefab = Prefabs.Troll.GetComponent<Enemy>();
            enemyController.ogrePrefab = Prefabs.Ogre.GetComponent<Enemy>();
            enemyController.wavesEnabled = true;
            enemyController.finalWave = Resources.Load<Wave>("Waves/Final");
            enemyController.debugWave = Resources.Load<Wave>("Waves/Raid");

            // Enemies come from their pools and go back to them (Troll.RetreatTaskInteraction).
            Scenes.Object("Troll Pool").AddComponent<Lean.LeanPool>().prefab = Prefabs.Troll.gameObject;
            Scenes.Object("Ogre Pool").AddComponent<Lean.LeanPool>().prefab = Prefabs.Ogre.gameObject;
            Scenes.Object("OgreBash Pool").AddComponent<ObjectPool>().prefab = Prefabs.OgreBashParticles;

            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer(Layers.CollideWithGround), LayerMask.NameToLayer(Layers.Obstacles));
        }
    }
}
