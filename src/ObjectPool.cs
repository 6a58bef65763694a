using UnityEngine;
using System.Collections.Generic; 

/// <summary>
/// Based on the ObjectPool created confo node canvas.
/// https://nodecanvas.paradoxnotion.com/learn-first-steps/object-pooling-for-better-performance-with-the-actionlist/
/// !!!We have no use for ActionLists so this is a modified version for us.
/// 
/// Added to a prefab to make it spawnable.
/// Basic configuration is prefab and poolSize.
/// Ensure pool only has this component in a Start method!
/// Use this pool when a prefab is spawned many times. Such as effects.
/// </summary>
public class ObjectPool : MonoBehaviour {
	
	/// <summary>
	/// The prefab that needs pooling.
	/// </summary>
	public GameObject prefab;
	/// <summary>
	/// How many instances of the prefab will be pooled.
	/// </summary>
	public int poolSize = 3;
	
	private List<GameObject> _pool;
	/// <summary>
	/// The current index of the _pool to retrieve an instance out of.
	/// </summary>
	private int _current = 0;
    private static Dictionary<GameObject, ObjectPool> _poolCache;
	
	/// <summary>
	/// Returns the pool whose prefab matches; the pool search only runs after the cache has been
	/// created.
	/// </summary>
	public static ObjectPool GetPool(GameObject forPrefab) {
		if (_poolCache == null) {
			_poolCache = new Dictionary<GameObject, ObjectPool>();
		} else {
			ObjectPool p;
			// The cache is only ever read here and nothing adds to it, so every lookup falls
			// through to the scene search.
			if (_poolCache.TryGetValue(forPrefab, out p)) {
				return p;
			}
		}
		// Searches the whole scene; FindObjectsOfType only returns active objects, so a pool on an
		// inactive object is never found.
		ObjectPool[] pools = FindObjectsOfType(typeof(ObjectPool)) as ObjectPool[];
		for (int i = 0; i < pools.Length; i++)
		{
			if (pools[i].prefab == forPrefab)
			{
				return pools[i];
			}
		}
		
		// Not found for prefab
		KingdomException.Throw("No ObjectPool found for " + forPrefab.name, forPrefab);
		return null;
	}
	
	void Awake ()
    {
		_pool = new List<GameObject>();
		// Instantiate the amount of objects declared
		for (int i = 0; i < poolSize; i++) {
			GameObject go = Instantiate(prefab);
			_pool.Add(go);
			go.SetActive(false);
		}
	}

    
	/// <summary>
	/// Gets an instance of the prefab from the pool.
	/// </summary>
	public GameObject GetInstance(Vector3 position) {
		// Hands out instances in a round-robin, so once all poolSize instances are out, the oldest
		// is reused even if it is still visible.
		GameObject go = _pool[_current];
		go.transform.position = position;
		go.SetActive(true);
		_current = (_current + 1) % _pool.Count; // Increment one and wrap around if pool is exceeded.
		return go;
	}

	/// <summary>
	/// Renames the object in the editor so the hierarchy shows the prefab and the pool size.
	/// </summary>
	void OnValidate() {
		if (prefab != null) {
			name = prefab.name + " Pool (" + poolSize + ")";
		} else {
			name = "Empty Pool";
		}
	}
}
