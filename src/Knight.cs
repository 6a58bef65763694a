/*
 * Runs one knight unit. Stamina drops on bumps and refills on a timer. A per-frame scan stores the
 * closest enemy and its range band in shared fields; the Should* checks and FaceEnemy read those
 * fields, and the coroutines GoRest, GoToWall, Kamikaze and Slash act on them. Movement goes
 * through ExecuteTask, which keeps a single move coroutine in _coroutine and stops the previous
 * one first. Side, rank and the kamikaze flag are saved and restored through IPersistent. Archers
 * are tracked in a set and released when the knight is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.StateMachines;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(TaskManager))]
[RequireComponent(typeof(SpriteFX))]
public class Knight : MonoBehaviour, IPersistent
{
  /// <summary>
  /// Counts live knights: Awake adds one and OnDestroy takes one away.
  /// </summary>
  public static int numberOfInstances = 0;
  /// <summary>
  /// GoRest shifts the resting spot by a random amount in ±0.2, so knights resting together stand
  /// slightly apart.
  /// </summary>
  const float DistanceEpsilon = 0.2f;
  [Header("Stamina")]
  public int maxStamina;
  /// <summary>
  /// Seconds between each +1 of stamina.
  /// </summary>
  public float staminaRegenInterval;

  [Header("Attack")]
  public bool harmless;
  public float attackCooldown;
  public int attackDamage;
  public AudioEmitter attackSound;
 
  [Header("Defend")]
  public float distanceFromWall;
  public Kingdom.Side side;
  public int maxArchers;

  [Header("Ranges")]
  public float awarenessRange;
  public float lockRange;
  public float attackTrollRange;
  /// <summary>
  /// Attack range is classified with attackTrollRange, so an ogre is only slashed when it is closer
  /// than both attackTrollRange and attackOgreRange.
  /// </summary>
  public float attackOgreRange;

  [Header("Internal")]
  public int stamina;

  Mover _mover;
  SpriteFX _spriteFX;
  Animator _animator;
  ShieldIndicator _shieldIndicator;

  TaskManager _taskManager;
  GameObject _enemy;
  /// <summary>
  /// Seconds left before another slash. Update clamps it at 0, which ShouldSlash checks for
  /// exactly.
  /// </summary>
  float _cooldown;
  HashSet<Archer> _archers;
  /// <summary>
  /// Closest enemy from the last scan, or null when none was found.
  /// </summary>
  GameObject _enemyNearBy;

  EnemyRange _enemyRange;
  /// <summary>
  /// Horizontal distance only; the y difference is ignored.
  /// </summary>
  float _distanceToEnemy;

  float _destination;
  int _rank;

  /// <summary>
  /// The running ExecuteTaskInternal enumerator, kept so later moves or Kamikaze can stop it.
  /// </summary>
  IEnumerator _coroutine;

  public bool isAttacking { get; private set; }
  public bool isArcherSlotAvailable {
    get {
      return _archers.Count < maxArchers;
    }
  }
  public Color primaryColor {
    get {
      return _spriteFX.recolorA;
    }
  }

  bool _kamikazeMode;
  public bool inKamikazeMode {
    get {
      return _kamikazeMode;
    }
  }

  Living _spawner;

  void Awake(){
    _mover = Require.Component<Mover>(this);
    _spriteFX = Require.Component<SpriteFX>(this);
    _animator = Require.Component<Animator>(this);
    _taskManager = Require.Component<TaskManager>(this);
    _archers = new HashSet<Archer>();
    // _hitObjects is declared further down but has to exist before the first Slash.
    _hitObjects = new HashSet<GameObject>();
    numberOfInstances++;
  }

  public int numberOfArchers {
    get {
      return _archers.Count;
    }
  }

  public void EnterKamikazeMode() {
    // Only switches the state; Kamikaze picks the target.
    GetComponent<FSMOwner>().behaviour.TriggerState("Kamikaze");
    GetComponent<Character>().UpgradeTransitionFX();
  }

  public void HandleOnBumped(GameObject bumper) {
    stamina -= 1;
  }

  /// <summary>
  /// Stamina starts full, and the regen loop runs for the knight's lifetime. Registering with the
  /// kingdom is undone in OnDestroy.
  /// </summary>
  void Start(){
    stamina = maxStamina;
    StartCoroutine(RegenerateStamina());
    Controllers.kingdom.AddKnight(this);
  }

  void Update() {
    _cooldown = Mathf.Max(0, _cooldown - Time.deltaTime);
  }

  /// <summary>
  /// Adds one point per interval, capped at max. Example: max 3, stamina 1, interval 2 gives full
  /// stamina after 4 s.
  /// </summary>
  IEnumerator RegenerateStamina() {
    while(true) {
      yield return new WaitForSeconds(staminaRegenInterval);
      stamina = Mathf.Min(stamina + 1, maxStamina);
    }
  }

  /// <summary>
  /// Takes side, rank and colours from the shield's indicator, and keeps the indicator so OnDestroy
  /// can notify it.
  /// </summary>
  public void GrabShield(DroppableShield shield) {
    _shieldIndicator = shield.shieldIndicator;
    _shieldIndicator.OnShieldTaken();
    side = _shieldIndicator.side;
    _rank = _shieldIndicator.rank;
    var spriteFX = _shieldIndicator.GetComponent<SpriteFX>();
    _spriteFX.recolorA = spriteFX.recolorA;
    _spriteFX.recolorB = spriteFX.recolorB;
  }

  public void AddArcher(Archer archer) {
    _archers.Add(archer);
  }

  public void RemoveArcher(Archer archer) {
    _archers.Remove(archer);
  }

  /// <summary>
  /// Rescans every frame. If an enemy is found at or beyond awarenessRange, _enemyRange keeps its
  /// previous value. Example: awareness 6, lock 3, attackTroll 1 gives 4 → Awareness, 2 → Lock, 0.5
  /// → Attack.
  /// </summary>
  public IEnumerator CheckForEnemiesNearBy() {
    while(true) {
      _enemyNearBy = Scanner.ScanClosest(
        transform,
        awarenessRange,
        LayerMask.GetMask(Layers.Enemies),
        null,
        -1f,
        0.5f
      );
      if (_enemyNearBy != null) {
        _distanceToEnemy = Mathf.Abs(
          _enemyNearBy.transform.localPosition.x - transform.localPosition.x
        );
        if (_distanceToEnemy < awarenessRange) {
          if (_distanceToEnemy < lockRange) {
            if (_distanceToEnemy < attackTrollRange) {
              _enemyRange = EnemyRange.Attack;
            }
            else {
              _enemyRange = EnemyRange.Lock;
            }
          }
          else {
            _enemyRange = EnemyRange.Awareness;
          }
        }
      }
      else {
        _enemyRange = EnemyRange.OutOfRange;
        _distanceToEnemy = 0;
      }
      yield return null;
    }
  }

  /// <summary>
  /// After ApplyData, waits one frame before reading the resting position.
  /// </summary>
  public IEnumerator GoRest() {
    _kamikazeMode = false;
    if (_delayRest) {
      yield return null;
      _delayRest = false;
    }
    float position = RestingPosition();
    position += Random.Range(-DistanceEpsilon, DistanceEpsilon);
    yield return StartCoroutine(
      ExecuteTask(
        new TaskMoveAndStay(position, 10)
      )
    );
  }

  /// <summary>
  /// Rests at the side's border banner, using its world x. Without a banner it falls back to
  /// leftForest or rightBorder.
  /// </summary>
  float RestingPosition() {
    float position = 0;
    if (side == Kingdom.Side.Left) {
      if (Controllers.kingdom.leftBorderBanner != null) {
        position = Controllers.kingdom.leftBorderBanner.transform.position.x;
      }
      else {
        position = Controllers.kingdom.leftForest;
      }
    }
    else {
      if (Controllers.kingdom.rightBorderBanner != null) {
        position = Controllers.kingdom.rightBorderBanner.transform.position.x;
      }
      else {
        position = Controllers.kingdom.rightBorder;
      }
    }
    return position;
  }

  /// <summary>
  /// Does nothing if there is no spawner on this side of the campfire. Otherwise it stops any
  /// running move, then re-issues a move toward the spawner and waits for each one. It stops when
  /// the spawner is gone or dead, or when no archers remain.
  /// </summary>
  public IEnumerator Kamikaze() {
    var spawner = Controllers.kingdom.ClosestSpawnerOnSameSideOfCampfire(transform, false);
    if (spawner == null) {
      yield break;
    }

    _kamikazeMode = true;
    _spawner = spawner.GetComponent<Living>();

    if (_coroutine != null) {
      StopCoroutine(_coroutine);
      _coroutine = null;
    }

    while (true) {
      if (_spawner == null || _spawner.isDead) {
        yield break;
      }

      // if has no archers, cancel order
      if (numberOfArchers == 0) {
        _kamikazeMode = false;
        yield break;
      }
      
      _taskManager.DoTask(
        new TaskMoveToObject(_spawner.gameObject, false, false, lockRange)
      );
      while (!_taskManager.done) {
          yield return null;
      }
    }
  }

  /// <summary>
  /// The cooldown starts first, so ShouldSlash cannot fire again during the swing. Reads _enemy,
  /// which ShouldSlash sets.
  /// </summary>
  public IEnumerator Slash() {
    _cooldown = attackCooldown;

    _taskManager.StopTask();
    _animator.SetTrigger("Slash");
    int direction = _enemy.transform.localPosition.x < transform.localPosition.x ? -1 : 1;
    _mover.SetSpeed(0, direction);
    attackSound.Play(transform.position);

    yield return new WaitForSeconds(0.06666667f); 
                                // offset for the normal trigger of dealing damage
    _hitObjects.Clear();
    float elapsedTime = 0;
    // The hit window: enemies are scanned every frame for this long after the offset.
    float totalTime = 0.06666667f + 0.2f;
    while (elapsedTime < totalTime) {
      foreach (var enemy in Scanner.ScanAll(transform, 
                                            0.5f, 
                                            LayerMask.GetMask(Layers.Enemies),
                                            null,
                                            0f,
                                            0.7f)) {
        // Each enemy is damaged at most once per slash. Objects without Living are not recorded
        // and are checked again each frame.
        if (!_hitObjects.Contains(enemy)) {
          var living = enemy.GetComponent<Living>();
          if (living != null) {
            _hitObjects.Add(enemy);
            living.ReceiveHit(attackDamage, gameObject);
          }
        }
      }

      elapsedTime += Time.deltaTime;
      yield return null;
    }

    // The coroutine ends only after recovery, so callers waiting on it stay blocked during
    // recovery.
    yield return new WaitForSeconds(0.4f); // Recovery
  }

  HashSet<GameObject> _hitObjects;

  /// <summary>
  /// Needs _enemyNearBy to be non-null. Speed 0 only turns the knight.
  /// </summary>
  public void FaceEnemy() {
    int direction = _enemyNearBy.transform.localPosition.x < transform.localPosition.x ? -1 : 1;
    _mover.SetSpeed(0, direction);
  }

  /// <summary>
  /// Example: left wall at x=10, distanceFromWall 2, rank 3 gives 13.5; a right wall at x=40 gives
  /// 36.5. ShouldGoToWall must use the same formula.
  /// </summary>
  public IEnumerator GoToWall() {
    _kamikazeMode = false;
    float position = 0;
    if (side == Kingdom.Side.Left) {
      position = Controllers.kingdom.leftOuterIntactWall.transform.localPosition.x
          + distanceFromWall + _rank * 0.5f;
    }
    else {
      position = Controllers.kingdom.rightOuterIntactWall.transform.localPosition.x
          - distanceFromWall - _rank * 0.5f;
    }
    yield return StartCoroutine(
      ExecuteTask(
        new TaskMoveAndStay(position, 0, false, false)
      )
    );
    // Faces away from the campfire. If the campfire lies left of the knight, direction is 1.
    int direction = Controllers.kingdom.campfirePosition < transform.localPosition.x ? 1 : -1;
    _mover.SetSpeed(0, direction);
  }

  /// <summary>
  /// Stops the previous move coroutine so only one drives the TaskManager at a time.
  /// </summary>
  IEnumerator ExecuteTask(TaskMoveAndStay task){
    if (_coroutine != null)
      StopCoroutine(_coroutine);
    
    _coroutine = ExecuteTaskInternal(task);
    yield return StartCoroutine(_coroutine);
  }

  /// <summary>
  /// While an enemy is near, speed is left alone and Retreat is set when the target lies away from
  /// the enemy. With no enemy, it steers toward the target.
  /// </summary>
  IEnumerator ExecuteTaskInternal(TaskMoveAndStay task){
    _taskManager.DoTask(task);
    while (!_taskManager.done) {
      var targetDirection = (int)Mathf.Sign(task.targetPosition - transform.localPosition.x);
      if (_enemyNearBy != null) {
        var enemyDirection = (int)Mathf.Sign(_enemyNearBy.transform.localPosition.x - transform.localPosition.x);
        _animator.SetBool("Retreat", targetDirection != enemyDirection);
      }
      else {
        _mover.SetSpeed(_mover.speed, targetDirection);
        _animator.SetBool("Retreat", false);
      }
      yield return null;
    }
    _animator.SetBool("Retreat", false);
    _coroutine = null;
  }
  
  /// <summary>
  /// Copies _enemyNearBy into _enemy for Slash. Enemies that are neither Troll nor Ogre never
  /// trigger a slash.
  /// </summary>
  public bool ShouldSlash() {
    if (harmless) {
      return false;
    }
    _enemy = _enemyNearBy;
    if (_enemy != null && _cooldown == 0&& !isAttacking && _enemyRange == EnemyRange.Attack) {
      if ( _enemy.GetComponent<Troll>() != null && _distanceToEnemy < attackTrollRange
        || _enemy.GetComponent<Ogre>() != null && _distanceToEnemy < attackOgreRange)
      {
        return true;
      }
    }
    return false;
  }

  public bool ShouldKamikaze() {
    return (_kamikazeMode && _spawner != null && !_spawner.isDead);
  }

  /// <summary>
  /// Only in the Awareness band. Compares the wanted direction with localScale.x cast to int,
  /// treating scale as ±1.
  /// </summary>
  public bool ShoudFaceEnemy() {
    if (_enemyRange == EnemyRange.Awareness) {
      var direction = 
        _enemyNearBy.transform.localPosition.x < transform.localPosition.x ? -1 : 1;
      return (direction != (int)transform.localScale.x);
    }
    return false;
  }

  /// <summary>
  /// True when more than 0.1 units from this knight's wall spot. False while in kamikaze mode or
  /// when the kingdom is safe.
  /// </summary>
  public bool ShouldGoToWall() {
    if (_kamikazeMode) {
      return false;
    }
    if (Controllers.kingdom.isSafe) {
      return false;
    }
    float position = 0;
    if (side == Kingdom.Side.Left) {
      position = Controllers.kingdom.leftOuterIntactWall.transform.localPosition.x
          + distanceFromWall + _rank * 0.5f;;
    }
    else {
      position = Controllers.kingdom.rightOuterIntactWall.transform.localPosition.x
          - distanceFromWall - _rank * 0.5f;;
    }
    return Mathf.Abs(position - transform.localPosition.x) > 0.1f;
  }

  bool _delayRest;

  /// <summary>
  /// The 0.5 tolerance is wider than the ±0.2 jitter, so a knight resting at a jittered spot is not
  /// sent to rest again.
  /// </summary>
  public bool ShouldGoRest() {
    return Controllers.kingdom.isSafe &&
      Mathf.Abs(transform.position.x - RestingPosition()) > 0.5f;
  }

  /// <summary>
  /// The spawner is not restored here; the Kamikaze coroutine finds one again.
  /// </summary>
  public void ApplyData(object data) {
    KnightData knightData = (KnightData)data;
    side = knightData.side;
    _rank = knightData.rank;
    if (knightData.kamikazeMode) {
      StartCoroutine(ManuallyEnterKamikazeMode());
    }
    _delayRest = true;
  }

  /// <summary>
  /// Polls each frame until the FSM behaviour is running, then triggers the state.
  /// </summary>
  IEnumerator ManuallyEnterKamikazeMode() {
    while (!GetComponent<FSMOwner>().behaviour.isRunning) {
      yield return null;
    }
    GetComponent<FSMOwner>().behaviour.TriggerState("Kamikaze");
  }

  /// <summary>
  /// The instance argument is ignored, and stamina is not saved.
  /// </summary>
  public object RetrieveData(object instance = null) {
    return new KnightData() {
      side = side,
      rank = _rank,
      kamikazeMode = _kamikazeMode
    };
  }

  public void Consolidate(string uniqueID) {
  }

  /// <summary>
  /// Looks up the castle's indicator for this rank and side, copies its colours, and recolours
  /// current archers to match. Unlike GrabShield, it does not call OnShieldTaken.
  /// </summary>
  public void SetShield() {
    _shieldIndicator = Controllers.kingdom
      .castle.GetComponent<Castle>()
      .GetShieldIndicator(_rank, side);
    var spriteFX = _shieldIndicator.GetComponent<SpriteFX>();
    _spriteFX.recolorA = spriteFX.recolorA;
    _spriteFX.recolorB = spriteFX.recolorB;

    foreach (var archer in _archers) {
      archer.GetComponent<Character>().outfitColor = primaryColor;
    }
  }

  void OnDestroy() {
    // Iterates a copy, so the set may change while archers are released.
    var archers = _archers.ToArray();
    foreach (var archer in archers) {
      archer.RemoveFromKnight();
    }

    Controllers.kingdom.RemoveKnight(this);
    if (_shieldIndicator != null) {
      _shieldIndicator.OnKnightDestroyed();
    }
    numberOfInstances--;
  }

  /// <summary>
  /// Ordered from farthest to closest.
  /// </summary>
  enum EnemyRange {
    OutOfRange,
    Awareness,
    Lock,
    Attack
  }
}
