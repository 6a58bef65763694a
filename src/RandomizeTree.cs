/*
 * Sends a tree to the front or back depth at even odds, tints back trees with backColor, and adds
 * a small random z offset.
 */
using UnityEngine;

public class RandomizeTree : MonoBehaviour,IRandomizer {
	
	public float zFront = 0.01f;
	public float zBack = 1.6f;
	public float randomOffsetRange = 0.01f;
	public Color backColor;

	public void Randomize () {
		var pos = transform.localPosition;
		if(Random.value < 0.5f) {
			pos.z = zFront;
			foreach(var renderer in GetComponentsInChildren<SpriteRenderer>()) {
				renderer.color = Color.white;
			}
		} else {
			pos.z = zBack;
			foreach(var renderer in GetComponentsInChildren<SpriteRenderer>()) {
				renderer.color = backColor;
			}
		}
		// The offset, from 0 up to randomOffsetRange, separates trees placed at the same depth.
		pos.z += Random.value * randomOffsetRange;
		transform.localPosition = pos;
	}
}
