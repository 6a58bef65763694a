/*
 * Template groups of scene objects that are registered by name and hidden on Awake; cloneInto
 * copies one into a level at an x offset. Each top-level child stands for a layer and is matched
 * by name to the level's layer. Its active children are cloned, swapped out of placeholders where
 * allowed, reparented and placed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectGroup : MonoBehaviour {
    
	/// <summary>
	/// One static registry is shared by every group, and being static it persists across scene
	/// loads.
	/// </summary>
	private static Dictionary<string, ObjectGroup> objectGroups;
	
	void Awake() {
		if (objectGroups == null) {
			objectGroups = new Dictionary<string, ObjectGroup>();
		}
		// Group names must be unique across every loaded group, since lookups go by name alone; a
		// destroyed group (its scene unloaded) gives its name to the group loaded after it.
		if (!objectGroups.ContainsKey(transform.name) || objectGroups[transform.name] == null) {
			objectGroups[transform.name] = this;
		} else {
			KingdomException.Throw("Duplicate ObjectGroup name (" + transform.name + ")", gameObject);
		}
		
		// The template stays hidden; only its clones are shown.
		gameObject.SetActive(false);
	}
	
	public static ObjectGroup Get(string name) {
		// Dictionary indexing throws if no group with this name has run Awake.
		return objectGroups[name];
	}
	
	public List<GameObject> cloneInto(Level level, float posX) {
        List<GameObject> instances = new List<GameObject>();

		foreach (Transform layerTransform in transform) {
			if (layerTransform.gameObject.activeSelf) {
				GameObject layer = level.GetLayer(layerTransform.transform.name);

				foreach (Transform child in layerTransform) {
                    if (child.gameObject.activeSelf) {
                        Vector3 localPosition = child.localPosition;

                        Transform clone = Cloner.Clone(child);
                        PrefabPlaceholder placeholder = clone.GetComponent<PrefabPlaceholder>();
                        // A placeholder clone is replaced by its swapped-in object unless
                        // doNotSwap is set.
                        if (placeholder != null && !placeholder.doNotSwap) {
                            clone = placeholder.Swap().transform;
                        }

                        clone.SetParent(layer.transform, true);
                        localPosition.x += posX;
                        // The template's local x is shifted by posX and snapped to pixels, while
                        // local y and z are kept.
                        clone.localPosition = Dejiggler.RoundToPixels(localPosition);
                        clone.gameObject.SetActive(true);
                        instances.Add(clone.gameObject);
                    }
				}
			}
		}

        return instances;
	}
	
}
