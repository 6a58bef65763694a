/*
 * Picks a random sprite from the list, with optional flip, random hide and horizontal shift,
 * either on Awake or when called through Randomizer. With matchParent it copies the pick of the
 * nearest RandomizeSprite above it, so parent and child use the same index.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomizeSprite : MonoBehaviour, IRandomizer {
	
	public bool randomizeOnAwake;
	public bool allowFlip;
	public bool matchParent;
	[Range(0, 1)] public float deactivationProbability;
	public float shiftX;
	public List<Sprite> sprites;

	SpriteRenderer _spriteRenderer;
	int randomPick = -1;
	
	void Awake() {
		if(randomizeOnAwake)
			Randomize();
	}

	// this method is also used by Randomizer to randomize sprites on all children
	public void Randomize() {
		if(!enabled) return;
		var flip = 1;
		if(matchParent) {
			var patternRandomizer = transform.parent.GetComponentInParent<RandomizeSprite>();
			// The search starts at the parent, and the nearest randomizer found must have the same
			// number of sprites.
			if(patternRandomizer == null || patternRandomizer == this)
				KingdomException.Throw("Randomizer is set to match parent, but parent has no randomizer.", gameObject);
			if(patternRandomizer.sprites.Count != sprites.Count)
				KingdomException.Throw("Parent Randomizer has different number of sprite choices.", gameObject);
			// A parent that has not picked yet is randomized first, so the child copies a real
			// index.
			if(patternRandomizer.randomPick == -1) {
				patternRandomizer.Randomize();
			}
			randomPick = patternRandomizer.randomPick;
			// Matched children never flip.
			flip = 1;
		} else {
			flip = allowFlip && Random.value < 0.5? -1 : 1;
			randomPick = UnityEngine.Random.Range(0, sprites.Count);
		}
		if(sprites.Count > 0) {
			_spriteRenderer = Require.Component<SpriteRenderer>(this);
			_spriteRenderer.sprite = sprites[randomPick];
			// Deactivation only disables the renderer; the object stays active.
			if(Random.value < deactivationProbability) {
				_spriteRenderer.enabled = false;
			}
		}
		if(shiftX > 0) {
			var pos = transform.localPosition;
			pos.x += Random.Range(-shiftX, shiftX);
			// The random shift is rounded to pixels.
			transform.localPosition = Dejiggler.RoundToPixels(pos);
		}
		// Scale is overwritten to (flip, 1, 1), dropping any earlier scale.
		transform.localScale = new Vector3(flip, 1, 1);
	}
}
