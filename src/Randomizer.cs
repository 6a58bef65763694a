/*
 * Calls Randomize on every IRandomizer component found under root by GetComponentsInChildren.
 */
using UnityEngine;

public class Randomizer {
	public static void RandomizeChildren(Transform root) {
		var randomizers = root.GetComponentsInChildren(typeof(IRandomizer));
		foreach(var randomizer in randomizers) {
			(randomizer as IRandomizer).Randomize();
		}
	}
}
