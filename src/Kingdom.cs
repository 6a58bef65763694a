/*
 * Keeps the kingdom's state: its units, buildings, walls and enemy spawners are held in sets that
 * other objects join and leave through the Add and Remove methods, and many of those calls re-run
 * an assignment. Init must run before OnLevelLoaded, because it creates the sets that
 * CalculateBorders and the reassign methods read. Update compares director time with dayStart and
 * dayEnd to switch between day and night and raise OnDayStart or OnDayEnd; BecomeSafe reassigns
 * farms and raises OnBecameSafe. Workers, farmers and night-time archers are matched to jobs
 * through JobAssigner with per-pair cost callbacks, while guard slots and knights take archers
 * greedily by distance. Borders come from the outermost walls, or from proxy objects at campfire ±
 * minKingdomExtents, and a border banner is rebuilt whenever a border moves.
 */
using DG.Tweening;
using Lean;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Kingdom : Controller
{
    /// <summary>
    /// Takes no arguments so that listeners to the static day and safety events need no reference
    /// to the kingdom instance.
    /// </summary>
    public delegate void KingdomEvent();
    public static event KingdomEvent OnDayStart;
    public static event KingdomEvent OnDayEnd;
    public static event KingdomEvent OnBecameSafe;

    /// <summary>
    /// Left is 0 and Right is 1; ReassignKnights uses a knight's side to choose which border banner
    /// it joins.
    /// </summary>
    public enum Side { Left = 0, Right = 1 };
    /// <summary>
    /// One worker slot on a Workable. A Workable that needs N workers becomes N jobs with
    /// workersNeeded N, N-1, …, 1, and that count is passed to the worker's cost function.
    /// </summary>
    private struct WorkJob {
        public Workable workable;
        public int workersNeeded;

        public WorkJob(Workable workable, int workersNeeded) {
            this.workable = workable;
            this.workersNeeded = workersNeeded;
        }
    }

    public AnimationCurve dailyCoinsByCastle;

    [Header("Settings")]
    [TimeOfDay]
    public float dayStart = 6f;
    [TimeOfDay]
    public float dayEnd = 20f;
    /// <summary>
    /// Half-width of a kingdom without walls. The wall proxies sit this far to each side of the
    /// campfire.
    /// </summary>
    public float minKingdomExtents = 4f;
    public int startingCoins = 8;

    [Header("Sounds")]
    public AudioEmitter waveDefeatedSound;

    [Header("Prefabs")]
    public GameObject dataCarrierPrefab;
    public PayableBorder borderPrefab;

    /// <summary>
    /// Set true on a fresh level and by BecomeSafe. Set false at nightfall and when the last
    /// regular spawner is removed.
    /// </summary>
    public bool isSafe { get; set; }
    [Header("Internal / Runtime")]
    public Transform gameLayer;
    public Player player;
    public GameObject castle;
    public Crown droppedCrown;
    /// <summary>
    /// Cached x of the outer walls. CalculateBorders compares against it and rebuilds a banner only
    /// when the value changes.
    /// </summary>
    public float leftBorder;
    public float rightBorder;
    /// <summary>
    /// These are the outermost walls in any state. The Intact variants count only intact walls, and
    /// both fall back to the proxies.
    /// </summary>
    public GameObject leftOuterWall;
    public GameObject rightOuterWall;
    public GameObject leftOuterIntactWall;
    public GameObject rightOuterIntactWall;
    public PayableBorder leftBorderBanner;
    public PayableBorder rightBorderBanner;
    /// <summary>
    /// The nearest forest edge on each side of the campfire, or ±5000 when there is none; set by
    /// CalculateForestEdges.
    /// </summary>
    public float leftForest;
    public float rightForest;
    public float campfirePosition;
    public CoatOfArms coatOfArms;
    /// <summary>
    /// Empty objects that stand in for walls, so a border exists even before any wall is built.
    /// </summary>
    private GameObject _leftWallProxy;
    private GameObject _rightWallProxy;
    private ICollection<Archer> _archers;
    private ICollection<Knight> _knights;
    private ICollection<Worker> _workers;
    private ICollection<Farmer> _farmers;
    private ICollection<PayableShop> _shops;
    private ICollection<Wall> _walls;
    private ICollection<GuardSlot> _guardSlots;
    private ICollection<Farmland> _farmlands;
    private ICollection<Workable> _availableWork;
    private ICollection<EnemySpawner> _enemySpawners;
    private ICollection<BeggarCamp> _beggarCamps;
    /// <summary>
    /// These lists are reused across reassignments to avoid allocating, and are cleared at the
    /// start of each one.
    /// </summary>
    private List<Worker> _availableWorkersCache;
    private List<Archer> _availableArchersCache;
    private List<WorkJob> _workJobs;
    private JobAssigner _jobAssigner;

    public bool isQuitting;
    public bool isDaytime;

    /// <summary>
    /// Returns a copy, so callers can iterate while shops are added or removed.
    /// </summary>
    public List<PayableShop> shops {
        get {
            return new List<PayableShop>(_shops);
        }
    }

    /// <summary>
    /// Returns the live set, unlike shops.
    /// </summary>
    public ICollection<Knight> knights {
        get {
            return _knights;
        }
    }

    /// <summary>
    /// Creates every collection; other members assume these are non-null. The forest event
    /// subscription is undone in OnDestroy.
    /// </summary>
    public override void Init() {
        _enemySpawners = new HashSet<EnemySpawner>();
        _shops = new HashSet<PayableShop>();
        _workers = new HashSet<Worker>();
        _archers = new HashSet<Archer>();
        _knights = new HashSet<Knight>();
        _farmers = new HashSet<Farmer>();
        _walls = new HashSet<Wall>();
        _farmlands = new HashSet<Farmland>();
        _availableWork = new HashSet<Workable>();
        _beggarCamps = new HashSet<BeggarCamp>();
        _guardSlots = new HashSet<GuardSlot>();
        _jobAssigner = new JobAssigner();
        _availableWorkersCache = new List<Worker>();
        _availableArchersCache = new List<Archer>();
        _workJobs = new List<WorkJob>();

        Forest.OnForestSizeChanged += HandleOnForestSizeChanged;
    }

    public override void OnLevelLoaded(Storage storage = null) {
        if(storage != null) {
            // The cast throws if storage holds some other data type.
            var kingdomData = (KingdomData)storage.kingdomData;
            dayStart = kingdomData.dayStart;
            dayEnd = kingdomData.dayEnd;
            minKingdomExtents = kingdomData.minKingdomExtents;
            startingCoins = kingdomData.startingCoins;
            isDaytime = kingdomData.isDayTime;
            isSafe = kingdomData.isSafe;
            coatOfArms.primaryColor = HelperFunctions.DeserializeColor(kingdomData.primaryColor);
            coatOfArms.secondaryColor = HelperFunctions.DeserializeColor(kingdomData.secondaryColor);
            coatOfArms.emblemColor = HelperFunctions.DeserializeColor(kingdomData.emblemColor);
            coatOfArms.patternIndex = kingdomData.bannerMidIndex;
            coatOfArms.emblemIndex = kingdomData.emblemMidIndex;
        }

        gameLayer = Require.UniqueGameObjectWithTag("GameLayer").transform;
        player = Require.Component<Player>(Require.UniqueGameObjectWithTag("Player"));
        castle = Require.UniqueGameObjectWithTag("Campfire");
        // All left/right tests in this class compare against this local x.
        campfirePosition = castle.transform.localPosition.x;

        _leftWallProxy = new GameObject("Left Wall Proxy");
        _rightWallProxy = new GameObject("Right Wall Proxy");
        _leftWallProxy.transform.parent = gameLayer;
        _rightWallProxy.transform.parent = gameLayer;
        // With the campfire at 0 and extents of 4, the proxies sit at -4 and 4. They are the
        // borders until walls lie farther out.
        _leftWallProxy.transform.position = castle.transform.position + new Vector3(-minKingdomExtents, 0f);
        _rightWallProxy.transform.position = castle.transform.position + new Vector3(minKingdomExtents, 0f);

        // This must follow the proxy and campfire setup, because CalculateBorders starts from the
        // proxies and measures banner distance from campfirePosition.
        CalculateBorders();
        CalculateForestEdges();

        if (storage == null) {
            // An existing DataCarrier supplies the coat of arms. Without one, a stored coat is
            // loaded or a random one made, and a carrier is created.
            var carrier = FindObjectOfType<DataCarrier>();
            if(carrier == null) {
                coatOfArms.Load();
                if (!coatOfArms.stored) {
                    coatOfArms.Randomize();
                }
                carrier = Instantiate(dataCarrierPrefab).GetComponent<DataCarrier>();
            }
            else {
                coatOfArms = carrier.coatOfArms;
            }

            // Setting the flag directly stops the first Update from treating an already-daytime
            // start as a new dawn and firing OnDayStart.
            isDaytime = Controllers.director.currentTime > dayStart && Controllers.director.currentTime < dayEnd;
            isSafe = true;
        }
    }

    /// <summary>
    /// Coins land between 2 units inside the left forest edge and 4 units left of the campfire.
    /// With leftForest -30 and campfire 0, that is x from -28 to -4.
    /// </summary>
    public void SpawnStartingCoins() {
        var minX = leftForest + 2;
        var maxX = campfirePosition - 4;
        for(int i = 0; i < startingCoins; i++) {
            var posX = UnityEngine.Random.Range(minX, maxX);
            var position = new Vector3(posX, 1f, 1f);

            // Coins come from the LeanPool pool, not from Instantiate.
            Droppable coin = LeanPool.Spawn(Controllers.holder.coinPrefab);
            coin.transform.position = position;
            coin.transform.parent = gameLayer; 
        }
    }

    /// <summary>
    /// Mirrors OnLevelLoaded field for field. emblemIndex is stored as emblemMidIndex and
    /// patternIndex as bannerMidIndex.
    /// </summary>
    public override void OnLevelSaved(Storage storage) {
        var kingdomData = new KingdomData();
        kingdomData.dayStart = dayStart;
        kingdomData.dayEnd = dayEnd;
        kingdomData.minKingdomExtents = minKingdomExtents;
        kingdomData.startingCoins = startingCoins;
        kingdomData.isDayTime = isDaytime;
        kingdomData.isSafe = isSafe;
        kingdomData.primaryColor = HelperFunctions.SerializeColor(coatOfArms.primaryColor);
        kingdomData.secondaryColor = HelperFunctions.SerializeColor(coatOfArms.secondaryColor);
        kingdomData.emblemColor = HelperFunctions.SerializeColor(coatOfArms.emblemColor);
        kingdomData.emblemMidIndex = coatOfArms.emblemIndex;
        kingdomData.bannerMidIndex = coatOfArms.patternIndex;
        storage.kingdomData = kingdomData;
    }

    /// <summary>
    /// Acts only on transitions. The isDaytime flag makes each dawn or dusk branch run once per
    /// change.
    /// </summary>
    void Update() {
        if (Controllers.director.currentTime > dayStart && Controllers.director.currentTime < dayEnd) {
            if (!isDaytime) {
                isDaytime = true;
                // The counter is skipped on day 0 and shows the day index plus one, so index 1
                // shows 2.
                if (Controllers.director.currentDay > 0) {
                    Controllers.game.textOverlay.ShowDayCounter(Controllers.director.currentDay + 1);
                }

                // If waves are still attacking at dawn, safety waits for OnWavesDefeated.
                if (!Controllers.enemyController.wavesAttacking) {
                    BecomeSafe();
                }

                if (OnDayStart != null) {
                    OnDayStart();
                }

                Controllers.achievementController.SetCounter(AchievementController.Counter.Day, Controllers.director.currentDay);
            }
        }
        else {
            if (isDaytime) {
                // isDaytime is cleared before ReassignArchers so that its night-only wall-guarding
                // stage runs.
                isDaytime = false;
                isSafe = false;

                ReassignArchers();

                if (OnDayEnd != null) {
                    OnDayEnd();
                }
            }
        }
    }

    /// <summary>
    /// Starts the win sequence once the final wave has been spawned. It becomes safe only by day;
    /// at night, safety comes with the next dawn in Update.
    /// </summary>
    public void OnWavesDefeated() {
        if (Controllers.enemyController.finalWaveSpawned) {
            Controllers.game.StartWinSequence();
        }

        if (isDaytime) {
            BecomeSafe();
        }
    }

    /// <summary>
    /// The sound is played one second after the coroutine starts, at the player's position.
    /// </summary>
    IEnumerator PlayWaveDefeatedSound() {
        yield return new WaitForSeconds(1f);
        waveDefeatedSound.Play(player.transform.position, 0);
    }

    /// <summary>
    /// The defeated-wave sound is skipped on day 0. Farms are reassigned each time the kingdom
    /// becomes safe.
    /// </summary>
    void BecomeSafe() {
        isSafe = true;

        if (Controllers.director.currentDay > 0) {
            StartCoroutine(PlayWaveDefeatedSound());
        }

        ReassignFarms();

        if (OnBecameSafe != null) {
            OnBecameSafe();
        }
    }

    /// <summary>
    /// Adding a slot reassigns archers, but removing one triggers no reassignment.
    /// </summary>
    public void AddGuardSlot(GuardSlot slot) {
        _guardSlots.Add(slot);
        ReassignArchers();
    }

    public void RemoveGuardSlot(GuardSlot slot) {
        _guardSlots.Remove(slot);
    }

    /// <summary>
    /// Rebuilds the set from the scene; it is called lazily when the set is empty.
    /// </summary>
    void FindEnemySpawners() {
        _enemySpawners = new HashSet<EnemySpawner>(FindObjectsOfType<EnemySpawner>());
    }

    public void AddEnemySpawner(EnemySpawner spawner) {
        _enemySpawners.Add(spawner);
    }

    public void RemoveEnemySpawner(EnemySpawner spawner) {
        // Remove returns false for a spawner not in the set, so unknown spawners change nothing.
        if (_enemySpawners.Remove(spawner)) {
            // When the last regular (non-outer) spawner goes during play, the final wave spawns
            // and the kingdom stops being safe.
            if (NumRegularSpawners() == 0 && Controllers.game.gameState == Game.GameState.Game && !isQuitting) {
                Controllers.enemyController.SpawnFinalWave();
                isSafe = false;

                if (!isQuitting && !Controllers.game.isRestarting) {
                    Controllers.achievementController.SetFlag(AchievementController.Flag.PortalsDestroyed);
                }
            }

            // Achievement updates are skipped while quitting or restarting.
            if (!isQuitting && !Controllers.game.isRestarting) {
                Controllers.achievementController.IncrementCounter(AchievementController.Counter.DestroyedPortals);
            }
        }
    }

    public void AddArcher(Archer archer) {
        _archers.Add(archer);
        ReassignArchers();
    }

    public void RemoveArcher(Archer archer) {
        _archers.Remove(archer);
    }

    public void AddKnight(Knight knight) {
        _knights.Add(knight);
        // Archers go first because knights with free archer slots take from the same pool; then
        // knights are placed on banners.
        ReassignArchers(); // Assign archers to knights
        ReassignKnights();
    }

    public void RemoveKnight(Knight knight) {
        _knights.Remove(knight);
        ReassignArchers();
        ReassignKnights();
    }

    public void AddWorker(Worker worker) {
        _workers.Add(worker);
        ReassignWork();
    }

    public void RemoveWorker(Worker worker) {
        _workers.Remove(worker);
    }

    public void AddFarmer(Farmer farmer) {
        _farmers.Add(farmer);
        ReassignFarms();
    }

    public void RemoveFarmer(Farmer farmer) {
        _farmers.Remove(farmer);
    }

    public void AddShop(PayableShop shop) {
        _shops.Add(shop);
    }

    public void RemoveShop(PayableShop shop) {
        _shops.Remove(shop);
    }

    public void AddWall(Wall wall) {
        _walls.Add(wall);
        CalculateBorders();
        ReassignArchers();
    }

    /// <summary>
    /// Unlike AddWall, removal re-runs borders but not archer assignment.
    /// </summary>
    public void RemoveWall(Wall wall) {
        _walls.Remove(wall);
        CalculateBorders();
    }

    public void AddBeggarCamp(BeggarCamp camp) {
        _beggarCamps.Add(camp);
    }

    public void RemoveBeggarCamp(BeggarCamp camp) {
        _beggarCamps.Remove(camp);
    }

    /// <summary>
    /// Closeness is measured along x only.
    /// </summary>
    public BeggarCamp GetClosestBeggarCamp(float position) {
        return HelperFunctions.FindClosestObject<BeggarCamp>(position, _beggarCamps);
    }

    public void AddWork(Workable work) {
        _availableWork.Add(work);
        ReassignWork();
    }

    public void RemoveWork(Workable work) {
        _availableWork.Remove(work);
    }

    public void AddFarmland(Farmland farmland) {
        _farmlands.Add(farmland);
        ReassignFarms();
    }

    public void RemoveFarmland(Farmland farmland) {
        _farmlands.Remove(farmland);
        ReassignFarms();
    }

    void HandleOnForestSizeChanged() {
        if (!isQuitting) {
            CalculateForestEdges();
        }
    }

    /// <summary>
    /// ReassignWork treats direction -1 as left of the campfire and 1 as right. Outer spawners are
    /// ignored unless includeOuter is set, and checkOtherSideIfNoneFound retries in the opposite
    /// direction.
    /// </summary>
    public EnemySpawner ClosestSpawner(int direction, bool includeOuter = false, bool checkOtherSideIfNoneFound = false) {
        if (_enemySpawners.Count == 0) {
            FindEnemySpawners();
        }
        IEnumerable<EnemySpawner> enemySpawners;
        if (includeOuter) {
            enemySpawners = _enemySpawners;
        }
        else {
            // Where is lazy, so the filter runs when the helper enumerates it.
            enemySpawners = _enemySpawners.Where(spawner => !spawner.outerSpawner);
        }
        var closestSpawner = HelperFunctions.FindClosestObjectOnSide<EnemySpawner>(campfirePosition, enemySpawners, direction);
        if (closestSpawner == null && checkOtherSideIfNoneFound) {
            direction *= -1;
            closestSpawner = HelperFunctions.FindClosestObjectOnSide<EnemySpawner>(campfirePosition, enemySpawners, direction);
        }
        return closestSpawner;
    }

    /// <summary>
    /// Finds the nearest spawner on the same side of the campfire as the target's x.
    /// </summary>
    public EnemySpawner ClosestSpawnerOnSameSideOfCampfire(Transform target, bool includeOuter = false) {
        if (_enemySpawners.Count == 0) {
            FindEnemySpawners();
        }
        IEnumerable<EnemySpawner> enemySpawners;
        if (includeOuter) {
            enemySpawners = _enemySpawners;
        }
        else {
            enemySpawners = _enemySpawners.Where(spawner => !spawner.outerSpawner);
        }
        return HelperFunctions.FindClosestObjectOnSameSide<EnemySpawner>(target.position.x, enemySpawners, campfirePosition);
    }

    public int NumRegularSpawners() {
        return _enemySpawners.Where(spawner => !spawner.outerSpawner).Count();
    }

    /// <summary>
    /// The search starts from the proxies, so a wall only becomes a border if it lies beyond them.
    /// With the campfire at 0, extents of 4 and walls at -3 and 10, the left border stays -4 and
    /// the right becomes 10.
    /// </summary>
    public void CalculateBorders() {
        leftOuterWall = leftOuterIntactWall = _leftWallProxy;
        rightOuterWall = rightOuterIntactWall = _rightWallProxy;
        if(_walls.Count > 0) {
            foreach (var wall in _walls) {
                if (wall.transform.position.x < leftOuterWall.transform.position.x) {
                    leftOuterWall = wall.gameObject;
                }
                if (wall.transform.position.x > rightOuterWall.transform.position.x) {
                    rightOuterWall = wall.gameObject;
                }
                if (wall.isIntact) {
                    if (wall.transform.position.x < leftOuterIntactWall.transform.position.x) {
                        leftOuterIntactWall = wall.gameObject;
                    }
                    if (wall.transform.position.x > rightOuterIntactWall.transform.position.x) {
                        rightOuterIntactWall = wall.gameObject;
                    }
                }
            }
        }
        
        // Borders use the outer walls in any state; the intact variants are not used here.
        if(leftOuterWall != null && rightOuterWall != null) {
            var leftOuterWallPosition = leftOuterWall.transform.position;
            if (leftBorder != leftOuterWallPosition.x) {
                leftBorder = leftOuterWallPosition.x;
                if (leftBorderBanner != null) {
                    // The old banner is demolished before a new one is made, so at most one banner
                    // exists per side.
                    leftBorderBanner.Demolish();
                    leftBorderBanner = null;
                }

                // A new banner appears only when the border is farther from the campfire than
                // minCampfireDistance. It is placed distanceFromWall outside the wall, and knights
                // are reassigned to it.
                if (Mathf.Abs(leftBorder - campfirePosition) > borderPrefab.minCampfireDistance) {
                    leftBorderBanner = Instantiate(borderPrefab);
                    leftBorderBanner.transform.position = leftOuterWallPosition - new Vector3(borderPrefab.distanceFromWall, 0f);
                    ReassignKnights();
                }
            }
            var rightOuterWallPosition = rightOuterWall.transform.position;
            if (rightBorder != rightOuterWallPosition.x) {
                rightBorder = rightOuterWallPosition.x;
                if (rightBorderBanner != null) {
                    rightBorderBanner.Demolish();
                    rightBorderBanner = null;
                }

                if (Mathf.Abs(rightBorder - campfirePosition) > borderPrefab.minCampfireDistance) {
                    rightBorderBanner = Instantiate(borderPrefab);
                    rightBorderBanner.transform.position = rightOuterWallPosition + new Vector3(borderPrefab.distanceFromWall, 0f);
                    ReassignKnights();
                }
            }
        }
    }

    /// <summary>
    /// Takes the nearest forest edge on each side of the campfire. A forest spanning the campfire
    /// counts on neither side.
    /// </summary>
    void CalculateForestEdges() {
        GameObject[] forests = GameObject.FindGameObjectsWithTag("Forest");
        leftForest = -5000f;
        rightForest = 5000f;
        foreach (var forest in forests) {
            var rect = forest.GetComponent<Forest>().GetRegion();
            if(rect.xMax < campfirePosition && rect.xMax > leftForest) {
                leftForest = rect.xMax;
            }
            else if(rect.xMin > campfirePosition && rect.xMin < rightForest) {
                rightForest = rect.xMin;
            }
        }

        if(!isQuitting && !Controllers.game.isRestarting) {
            // Cleared land is the gap between the edges. Edges at -30 and 45 give 75, and with no
            // forests it is 10000.
            Controllers.achievementController.SetCounter(AchievementController.Counter.ClearedLand, Mathf.RoundToInt(rightForest - leftForest));
        }
    }

    /// <summary>
    /// Only work strictly between the nearest regular spawners on each side is offered; a missing
    /// spawner leaves that side unbounded.
    /// </summary>
    public void ReassignWork() {
        // With no work at all, nothing is reassigned and workers keep their current tasks.
        if(_availableWork.Count == 0) {
            return;
        }

        _workJobs.Clear();
        _availableWorkersCache.Clear();

        var closestLeftSpawner = ClosestSpawner(-1);
        float leftBorder = closestLeftSpawner == null ? float.MinValue : closestLeftSpawner.transform.position.x;
        var closestRightSpawner = ClosestSpawner(1);
        float rightBorder = closestRightSpawner == null ? float.MaxValue : closestRightSpawner.transform.position.x;

        foreach (var work in _availableWork) {
            var workX = work.transform.position.x;
            if (workX > leftBorder && workX < rightBorder) {
                var numWorkersNeeded = work.NumWorkersNeeded();
                // Job for each worker needed
                for (int i = 0; i < numWorkersNeeded; i++) {
                    // A Workable needing 3 workers gives jobs with counts 3, 2 and 1, so each
                    // extra worker on the same task is costed differently.
                    _workJobs.Add(new WorkJob(work, numWorkersNeeded - i));
                }
            }
        }

        foreach (var worker in _workers) {
            if (worker.isAvailable) {
                _availableWorkersCache.Add(worker);
            }
        }

        // No available workers, return early
        if (_availableWorkersCache.Count == 0) {
            return;
        }

        int numJobs = _workJobs.Count;
        int numWorkers = _availableWorkersCache.Count;

        // Compute returns, for each worker index, a job index; any index at or above numJobs means
        // the worker got no job.
        int[] assignments = _jobAssigner.Compute(numWorkers, numJobs, delegate (int i, int j) {
            var worker = _availableWorkersCache[i];
            var workJob = _workJobs[j];
            return worker.GetTaskCost(workJob.workable, workJob.workersNeeded);
        });

        for (int i = 0; i < numWorkers; i++) {
            int j = assignments[i];
            // Worker is actually assigned to a job
            if (j < numJobs) {
                var work = new TaskWork(_workJobs[j].workable, true);
                var worker = _availableWorkersCache[i];
                worker.GetComponent<TaskManager>().PushTask(work);
            }
        }
    }

    /// <summary>
    /// Every farmer and farmland takes part, not only idle ones. An assigned farmer's target is
    /// overwritten, and unassigned farmers keep theirs.
    /// </summary>
    void ReassignFarms() {
        if(_farmlands.Count == 0 || _farmers.Count == 0) {
            return;
        }

        var numFarms = _farmlands.Count;
        var numFarmers = _farmers.Count;

        // The array snapshots give stable indices that the cost callback and the result loop
        // share.
        var farmers = _farmers.ToArray();
        var farms = _farmlands.ToArray();

        int[] assignments = _jobAssigner.Compute(numFarmers, numFarms, delegate (int i, int j) {
            var farmer = farmers[i];
            var farm = farms[j];
            return farmer.GetTaskCost(farm);
        });

        for(int i = 0; i < numFarmers; i++) {
            var j = assignments[i];
            if(j < numFarms) {
                var farmer = farmers[i];
                var farm = farms[j];
                farmer.target = farm;
            }
        }
    }

    /// <summary>
    /// Uses one pool of available archers in three stages: each guard slot takes its nearest
    /// archer, knights with free slots take the nearest archers, and at night the rest are split
    /// between the two outer walls. Each stage removes the archers it assigns and stops once the
    /// pool is empty.
    /// </summary>
    void ReassignArchers() {
        _availableArchersCache.Clear();
        // Add available archers
        foreach (var archer in _archers) {
            if (archer.isAvailable) {
                _availableArchersCache.Add(archer);
            }
        }

        // No available archers, return early
        if(_availableArchersCache.Count == 0) {
            return;
        }
            
        // Loop through guard slots and assign archers to their closest slot
        var slots = _guardSlots.ToArray();
        // Slots are served greedily in set order, so an earlier slot can take an archer that is
        // nearer a later one.
        foreach (var slot in slots) {
            if(_availableArchersCache.Count > 0) {
                Archer archer = HelperFunctions.FindClosestObject(slot.transform.position.x, _availableArchersCache);
                archer.SetGuardSlot(slot);
                _availableArchersCache.Remove(archer);
            }
            else if(_availableArchersCache.Count == 0) {
                return;
            }
        }

        // Loop through knights and assign archers to their closest knight
        var knightsCache = _knights.ToArray();
        foreach (var knight in knightsCache) {
            if (knight.isArcherSlotAvailable) {
                // The sorted list is a copy, so removing archers from the cache during the loop is
                // allowed. A knight keeps taking the nearest archers until its slot closes or the
                // pool runs out.
                List<Archer> validArchers = _availableArchersCache.OrderBy(archer => Mathf.Abs(archer.transform.position.x - knight.transform.position.x)).ToList();
                foreach(var archer in validArchers) {
                    archer.SetKnight(knight);
                    _availableArchersCache.Remove(archer);

                    if (_availableArchersCache.Count == 0) {
                        return;
                    }
                    if (!knight.isArcherSlotAvailable) {
                        break;
                    }
                }
            }
        }

        // By day, leftover archers are given no wall to guard.
        if (isDaytime) {
            return;
        }

        var guardObjects = new GameObject[] { leftOuterWall, rightOuterWall };
        var allBordersAvailable = true;
        foreach (var border in guardObjects) {
            if(border == null) {
                allBordersAvailable = false;
                break;
            }
        }

        if (allBordersAvailable) {
            var numArchers = _availableArchersCache.Count;
            var numBorders = guardObjects.Length;
            // Job j means wall j % 2 at team position j / 2. With 3 archers there are 6 jobs, for
            // example j=3 is the right wall, second place. Because jobs outnumber archers, every
            // archer gets a wall, and the position is passed to the cost.
            var numJobs = numBorders * numArchers;

            int[] assignments = _jobAssigner.Compute(numArchers, numJobs, delegate (int i, int j) {
                var archer = _availableArchersCache[i];
                var border = guardObjects[j % numBorders];
                var teamSize = Mathf.FloorToInt((float)j / numBorders);
                return archer.GetGuardObjectCost(border, teamSize);
            });

            for(int i = 0; i < _availableArchersCache.Count; i++) {
                var border = guardObjects[assignments[i] % numBorders];
                _availableArchersCache[i].SetGuardObject(border);
            }
        }
    }

    /// <summary>
    /// Both banners are emptied, then each knight rejoins the banner on its side. Knights on a side
    /// with no banner join none.
    /// </summary>
    public void ReassignKnights() {
        if(leftBorderBanner != null) {
            leftBorderBanner.RemoveAllKnights();
        }
        if (rightBorderBanner != null) {
            rightBorderBanner.RemoveAllKnights();
        }

        foreach (Knight knight in _knights) {
            if (knight.side == Side.Left && leftBorderBanner != null) {
                leftBorderBanner.AddKnight(knight);
            }
            else if (knight.side == Side.Right && rightBorderBanner != null) {
                rightBorderBanner.AddKnight(knight);
            }
        }
    }

    /// <summary>
    /// During shutdown, isQuitting blocks forest recalculation, the final-wave spawn and
    /// achievement updates.
    /// </summary>
    void OnApplicationQuit() {
        isQuitting = true;
    }

    /// <summary>
    /// The forest event is static, so a destroyed kingdom must unsubscribe or it would still be
    /// called.
    /// </summary>
    void OnDestroy() {
        Forest.OnForestSizeChanged -= HandleOnForestSizeChanged;
    }
}
