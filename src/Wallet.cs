/*
 * Coins held by a character: it grabs coins it touches, drops or sends them out, and saves the
 * count. Touching the player while holding more than one coin starts PayTaxes, which halts the
 * mover and drops coins toward the player until one is left; any other trigger tries to grab a
 * coin. Writing coins through the property refreshes the coin bag display when showCoinBag is set.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
internal class WalletData {
	public int coins;
}
public class Wallet : MonoBehaviour, IPersistent {

	public delegate void WalletEvent ();
	/// <summary>
	/// Raised when a coin dropped by the player is grabbed.
	/// </summary>
	public event WalletEvent OnPickupPlayerCoin;

	private CoinBag _coinBag;
	private Mover _mover;
	public int maxCoins = 1000;
	/// <summary>
	/// Writing this field directly skips the coin bag refresh that the coins setter does.
	/// </summary>
	public int _coins = 10;
	public bool canGrabCoins = true;
	public Vector3 position;
	public AudioEmitter pickupSound;
	public AudioEmitter payTaxesSound;
	public bool onlyGrabPlayerCoins;
	public bool showCoinBag;

	public int coins {
		get { return _coins; }
		set {
			_coins = value;
			ShowCoinBag();
		}
	}

	void Awake () {
		if (showCoinBag) {
			// The bag is looked up only when showCoinBag is set; otherwise _coinBag stays null and
			// ShowCoinBag skips it.
			_coinBag = Require.Component<CoinBag>(Require.UniqueGameObjectWithTag("CoinBag"));
		}
		_mover = Require.Component<Mover>(this);
	}

	void Start () {
		ShowCoinBag();
	}

	void OnTriggerEnter2D (Collider2D other) {
		// Needs more than one coin, because paying always leaves one coin behind.
		if (other.CompareTag("Player") && coins > 1) {
			StartCoroutine(PayTaxes());
		} else {
			TryToGrabCoin(other.gameObject);
		}
	}

	private IEnumerator PayTaxes () {
		_mover.SetSpeedMultiplier(0, 1f);
		yield return new WaitForSeconds(0.4f);
		payTaxesSound.Play(transform.position, 0);
		while (coins > 1) {
			// A random 1.1 to 2.1 push aimed at the player: player at x 3 and wallet at x 5 gives
			// a negative, leftward force.
			float force = Random.Range(1.1f, 2.1f) * Mathf.Sign(Controllers.kingdom.player.transform.localPosition.x - transform.localPosition.x);
			DropCoin(new Vector2(force, 2.5f), Droppable.PickUpPolicy.Nobody, Controllers.kingdom.player.gameObject, 0.6f);
			yield return new WaitForSeconds(0.1f);
		}
		yield return new WaitForSeconds(0.6f);
	}

	void OnTriggerStay2D (Collider2D other) {
		// Retrying while overlapping picks up coins that become collectable after they entered the
		// trigger.
		TryToGrabCoin(other.gameObject);
	}

	private void TryToGrabCoin (GameObject coinObject) {
		if (canGrabCoins) {
			Coin coin = coinObject.GetComponent<Coin>();
			if (coin != null && coin.CanBePickedUp(gameObject)) {
				// With onlyGrabPlayerCoins set, only coins droppedByPlayer are taken.
				if (coin.droppedByPlayer || !onlyGrabPlayerCoins) {
					SuckCoin(coin);
					if (coin.droppedByPlayer && OnPickupPlayerCoin != null) {
						OnPickupPlayerCoin();
					}
				}
			}
		}
	}

	private void SuckCoin (Coin coin, bool playSound = true) {
		coin.fake = true;
		coin.pickedUp = true;
		coin.MoveTo(transform, position);
		// Past maxCoins the coin is still absorbed but the count does not grow.
		if (_coins < maxCoins) {
			coins++;
		}
		if (playSound && pickupSound != null) {
			pickupSound.Play(transform.position, 0);
		}
	}

	public Coin MoveCoin (Vector3 target) {
		// The coin offset is mirrored with the facing: x scale -1 and position.x 0.3 give -0.3.
		Vector3 xFlippedPosition = new Vector3 (transform.localScale.x * position.x, position.y);
		Coin coin = Lean.LeanPool.Spawn(Controllers.holder.coinPrefab);
		coin.transform.parent = transform.parent;
		coin.transform.position = transform.position + xFlippedPosition;
		coin.fake = true;
		coin.MoveTo(target);
		coins--;
		return coin;
	}

	public Coin DropCoin () {
		return DropCoin(new Vector2(Random.Range(-0.5f, 0.5f), 2.5f), Droppable.PickUpPolicy.AnybodyExceptDropper);
	}

	public Coin DropCoin (Vector2 force, Droppable.PickUpPolicy policy, GameObject receiver = null, float nobodyCooldown = -1) {
		if (coins > 0) {
			Coin coin = Lean.LeanPool.Spawn(Controllers.holder.coinPrefab);
			coin.Drop(gameObject, force, position, policy);
			coin.goodReceiver = receiver;
			// A negative value leaves the coin's own nobodyCooldown unchanged.
			if (nobodyCooldown >= 0) {
				coin.nobodyCooldown = nobodyCooldown;
			}
			coins--;
			return coin;
		}
		// An empty wallet drops nothing and returns null.
		return null;
	}

	public void ShowCoinBag () {
		if (showCoinBag) {
			_coinBag.ShowCoins(coins);
		}
	}
	
	public void ApplyData (object data) {
		WalletData walletData = (WalletData) data;
		coins = walletData.coins;
	}

	public object RetrieveData (object instance = null) {
		WalletData walletData = new WalletData();
		walletData.coins = coins;
		return walletData;
	}

	public void Consolidate (string uniqueID) {
		// We just need to exist when the level loads.
		// No need to actually load anything.
	}
}
