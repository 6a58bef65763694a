/*
 * Replaces itself at Start with a clone of prefab under the same parent and at the same local
 * position, unless doNotSwap is set, which only hides its sprite.
 */
using UnityEngine;

public class PrefabPlaceholder : MonoBehaviour {
	public GameObject prefab;
	public bool doNotSwap;

	// Use this for initialization
	void Start () {
		if(!doNotSwap) {
			Swap();
		} else {
			var renderer = GetComponent<SpriteRenderer>();
			if(renderer != null) {
				renderer.enabled = false;
			}
		}
	}
	
	public GameObject Swap() {
		var go = Cloner.Clone(prefab);
		go.transform.parent = transform.parent;
		go.transform.localPosition = transform.localPosition;
		// The placeholder is destroyed at once; the caller gets the clone.
		DestroyImmediate(gameObject);
		return go;
	}
}
