/*
 * A tree that workers chop once it is marked. MarkForChopping offers it as work, and each finished
 * shift lowers strength by one. At zero it falls once: it starts a leaves effect, plays its fall
 * animation, drops a random number of coins and leaves the work list. FadeOutTree and StopLeaves
 * both use the particle system created by the fall.
 */
using Lean;
using UnityEngine;

public class WorkableTree : Workable {
	public AnimationClip fallingAnimation;
	public IntRange coinYield;
	public Vector2 coinDropForce;
	public ObjectPoolSpawner leavesSpawner;
	/// <summary>
	/// Finished shifts needed to fell the tree; the default of 3 means the third finish fells it.
	/// </summary>
	public int strength = 3;
	public SpriteFX moss;
	public SpriteRenderer chopMark;

	private bool _marked;
	private bool _chopped;
	private Animator _animator;
	private SpriteFX[] _childSpriteFX;
	private ParticleSystem _particleSystem;

	void Awake() {
		_animator = Require.Component<Animator>(this);
		// Kept off until the fall so the tree stays still.
		_animator.enabled = false;

		_childSpriteFX = Require.ComponentsInChildren<SpriteFX>(this, false);

		chopMark.gameObject.SetActive(false);
	}

	public override int maxCollaborators {
		get {
			// One worker chops at a time.
			return 1;
		}
	}

	public override bool WorkAvailable() {
		// Work exists only between marking and felling.
		return _marked && !_chopped;
	}

	public override float GetWorkPosition(Worker worker) {
		// The worker's random offset picks a side: below 0.5 stands 0.35 left, else 0.35 right; a
		// tree at x=5 with offset 0.7 gives 5.35.
		return transform.position.x + (worker.workPositionOffset < 0.5f ? -0.35f : 0.35f);
	}

	public override bool OnWorkFinish() {
		strength--;

		if (strength <= 0) {
			// Guards the fall so finishes after strength reaches zero do not repeat it.
			if (!_chopped) {
				_chopped = true;
				_particleSystem = leavesSpawner.Spawn().GetComponent<ParticleSystem>();
				_particleSystem.transform.SetParent(leavesSpawner.transform.parent);
				_particleSystem.Play();
				_particleSystem.enableEmission = true;

				_animator.enabled = true;
				_animator.Play(fallingAnimation.name);

				// Random amount from coinYield, truncated to a whole number of coins.
				int amount = (int)coinYield.Random();
				for (int i = 0; i < amount; i++) {
					// Each coin gets a random sideways push within ±coinDropForce.x and the fixed
					// upward coinDropForce.y.
					Vector2 force = new Vector2(Random.Range(-coinDropForce.x, coinDropForce.x), coinDropForce.y);
					Vector2 dropOffset = new Vector2(0, 1);
					Coin coin = LeanPool.Spawn(Controllers.holder.coinPrefab);
					coin.nobodyCooldown = 0.8f;
					// Coins are spawned from the pool and dropped from this tree with the Nobody
					// pick-up policy and a 0.8 cooldown.
					coin.Drop(gameObject, force, dropOffset, Droppable.PickUpPolicy.Nobody);
				}

				Controllers.kingdom.RemoveWork(this);
			}
		}

		return true;
	}

	public void MarkForChopping() {
		_marked = true;
		chopMark.gameObject.SetActive(true);
		// Marking also fades the moss and shows the chop mark.
		moss.FadeOut(0.1f);
		Controllers.kingdom.AddWork(this);
	}

	public bool IsMarked() {
		return _marked;
	}

	public void FadeOutTree() {
		foreach (SpriteFX spriteFX in _childSpriteFX) {
			spriteFX.FadeOut(1);
		}
		chopMark.gameObject.SetActive(false);
		// Detaches the leaves before the tree is destroyed a second later, so the effect is not
		// destroyed with it.
		_particleSystem.transform.SetParent(null);

		Destroy(gameObject, 1);
	}

	public void StopLeaves() {
		// A final burst of 150 particles, then emission stops and the effect detaches, keeping its
		// world position.
		_particleSystem.Emit(150);
		_particleSystem.enableEmission = false;
		_particleSystem.transform.SetParent(null, true);
	}
}
