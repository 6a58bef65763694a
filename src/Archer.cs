using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
internal class ArcherData
{
    public string towerID;
    public string knightID;
}

/// <summary>
/// Represents an archer or crossbowman controllable by the player.
/// </summary>
public class Archer : MonoBehaviour, IPersistent
{
    #region Private variables

    /// <summary>
    /// The attached animator component.
    /// </summary>
    private Animator _animator;

    /// <summary>
    /// The attached mover component.
    /// </summary>
    private Mover _mover;

    /// <summary>
    /// The attached task manager.
    /// </summary>
    private TaskManager _taskManager;

    /// <summary>
    /// The attached Rigidbody2D component.
    /// </summary>
    private Rigidbody2D _rigidbody;

    /// <summary>
    /// The attached wallet component.
    /// </summary>
    private Wallet _wallet;

    /// <summary>
    /// The attached position fixer.
    /// </summary>
    private FixedTransform _fixedTransform;

    /// <summary>
    /// The attached character, used for the outfit color.
    /// </summary>
    private Character _character;

    /// <summary>
    /// The attached stunnable.
    /// </summary>
    private Stunnable _stunnable;

    /// <summary>
    /// The remaining cooldown time before being allowed to shoot.
    /// </summary>
    private float _cooldown = 0;

    /// <summary>
    /// Indicator of a shooting cycle.
    /// </summary>
    private bool _isShooting = false;

    /// <summary>
    /// Hunting area toward which the archer should move.
    /// </summary>
    private float _startingHuntPosition = float.PositiveInfinity;

    /// <summary>
    /// Game object that is currently being targeted for shooting.
    /// With a bounty it's the coin while shooting it's the animal.
    /// </summary>
    private GameObject _target;

    /// <summary>
    /// Animal the archer is currently hunting.
    /// </summary>
    private GameObject _huntingTarget;

    /// <summary>
    /// The attached knight game object.
    /// </summary>
    private Knight _knight;

    /// <summary>
    /// Watch tower slot associated with the archer.
    /// </summary>
    private GuardSlot _guardSlot;

    /// <summary>
    /// The wall at which the archer should stand guard.
    /// </summary>
    private GameObject _guardObject;

    /// <summary>
    /// Data to be persisted with the persistence controller.
    /// </summary>
    private ArcherData _archerData;

    #endregion



    #region Public attributes

    /// <summary>
    /// Time required to prepare a shot (duration of the animation).
    /// </summary>
    public float shootPrepTime = 0.5f;

    /// <summary>
    /// Time between two consecutive shots.
    /// </summary>
    public float shootIntervalTime = 2f;

    /// <summary>
    /// Cooldown time between two shooting cycles.
    /// </summary>
    public float shootCooldownTime = 3f;

    /// <summary>
    /// Cooldown time between two shooting cycles while accompanying a knight.
    /// </summary>
    public float shootCooldownWithKnightTime = 1f;

    /// <summary>
    /// The range within which the archer can shoot the wildlife and pick up bounty coins.
    /// </summary>
    public float shootRange = 8f;

    /// <summary>
    /// The pickup range of the archer.
    /// </summary>
    [Header("Misc")]
    public float coinPickupRange = 10f;

    /// <summary>
    /// Distance from the wall beyond which the archer will pick up coins.
    /// </summary>
    [Header("Patrol")]
    public FloatRange distanceFromWall = new FloatRange(2f, 3f);

    /// <summary>
    /// Distance from the accompanying knight.
    /// </summary>
    public FloatRange distanceFromKnight = new FloatRange(1f, 1.5f);

    /// <summary>
    /// Amount of time spent standing guard by the wall.
    /// </summary>
    public FloatRange wallGuardIdleTime = new FloatRange(6, 8);

    /// <summary>
    /// Maximum number of arrow that can be shot per shooting cycle.
    /// </summary>
    public int minAttempts, maxAttempts;

    /// <summary>
    /// Angle deviation range for shooting.
    /// </summary>
    public float maxError;

    /// <summary>
    /// Magnitude of the maximum force exerted on the projectiles.
    /// </summary>
    [Header("Attack")]
    public float maxForce;

    /// <summary>
    /// Probability of perfect arrow shot (infinite force until it hits something).
    /// </summary>
    [Range(0f, 1f)]
    public float perfectArrowProbability = 0.5f;

    /// <summary>
    /// Whether the archer can shoot.
    /// </summary>
    public bool canShoot { get { return _cooldown <= 0; } }

    /// <summary>
    /// Struck archers do not shoot arrow, but may still track down deer and gather bounty.
    /// </summary>
    public bool harmless;

    /// <summary>
    /// Whether the archer currently occupies a guard slot.
    /// </summary>
    public bool inGuardSlot { get; private set; }

    /// <summary>
    /// Whether the archer is available for recruiting.
    /// </summary>
    public bool isAvailable { get { return _guardSlot == null && _knight == null; } }

    /// <summary>
    /// The projectile to be shot.
    /// </summary>
    public Arrow arrowPrefab;

    /// <summary>
    /// Chance that a non-perfect arrow is made to drop in water.
    /// </summary>
    [Range(0f, 1f)]
    public float dropInWaterProbability;

    [Header("Sounds")]
    public AudioEmitter climbTowerSound;
    public AudioEmitter shootSound;

    #endregion

    /// <summary>
    /// Live archer count, raised in Awake and lowered in OnDestroy.
    /// </summary>
    public static int numberOfInstances = 0;


    #region Unity lifecycle methods

    void Awake()
    {
        // Get components
        _animator = Require.Component<Animator>(this);
        _mover = Require.Component<Mover>(this);
        _taskManager = Require.Component<TaskManager>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _wallet = Require.Component<Wallet>(this);
        _fixedTransform = Require.Component<FixedTransform>(this);
        _character = Require.Component<Character>(this);
        _stunnable = Require.Component<Stunnable>(this);

        // Attach kingdom event interceptors
        Kingdom.OnBecameSafe += this.HandleOnBecameSafe;
        // Both handlers are removed in OnDestroy; the static kingdom event would otherwise keep
        // this archer referenced.
        _stunnable.OnStunned += this.HandleOnStunned;

        Controllers.achievementController.IncrementCounter(AchievementController.Counter.Archers);
        numberOfInstances++;
    }

    void Start()
    {
        // Register self with kingdom controller
        Controllers.kingdom.AddArcher(this);
        Controllers.tutorialController.CompleteStep(TutorialController.Step.PeasantBecameArcher, true);
    }

    void Update()
    {
        if (_cooldown > 0)
        {
            // Cooldown may go slightly below zero; canShoot only checks for <= 0.
            _cooldown -= Time.deltaTime;
        }       
    }

    #endregion



    /// <summary>
    /// Assigns an empty guard slot to the archer.
    /// </summary>
    public void SetGuardSlot(GuardSlot slot)
    {
        // The slot is told about the archer as well, so both sides point at each other until
        // ExitGuardSlot.
        _guardSlot = slot;
        slot.EnterArcher(this);
    }

    /// <summary>
    /// Sets the corresponding wall for this archer.
    /// </summary>
    public void SetGuardObject(GameObject guardObject)
    {
        _guardObject = guardObject;
    }

    /// <summary>
    /// Adds archer to knight's entourage.
    /// </summary>
    public void SetKnight(Knight knight)
    {
        // Following a knight cancels any wall assignment.
        _guardObject = null;

        // Leaves a previous knight first so the archer is never in two entourages.
        RemoveFromKnight();

        knight.AddArcher(this);
        _knight = knight;

        _character.outfitColor = knight.primaryColor;
        _character.UpgradeTransitionFX();
    }

    /// <summary>
    /// Removes archer from his knight.
    /// </summary>
    public void RemoveFromKnight()
    {
        if (_knight != null)
        {
            _knight.RemoveArcher(this);
            _knight = null;
            // Outfit color goes back to the tag-based choice once no knight is set.
            _character.PickOutfitColor(tag);
        }
    }

    /// <summary>
    /// Gets the hypothetical travel cost to the specified archer stand.
    /// </summary>
    public int GetGuardObjectCost(GameObject guardObject, int teamsize)
    {
        // Cost is the horizontal distance in whole units plus 100 per archer already assigned,
        // minus 100 for the current wall. Example: 12 units away, team of 2, current wall gives 12
        // + 200 - 100 = 112.
        int distance = (int) Mathf.Abs(guardObject.transform.position.x - transform.position.x);
        int bonus = guardObject == _guardObject ? 100 : 0;
        return distance + teamsize * 100 - bonus;
    }

    /// <summary>
    /// Resets the assigned guard object upon safety interrupt.
    /// </summary>
    void HandleOnBecameSafe()
    {
        // Once the kingdom is safe the wall assignment is dropped and patrol falls back to staying
        // near the current position.
        _guardObject = null;
    }

    /// <summary>
    /// Exits guard slot if stunned.
    /// </summary>
    void HandleOnStunned()
    {
        // Stunning drops the archer out of the tower so physics and coin grabbing are restored.
        if (_guardSlot != null) ExitGuardSlot();
    }

    #region Tasks

    /// <summary>
    /// Causes the archer to patrol around the wall or around the knight.
    /// </summary>
    public IEnumerator Patrol()
    {
        // With a knight the archer follows in formation; the negative offset keeps him behind the
        // knight.
        if (_knight != null)
        {
            // Knight patrols closer to the plunder campsite than archers.
            _taskManager.DoTask(new TaskFollow(
                _knight.gameObject,
                true, true,
                -distanceFromKnight.Random(), OffsetMode.Formation));
        }
        else
        {
            float position;
            float stayDuration;

            if (_guardObject != null)
            {
                position = _guardObject.transform.position.x;
                float distance = distanceFromWall.Random();
                // The offset points toward the campfire, so the archer stands on the inner side of
                // the wall.
                position += position < Controllers.kingdom.campfirePosition ? distance : -distance;

                stayDuration = wallGuardIdleTime.Random();
            }
            else
            {
                // Without a wall the archer only shuffles within half a unit of where he stands.
                position = transform.position.x + Random.Range(-0.5f, 0.5f);
                stayDuration = wallGuardIdleTime.Random();
            }
            _taskManager.DoTask(new TaskMoveAndStay(position, stayDuration, false, false));
        }

        // The coroutine lasts as long as the task, so the planner waits for it.
        while (!_taskManager.done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Chooses a zone where the archer will ambush for a while.
    /// </summary>
    public void ChooseHuntingArea()
    {
        // Picks either side with equal odds, between that side's border and its forest.
        if(Random.value < 0.5f)
            _startingHuntPosition = Random.Range(Controllers.kingdom.rightBorder, Controllers.kingdom.rightForest);
        else
            _startingHuntPosition = Random.Range(Controllers.kingdom.leftBorder, Controllers.kingdom.leftForest);
    }

    /// <summary>
    /// Causes the archer to head towards the forest and shoot wildlife away.
    /// </summary>
    public IEnumerator Hunt()
    {
        // A wildlife target seen earlier that is still alive is chased before any area is picked.
        if (_huntingTarget != null && !_huntingTarget.GetComponent<Living>().isDead)
        {
            // Being frustrated by a wild animal, go after it.
            _taskManager.DoTask(new TaskMoveToObject(
                _huntingTarget,
                false, false, 0, OffsetMode.Formation));
        }
        else
        {
            float position = 0;
            // PositiveInfinity marks no area chosen; it is set after each hunt so a chosen area is
            // used once.
            if (_startingHuntPosition != float.PositiveInfinity)
            {
                position = _startingHuntPosition;    
            }
            else if (transform.localPosition.x > Controllers.kingdom.campfirePosition && transform.localPosition.x < Controllers.kingdom.rightBorder)
            {
                // Inside the kingdom the archer heads out toward the forest on his own side of the
                // campfire.
                position = Random.Range(Controllers.kingdom.rightBorder, Controllers.kingdom.rightForest);
            }
            else if (transform.localPosition.x < Controllers.kingdom.campfirePosition && transform.localPosition.x > Controllers.kingdom.leftBorder)
            {
                position = Random.Range(Controllers.kingdom.leftBorder, Controllers.kingdom.leftForest);
            }
            else
            {
                // Outside the borders, or exactly at the campfire, he only moves up to 2 units
                // either way.
                position = transform.localPosition.x + Random.Range(-2f, 2f);
            }

            _taskManager.DoTask(new TaskMoveAndStay(position, Random.Range(2f, 4f), false, false));
        }

        while (!_taskManager.done)
        {
            yield return null;
        }
        // Clears the chosen area so the next hunt picks again from the current position.
        _startingHuntPosition = float.PositiveInfinity;
    }

    /// <summary>
    /// Moves the archer into the allocated guard slot.
    /// </summary>
    public IEnumerator GoToGuardSlot()
    {
        // The archer runs to the slot and enters it only through the interaction callback on
        // arrival.
        _taskManager.DoTask(new TaskInteract(
            _guardSlot.gameObject,
            EnterGuardSlotTaskInteraction,
            run: true));

        // Stay pending until the task is done.
        while (!_taskManager.done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Interaction coroutine that takes the archer into the guard slot.
    /// </summary>
    public IEnumerator EnterGuardSlotTaskInteraction(TaskManager agent, TaskInteract task)
    {
        // The target may have lost its GuardSlot; EnterGuardSlot handles null.
        EnterGuardSlot(task.target.GetComponent<GuardSlot>());
        yield break;
    }

    /// <summary>
    /// Puts the archer in the specified guard slot.
    /// </summary>
    private void EnterGuardSlot(GuardSlot slot)
    {
        if (slot != null)
        {
            inGuardSlot = true;
            // Face inwards the kingdom
            _mover.SetSpeed(0, transform.position.x > Controllers.kingdom.campfirePosition ? 1 : -1);
            transform.position = slot.transform.position; // move to the slot immediatly
            // Position fixing, physics and coin grabbing are turned off together and restored
            // together in ExitGuardSlot.
            _fixedTransform.enabled = false;
            _rigidbody.isKinematic = true; // disable physics
            _wallet.canGrabCoins = false; // prevent from grabbling new coins
            climbTowerSound.Play(transform.position);
        }
        else
        {
            // Somebody else took the place while we were running there.
            Debug.LogError("Position no longer available.");
        }
    }

    /// <summary>
    /// Resets all task and allows the archer to move again.
    /// </summary>
    public void ExitGuardSlot()
    {
        // Free the guard slot
        _guardSlot.ExitArcher();

        // Undoes every change made in EnterGuardSlot; requires _guardSlot to be set.
        inGuardSlot = false;
        _fixedTransform.enabled = true;
        _rigidbody.isKinematic = false;
        _wallet.canGrabCoins = true;

        _guardSlot = null;
    }

    /// <summary>
    /// Routine to be stilled while moving towards a coin.
    /// </summary>
    public IEnumerator GrabCoin()
    {
        // _target must have been set by ShouldPickupCoin before this runs.
        _taskManager.DoTask(new TaskMoveToObject(
            _target,
            false, false, 0, OffsetMode.Formation));

        while (!_taskManager.done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Coroutine that shoots a series of arrows at the current target.
    /// </summary>
    public IEnumerator ShootArrows()
    {
        _isShooting = true;
        // Stops movement so the archer stands still while shooting.
        _taskManager.StopTask();

        // Integer Random.Range excludes maxAttempts, so attempts range from minAttempts to
        // maxAttempts - 1; zero attempts skips straight to the cooldown.
        int attempts = Random.Range(minAttempts, maxAttempts);

        for(int i = 0; i < attempts; ++i)
        {
            // Don't waste arrows on dead game objects.
            if (_target == null || !_target.activeSelf || _target.GetComponent<Living>().isDead)
                break;

            // Start shooting
            int direction = _target.transform.localPosition.x > transform.localPosition.x ? 1 : -1;
            _mover.SetSpeed(0, direction);
            _animator.SetTrigger("Prepare");

            // Give archers the possibility to shoot a perfect arrow.
            bool perfectShot = Controllers.techUpgrades.GetCharged(Statue.Deity.Archer) && Random.value < perfectArrowProbability;

            // A perfect shot spends only a third of the usual preparation time.
            if (perfectShot) yield return new WaitForSeconds(shootPrepTime / 3);
            else yield return new WaitForSeconds(shootPrepTime);

            // Abort mission if target is dead
            if (_target == null || _target.GetComponent<Living>().isDead || !_target.gameObject.activeInHierarchy)
            {
                // The Shoot trigger is still fired so the animator leaves the Prepare state.
                _animator.SetTrigger("Shoot");
                break;
            }

            // Create arrow
            if (!harmless)
            {
                int numArrows = 1;
                for(; numArrows > 0; --numArrows)
                {
                    // Spawn point is 0.15 units ahead in the facing direction and 0.4 units up.
                    Vector3 arrowPosition = new Vector3(transform.position.x + 0.15f * direction, transform.position.y + 0.4f, transform.position.z);

                    // Calculate direction
                    Vector2 shootForce = BestShot(_target, arrowPosition);

                    // Instantiate arrow
                    Arrow arrow = Lean.LeanPool.Spawn(arrowPrefab);
                    // Parented like the archer so it shares his coordinate space; pooled arrows
                    // need position and owner reset on every spawn.
                    arrow.transform.parent = transform.parent;
                    arrow.transform.position = arrowPosition;
                    arrow.archer = gameObject;

                    // Apply force to arrow
                    shootForce = Vector2.ClampMagnitude(shootForce, maxForce);
                    if (perfectShot)
                    {
                        arrow.ShowPerfectShot();
                    }
                    else
                    {
                        if (Random.value < dropInWaterProbability)
                        {
                            arrow.DropInWater();
                        }

                        // Scales the force by up to ±maxError; a non-perfect shot can therefore
                        // exceed maxForce. Example: maxError 0.1 gives a factor between 0.9 and
                        // 1.1.
                        shootForce *= Random.Range(1 - maxError, 1 + maxError);
                    }

                    // Faces the way the arrow actually flies, which can differ from the target
                    // side.
                    _mover.SetSpeed(0, shootForce.x > 0 ? 1 : -1);
                    arrow.GetComponent<Rigidbody2D>().AddForce(shootForce, ForceMode2D.Impulse);
                }
            }

            shootSound.Play(transform.position);
            _animator.SetTrigger("Shoot");
            // The wait runs after the last shot too, so a cycle lasts attempts × interval plus
            // preparation.
            yield return new WaitForSeconds(shootIntervalTime);
        }

        // Knight escorts recover faster between cycles.
        _cooldown = _knight != null ? shootCooldownWithKnightTime : shootCooldownTime;

        _isShooting = false;
    }

    #endregion

    #region Plans

    /// <summary>
    /// Returns true while hunting is allowed.
    /// </summary>
    public bool ShouldHunt()
    {
        // Hunting happens only without a knight and while the kingdom is safe.
        return _knight == null && Controllers.kingdom.isSafe;
    }

    /// <summary>
    /// Determines whether archer should proceed to guard slot.
    /// </summary>
    public bool ShouldGoToGuardSlot()
    {
        return _guardSlot != null;
    }

    /// <summary>
    /// Determines whether the archer should shoot at an enemy target.
    /// </summary>
    public bool ShouldShootEnemy()
    {
        // Don't target enemy if we're shooting
        if (!canShoot) return false;
        // Prevents a new cycle from starting while one is still running.
        if (_isShooting) return false;

        float defenseRange = shootRange;
        // Sets _target as a side effect; ShootArrows then uses it.
        _target = Scanner.ScanClosest(transform, defenseRange, LayerMask.GetMask(Layers.Enemies), null, defenseRange, 4f);
        if (_target == null)
        {
            return false;
        }
        // A target found in range may still be out of ballistic reach at maxForce.
        if (TargetInRange(_target))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Determines whether archer should shoot at nearby wildlife.
    /// </summary>
    public bool ShouldShootWildlife()
    {
        if (!canShoot) return false;
        if (_isShooting) return false;
        float huntingRange = shootRange;
        _target = Scanner.ScanClosest(transform, huntingRange, LayerMask.GetMask(Layers.Wildlife), null, -1f, 0.5f);
        if (_target != null)
        {
            // Remembered so Hunt can chase the animal even when it is out of reach.
            _huntingTarget = _target;
            if (TargetInRange(_target))
            {
                return true;                
            }
        }
        return false;
    }

    public bool ShouldPickupCoin()
    {
        List<GameObject> coins = Scanner.ScanAll(transform, coinPickupRange, LayerMask.GetMask(Layers.Coins), null, -1f, 0.5f);

        foreach (GameObject coin in coins)
        {
            Coin c = coin.GetComponent<Coin>();
            // Only coins dropped by wildlife and meant for this archer are taken.
            if (c.droppedByWildlife && c.goodReceiver == gameObject)
            {
                _target = coin;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Determines whether the archer should be patrolling around the wall or accompanying his knight.
    /// </summary>
    public bool ShouldPatrol()
    {
        // Patrol runs whenever the kingdom is not safe.
        return !Controllers.kingdom.isSafe;
    }

    #endregion

    #region Physics

    /// <summary>
    /// Estimates whether target is within reach.
    /// </summary>
    bool TargetInRange(GameObject target)
    {
        // Reachable when the launch-angle discriminant v⁴ - g(gx² + 2yv²) is non-negative at speed
        // maxForce.
        Vector2 delta = target.transform.position - transform.position;
        float acceleration = -Physics2D.gravity.y;
        float c1 = maxForce * maxForce;
        float c2 = c1 * c1;

        float x = delta.x;
        float y = delta.y;
        // Example: maxForce 10, g 9.81, target 8 across and level gives 10000 - 9.81×627.8 ≈ 3841,
        // so in reach.
        float part = c2 - acceleration * ((acceleration * x * x) + (2 * y * c1));

        return part >= 0;
    }

    const float OneOverSqrtTwo = 0.7071067811865475f;

    /// <summary>
    /// Calculates angles to reach target at desired force.
    /// </summary>
    bool ComputeTrajectoryAngle(Vector2 target, float force, out Vector2 lowShot, out Vector2 highShot)
    {
        float forceSquared = force * force;
        float c1 = forceSquared * forceSquared;
        float acceleration = -Physics2D.gravity.y;

        float x = target.x;
        float y = target.y;
        float part = c1 - acceleration * ((acceleration * x * x) + (2 * y * forceSquared));

        // Target not reachable
        if (part < 0)
        {
            // Out of reach falls back to a 45° shot toward the target, the angle that flies
            // farthest on flat ground.
            highShot.x = x > 0 ? OneOverSqrtTwo : -OneOverSqrtTwo;
            highShot.y = OneOverSqrtTwo;
            lowShot = highShot;
            return false;
        }

        float part2 = Mathf.Sqrt(part);
        // Launch direction tan θ = (v² ∓ √part)/(gx): minus gives the flat shot, plus the lob;
        // normalized to unit length.
        lowShot = new Vector2(acceleration * x, forceSquared - part2).normalized;
        highShot = new Vector2(acceleration * x, forceSquared + part2).normalized;
        return true;
    }

    public static IEnumerable<Vector2> PointsOnParabola(Vector2 startForce, Vector2 target, int samples = 3)
    {
        // Including the target point itself as the last point
        for(int i = 0; i < samples; i++)
        {
            // Interval of samples*sampleTimeInterval = |target.x|
            float x = target.x * (i + 1) / samples;

            // Depends on vx > 0
            float t = x / startForce.x;

            // Physics2D.gravity.y is negative, so this already subtracts the drop.
            float y = t * startForce.y + 0.5f * Physics2D.gravity.y * t * t;
            yield return new Vector2(x, y);
        }
    }

    /// <summary>
    /// Performs raycast along parabola to check whether projectile would hit collider in the way.
    /// </summary>
    public static bool ParabolaCast(Vector2 startForce, Vector2 startPosition, Vector2 relativeTarget, int layerMask)
    {
        Vector2 lastPoint = Vector2.zero;
        // One slot is enough since any hit counts.
        RaycastHit2D[] results = new RaycastHit2D[1];

        foreach (Vector2 point in PointsOnParabola(startForce, relativeTarget, samples: 5))
        {
            // Points are relative to the launch, so each segment is moved to world space.
            Vector2 previous = lastPoint + startPosition;
            Vector2 current = point + startPosition;
            Debug.DrawLine(previous, current, Color.cyan, 1f);

            // Five straight segments approximate the arc; thin obstacles between samples can be
            // missed.
            if (Physics2D.LinecastNonAlloc(previous, current, results, layerMask) > 0) return true;

            lastPoint = point;
        }
        return false;
    }

    /// <summary>
    /// Calculates which angle to adopt, given a target to locate.
    /// </summary>
    Vector2 BestShot(GameObject target, Vector2 arrowPosition)
    {
        // Aims at the collider centre; the target must have a Collider2D.
        Vector2 relativeTarget = target.GetComponent<Collider2D>().bounds.center;
        relativeTarget -= arrowPosition;

        // If target is far away, try to anticipate movement
        if (Mathf.Abs(relativeTarget.x) > 4)
        {
            Rigidbody2D targetRB = target.GetComponent<Rigidbody2D>();
            if (targetRB != null)
            {
                // Leads moving targets beyond 4 units by half a second of velocity, capped at 0.75
                // units forward; leftward motion is not capped.
                relativeTarget.x += Mathf.Min(0.75f, 0.5f * targetRB.velocity.x);
            }
        }

        Vector2 lowShot, highShot;
        bool reachable = ComputeTrajectoryAngle(relativeTarget, maxForce, out lowShot, out highShot);

        Debug.DrawRay(arrowPosition, lowShot, Color.green, 2);
        Debug.DrawRay(arrowPosition, highShot, Color.red, 2);

        if (!reachable)
        {
            // Out of reach the 45° fallback is fired at full force.
            return highShot * maxForce;
        }

        // The flat shot is preferred unless an obstacle blocks its arc, then the lob is used.
        if (!ParabolaCast(lowShot * maxForce, arrowPosition, relativeTarget, LayerMask.GetMask(Layers.Obstacles)))
        {
            return lowShot * maxForce;
        }

        return highShot * maxForce;
    }

    #endregion

    #region IPersistent Members

    public void ApplyData(object data)
    {
        // Stored until Consolidate, when other persisted objects can be looked up.
        _archerData = (ArcherData) data;
    }

    public object RetrieveData(object instance = null)
    {
        ArcherData ad = new ArcherData();

        if (_guardSlot != null)
        {
            // The tower ID is read from the slot's parent, which must carry a Persistent
            // component.
            ad.towerID = _guardSlot.transform.parent.GetComponent<Persistent>().uniqueID;
        }
        else if (_knight != null)
        {
            ad.knightID = _knight.GetComponent<Persistent>().uniqueID;
        }

        return ad;
    }

    public void Consolidate(string uniqueID)
    {
        // Requires ApplyData to have run first.
        if (!string.IsNullOrEmpty(_archerData.towerID))
        {
            GameObject towerObject = Controllers.persistentController.GetGameObject(_archerData.towerID);

            if (towerObject == null)
                KingdomException.Throw("Archer: couldn't find tower with ID: " + _archerData.towerID);

            GuardSlot[] slots = towerObject.GetComponentsInChildren<GuardSlot>();
            
            bool foundEmpty = false;
            foreach (GuardSlot slot in slots)
            {
                // Takes the first free slot in the tower, not necessarily the one held before
                // saving.
                if (slot.isAvailable)
                {
                    SetGuardSlot(slot);
                    // Placed directly into the slot without walking there.
                    EnterGuardSlot(slot);
                    foundEmpty = true;
                    break;
                }
            }

            if (!foundEmpty)
                KingdomException.Throw("Archer: couldn't find available slot in tower with ID: " + _archerData.towerID);
        }

        else if (!string.IsNullOrEmpty(_archerData.knightID))
        {
            GameObject knightObject = Controllers.persistentController.GetGameObject(_archerData.knightID);

            if (knightObject == null)
                KingdomException.Throw("Archer: couldn't find knight with ID: " + _archerData.knightID);

            SetKnight(knightObject.GetComponent<Knight>());
        }
    }

    #endregion

    void OnDestroy()
    {
        // Detach interceptors
        Kingdom.OnBecameSafe -= this.HandleOnBecameSafe;
        _stunnable.OnStunned -= this.HandleOnStunned;

        Controllers.kingdom.RemoveArcher(this);
        // Frees the slot and leaves the knight so neither keeps a destroyed archer.
        if (_guardSlot != null) _guardSlot.ExitArcher();
        if (_knight != null) _knight.RemoveArcher(this);
        numberOfInstances--;
    }
}
