/*
 * Drives the player character each frame: Rewired input feeds an action state machine (walk, run,
 * stand, eat, rear) that spends and restores stamina, and a separate pay state machine that
 * selects a nearby payable and moves wallet coins onto it. Update advances the timers, toggles the
 * puff, hoof and torch effects, and samples the ground under the front foot for footstep sounds
 * and forest slowdown. It then calls UpdateActionState before UpdatePayState. Appearance comes
 * from saved PlayerData, else a DataCarrier in the scene, else a random pick, and RetrieveData
 * writes it back. Losing and regaining the crown goes through a dropped Crown registered on the
 * kingdom controller.
 */
using System.Collections;
using System.Collections.Generic;
using ParticlePlayground;
using UnityEngine;
using Rewired;

[RequireComponent(typeof(Mover)), RequireComponent(typeof(Animator))]
public class Player : MonoBehaviour, IPersistent {

	// Exposed properties
	//--------------------------------------
	public enum CharacterModel { King = 1, Queen = 2 }
	public enum GroundType { Normal, Grass, Forest }
	public bool controlsEnabled { get; set; }
	public bool infiniteStamina { get; set; }
	public bool coinDroppingEnabled { get; set; }
	/// <summary>
	/// LoseCrown clears this flag, and PickupCrown sets it again only after the crown has finished
	/// moving to the head.
	/// </summary>
	public bool hasCrown { get { return crownSprite.enabled; } }

	// Exposed
	//--------------------------------------
	/// <summary>
	/// Brightness level below which player will use a torchlight
	/// </summary>
	[Range(0,1), Header("Settings")] public float torchBrightnessThreshold;

	[Header("Movement/Stamina")]
	public float walkSpeed;
	public float runSpeed;
	[Range(0.5f, 1f)] public float forestSpeedMultiplier;
	public float walkStaminaRate;
	public float runStaminaRate;
	public float standStaminaRate;
	/// <summary>
	/// Time before eating starts
	/// </summary>
	public float eatDelay;
	/// <summary>
	/// Time it takes to eat - well fed extension happens at the end of this gracetime. Should be 
	/// shorter than wellFedDuration, or well fed extension will overlap
	/// </summary>
	public float eatDuration;
	public float doubleTapThreshold;
	public float rearingCooldown;
	public float rearingDuration;
	/// <summary>
	/// Duration of post eating extra speed
	/// </summary>
	public float wellFedDuration;
	/// <summary>
	/// Duration of slow-down after galloping
	/// </summary>
	public float tiredDuration;
	/// <summary>
	/// Minimum stamina boost when player's tiredness kicks in (last guasp of stamina)
	/// </summary>
	public float reserveStamina;
	/// <summary>
	/// Probability that player's tiredness kicks in
	/// </summary>
	[Range(0f, 1f)] public float reserveProbability;
	[Header("Coin Pay Settings")]
	public float keyDownThreshold;
	public float timeBetweenCoins;
	public float timeBeforeTransaction;
	[Header("Sounds")]
	public AudioEmitter coinDropSound;
	public AudioEmitter coinLaunchSound;
	public AudioEmitter lostCrownSound;
	public AudioEmitter pickupCrownSound;
	public AudioEmitter horseRearsSound;
	[EnumDict(typeof(GroundType))] public AudioEmitter[] walkSounds;

	// when deep coins fall they might fall in water randomly
	[Range(0,1)] public float overflowCoinsWaterProbability = 0.5f;
	/// <summary>
	/// Kept in 0..1 by the clamp at the end of UpdateActionState, or pinned to 1 while
	/// infiniteStamina is set.
	/// </summary>
	[Range(0,1), Header("Current State")] public float stamina = 1f;

	[Header("Animations")]
	public RuntimeAnimatorController kingController; //animators
	public RuntimeAnimatorController queenController;
	public Sprite kingCrown; //crown sprite
	public Sprite queenCrown;
	[Header("Links")]
	public ObjectPoolSpawner footstepsFront;
	public ObjectPoolSpawner footstepsBack;
	public GameObject torch;
	public SpriteRenderer crownSprite;
	public Droppable crownPrefab;
	public Animator puff;
	public PlaygroundParticlesC hoofFront;
	public PlaygroundParticlesC hoofBack;
	public PlaygroundParticlesC brakeDust;

	// Internal vars
	//--------------------------------------
	Rewired.Player _rewired;
	Wallet _wallet;
	Animator _animator;
	Mover _mover;
	SpriteFX _spriteFX;
	CoinBag _coinBag;
	CameraDolly _dolly;

	// stuff for the pay state
	Payable _selectedPayable;
	Payable _completingPayable; // most recently completed payable
	LayerMask _payableLayer;
	LayerMask _grassLayer;
	LayerMask _forestLayer;
	/// <summary>
	/// OverlapPointNonAlloc fills at most these four slots, so a fifth overlapping payable at the
	/// same point is not seen.
	/// </summary>
	Collider2D[] _payables = new Collider2D[4]; // max number of overlapping raycasts
	PayState _payState;
	ActionState _actionState;
	List<Coin> _floatingCoins;
	/// <summary>
	/// The three _previous* fields hold last frame's input, so a press counts only on the frame it
	/// goes from up to down.
	/// </summary>
	int _previousKeyDirection;
	bool _previousPayKey;
	bool _previousGallopKey;

	/// <summary>
	/// In UpdatePayState a fresh press over a payable goes None to Holding, then to Transaction
	/// after keyDownThreshold, then to Completed once price coins float, or to Cancelling on
	/// release. Both Completed and Cancelling wait timeBeforeTransaction before returning to None.
	/// </summary>
	enum PayState { None, Holding, Transaction, Completed, StateKeyDown, StateKeyHoldDetected,
		StateKeyHold, Cancelling }
	
	enum ActionState { Walk, Run, Stand, Eat, Rear }
	
	GroundType _groundType;
	PlayerData _data;
	bool _pickingUpCrown;
	// Timers
	float _eatTimer;
	/// <summary>
	/// _lastTap is the Time.time of the last change to a new non-zero direction. Releasing to zero
	/// does not update it.
	/// </summary>
	float _lastTap;
	float _rearingTimer;
	float _payTimer;
	float _tiredTimer;
	/// <summary>
	/// _rearingTimer and _eatTimer count up from the moment they are reset to 0. _tiredTimer and
	/// _wellFedTimer count down and are in effect while above zero.
	/// </summary>
	float _wellFedTimer;

	public CharacterModel _model;
	/// <summary>
	/// Setting a value other than King or Queen only stores it and leaves the controller and crown
	/// sprite as they were.
	/// </summary>
	public CharacterModel model { get { return _model; } private set { // model setter, doesn't rely on PlayerData, can be tested in Editor
		_model = value;
		if(_model == CharacterModel.King) {
			_animator.runtimeAnimatorController = kingController;
			crownSprite.sprite = kingCrown;
		} else if(_model == CharacterModel.Queen) {
			_animator.runtimeAnimatorController = queenController;
			crownSprite.sprite = queenCrown;			
		}
	}}

	// Lifecycle methods
	//--------------------------------------
	void Awake() {
		_animator = Require.Component<Animator>(this);
		_wallet = Require.Component<Wallet>(this);
		_mover = Require.Component<Mover>(this);
		_spriteFX = Require.Component<SpriteFX>(this);
		_dolly = Camera.main.GetComponent<CameraDolly>();
		_coinBag = Require.Component<CoinBag>(Require.UniqueGameObjectWithTag("CoinBag"));
		_coinBag.player = this;
		_floatingCoins = new List<Coin>();
		_payState = PayState.None;
		_payableLayer = LayerMask.GetMask(Layers.Payable);
		_grassLayer = LayerMask.GetMask(Layers.NotGrassable); // not grassable is set to everything except grass at the moment
		_forestLayer = LayerMask.GetMask(Layers.Forest);

		_rewired = ReInput.players.GetPlayer(0);
		coinDroppingEnabled = true;
		controlsEnabled = true;
		// The camera follows this object from the start.
		Camera.main.GetComponent<CameraDolly>().SetTarget(gameObject, false, true);
	}

	void Start() {
		SetGroundType(GroundType.Normal);
		Controllers.kingdom.coatOfArms.OnChanged += HandleOnCoatOfArmsChanged;
		// Saved data wins, then a DataCarrier, then a random look. Only recolorB is restored here;
		// recolorA always comes from the coat of arms.
		if(_data != null) { // First load method
			SetAppearance(HelperFunctions.DeserializeColor(_data.recolorB), (CharacterModel)_data.model);
		} else {
			DataCarrier dataCarrier = FindObjectOfType<DataCarrier>();
			if(dataCarrier != null) {
				SetAppearance(dataCarrier.skinColor, dataCarrier.model);
			} else {
				RandomAppearance();
			}
		}
		torch.SetActive(false);
	}

	public void RandomAppearance() { 
		CharacterModel newModel = Random.value < 0.5f? CharacterModel.King : CharacterModel.Queen;
		SetAppearance(ColorFunctions.RandomSkinColor(), newModel);
	}

	public void SetAppearance(Color skinColor, CharacterModel newModel) {
		model = newModel;
		_spriteFX.recolorA = Controllers.kingdom.coatOfArms.primaryColor;
		_spriteFX.recolorB = skinColor;
		Controllers.language.SetGender(model == CharacterModel.King? Language.Gender.Male : Language.Gender.Female);
	}

	void HandleOnCoatOfArmsChanged() {
		_spriteFX.recolorA = Controllers.kingdom.coatOfArms.primaryColor;
	}

	void Update() {
		_rearingTimer += Time.deltaTime;
		_tiredTimer -= Time.deltaTime;
		_wellFedTimer -= Time.deltaTime;
		_eatTimer += Time.deltaTime;
		// The puff shows while standing or walking when tired or at or below reserveStamina. On
		// leaving that condition it fires the Puff trigger once and deactivates.
		if((_actionState == ActionState.Stand || _actionState == ActionState.Walk) &&
			(_tiredTimer > 0 || stamina <= reserveStamina)) {
			puff.gameObject.SetActive(true);
		} else if(puff.gameObject.activeSelf) {
			puff.SetTrigger("Puff");
			puff.gameObject.SetActive(false);
		}
		// Hoof particles run only while running with well-fed time left. The emit check keeps Emit
		// from being called every frame.
		if(hoofFront.emit) {
			if(_actionState != ActionState.Run || _wellFedTimer < 0) {
				hoofFront.Emit(false);
				hoofBack.Emit(false);
			}
		} else if(_actionState == ActionState.Run && _wellFedTimer >= 0) {
			hoofFront.Emit(true);
			hoofBack.Emit(true);
		}

		// The point is half a unit ahead in the facing direction given by localScale.x. For
		// example, at x = 10 facing left (scale -1) it is 9.5. Forest wins over grass, and grass
		// counts only if the collider's parent has a Grass component.
		var checkPoint = new Vector2(transform.position.x + 0.5f * transform.localScale.x, transform.position.y); // uses origin position "planted foot"
		var forestCollider = Physics2D.OverlapPoint(checkPoint, _forestLayer);
		if(forestCollider != null) {
			SetGroundType(GroundType.Forest);
		} else {
			var grassCollider = Physics2D.OverlapPoint(checkPoint, _grassLayer);
			if(grassCollider != null && grassCollider.transform.parent.GetComponent<Grass>() != null) {
				SetGroundType(GroundType.Grass);
			} else {
				SetGroundType(GroundType.Normal);
			}
		}
		torch.SetActive(Controllers.blender.state.ambientColor.value.grayscale < torchBrightnessThreshold);

		// Action runs first because the pay raycast skips selection while _actionState is Run.
		UpdateActionState();
		UpdatePayState();
	}

	/// <summary>
	/// Entering Stand resets _eatTimer, so eating waits eatDelay of standing. Entering Rear resets
	/// _rearingTimer, which both ends the rear after rearingDuration and gates the next one through
	/// rearingCooldown.
	/// </summary>
	void SetActionState(ActionState newState, int direction = 0) {
		if(newState == ActionState.Stand) {
			_eatTimer = 0;
			_mover.SetSpeed(0);
		} else if(newState == ActionState.Walk) {
			_mover.SetSpeed(walkSpeed, direction);
		} else if(newState == ActionState.Run) {
			_mover.SetSpeed(runSpeed, direction);
			Controllers.tutorialController.CompleteStep(TutorialController.Step.Run);
			Controllers.achievementController.SetFlag(AchievementController.Flag.Galloped);
		} else if(newState == ActionState.Eat) {
			_eatTimer = 0;
			_animator.SetTrigger("Eat");
		} else if(newState == ActionState.Rear) {
			horseRearsSound.Play(transform.position, 0);
			_rearingTimer = 0;
			_mover.SetSpeed(0);
			_animator.SetTrigger("Rear");
		}
		_actionState = newState;
	}

	void UpdateActionState() {
		int inputDirection = GetInputMoveDirection();
		// With controls off the player is held in Stand every frame, and the _previous* inputs are
		// not updated on this path.
		if(!controlsEnabled) {
			if(inputDirection != 0) {
				Controllers.game.PlayerTriedToMove();
			}
			SetActionState(ActionState.Stand);
			return;
		}

		bool doubleTapDetected = false;
		bool transitionFromPreviousDirection = false;
		// A double tap is two changes to a new non-zero direction within doubleTapThreshold. With
		// a threshold of 0.3, right at t=1.0, release, then right at t=1.2 gives 0.2 < 0.3, which
		// is a double tap.
		if(inputDirection != 0 && inputDirection != _previousKeyDirection) {
			transitionFromPreviousDirection = true;
			double now = Time.time;
			if(now - _lastTap < doubleTapThreshold) {
				doubleTapDetected = true;
			}
			_lastTap = Time.time;
		}
		bool gallopKeyIsDown = GetInputGallopKey();

		// Action state transitions
		if(_actionState == ActionState.Stand) {
			stamina += standStaminaRate * Time.deltaTime;
			// With wellFedDuration 20, eating can start again once under 15 s of well-fed time
			// remain. A direction pressed on the same frame switches straight to Walk below.
			if(_groundType == GroundType.Grass && _eatTimer > eatDelay && _wellFedTimer < 0.75f * wellFedDuration) {
				SetActionState(ActionState.Eat);
			}
			if(inputDirection != 0) {
				if(doubleTapDetected || (gallopKeyIsDown && !_previousGallopKey)) {
					TryToGallop(inputDirection);
				} else {
					SetActionState(ActionState.Walk, inputDirection);
				}
			}
		} else if(_actionState == ActionState.Walk) {
			stamina += walkStaminaRate * Time.deltaTime;
			// Reversing direction stops to Stand first; walking the other way starts on the next
			// frame.
			if(inputDirection == 0 || transitionFromPreviousDirection) {
				SetActionState(ActionState.Stand);
			} else if(gallopKeyIsDown && !_previousGallopKey) {
				TryToGallop(inputDirection);
			}
		} else if(_actionState == ActionState.Run) {
			// Run stamina changes only once the well-fed timer has run out.
			if(_wellFedTimer <= 0) {
				stamina += runStaminaRate * Time.deltaTime;
			}
			if(inputDirection == 0 || transitionFromPreviousDirection) {
				SetActionState(ActionState.Stand);
			} else if(!gallopKeyIsDown && _previousGallopKey || inputDirection == 0) {
				SetActionState(ActionState.Walk, inputDirection);
			} else if(stamina <= 0) {
				if(Random.value < reserveProbability) {
					stamina = reserveStamina;
				} else {
					SetActionState(ActionState.Walk, inputDirection);
					brakeDust.gameObject.SetActive(true);
					_tiredTimer = tiredDuration;
				}
			}
		} else if(_actionState == ActionState.Rear) {
			if(_rearingTimer > rearingDuration) {
				SetActionState(ActionState.Stand);
			}
		} else if(_actionState == ActionState.Eat) {
			// Finishing the meal refills stamina, starts the well-fed time and clears tiredness.
			// Moving before eatDuration leaves for Walk without these.
			if(_eatTimer > eatDuration) {
				stamina = 1f;
				_wellFedTimer = wellFedDuration;
				_tiredTimer = 0f;
				SetActionState(ActionState.Stand);
			}
			if(inputDirection != 0) {
				SetActionState(ActionState.Walk, inputDirection);
			}
		}

		if(infiniteStamina) {
			stamina = 1f;
		} else {
			stamina = Mathf.Clamp01(stamina);
		}

		_previousKeyDirection = inputDirection;
		_previousGallopKey = gallopKeyIsDown;				
	}

	void TryToGallop(int direction) {
		// A tired gallop attempt becomes a rear, which Rear still limits by rearingCooldown.
		if(_tiredTimer > 0) {
			Rear();
		} else {
			SetActionState(ActionState.Run, direction);
		}
	}

	public void Rear() {
		if(_rearingTimer > rearingCooldown) {
			SetActionState(ActionState.Rear);
		}
	}

	void SetGroundType(GroundType newType) {
		if(_groundType != newType) {
			// walkSounds is indexed by GroundType (Normal 0, Grass 1, Forest 2), so it needs at
			// least three entries.
			_animator.GetBehaviour<SoundBehaviour>().clip = walkSounds[(int)newType];
		}
		// The multiplier is chosen from the ground type stored before this call, so a change of
		// ground applies its speed on the next call.
		if(_groundType == GroundType.Forest) {
			_mover.SetSpeedMultiplier(forestSpeedMultiplier, float.MaxValue);
		} else {
			_mover.SetSpeedMultiplier(1f, float.MaxValue);
		}
		_groundType = newType;
	}

	/// <summary>
	/// Passing null only deselects. The coin bag shows on select and is hidden 3 later on deselect.
	/// </summary>
	void SelectPayable(Payable payable) {
		if(_selectedPayable != null) {
			DeselectPayable();
		}
		if(payable != null) {
			payable.Select();
			_coinBag.Show();
		}
		_selectedPayable = payable;
	}

	void DeselectPayable() {
		_selectedPayable.Deselect();
		_selectedPayable = null;
		_coinBag.HideLater(3);
	}

	void SetPayState(PayState newState) {
		_payTimer = 0;
		_payState = newState;
	}

	void UpdatePayState() {
		bool payKeyIsDown = GetInputPayKey();
		if(!controlsEnabled) {
			if(payKeyIsDown) {
				Controllers.game.PlayerTriedAction(_rewired.GetButtonTimePressed("Pay"));
			}
			return;
		}

		// Raycast logic
		Payable nearestPayable = null;
		var checkPoint = new Vector2(transform.position.x, transform.position.y + 0.1f); // cast point is a little higher than the center point to avoid confusion with payables under player
		// While running nothing is selected, and the change below cancels any pending payment.
		if(_actionState != ActionState.Run) {
			// The current payable stays selected while the point is still in its BoxCollider2D,
			// even if other payables overlap there.
			if(_selectedPayable != null && _selectedPayable.CanPay() && _selectedPayable.GetComponent<BoxCollider2D>().OverlapPoint(checkPoint)) {
				nearestPayable = _selectedPayable;
			} else {
				var payablesCount = Physics2D.OverlapPointNonAlloc(checkPoint, _payables, _payableLayer);
				for(var i = 0; i < payablesCount; i++) {
					var candidate = _payables[i].GetComponent<Payable>();
					// The payable just completed is skipped, so it is not reselected during its
					// completion delay.
					if(candidate != null && candidate.CanPay() && candidate != _completingPayable) {
						nearestPayable = candidate;
						break;
					}
				}
			}
		}
		if(nearestPayable != _selectedPayable) {
			CancelTransaction();
			SelectPayable(nearestPayable);
		}

		// State logic
		if(_payState == PayState.None) {
			// A fresh press with coins starts Holding over a payable that can be paid. Anywhere
			// else it drops a coin if dropping is enabled.
			if(payKeyIsDown && !_previousPayKey && _wallet.coins > 0) {
				if(_selectedPayable != null && _selectedPayable.CanPay()) {
					SetPayState(PayState.Holding);
				} else if(coinDroppingEnabled) {
					coinDropSound.Play(transform.position, 0);
					_wallet.DropCoin();
				}
			}
		} else if(_payState == PayState.Holding) {
			// Releasing before keyDownThreshold counts as a tap and drops a coin instead of
			// paying.
			if(!payKeyIsDown) {
				if(coinDroppingEnabled) {
					coinDropSound.Play(transform.position, 0);
					_wallet.DropCoin();
				}
				SetPayState(PayState.None);
			} else {
				_payTimer += Time.deltaTime;
				if(_payTimer > keyDownThreshold) {
					SetPayState(PayState.Transaction);
					if(_selectedPayable != null) {
						_selectedPayable.Select();
					}
				}
			}
		} else if(_payState == PayState.Transaction) {
			// Cancelling only changes the state; the rest of this block still runs this frame, so
			// one more coin may be launched while the payable is there.
			if(!payKeyIsDown || _selectedPayable == null) {
				CancelTransaction();
			}
			_payTimer += Time.deltaTime;
			// The first coin launches at once, and the rest follow every timeBetweenCoins. With
			// price 3 and 0.5 s, coins fly at about 0, 0.5 and 1.0 s, then the state becomes
			// Completed. index picks the coin slot and the sound variant.
			if(_selectedPayable != null && (_payTimer > timeBetweenCoins || _floatingCoins.Count == 0)) {
				if(_wallet.coins == 0) {
					CancelTransaction();
				} else {
					_payTimer = 0;
					var index = _floatingCoins.Count;
					var transitCoin = _wallet.MoveCoin(_selectedPayable.FloatingCoinPosition(index));
					_floatingCoins.Add(transitCoin);
					coinLaunchSound.Play(transform.position, index);
					if(_floatingCoins.Count == _selectedPayable.price) {
						_completingPayable = _selectedPayable;
						_completingPayable.Highlight();
						SetPayState(PayState.Completed);
					}
				}
			}
		} else if(_payState == PayState.Cancelling) {
			// After the delay, floating coins are handed back to the player as real coins.
			_payTimer += Time.deltaTime;
			if(_payTimer > timeBeforeTransaction) {
				foreach(var coin in _floatingCoins) {
					coin.goodReceiver = gameObject;
					coin.fake = false;
				}
				_floatingCoins.Clear();
				SetPayState(PayState.None);
			}
		} else if(_payState == PayState.Completed) { // paying
			_payTimer += Time.deltaTime;
			if(_payTimer > timeBeforeTransaction) {
				// If the completing payable is gone by now, the coins are returned through
				// Cancelling.
				if(_completingPayable == null) {
					SetPayState(PayState.Cancelling);
				} else {
					// Paid coins start at half alpha and fade out to destruction.
					_completingPayable.TransactionComplete();
					_completingPayable = null;
					foreach(var coin in _floatingCoins) {
						var spriteFx = coin.GetComponent<SpriteFX>();
						spriteFx.alpha = 0.5f;
						spriteFx.FadeOut(0.2f, SpriteFX.EndAction.Destroy);
					}
					_floatingCoins.Clear();
					SetPayState(PayState.None);
				}
			}
		}
		_previousPayKey = payKeyIsDown;
	}

	/// <returns>The input move direction.</returns>
	int GetInputMoveDirection() {
		float currentX = _rewired.GetAxisRaw("Horizontal");
		// Any non-zero axis value, however small, counts as full direction; -0.2 gives -1.
		return currentX == 0? 0 : Mathf.Sign(currentX) > 0? 1 : -1;
	}

	bool GetInputGallopKey() {
		return _rewired.GetButton("Gallop");
	}
	
	bool GetInputPayKey() {
		return _rewired.GetButton("Pay");
	}
	
	/// <summary>
	/// This method handles cancel logic depending on current pay and select state, might be called by Payables to cancel transactions outside
	/// </summary>

	public void CancelTransaction() {
		// Holding has launched no coins, so it goes straight to None. Transaction goes to
		// Cancelling, so floating coins return after the delay. Other states are left unchanged.
		if(_payState == PayState.Holding) {
			SetPayState(PayState.None);
		}
		if(_payState == PayState.Transaction) {
			SetPayState(PayState.Cancelling);
		}
	}

	// Animations Events
	//--------------------------------------
	public void FootstepsFrontFromAnimation() { // Can't add parameters to animation events
		// DEBUG:
		Debug.DrawLine(footstepsFront.transform.position, 
			footstepsFront.transform.position + new Vector3(0, -1, 0), Color.red, 0.5f);
		SpawnFootstepDust(footstepsFront);
	}

	public void FootstepsBackFromAnimation() {
		// DEBUG:
		Debug.DrawLine(footstepsBack.transform.position, 
			footstepsBack.transform.position + new Vector3(0, -1, 0), Color.green, 0.5f);
		SpawnFootstepDust(footstepsBack);
	}

	public void SpawnFootstepDust(ObjectPoolSpawner spawner) {
		spawner.Spawn().SetActive(true);
	}

	// Coins
	//--------------------------------------
	public void CoinFellFromBag() {
		// The dropped coin lands in water with chance overflowCoinsWaterProbability.
		var fallen = _wallet.DropCoin();
		if(Random.value < overflowCoinsWaterProbability) {
			fallen.DropInWater();
		}
	}

	// Crown stuff
	//--------------------------------------
	public void LoseCrown(Vector2 force) {
		lostCrownSound.Play(transform.position, 0);
		// The crown is dropped from the crown sprite's local position with the force scaled by 1.3
		// and PickUpPolicy.Nobody, then registered as the kingdom's dropped crown.
		crownSprite.enabled = false;
		var droppable = Instantiate(crownPrefab);
		droppable.Drop(gameObject, force * 1.3f, crownSprite.transform.localPosition, Droppable.PickUpPolicy.Nobody);
		Controllers.kingdom.droppedCrown = droppable.GetComponent<Crown>();
	}

	IEnumerator PickupCrown(Crown crown) {
		// droppedCrown is cleared first. The crown sprite turns on only after MoveToHead finishes.
		_dolly.SetTarget(Controllers.kingdom.player.gameObject, false, true);
		Controllers.kingdom.droppedCrown = null;
		pickupCrownSound.Play(transform.position, 0);
		yield return StartCoroutine(crown.MoveToHead(crownSprite.gameObject, Vector3.zero, true));
		crownSprite.enabled = true;
	}

	// Data
	//----------------------------------
	
	public void ApplyData(object data) {
		// PlayerData comes from file (first load)
		_data = (PlayerData) data;
	}
	
	public object RetrieveData(object instance = null) { // This returns a copy
		var data = new PlayerData();
		data.model = (int)model;
		data.recolorA = HelperFunctions.SerializeColor(_spriteFX.recolorA);
		data.recolorB = HelperFunctions.SerializeColor(_spriteFX.recolorB);
		return data;
	}
	
	public void Consolidate(string uniqueID) {
	}

	// Collisions
	void OnTriggerStay2D(Collider2D other) {
		var crown = other.GetComponent<Crown>();
		if(crown != null && crown.GetComponent<Droppable>().CanBePickedUp(gameObject)) {
			StartCoroutine(PickupCrown(crown));
		}
	}

	void OnDestroy() {
		// Removes the Start subscription so the coat of arms no longer calls back into this
		// destroyed player.
		Controllers.kingdom.coatOfArms.OnChanged -= HandleOnCoatOfArmsChanged;
	}
}
