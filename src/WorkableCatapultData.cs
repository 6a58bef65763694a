/*
 * Saved record of a catapult's side and state.
 */
using UnityEngine;

[System.Serializable]
internal class WorkableCatapultData {
	public Kingdom.Side side;
	public WorkableCatapult.State state;
}
