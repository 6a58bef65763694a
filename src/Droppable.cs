/*
 * An item dropped with a physics impulse, then governed by a pick-up policy. Setting pickUpPolicy
 * restarts a coroutine that moves the policy toward Anybody after cooldowns. Nobody becomes
 * OnlyReceiver when a good receiver is set, or else Anybody, and both OnlyReceiver and
 * AnybodyExceptDropper become Anybody. In Anybody the routine stops, or with selfDestruction it
 * fades and despawns. CanBePickedUp reads the current policy. Faking freezes physics and
 * collisions, DropInWater sinks and despawns the item with a splash, and OnDisable resets state so
 * a pooled instance can be reused.
 */
using UnityEngine;
using System.Collections;
using Lean;
using DG.Tweening;

[RequireComponent(typeof(Collider2D))]
public class Droppable : MonoBehaviour {
	public enum PickUpPolicy
	{
		Anybody,
		AnybodyExceptDropper,
		OnlyReceiver,
		Nobody
	}

	/// <summary>
	/// When set, Awake caches the Animator and the starting sprite, which faking restores.
	/// </summary>
	public bool pauseAnimationWhenFake = false;

	/// <summary>
	/// Seconds spent in each policy before the state machine moves on; OnDisable restores
	/// nobodyCooldown to its value at Awake.
	/// </summary>
	public float nobodyCooldown = 0;
	public float onlyReceiverCooldown = 0;
	public float exceptDropperCooldown = 0;
	public float anybodyCooldown = 0;
	public bool selfDestruction = false;

	public AudioEmitter splashSound;
	[Header("Internal")]
	public bool pickedUp;
	public bool retainGoodReceiver = false;
	public GameObject dropper;
	public GameObject goodReceiver;
	public GameObject evilReceiver;
	public bool droppedByPlayer;
	public bool droppedByWildlife;

	Collider2D _physicalCollider;
	Collider2D _collider;
	Animator _animator;
	Rigidbody2D _rigidbody;
	ObjectPool _splashPool;
	SpriteFX _spriteFX;

	Sprite _initialSprite;

	Coroutine _stateMachineRoutine;

	float _originalNobodyCooldown;

	bool _fake;
	public bool fake {
		get { return _fake; }
		// Faking makes the body kinematic, disables both colliders and stops the policy routine;
		// clearing it re-enables physics but does not restart the routine.
		set {
			if (value) {
				_rigidbody.isKinematic = true;
				_collider.enabled = false;
				_physicalCollider.enabled = false;

				if (pauseAnimationWhenFake) {
					_animator.enabled = false;
					GetComponent<SpriteRenderer>().sprite = _initialSprite;
				}

				if (_stateMachineRoutine != null) {
					StopCoroutine(_stateMachineRoutine);
					_stateMachineRoutine = null;
				}
			} else {
				_rigidbody.isKinematic = false;
				_collider.enabled = true;
				_physicalCollider.enabled = true;

				if (pauseAnimationWhenFake) {
					_animator.enabled = true;
				}
			}
			_fake = value;
		}
	}

	PickUpPolicy _currentPolicy;

	public PickUpPolicy pickUpPolicy {
		get { return _currentPolicy; }
		protected set {
			// Stops any running routine first, so only one state machine runs at a time.
			if (_stateMachineRoutine != null) StopCoroutine(_stateMachineRoutine);
			_currentPolicy = value;
			_stateMachineRoutine = StartCoroutine(RunStateMachine());
		}
	}

	void Awake() {
		if (pauseAnimationWhenFake) {
			_animator = Require.Component<Animator>(this);
			_initialSprite = Require.Component<SpriteRenderer>(this).sprite;
		}
		
		// The physical collider must be on the first child; _collider is the one on this object.
		_physicalCollider = Require.Component<Collider2D>(transform.GetChild(0));
		_collider = Require.Component<Collider2D>(this);
		_rigidbody = Require.Component<Rigidbody2D>(this);
		_splashPool = ObjectPool.GetPool(Controllers.holder.splashMidPrefab);
		_spriteFX = Require.Component<SpriteFX>(this);

		_originalNobodyCooldown = nobodyCooldown;
	}

	public virtual void OnDisable() {
		fake = false;
		pickedUp = false;
		retainGoodReceiver = false;
		dropper = null;
		// Writes the field directly so that no new state-machine routine starts while disabling.
		_currentPolicy = PickUpPolicy.Anybody;
		transform.localScale = new Vector3(1, 1, 1);
		transform.rotation = Quaternion.identity;
		_spriteFX.alpha = 1f;
		nobodyCooldown = _originalNobodyCooldown;

		StopAllCoroutines();
		_stateMachineRoutine = null;
	}

	public bool CanBePickedUp(GameObject character)	{
		// pickedUp overrides every policy.
		if (pickedUp) return false;

		bool canBePickedUp = false;
		switch (_currentPolicy) {
			case PickUpPolicy.Anybody:
				canBePickedUp = true;
				break;
			case PickUpPolicy.AnybodyExceptDropper:
				canBePickedUp = character != dropper;
			break;
			case PickUpPolicy.OnlyReceiver:
                canBePickedUp = goodReceiver == character;
			break;
			case PickUpPolicy.Nobody:
				canBePickedUp = false;
			break;
		}

		return canBePickedUp;
	}

	IEnumerator RunStateMachine() {
		while (!pickedUp) {
			switch (_currentPolicy) {
				case PickUpPolicy.Anybody:
					if (selfDestruction) {
						// Waits anybodyCooldown, fades for one second, then despawns.
						yield return new WaitForSeconds(anybodyCooldown);
						_spriteFX.FadeOut(1f);
						yield return new WaitForSeconds(1f);
						LeanPool.DespawnOrDestroy(gameObject, 0f);
					} else {
						// Without self-destruction the routine ends and the item stays in Anybody.
						_stateMachineRoutine = null;
						yield break;
					}
				break;
				case PickUpPolicy.AnybodyExceptDropper:
					yield return new WaitForSeconds(exceptDropperCooldown);
					_currentPolicy = PickUpPolicy.Anybody;
					// Clears the good receiver unless retainGoodReceiver is set.
					if (!retainGoodReceiver) goodReceiver = null;
				break;
				case PickUpPolicy.OnlyReceiver:
					yield return new WaitForSeconds(onlyReceiverCooldown);
					_currentPolicy = PickUpPolicy.Anybody;
					if (!retainGoodReceiver) goodReceiver = null;
				break;
				case PickUpPolicy.Nobody:
					yield return new WaitForSeconds(nobodyCooldown);
					// For example, a drop with Nobody and a good receiver becomes OnlyReceiver
					// after nobodyCooldown, then Anybody after onlyReceiverCooldown.
					if (goodReceiver != null) {
						_currentPolicy = PickUpPolicy.OnlyReceiver;
					} else {
						_currentPolicy = PickUpPolicy.Anybody;
					}
				break;
			}
		}
		_stateMachineRoutine = null;
	}

	public void Drop(GameObject dropper, Vector2 force, Vector2 offset = new Vector2(), PickUpPolicy policy = PickUpPolicy.Anybody) {
		fake = false;
		pickedUp = false;
		
		// A null dropper leaves position, parent and the dropper flags unchanged.
		if (dropper != null) {
			this.dropper = dropper;
			droppedByPlayer = dropper.tag == "Player";
			droppedByWildlife = dropper.tag == "Wildlife";
			transform.SetParent(dropper.transform.parent);
			// offset.x is multiplied by the dropper's x scale so the offset follows a mirrored
			// dropper; z is set 0.01 below the dropper's.
			transform.position = new Vector3(
				dropper.transform.position.x + offset.x * dropper.transform.localScale.x,
				dropper.transform.position.y + offset.y,
				dropper.transform.position.z - 0.01f
			);
		}

		_rigidbody.isKinematic = false;
		// Adds spin opposite in sign to the horizontal force, at a quarter of its size.
		_rigidbody.AddTorque(force.x * -0.25f);
		_rigidbody.AddForce(force, ForceMode2D.Impulse);
		// Assigned last, which starts the policy routine once physics is set.
		pickUpPolicy = policy;
	}

	public void DropInWater() {
		// Writes _fake directly, so the body stays non-kinematic and keeps falling at half
		// velocity, and the policy routine is not stopped.
		_fake = true;
		_rigidbody.velocity *= 0.5f;
		_collider.enabled = false;
		_physicalCollider.enabled = false;
		
		if (pauseAnimationWhenFake) {
			_animator.enabled = false;
			GetComponent<SpriteRenderer>().sprite = _initialSprite;
		}

		StartCoroutine(DropInWaterInternal());
	}

	IEnumerator DropInWaterInternal() {
		// Picks a random sink depth, then waits frame by frame until the item falls below it.
		float sinkY = Random.Range(-0.8f, -0.2f);
		transform.DOMoveZ(-2f, 0.5f);
		while (transform.position.y >= sinkY) yield return null;
		GameObject splash = _splashPool.GetInstance(transform.position + new Vector3(0, 0.125f, -0.01f));
		splash.GetComponent<Animator>().Play("Splash", -1, 0);

		LeanPool.DespawnOrDestroy(gameObject, 0f);
		if (splashSound != null) {
			splashSound.Play(transform.position);
		}
		// Losing the item tagged Crown to water starts the game-over sequence.
		if (tag == "Crown") {
			Controllers.game.StartGameOverSequence();
		}
	}
}
