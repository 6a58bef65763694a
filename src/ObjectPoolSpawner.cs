using UnityEngine;

/// <summary>
/// Attach to a gameobject in the scene instead of Instantiating them.
/// This allows the use of pooling instead.
/// Finds pool based on prefab.
/// </summary>
public class ObjectPoolSpawner : MonoBehaviour {
    /// <summary>
    /// Required for pools lookups.
    /// </summary>
    public GameObject prefab;

    private ObjectPool _pool;

    void Awake() {
        // The pool lookup runs in Awake, so a matching pool must already be active in the scene by
        // then.
        _pool = ObjectPool.GetPool(prefab);
    }

    /// <summary>
    /// Takes an instance of this spawner's prefab from the pool, positioned
    /// in the same location and scaled like this spawner.
    /// </summary>
    /// <returns>The gameobject's instance.</returns>
    public GameObject Spawn() {
        GameObject instance = _pool.GetInstance(transform.position);
        // Copies the spawner's world scale onto the instance, so a flipped spawner gives a
        // mirrored effect.
        instance.transform.localScale = transform.lossyScale;
        return instance;
    }
}
