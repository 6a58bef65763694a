/*
 * Spawns enemy waves and tracks the hordes they form. Each wave's per-type count curves are
 * evaluated at a day to build a list of enemy types, and the nearest spawner on the chosen side
 * spawns them into a new Horde. Hordes stay listed until HordeDisbanded removes them, and removing
 * the last one tells the kingdom the waves are defeated. Retreat disbands every horde unless the
 * final wave has set the ignore flag. GetWaveTravelTime estimates how many in-game hours the
 * slowest spawned type needs to reach the border.
 */
using UnityEngine;
using System;
using Lean;
using System.Collections.Generic;
using System.Linq;




public class EnemyController : MonoBehaviour {
	public Enemy trollPrefab;
	public Enemy ogrePrefab;
    public Enemy squidPrefab;

	[Tooltip("The total timeframe over which a wave is spawned")]
	public float waveSpawnWindow = 7;

	public bool wavesEnabled;

	public bool skipSpecialWaves;

	public bool wavesAttacking { get { return _hordes.Count > 0; } }

	public bool finalWaveSpawned { get; private set; }

	public Wave finalWave;

	public Wave debugWave;

    [Header("Troll Stats")]
    [EnumDict(typeof(EnemyType))]
    public int[] enemyHealth;

	/// <summary>
	/// Set by SpawnFinalWave; after that, only Retreat(true) disbands hordes.
	/// </summary>
	bool _ignoreRetreat = false;

	void Awake() {
		_hordes = new List<Horde>();
	}

	/// <summary>
	/// Returns the travel time of a wave (from the offscreen spawn point to one the enemies can reach).
	/// </summary>
	/// <returns>The wave travel time.</returns>
	public float GetWaveTravelTime(Wave wave, float spawnPosition, int targetDay) {
		// Starts at 5 and takes the minimum over types with at least one enemy on targetDay, so
		// the speed used is at most 5.
		float minSpeed = 5f;
		foreach(EnemyType enemyType in Enum.GetValues(typeof(EnemyType))) {
			// Types beyond the length of the curve array are skipped.
			if(wave.enemyCount.Length > (int) enemyType) {
				float count = wave.enemyCount[(int) enemyType].Evaluate((float)targetDay);
				if (count >= 1) {
					minSpeed = Mathf.Min(GetPrefab(enemyType).GetComponent<TaskManager>().walkSpeed, minSpeed);
				}
			}
		}

		float destX;
		Kingdom.Side side;
		// The spawn position relative to the campfire picks the side, and the destination is that
		// side's border.
		if (spawnPosition < Controllers.kingdom.campfirePosition)
		{
			side = Kingdom.Side.Left;
			destX = Controllers.kingdom.leftBorder;
		}
		else
		{
			side = Kingdom.Side.Right;
			destX = Controllers.kingdom.rightBorder;
		} 

		float dist = Mathf.Abs(destX - spawnPosition);
		// For example, 60 units at speed 2 take 30 seconds, which at 5 seconds per hour is 6
		// in-game hours; clockSpeedModifier is not part of this calculation.
		float time = (dist / minSpeed) / Controllers.director.secondsPerInGameHour;

		Debug.LogFormat(this, "Wave ({4}) to border at {3} (dist: {0}) at speed {1} takes {2} hours.", dist, minSpeed, time, destX, side);

		return time;
	}

	public void SpawnDebugWave() {
		SpawnWaveImmediate(debugWave);
	}

	public void SpawnFinalWave() {
		_ignoreRetreat = true;
		finalWaveSpawned = true;
		SpawnWaveImmediate(finalWave);
	}

	public void SpawnWaveImmediate(Wave wave) {
		bool left = false, right = false;
		if (wave.spawnOnBothSides) {
			left = right = true;
		} else {
			left = UnityEngine.Random.value < 0.5f;
			right = !left;
		}

		if (left) {
			SpawnWave(wave, Controllers.director.currentDay, Kingdom.Side.Left);
		}
		if (right) {
			SpawnWave(wave, Controllers.director.currentDay, Kingdom.Side.Right);
		}
	}
    
    public void HordeDisbanded(Horde horde) {
        // Removing a horde that is not listed leaves the list unchanged but still runs the empty
        // check.
        _hordes.Remove(horde);
        if (_hordes.Count == 0) {
            Controllers.kingdom.OnWavesDefeated();
        }
    }

	public void Retreat(bool force = false) {
		if (force || !_ignoreRetreat) {
            // Iterates a copy, so hordes removed from _hordes during the loop do not disturb the
            // iteration.
            var hordes = _hordes.ToList();
			foreach (var horde in hordes) {
				horde.RetreatAndDisband();
			}
		}
    }

	public void OpenPortal(Kingdom.Side side) {
		// Left (value 0) maps to direction -1 and any other side to +1; outer spawners are not
		// opened.
		EnemySpawner closest = Controllers.kingdom.ClosestSpawner((int)side == 0 ? -1 : 1, false, false);
		if (closest != null && !closest.outerSpawner) closest.Open();
	}

	void OnDrawGizmos() {
		if (_hordes != null) {
			Gizmos.color = Color.red;
			foreach (var horde in _hordes) {
				Vector3 pos = new Vector3(horde.GetMiddle(), 3, 0);
				Vector3 dims = new Vector3(horde.GetWidth(), 4, 1);
				Gizmos.DrawWireCube(pos, dims);
			}
		}
	}

	public void SpawnWave(Wave wave, int targetDay, Kingdom.Side side) {
		// Skipped special waves create no horde.
		if (skipSpecialWaves && wave.special) return;

		var enemies = GetEnemies(wave, targetDay, true);

		int direction = (int)side == 0 ? -1 : 1;
		var closest = Controllers.kingdom.ClosestSpawner(direction, wave.useOuterSpawners, true);
		// The horde is created only when a spawner is found, so no horde is registered when there
		// is none.
		if (closest != null) {
			closest.SpawnEnemies(enemies, waveSpawnWindow, CreateHorde(wave.retreatAtStrength), true);
		}
	}

	List<Horde> _hordes;

	public Horde CreateHorde(float retreatAtStrength = 0) {
		var horde = new Horde(this, retreatAtStrength);
		_hordes.Add(horde);
		return horde;
	}

	/// <summary>
	/// The three troll strengths share one prefab; an unknown type logs a warning and returns null.
	/// </summary>
	private Enemy GetPrefab(EnemyType enemyType) {
		if (enemyType == EnemyType.TrollWeak || enemyType == EnemyType.TrollMedium ||
            enemyType == EnemyType.TrollTough)
		{
			return trollPrefab;
		}
		if (enemyType == EnemyType.Ogre) {
			return ogrePrefab;
		}
        if (enemyType == EnemyType.Squid)
        {
            return squidPrefab;
        }
        Debug.LogWarning("Unknown Enemy Type.");
		return null;
	}

	public Enemy InstantiateEnemy(EnemyType enemyType, Vector3 position) {
		var result = LeanPool.SpawnOrInstantiate(GetPrefab(enemyType), position, Quaternion.identity);
        // Health is indexed by the enum value, so enemyHealth needs an entry for each type.
        result.GetComponent<Living>().SetHitpoints(enemyHealth[(int)enemyType]);
		return result;
	}

	public List<EnemyType> GetEnemies(Wave wave, int targetDay, bool log = false) {
		var enemies = new List<EnemyType>();
		string logBuilder = string.Empty;
		foreach(EnemyType enemyType in Enum.GetValues(typeof(EnemyType))) {
			if(wave.enemyCount.Length > (int) enemyType) {
				// The count is floored, so a curve value of 2.9 gives 2 enemies;
				// GetWaveTravelTime's unfloored check for at least 1 agrees, since 0.9 counts as
				// none in both.
				int count = Mathf.FloorToInt(wave.enemyCount[(int) enemyType].Evaluate((float)targetDay));
				if (count > 0) {
					logBuilder += string.Format("{0} {1}, ", count, enemyType);
				}
				// The list is grouped by type in enum order.
				while (count-- > 0) {
					enemies.Add(enemyType);
				}
			}
		}

		if (log) {
			Debug.LogFormat(this, "Spawning {0}", logBuilder);
		}

		return enemies;
	}
}
