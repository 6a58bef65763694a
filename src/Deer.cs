/*
 * Drives a deer's reactions to nearby players and citizens. The Should* predicates scan the player
 * and citizen layers and report whether the deer should run, go on alert or walk away. The
 * coroutines carry out each behaviour through the TaskManager, Mover and Animator. Predicates and
 * coroutines share _threat, which a scan or a hit writes and RunAway and WalkAway later read. A
 * hit sets _triggerRunning, which makes both ShouldRunAway and ShouldBeOnAlert return true until
 * RunAway clears it. Death increments the hunted-deer achievement counter, and OnDestroy detaches
 * both Living handlers.
 */
using UnityEngine;
using System.Collections;

public class Deer : Wildlife {
	public bool isRunningAway {
		get { return _isRunningAway; }
	}

	private LayerMask _threatLayers;

	private TaskManager _taskManager;
	private Mover _mover;
	private Animator _animator;
	private GameObject _threat;

	private bool _isRunningAway = false;
	private bool _isOnAlert = false;
	private bool _triggerRunning = false;

	[Header("Movement")]
	public FloatRange runTime = new FloatRange(3f, 4f);
	public float walkTimeMin = 6f;
	public float walkTimeMax = 10f;
	public float eatTimeMin = 3f;
	public float eatTimeMax = 4f;

	[Header("Threat")]
	public float alertRange = 6f;
	public float threatRange = 4f;
	public float chaseDistance = 2.5f;

	public override void Awake() {
		base.Awake();

		_taskManager = Require.Component<TaskManager>(this);
		_mover = Require.Component<Mover>(this);
		_animator = Require.Component<Animator>(this);

		_threatLayers = LayerMask.GetMask(Layers.Player, Layers.Citizens);

		_living.OnReceiveHit += HandleOnReceiveHit;
		_living.OnDeath += HandleOnDeath;
	}

	private void HandleOnDeath(GameObject other) {
		Controllers.achievementController.IncrementCounter(AchievementController.Counter.HuntedDeers);
	}

	private void HandleOnReceiveHit(GameObject hitter) {
		RunAwayFrom(hitter);
	}

	/// <summary>
	/// A zero-width habitat counts as unset and is replaced by the region of the horizontally
	/// nearest forest. The distance is how far x lies outside a region, negative inside: for region
	/// 10..20 and x = 25, max(25-20, 10-25) = 5. With no forests the habitat is left unchanged.
	/// </summary>
	void SetHabitatIfEmpty() {
		if (habitat.width == 0) {
			var forests = FindObjectsOfType<Forest>();
			var minDist = float.MaxValue;
			var x = transform.position.x;

			foreach (var forest in forests) {
				var space = forest.GetRegion();
				var dist = Mathf.Max(x - space.xMax, space.xMin - x);
				if (dist < minDist) {
					minDist = dist;
					habitat = space;
				}
			}
		}
	}

	/// <summary>
	/// Only records the threat and raises the trigger; the flight itself happens when RunAway runs
	/// and clears the flag.
	/// </summary>
	public void RunAwayFrom(GameObject threat) {
		_threat = threat;
		_triggerRunning = true;
	}

	public IEnumerator Wander() {
		// Facing comes from the x scale cast to int, so a scale of ±1 gives ±1; 30% of the time
		// the deer turns around.
		var direction = (int) transform.localScale.x;
		if (Random.value < 0.3f) {
			direction *= -1;
		}

		_taskManager.DoTask(new TaskMoveInDirection(direction, Random.Range(3f, 6f), false));
		while (!_taskManager.done) yield return null;
	}

	public IEnumerator RunAway() {
		_isRunningAway = true;
		_triggerRunning = false;

		_animator.SetBool("Eating", false);

		// Cancels whatever task is running so the flight task replaces it.
		_taskManager.StopTask();

		var pos = transform.position.x;
		SetHabitatIfEmpty();
		var habitatDistance = Mathf.Max(pos - habitat.xMax, habitat.xMin - pos);
		// With no threat, or with a 20% chance when more than 4 units outside its habitat, the
		// deer heads to a random point inside the habitat instead of away from the threat.
		if (_threat == null || (habitatDistance > 4 && Random.value < 0.2f)) {
			_taskManager.DoTask(new TaskMoveAndStay(Random.Range(habitat.xMin, habitat.xMax), 0f, true, false));
		}
		else {
			var threatPos = _threat.transform.position.x;
			var direction = (int) Mathf.Sign(pos - threatPos);
			// A threat closer than chaseDistance flips the direction. With the deer at 10 and the
			// threat at 8, direction is +1, but the gap of 2 is under 2.5, so it becomes -1.
			if (Mathf.Abs(threatPos - pos) < chaseDistance) {
				direction *= -1;
			}
			_taskManager.DoTask(new TaskMoveInDirection(direction, runTime.Random(), true));

		}
		while (!_taskManager.done) yield return null;

		// Cleared only once the task reports done, so while fleeing, ShouldRunAway returns false
		// unless a new hit triggers it.
		_isRunningAway = false;
	}

	public IEnumerator WalkAway() {
		// Needs _threat to be set, as ShouldWalkAway leaves it when it returns true; the deer
		// heads away from the threat's side.
		var direction = _threat.transform.localPosition.x < transform.localPosition.x ? 1 : -1;
		_mover.SetSpeed(_taskManager.walkSpeed, direction);
		var duration = UnityEngine.Random.Range(walkTimeMin, walkTimeMax);
		yield return new WaitForSeconds(duration);
	}

	public IEnumerator BeOnAlert() {
		_isOnAlert = true;

		_animator.SetBool("Eating", false);

		_taskManager.StopTask();
		_mover.SetSpeed(0);
		yield return new WaitForSeconds(3.2f);
	}

	public IEnumerator CalmDown() {
		_isOnAlert = false;

		_mover.SetSpeed(_taskManager.walkSpeed);
		yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));
	}

	public IEnumerator Eat() {
		_mover.SetSpeed(0f);
		_animator.SetBool("Eating", true);
		var duration = UnityEngine.Random.Range(eatTimeMin, eatTimeMax);
		yield return new WaitForSeconds(duration);
		_animator.SetBool("Eating", false);
	}

	public IEnumerator LookAround() {
		_mover.SetSpeed(0f);
		yield return new WaitForSeconds(3.2f);
	}

	public bool ShouldRunAway() {
		// A hit's trigger takes precedence; otherwise no new scan is made while already running.
		if (_triggerRunning) {
			return true;
		}
		if (_isRunningAway) {
			return false;
		}

		_threat = Scanner.ScanAny(transform, threatRange, _threatLayers);
		return IsThreat(_threat);
	}

	public bool ShouldBeOnAlert() {
		if (_triggerRunning) {
			return true;
		}
		if (_isOnAlert || _isRunningAway) {
			return false;
		}

		// Skipped while already alert or running; threatRange is passed as an extra argument to
		// the scan.
		_threat = Scanner.ScanAny(transform, alertRange, _threatLayers, threatRange);
		return IsThreat(_threat);
	}

	public bool ShouldWalkAway() {
		_threat = Scanner.ScanClosest(transform, alertRange, _threatLayers);
		return IsThreat(_threat);
	}

	/// <summary>
	/// Anything found counts as a threat except a Player whose controls are disabled.
	/// </summary>
	bool IsThreat(GameObject scannedObject) {
		if (scannedObject == null) {
			return false;
		}
		var scannedPlayer = scannedObject.GetComponent<Player>();
		if (scannedPlayer != null && !scannedPlayer.controlsEnabled) {
			return false;
		}
		return true;
	}

	public override void OnDestroy() {
		_living.OnReceiveHit -= HandleOnReceiveHit;
		_living.OnDeath -= HandleOnDeath;
		base.OnDestroy();
	}
}
