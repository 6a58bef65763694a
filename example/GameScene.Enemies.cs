using UnityEngine;

namespace Example
{
    public static partial class GameScene
    {
        // EnemyController's enemies and waves (its enemyHealth is set with the hub), their pools, and
        // the portal a continued game re-creates. Their solid bodies meet walls and ground; a
        // retreating troll's, moved to CollideWithGround, only the ground (BuildRuler).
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
        }
    }
}
