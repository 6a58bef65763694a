/*
 * Eat is a coroutine that bites grass found at an offset point. Each bite lowers the stage by one
 * after biteInterval. It stops when the grass reaches stage 0 and is destroyed, falls below
 * minimumGrassState, is missing, or the duration budget runs out. Without needsGrass it simply
 * waits duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GrassEater : MonoBehaviour 
{
	public Vector2 offset;
	public float duration;
	public float biteInterval;
	public int minimumGrassState;
	public bool needsGrass;
	public AnimationClip eatAnimation;

	private Collider2D[] _pointColliders;
	private float _elapsedTime;

	void Awake()
	{
		_pointColliders = new Collider2D[1];
	}

	public IEnumerator Eat()
	{
		_elapsedTime = 0;
		bool done = false;

		while (!done)
		{
			// Multiplying by the x scale mirrors the offset when the sprite is flipped.
			float xOffset = offset.x * transform.localScale.x;
			Vector2 point = new Vector2(transform.position.x + xOffset, transform.position.y + offset.y);
			if (!needsGrass || Physics2D.OverlapPointNonAlloc(point, _pointColliders, LayerMask.GetMask(Layers.NotGrassable)) > 0)
            {
				Grass grass = needsGrass ? _pointColliders[0].transform.GetComponentInParent<Grass>() : null;
				if (canEat(grass))
				{
					if (needsGrass)
					{
						yield return new WaitForSeconds(biteInterval);
						// Checks again after the wait, since the grass may have shrunk or been
						// destroyed meanwhile.
						if (canEat(grass))
						{
							// The stage setter also swaps the sprite and removes any tall grass.
							grass.stage -= 1;
							if (grass.stage == 0)
							{
								Destroy(grass.gameObject);
								done = true;
							}
						} else
                        {
							done = true;
						}
					} else
					{
						yield return new WaitForSeconds(duration);
						done = true;
					}
				}
            } else
            {
				done = true;
            }

			// Elapsed time grows by biteInterval on every pass, including passes that don't wait.
			// With duration 3 and biteInterval 1, this allows at most 4 passes.
			_elapsedTime += biteInterval;
			if (_elapsedTime > duration)
			{
				done = true;
			}
		}
	}

	private bool canEat(Grass grass)
    {
		if (needsGrass)
		{
			// Grass can be eaten only while its stage is at least minimumGrassState.
			return grass != null && !(grass.stage < minimumGrassState);
		} else
        {
			return true;
        }
	}
}
