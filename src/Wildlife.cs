/*
 * Makes a creature drop coins when its Living component reports death, and announces its own
 * destruction to listeners.
 */
using UnityEngine;
using Lean;

public class Wildlife : MonoBehaviour {

	public delegate void WildlifeEvent (Wildlife wildlife);
	public event WildlifeEvent OnWildlifeDestroyed;

	public int coinDrops = 1;
	[Range(0, 1)]
	public float coinDropProbability = 1;

	protected Living _living;

	public Rect habitat { get; set; }

	virtual public void Awake () {
		_living = GetComponent<Living>();
		if (_living != null) {
			// Without a Living component the creature never drops coins.
			_living.OnDeath += HandleOnDeath;
		}
	}

	private void HandleOnDeath (GameObject killer) {
		// One roll gates all drops: at probability 0.5, half of deaths drop all coinDrops coins
		// and the rest drop none.
		if (Random.value < coinDropProbability) {
			for (int i = 0; i < coinDrops; i++) {
				Coin coin = LeanPool.Spawn(Controllers.holder.coinPrefab);
				coin.goodReceiver = killer;
				coin.Drop(gameObject, new Vector2(Random.value - 0.5f, 2.5f), Vector2.zero, Droppable.PickUpPolicy.Anybody);
			}
		}
	}

	virtual public void OnDestroy () {
		// Fires on every destruction, not only after death.
		if (OnWildlifeDestroyed != null) {
			OnWildlifeDestroyed(this);
		}
		if (_living != null) {
			_living.OnDeath -= HandleOnDeath;
		}
	}

}
