/*
 * Tracks which grass patches carry tall grass through Grass events, and refuses new tall grass
 * within tallGrassSpacing of any of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class GrassController : MonoBehaviour
{

	public float tallGrassSpacing = 6f;

	public int tallGrassPatchesCount { get; set; }
	private ICollection<Grass> _patchesWithTallGrassAttached;
	void Awake()
	{
		_patchesWithTallGrassAttached = new HashSet<Grass>();
		Grass.OnTallGrassSpawned += HandleOnTallGrassSpawned;
	}

	void OnDestroy()
	{
		Grass.OnTallGrassSpawned -= HandleOnTallGrassSpawned;
	}

    private void HandleOnTallGrassRemoved(Grass grass)
    {
		grass.OnTallGrassRemoved -= HandleOnTallGrassRemoved;
		_patchesWithTallGrassAttached.Remove(grass);
	}

    private void HandleOnTallGrassSpawned(Grass grass)
    {
        _patchesWithTallGrassAttached.Add(grass);
        // The per-patch removal handler is added on spawn and removed when it fires, so each patch
        // is tracked once.
        grass.OnTallGrassRemoved += HandleOnTallGrassRemoved;
    }

    public bool CanSpawnTallGrass(Grass grass)
    {
        bool canSpawn = true;
		foreach (Grass currentGrass in _patchesWithTallGrassAttached)
		{
			// With spacing 6 and tall grass at x 10, a candidate at 15 is 5 away and refused.
			if (Mathf.Abs(currentGrass.transform.localPosition.x - grass.transform.localPosition.x) < tallGrassSpacing)
            {
				canSpawn = false;
				break;
            }
		}
        return canSpawn;
    }
}
