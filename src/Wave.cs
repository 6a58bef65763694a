/*
 * Data asset for an enemy wave: per-enemy-type count curves plus retreat and spawn settings.
 */
using UnityEngine;

public class Wave : ScriptableObject {

	[EnumDict(typeof(EnemyType))]
	public AnimationCurve[] enemyCount;
	[Range(0, 1)]
	public float retreatAtStrength;
	public bool spawnOnBothSides;
	public bool useOuterSpawners;
	public bool special;

}
