/*
 * Spawns Wildlife inside the region reported by GAPS to approach a target density of creatures per
 * unit of region width. Checks run on a jittered interval during gameplay, optionally only while
 * the player stands inside the region. A count rises on each spawn and falls when a creature's
 * destroyed event fires.
 */
using UnityEngine;

[RequireComponent(typeof(GAPS))]
public class PopulationController : MonoBehaviour {
	
	// Exposed properties/fields
	public float density = 0.1f;
	public Wildlife prefab;
	public float spawnHeight = 0.875f;
	public float updateInterval = 10f;
	public float minimumRegionSize = 20f;
	public int spawnsPerCluster = 1;
	public bool randomPositionSpawn = true;
	public bool activatedByPlayer = false;

	// Private fields
	GAPS _gaps;
	
	int _population;
	float _elapsedTime;
	float _actualUpdateInterval;

	void Awake() {
		_gaps = Require.Component<GAPS>(this);
		// The interval is jittered by up to half a second either way; 10 gives 9.5 to 10.5.
		_actualUpdateInterval = updateInterval + Random.value - 0.5f;
	}

	void Update() {
		if(Controllers.game.gameState != Game.GameState.Game) return;
		var region = _gaps.GetRegion();
		if(region.width <= minimumRegionSize) return;
		var playerX = Controllers.kingdom.player.transform.localPosition.x;
		// When activatedByPlayer is set, the timer advances only while the player is strictly
		// inside the region.
		if(activatedByPlayer && (region.xMin >= playerX || playerX >= region.xMax)) return;
		_elapsedTime += Time.deltaTime;
		if(_elapsedTime < _actualUpdateInterval) return;
		_elapsedTime = 0;
		// A width of 50 at density 0.1 gives 5. With 3 alive the difference is 2, and
		// spawnsPerCluster 1 spawns one this tick.
		var desiredCount = Mathf.CeilToInt(region.width * density);
		var popDifference = desiredCount - _population;
		if(popDifference <= 0) return;
		// Every creature in one cluster shares this position.
		var position = new Vector3(randomPositionSpawn? Random.Range(region.xMin, region.xMax) : transform.localPosition.x,
			spawnHeight, prefab.transform.localPosition.z);
		var toSpawn = Mathf.Min(popDifference, spawnsPerCluster);
		for(var i = 0; i < toSpawn; i++) {
			var wildlife = Instantiate(prefab);
			wildlife.transform.parent = transform.parent;
			wildlife.transform.localPosition = position;
			wildlife.habitat = region;
			wildlife.OnWildlifeDestroyed += HandleOnWildlifeDestroyed;
			_population++;
		}
	}

	/// <summary>
	/// Unsubscribes before decrementing, so each creature lowers the count once.
	/// </summary>
	void HandleOnWildlifeDestroyed (Wildlife creature) {
		creature.OnWildlifeDestroyed -= HandleOnWildlifeDestroyed;
		_population--;
	}
}
