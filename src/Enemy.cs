/*
 * Tracks an enemy's retreat order and horde membership: it registers with a Horde when joining and
 * removes itself when abandoning, disabled or destroyed.
 */
using UnityEngine;
using DG.Tweening;


public class Enemy : MonoBehaviour {
	public bool orderedToRetreat { get; private set; }

	public Horde horde { get; private set; }
	public bool partOfHorde { get; private set; }

	public void OnDisable() {
		orderedToRetreat = false;
		AbandonHorde();
	}

	public void AddToHorde(Horde horde) {
		partOfHorde = true;
		this.horde = horde;
		horde.AddEnemy(this);
	}

	public void AbandonHorde() {
		// The guard means repeated calls from OnDisable and OnDestroy remove the enemy only once.
		if (partOfHorde) {
			horde.RemoveEnemy(this);
			partOfHorde = false;
			horde = null;
		}
	}

	public void Retreat() {
		orderedToRetreat = true;
	}

	public virtual void OnDestroy() {
		AbandonHorde();
	}
}
