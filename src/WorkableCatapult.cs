/*
 * A catapult that cycles through states, which SetState switches and Update checks each frame.
 * Workers push it toward its kingdom border, then crank the arm until it passes 68 degrees. A
 * boulder then waits on the spoon and is fired when an enemy is scanned or fireNow is set.
 * FiringDoneFromAnimation leaves Firing, choosing Reloading or Moving by position. The rope is
 * re-aimed at the arm every frame, and a side and state given through ApplyData take effect in
 * Start.
 */
using Lean;
using UnityEngine;

public class WorkableCatapult : Workable, IPersistent {
	/// <summary>
	/// Usual cycle is Moving, Reloading, Ready, Firing, then Reloading or Moving again; Disabled
	/// has no case in SetState.
	/// </summary>
	public enum State {
		Disabled,
		Moving,
		Ready,
		Firing,
		Reloading
	}

	/// <summary>
	/// Arm rotation in degrees that reloading must exceed; each finished crank adds crankRate times
	/// this.
	/// </summary>
	private const float ArmMaxAngle = 68f;
	/// <summary>
	/// Rope attach point in the arm's local space, turned into world space each frame.
	/// </summary>
	private static readonly Vector3 ArmAttach = new Vector3(-0.125f, 0.59375f);
	/// <summary>
	/// Slack from the kingdom border for counting as in position; with leftBorder at -40, any x of
	/// -37.5 or less qualifies.
	/// </summary>
	private const float BorderDistance = 2.5f;

	public Kingdom.Side side;
	/// <summary>
	/// Scales the launch direction (±1, 1); a roll of 7.5 facing right gives velocity (7.5, 7.5).
	/// </summary>
	public FloatRange projectileForce = new FloatRange(7f, 8f);
	/// <summary>
	/// Only max and the negated min are passed to Scanner.ScanAny in Update.
	/// </summary>
	public FloatRange scanRange = new FloatRange(7f, 8f);

	[Header("Config")]
	public float crankRate;
	/// <summary>
	/// Forces a shot on the next Ready frame even with no enemy found; cleared when used.
	/// </summary>
	public bool fireNow;

	[Header("Links")]
	public Rigidbody2D frontWheel;
	public Rigidbody2D rearWheel;
	public Transform arm;
	public Transform rope;
	public Transform flippable;
	public Transform spoon;
	public GameObject boulderPrefab;

	[Header("Sounds")]
	public AudioEmitter windingUpSound;
	public AudioEmitter fireSound;

	private Animator _animator;
	private Rigidbody2D _rigidbody;
	/// <summary>
	/// Boulder resting on the spoon while Ready; set to null once launched.
	/// </summary>
	private GameObject _projectile;
	/// <summary>
	/// Enemy layer mask, built once in Awake for scanning.
	/// </summary>
	private int _enemyLayers;
	private State _state;
	/// <summary>
	/// Set by the first reloading crank; later cranks skip playing the sound while it is non-null.
	/// </summary>
	private AudioEmitter _windingUpEmitter;
	/// <summary>
	/// Saved data from ApplyData, read once in Start.
	/// </summary>
	private WorkableCatapultData _data;

	/// <summary>
	/// +1 faces right, -1 left; 0 until Start or Moving sets it through the direction property.
	/// </summary>
	private int _direction;

	public override int maxCollaborators {
		get {
			// Up to two workers push or crank at once.
			return 2;
		}
	}

	/// <summary>
	/// Worker fires this name as an Animator trigger: Push while moving, Work otherwise.
	/// </summary>
	public override string workAnimation {
		get {
			if (_state == State.Moving) {
				return "Push";
			} else {
				return "Work";
			}
		}
	}

	/// <summary>
	/// Worker waits max(workTime, this), so each push lasts at least 2 seconds while cranking uses
	/// the worker's own time.
	/// </summary>
	public override float minWorkTime {
		get {
			if (_state == State.Moving) {
				return 2;
			} else {
				return 0;
			}
		}
	}

	/// <summary>
	/// The setter mirrors the flippable art through its x scale and puts the center of mass on the
	/// front wheel for +1 and the rear wheel otherwise.
	/// </summary>
	private int direction {
		get {
			return _direction;
		}
		set {
			_direction = value;
			flippable.localScale = new Vector3(_direction, 1, 1);
			if (direction == 1) {
				_rigidbody.centerOfMass = frontWheel.transform.localPosition;
			} else {
				_rigidbody.centerOfMass = rearWheel.transform.localPosition;
			}
		}
	}

	void Awake() {
		_enemyLayers = LayerMask.GetMask(Layers.Enemies);
		_animator = Require.Component<Animator>(this);
		_rigidbody = Require.Component<Rigidbody2D>(this);
		// Matches a facing of +1 until the real direction is set.
		_rigidbody.centerOfMass = frontWheel.transform.localPosition;
	}

	void Start() {
		// Facing is applied to flippable, so the root stays at unit scale.
		transform.localScale = new Vector3(1, 1, 1);

		// Restore path: the saved side decides facing and which tagged workshop is given this
		// catapult.
		if (_data != null) {
			side = _data.side;
			direction = side == Kingdom.Side.Left ? -1 : 1;

			GameObject workshop = null;

			if (side == Kingdom.Side.Left) {
				workshop = GameObject.FindGameObjectWithTag("LeftWorkshop");
			} else {
				workshop = GameObject.FindGameObjectWithTag("RightWorkshop");
			}

			workshop.GetComponent<PayableWorkshop>().catapult = this;

			// A catapult saved mid-fire comes back Ready, with a fresh boulder on its spoon.
			SetState(_data.state == State.Firing ? State.Ready : _data.state);
		}
		else {
			// Without saved data, the catapult starts out being pushed toward its border.
			SetState(State.Moving);
		}
	}

	public override float GetWorkPosition(Worker worker) {
		if (_state == State.Moving) {
			// Pushers line up behind the catapult, each new one 0.75 further back: at x=10 facing
			// right with one worker already there, 10 - (0.125 + 0.75) = 9.125.
			return transform.position.x - direction * (0.125f + 0.75f * _currentWorkers.Count);
		}

		// Every cranking worker uses one spot, 0.875 behind.
		return transform.position.x - direction * 0.875f;
	}

	public override bool WorkAvailable() {
		// No work is offered while Ready or Firing, so Worker.Work cancels and stops once Ready is
		// reached.
		return _state == State.Moving || _state == State.Reloading;
	}

	public override bool OnWorkFinish() {
		// Pushing needs nothing here, because Update sets the speed from the worker count.
		if (_state == State.Reloading) {
			// Update detects when the arm passes ArmMaxAngle.
			arm.Rotate(0, 0, crankRate * ArmMaxAngle);
			if (_windingUpEmitter == null) {
				_windingUpEmitter = windingUpSound.Play(transform.position, 0);
			}
		}

		return true;
	}

	/// <summary>
	/// State changes take effect only here; calling it again with the same state repeats its
	/// effects, such as creating another boulder for Ready.
	/// </summary>
	void SetState(State newState) {
		_state = newState;

		switch (newState) {
			case State.Moving:
				// Offers the catapult as work again so workers can push it.
				Controllers.kingdom.AddWork(this);
				// Arm returns to rest, so reloading cranks start from 0 degrees.
				arm.transform.localEulerAngles = Vector3.zero;
				// With the Animator off, the arm keeps the rotations set in code.
				_animator.enabled = false;

				// Wheels are simulated so the body can roll.
				frontWheel.isKinematic = false;
				rearWheel.isKinematic = false;

				direction = side == Kingdom.Side.Left ? -1 : 1;

				// Drops any loaded boulder; Ready will create a new one.
				if (_projectile != null) {
					Object.Destroy(_projectile);
				}
	
				break;
			case State.Reloading:
				Controllers.kingdom.AddWork(this);
				// Stops rolling so cranking happens in place.
				_rigidbody.velocity = Vector2.zero;
				_animator.enabled = false;
				break;
			case State.Ready:
				// Work is withdrawn, and the boulder exists before the Ready animation plays.
				Controllers.kingdom.RemoveWork(this);
				CreateProjectile();
				_animator.Play("Ready");
				break;
			case State.Firing:
				// Update has no Firing branch, so only FiringDoneFromAnimation moves on from here.
				_animator.enabled = true;
				_animator.SetTrigger("Fire");
				fireSound.Play(transform.position, 0);
				break;
		}
	}

	public void ArmImpactFromAnimation() {
		// Impulse torque opposite the facing sign, scaled by mass: facing right with mass 4 gives
		// -2.
		_rigidbody.AddTorque(-0.5f * flippable.localScale.x * _rigidbody.mass, ForceMode2D.Impulse);
	}

	/// <summary>
	/// Clearing _projectile afterwards stops a later switch to Moving from destroying the boulder
	/// in flight.
	/// </summary>
	public void ReleaseProjectileFromAnimation() {
		// Moves the boulder from the spoon to the catapult's parent, keeping its world position.
		_projectile.transform.SetParent(transform.parent, true);
		_projectile.transform.localScale = new Vector3(1, 1, 1);
		_projectile.transform.position = spoon.position;
		_projectile.GetComponent<Boulder>().Launch(
			new Vector2(direction, 1) * projectileForce.Random(), gameObject
		);
		_projectile = null;
	}

	/// <summary>
	/// After a shot, it reloads in place if still near the border and is pushed again otherwise.
	/// </summary>
	public void FiringDoneFromAnimation() {
		if (IsInPosition()) {
			SetState(State.Reloading);
		}
		else {
			SetState(State.Moving);
		}
	}

	void Fire() {
		SetState(State.Firing);
	}

	/// <summary>
	/// Left catapults must be at or left of leftBorder + 2.5 and right ones at or right of
	/// rightBorder - 2.5; a rightBorder of 50 needs x of at least 47.5.
	/// </summary>
	bool IsInPosition() {
		if (side == Kingdom.Side.Left) {
			return transform.position.x <= Controllers.kingdom.leftBorder + BorderDistance;
		} else {
			return transform.position.x >= Controllers.kingdom.rightBorder - BorderDistance;
		}
	}

	void Update() {
		if (_state == State.Moving) {
			float velocity;

			// Arrival is checked every frame while Moving and switches straight to Reloading.
			if (IsInPosition()) {
				SetState(State.Reloading);
				velocity = 0;
			}
			else {
				// Speed grows with the number of pushers: two workers facing left give -0.3 units
				// per second, and none gives 0.
				velocity = direction * 0.15f * _currentWorkers.Count;
			}

			// Also zeroes vertical velocity every frame while Moving.
			_rigidbody.velocity = new Vector2(velocity, 0);
		} else if (_state == State.Reloading) {
			// Crank progress is read back from the arm's own rotation, not from a counter.
			if (arm.localRotation.eulerAngles.z > ArmMaxAngle) {
				SetState(State.Ready);
			}
		} else if (_state == State.Ready) {
			// Each Ready frame looks for enemies; finding one or having fireNow set fires.
			GameObject enemy = Scanner.ScanAny(flippable, scanRange.max, _enemyLayers, -scanRange.min, 0.5f);
			if (fireNow || enemy != null) {
				fireNow = false;
				Fire();
			}

			// A catapult that has left the border range goes back to Moving, which also destroys
			// its loaded boulder.
			if (!IsInPosition()) {
				SetState(State.Moving);
			}
		}

		// Rope drawing runs in every state: the rope is aimed at the arm's attach point and
		// stretched to reach it.
		Vector3 armAttachPosition = arm.TransformPoint(ArmAttach);

		Vector3 ropeDirection = armAttachPosition - rope.position;
		// World angle of the rope-to-attach vector in degrees, minus the body's z rotation.
		float ropeAngle = Mathf.Atan2(ropeDirection.y, ropeDirection.x) * Mathf.Rad2Deg - transform.eulerAngles.z;

		// When mirrored, the angle is reflected: 30 degrees becomes 150.
		if (flippable.localScale.x == -1) {
			ropeAngle = 180 - ropeAngle;
		}

		rope.eulerAngles = new Vector3(0, 0, ropeAngle);
		// X scale is the length in pixels divided by 4; a 1-unit gap at 32 pixels per unit gives
		// 8.
		rope.localScale = new Vector3(ropeDirection.magnitude * Dejiggler.pixelsPerUnit  / 4, 1, 1);
	}

	void CreateProjectile() {
		// Created with Instantiate, not the Lean pool.
		_projectile = Instantiate(boulderPrefab);
		_projectile.GetComponent<SpriteFX>().FadeIn(0.5f);
		// Parented at the spoon's origin so it rides the arm until released.
		_projectile.transform.parent = spoon;
		_projectile.transform.localPosition = Vector3.zero;
		_projectile.transform.localRotation = Quaternion.identity;
		_projectile.GetComponent<Boulder>().SetFake();
	}

	//---
	// IPersistent
	//---
	public void ApplyData(object data) {
		// Only stored here; Start applies it, so it must arrive before Start runs.
		_data = (WorkableCatapultData)data;
	}

	public object RetrieveData(object instance = null) {
		// Only side and state are saved.
		return new WorkableCatapultData() {
			side = side,
			state = _state
		};
	}

	public void Consolidate(string uniqueID) {

	}

	void OnDestroy() {
		// Withdraws the catapult from the kingdom's work list.
		Controllers.kingdom.RemoveWork(this);
	}
}
