/*
 * A wall that takes hits, crumbles into debris and is repaired by workers through the Workable
 * work queue, with its hit points saved and restored. Start registers it with the kingdom,
 * subscribes to the safety and statue-charge events, spawns a hidden debris group and a sparkle
 * effect, and queues repair work if it is below its total maximum. ReceiveHit lowers hit points,
 * swaps the sprite for crumbled debris below maxHitPoints and replaces the wall with a wreck at
 * zero. OnWorkFinish raises them again, past maxHitPoints up to a bonus cap when the Worker statue
 * is charged. Start reads the _onLoad flag set by Consolidate to show saved damage.
 */
using UnityEngine;

public class Wall : Workable, IPersistent {

	[Range(1, 4)]
	public int level;
	public int maxHitPoints = 10;
	public int hitPoints = 10;
	public int repairRate = 1;
	public int repairRateAboveMax = 1;
	public float bonusHitPointsMultiplier = 1.8f;
	[Range(0, 1)]
	[Tooltip("A wall is considered intact if its hitpoints are at or above this percentage.")]
	public float minimumIntactHitPoints = 0.75f;
	public bool isStone;

	[Header("Prefabs")]
	public DebrisGroup debrisPrefab;
	public GameObject wreckPrefab;
	public ParticlePlayground.PlaygroundParticlesC sparklesPrefab;

	private SpriteRenderer _spriteRenderer;
	private DebrisGroup _debrisGroup;
	private ParticlePlayground.PlaygroundParticlesC _sparkles;
	private bool _onLoad;
	private bool _destroyed;

	public bool isIntact {
		// With maxHitPoints 10 and minimumIntactHitPoints 0.75 the threshold is 7.5, so the wall
		// counts as intact at 8 or more hit points.
		get { return hitPoints >= maxHitPoints * minimumIntactHitPoints; }
	}

	void Awake () {
		_spriteRenderer = Require.Component<SpriteRenderer>(this);
		// Every wall starts at full health here; ApplyData writes the saved value into the same
		// field.
		hitPoints = maxHitPoints;
	}

	void Start () {
		_debrisGroup = Object.Instantiate(debrisPrefab, transform.position, Quaternion.identity);
		// The debris copies the wall's scale so it covers the same area, and stays hidden until
		// the wall is damaged.
		_debrisGroup.transform.localScale = transform.localScale;
		_debrisGroup.gameObject.SetActive(false);
		Controllers.kingdom.AddWall(this);
		Kingdom.OnBecameSafe += HandleOnBecameSafe;
		Controllers.techUpgrades.OnStatueCharged += HandleOnStatueCharged;
		Controllers.tutorialController.CompleteStep(TutorialController.Step.WaitForWall);
		Controllers.achievementController.SetFlag(AchievementController.Flag.WallBuilt);
		// On load, a damaged wall shows debris at the crumbled fraction, e.g. 4 of 10 hit points
		// gives 1 - 0.4 = 0.6.
		if (_onLoad && hitPoints < maxHitPoints) {
			_spriteRenderer.enabled = false;
			_debrisGroup.gameObject.SetActive(true);
			_debrisGroup.CrumblePercentage(1 - hitPoints / (float) maxHitPoints);
		}

		_sparkles = Object.Instantiate(sparklesPrefab);
		_sparkles.transform.parent = transform;
		// Places the sparkles on top of the wall and slightly in front of it in z.
		_sparkles.transform.localPosition = new Vector3(0f, 0.875f, -0.001f);
		UpdateSparkles();

		if (WorkAvailable()) {
			Controllers.kingdom.AddWork(this);
		}
	}

	/// <summary>
	/// With the Worker statue charged and the default values, the cap is floor(10 * 1.8) = 18;
	/// otherwise it is maxHitPoints.
	/// </summary>
	private int GetTotalMaxHitPoints () {
		if (Controllers.techUpgrades.GetCharged(Statue.Deity.Worker)) {
			return Mathf.FloorToInt(maxHitPoints * bonusHitPointsMultiplier);
		}
		return maxHitPoints;
	}

	public override bool WorkAvailable () {
		return hitPoints < GetTotalMaxHitPoints();
	}

	/// <summary>
	/// Below maxHitPoints each finished job adds repairRate and restores the sprite once full; at
	/// or above it, each job adds repairRateAboveMax toward the bonus cap and drops the work once
	/// the cap is reached. It returns false in every case.
	/// </summary>
	public override bool OnWorkFinish() {
		if (WorkAvailable()) {
			if (hitPoints < maxHitPoints) {
				hitPoints += repairRate;
				if (hitPoints >= maxHitPoints) {
					_debrisGroup.ResetAll();
					_debrisGroup.gameObject.SetActive(false);
					_spriteRenderer.enabled = true;
				}
			} else {
				hitPoints += repairRateAboveMax;
				_debrisGroup.ResetAll();
				_debrisGroup.gameObject.SetActive(false);
				_spriteRenderer.enabled = true;
				UpdateSparkles();
				if (hitPoints >= GetTotalMaxHitPoints()) {
					Controllers.kingdom.RemoveWork(this);
				}
			}
		}
		return false;
	}

	private void UpdateSparkles() {
		// Sparkles switch on halfway between maxHitPoints and the bonus cap: 0.5 * (1 + 1.8) * 10
		// = 14, so they show from 15 hit points. Emit is called only when the state changes.
		var sparklesAt = 0.5f * (1 + bonusHitPointsMultiplier) * maxHitPoints;
		if (!_sparkles.emit && hitPoints > sparklesAt) {
			_sparkles.Emit(true);
		} else if (_sparkles.emit && hitPoints <= sparklesAt) {
			_sparkles.Emit(false);
		}
	}

	private void HandleOnBecameSafe () {
		if (WorkAvailable()) {
			Controllers.kingdom.AddWork(this);
		}
	}

	private void HandleOnStatueCharged (TechUpgrades techController) {
		if (WorkAvailable()) {
			Controllers.kingdom.AddWork(this);
		}
	}

	public void ReceiveHit(int damage) {
		// Destroy takes effect at frame end, so this flag keeps further hits from spawning more
		// wrecks.
		if (_destroyed) return;

		hitPoints -= damage;
		// Repair is queued only while the kingdom is safe; otherwise HandleOnBecameSafe queues it
		// later.
		if (Controllers.kingdom.isSafe && WorkAvailable()) {
			Controllers.kingdom.AddWork(this);
		}
		UpdateSparkles();
		if (hitPoints < maxHitPoints) {
			_spriteRenderer.enabled = false;
			_debrisGroup.gameObject.SetActive(true);
			// For example, 3 of 10 hit points crumbles the debris to 0.7.
			_debrisGroup.CrumblePercentage(1f - (float) hitPoints / (float) maxHitPoints);
		}
		if (hitPoints <= 0) {
			_debrisGroup.CrumblePercentage(1f);
			// The debris outlives the wall by 8 seconds so the full crumble stays visible.
			Object.Destroy(_debrisGroup.gameObject, 8f);
			GameObject wreck = Object.Instantiate(wreckPrefab);
			// The wreck keeps its prefab z for depth but takes the wall's x and y under the same
			// parent.
			float wreckZ = wreck.transform.position.z;
			wreck.transform.parent = transform.parent;
			wreck.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, wreckZ);
			wreck.transform.localScale = transform.localScale;
			Object.Destroy(gameObject);
			_destroyed = true;
		} else {
			Controllers.kingdom.CalculateBorders();
		}
		// The flash also runs on the destroying hit, since the debris is still alive.
		_debrisGroup.FlashOverlay(0.6f, 0.2f, Color.white);
	}

	public void ApplyData (object data) {
		WallData wallData = (WallData) data;
		hitPoints = wallData.hitPoints;
	}

	public object RetrieveData (object instance = null) {
		WallData wallData = new WallData();
		wallData.hitPoints = hitPoints;
		return wallData;
	}

	public void Consolidate (string uniqueID) {
		// Start reads this flag to show the saved damage.
		_onLoad = true;
	}

	public void OnDestroy () {
		// Unhooks the events; the debris is removed after 5 seconds if it still exists.
		Kingdom.OnBecameSafe -= HandleOnBecameSafe;
		Controllers.techUpgrades.OnStatueCharged -= HandleOnStatueCharged;
		Controllers.kingdom.RemoveWall(this);
		Controllers.kingdom.RemoveWork(this);
		if (_debrisGroup != null) {
			Object.Destroy(_debrisGroup.gameObject, 5f);
		}
	}
}
