/*
 * Gathers miscellaneous debug switches and actions. Its properties forward straight to static
 * settings or controllers. Number keys grant or set coins and skip special waves, and button
 * methods trigger waves, tutorial steps, preference and achievement resets and similar actions.
 * When autoUpgrade is on, each frame every payable upgrade that can be paid is scheduled to
 * upgrade after a random 10–20 second delay. _upgradeQueue stops the same upgrade from being
 * scheduled twice while it waits.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class DevPanelOther : MonoBehaviour {
	public AudioMixer mainMixer;
	public Toggle specialWaveToggle;

	/// <summary>
	/// Holds upgrades with a pending DelayUpgrade coroutine; an entry leaves just before its
	/// upgrade is applied.
	/// </summary>
	private HashSet<PayableUpgrade> _upgradeQueue = new HashSet<PayableUpgrade>();

	public float timeScale {
		get { return Time.timeScale; }
		set { Time.timeScale = value; }
	}

	public bool suppressWind {
		get { return Controllers.windController.suppressed; }
		set { Controllers.windController.suppressed = value; }
	}

	public bool enableEnemies {
		get { return Controllers.enemyController.wavesEnabled; }
		set { Controllers.enemyController.wavesEnabled = value; }
	}

	public bool autoUpgrade { get; set; }

	public bool disableUpgradeCooldown {
		get { return PayableUpgrade.disableCooldown; }
		set { PayableUpgrade.disableCooldown = value; }
	}

	public bool hideCoinBag {
		// Looks up the unique object tagged CoinBag on every get and set.
		get { return Require.Component<CoinBag>(Require.UniqueGameObjectWithTag("CoinBag")).hide; }
		set { Require.Component<CoinBag>(Require.UniqueGameObjectWithTag("CoinBag")).hide = value; }
	}

	public bool infiniteStamina {
		get { return Controllers.kingdom.player.infiniteStamina; }
		set { Controllers.kingdom.player.infiniteStamina = value; }
	}

	public bool skipSpecialWaves {
		get { return Controllers.enemyController.skipSpecialWaves; }
		set {
			specialWaveToggle.isOn = value;
			Controllers.enemyController.skipSpecialWaves = value; }
	}

	void Update() {
		// Only one of these keys is handled per frame, in this order of priority.
		if (Input.GetKeyDown(KeyCode.Alpha0)) {
			GetCoins();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha1)) {
			Just1Coin();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2)) {
			Just2Coins();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha8)) {
			skipSpecialWaves = true;
		}

		if (autoUpgrade) {
			foreach (var upgradeble in FindObjectsOfType<PayableUpgrade>()) {
				if (upgradeble.CanPay() && !_upgradeQueue.Contains(upgradeble)) {
					// Example: Random.value 0.5 gives a 15-second delay.
					StartCoroutine(DelayUpgrade(upgradeble, 10f + Random.value * 10f));
				}
			}
		}
	}

	private IEnumerator DelayUpgrade(PayableUpgrade upgradeble, float delay) {
		_upgradeQueue.Add(upgradeble);

		yield return new WaitForSeconds(delay);

		// Removed before upgrading, so an upgrade that can still be paid afterwards may be queued
		// again on the next frame.
		_upgradeQueue.Remove(upgradeble);
		upgradeble.Upgrade();
	}

	public void GetCoins() {
		var wallet = Controllers.kingdom.player.GetComponent<Wallet>();
		// Adds 10 coins, whereas the next two methods overwrite the total.
		wallet.coins += 10;
	}

	public void Just1Coin() {
		var wallet = Controllers.kingdom.player.GetComponent<Wallet>();
		wallet.coins = 1;
	}

	public void Just2Coins() {
		var wallet = Controllers.kingdom.player.GetComponent<Wallet>();
		wallet.coins = 2;
	}

	public void RandomAppearance() {
		Controllers.kingdom.coatOfArms.Randomize();
		Controllers.kingdom.player.RandomAppearance();
	}

	public void SpawnWave() {
		Controllers.enemyController.SpawnDebugWave();
	}

	public void CompleteTutorial() {
		Controllers.tutorialController.CompleteTutorial();
	}

	public void CompleteCurrentStep() {
		Controllers.tutorialController.CompleteCurrentSteps();
	}

	public void ClearPlayerPrefs() {
		PlayerPrefs.DeleteAll();
	}

	public void ResetAchievements() {
		Controllers.steamController.ResetAchievements();
	}

	public void SendAchievement() {
		Controllers.steamController.UnlockAchievement("ON_THE_FIRST_DAY");
	}

	public void ResetTitle() {
		FindObjectOfType<Title>().Reset();
	}

	public void Retreat() {
		Controllers.enemyController.Retreat(true);
	}

	public void DestroyPortals() {
		var spawners = FindObjectsOfType<EnemySpawner>();

		foreach (var spawner in spawners) {
			if (!spawner.outerSpawner) {
				// Only inner spawners are removed, each two seconds after the call.
				Destroy(spawner.gameObject, 2f);
			}
		}
	}

	public void UnlockStoneTech() {
		Controllers.techUpgrades.stoneBuilding = true;
	}

	public void MuteMusic() {
		Controllers.audioController.MuteMusicOnly();
	}
}
