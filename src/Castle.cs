/*
 * Sets up the kingdom's central building at one of six levels. Start runs a level-specific routine
 * that plays fire and setup sounds and, on a fresh build, swaps shop placeholders or gives free
 * wall and tower upgrades nearby. It then adopts or spawns a coin chest beside itself, which
 * HandleOnBecameSafe refills whenever the kingdom becomes safe. Through IPersistent it saves and
 * restores the chest contents and, at Castle6, four shield statuses. The load branches take effect
 * only if Consolidate has set _onLoad before Start runs, with ApplyData supplying the saved data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Castle : MonoBehaviour, IPersistent {
  public CastleLevel level;
  public AudioEmitter fireKindledSound;
  public AudioEmitter fireBurningSound;
  public AudioEmitter setupSound;
  public PayableShield leftShop;
  public PayableShield rightShop;
  public Chest chestPrefab;
  AudioEmitter _emitter;
  /// <summary>
  /// Set only by Consolidate. When true, shop swaps and free upgrades are skipped and the saved
  /// _data is applied instead.
  /// </summary>
  bool _onLoad;
  /// <summary>
  /// Saved state from ApplyData. It is read only on the load path, so it must be present whenever
  /// _onLoad is true.
  /// </summary>
  CastleData _data;
  /// <summary>
  /// Looked up only for Castle6, whose shield restore waits for this building to finish.
  /// </summary>
  WorkableBuilding _workableBuilding;
  Chest _chest;

  /// <summary>
  /// Registers this castle with the kingdom and subscribes to OnBecameSafe; OnDestroy removes that
  /// subscription.
  /// </summary>
  void Awake() {
    if (level == CastleLevel.Castle6) {
      _workableBuilding = Require.ComponentInChildren<WorkableBuilding>(this);
    }
    Controllers.kingdom.castle = this.gameObject;
    Kingdom.OnBecameSafe += HandleOnBecameSafe;
  }
  void Start() {
    switch (level) {
      case CastleLevel.Castle1:
        StartCastle1();
        break;

      case CastleLevel.Castle2:
        StartCastle2();
        break;

      case CastleLevel.Castle3:
        StartCastle3();
        break;

      case CastleLevel.Castle4:
        StartCastle4();
        break;

      case CastleLevel.Castle5:
        StartCastle5();
        break;

      case CastleLevel.Castle6:
        StartCastle6();
        break;

      default:
        break;
    }

    // Adopts the first chest within 5 units horizontally. For a castle at x=10, a chest at x=13
    // (distance 3) is taken, but one at x=16 is not.
    Chest[] chests = FindObjectsOfType<Chest>();
    foreach (var chest in chests) {
      if (Mathf.Abs(chest.transform.position.x - transform.position.x) < 5f) {
        _chest = chest;
        break;
      }
    }

    // With no chest nearby, one is spawned 1.5 units to the right as a sibling of the castle.
    // Empty hides it and disables its trigger until HandleOnBecameSafe fills it.
    if (_chest == null) {
      _chest = Instantiate(chestPrefab);
      _chest.transform.position = transform.position + new Vector3(1.5f, 0f);
      _chest.transform.parent = transform.parent;
      _chest.Empty();
    }
    else if (_onLoad) {
      if (_data.chestEmpty) {
        _chest.Empty();
      }
      else {
        _chest.Fill(_data.chestCoins);
      }
    }
    // Keeps the chest after opening so it can be refilled each safe period.
    _chest.destroyAfterOpen = false;
  }
  /// <summary>
  /// Checks both shields of the left shop, then of the right shop, for a match on rank and side.
  /// Returns null below Castle6 or when nothing matches. The callers in this class use the result
  /// directly, so at Castle6 every rank 0/1 and side pair must exist among those four shields.
  /// </summary>
  public ShieldIndicator GetShieldIndicator(int rank, Kingdom.Side side) {
    var result = default(ShieldIndicator);
    if (level == CastleLevel.Castle6) {
      if (leftShop.shields[0].rank == rank && leftShop.shields[0].side == side) {
        result = leftShop.shields[0];
      }
      else if (leftShop.shields[1].rank == rank && leftShop.shields[1].side == side) {
        result = leftShop.shields[1];
      }
      else if (rightShop.shields[0].rank == rank && rightShop.shields[0].side == side) {
        result = rightShop.shields[0];
      }
      else if (rightShop.shields[1].rank == rank && rightShop.shields[1].side == side) {
        result = rightShop.shields[1];
      }
    }
    return result;
  }
  /// <summary>
  /// The burning loop starts only after the kindling clip ends. Bow and hammer shop placeholders
  /// are swapped only on a fresh build, while the tutorial step and achievement flag are set on
  /// both paths.
  /// </summary>
  void StartCastle1() {
    fireKindledSound.Play(transform.position);
    StartCoroutine(PlayFireSoundLater());
    if (!_onLoad) {
      var bow = Require.Component<PrefabPlaceholder>(Require.UniqueGameObjectWithTag( "ShopBow"));
      bow.Swap();
      var hammer = Require.Component<PrefabPlaceholder>(Require.UniqueGameObjectWithTag( "ShopHammer"));
      hammer.Swap();
    }
    Controllers.tutorialController.CompleteStep(TutorialController.Step.LightCampfire);
    Controllers.achievementController.SetFlag(AchievementController.Flag.LitUpFire);
  }
  void StartCastle2() {
    PlayFireSound();
    PlaySetupSound();
  }
  void StartCastle3() {
    PlayFireSound();
    PlaySetupSound();
    if (!_onLoad) {
      var scythe = Require.Component<PrefabPlaceholder>(Require.UniqueGameObjectWithTag( "ShopScythe"));
      scythe.Swap();
      // Raises the nearest wall within 12 units on each side to at least level 1.
      UpgradeWallsOrWrecks(12f, 1);
    }
  }
  void StartCastle4() {
    PlayFireSound();
    if (!_onLoad) {
      var workshop = Require.Component<PrefabPlaceholder>(Require.UniqueGameObjectWithTag( "Workshop"));
      workshop.Swap();
    }
  }
  void StartCastle5() {
    if (!_onLoad) {
      // Raises the nearest walls within 12 units to level 3, and the nearest tower or tower
      // scaffolding on each side to level 2.
      UpgradeWallsOrWrecks(12f, 3);
      var towers = new List<GameObject>();
      towers.AddRange(GameObject.FindGameObjectsWithTag("Tower"));
      towers.AddRange(GameObject.FindGameObjectsWithTag("ScaffoldingTower"));
      var towerLeft = HelperFunctions.FindClosestGameObjectOnSide(transform.position.x, towers, -1, 12f);
      var towerRight = HelperFunctions.FindClosestGameObjectOnSide(transform.position.x, towers, +1, 12f);
      UpgradeTowerToLevel(towerLeft, 2);
      UpgradeTowerToLevel(towerRight, 2);
    }
    PlayFireSound();
    PlaySetupSound();
  }
  void StartCastle6() {
    // On load, shield statuses must wait for the building to finish, so they are restored by a
    // coroutine.
    if (_onLoad) {
      StartCoroutine(WaitForCastle());
    }
    PlayFireSound();
  }
  /// <summary>
  /// Polls once per frame until building stops, then restores the four shield statuses from _data.
  /// Each knight then calls SetShield.
  /// </summary>
  IEnumerator WaitForCastle() {
    while (_workableBuilding.isBuilding) {
      yield return null;
    }
    GetShieldIndicator(0, Kingdom.Side.Left).status = _data.shieldLeft0;
    GetShieldIndicator(1, Kingdom.Side.Left).status = _data.shieldLeft1;
    GetShieldIndicator(0, Kingdom.Side.Right).status = _data.shieldRight0;
    GetShieldIndicator(1, Kingdom.Side.Right).status = _data.shieldRight1;
    foreach (var knight in Controllers.kingdom.knights) {
      knight.SetShield();
    }
  }
  void PlayFireSound() {
    // The returned emitter is kept so OnDestroy can stop the loop; each call overwrites the
    // previous reference.
    _emitter = fireBurningSound.Play(transform.position, 0);
  }
  void PlaySetupSound() {
    // setupSound is optional.
    if (setupSound != null) {
      setupSound.Play(transform.position);
    }
  }
  /// <summary>
  /// Finds the Tower on the object itself or, for scaffolding, on the building it will become. If
  /// its level is below the requested one, the object is replaced in place by towerPrefabs[level -
  /// 2], so level 2 uses index 0. A null object is ignored.
  /// </summary>
  void UpgradeTowerToLevel(GameObject currentTower, int level) {
    if (currentTower == null) {
      return;
    }
    var towerComponent = currentTower.GetComponent<Tower>();
    if (towerComponent == null) {
      var scaffolding = currentTower.GetComponent<Scaffolding>();
      if (scaffolding != null) {
        towerComponent = scaffolding.building.GetComponent<Tower>();
      }
    }
    if (towerComponent.level < level) {
      var tower = Instantiate(Controllers.holder.towerPrefabs[level - 2]);
      tower.transform.SetParent(currentTower.transform.parent);
      tower.transform.position = currentTower.transform.position;
      Destroy(currentTower);
    }
  }
  /// <summary>
  /// Collects wall objects in all four states and upgrades the closest one within range on each
  /// side independently. A side with nothing in range yields null, which UpgradeWallToLevel
  /// ignores.
  /// </summary>
  void UpgradeWallsOrWrecks(float range, int level) {
    var walls = new List<GameObject>();
    walls.AddRange(GameObject.FindGameObjectsWithTag("WallWreck"));
    walls.AddRange(GameObject.FindGameObjectsWithTag("WallFoundation"));
    walls.AddRange(GameObject.FindGameObjectsWithTag("Wall"));
    walls.AddRange(GameObject.FindGameObjectsWithTag("ScaffoldingWall"));
    var wallLeft = HelperFunctions.FindClosestGameObjectOnSide(transform.position.x, walls, -1, range);
    var wallRight = HelperFunctions.FindClosestGameObjectOnSide(transform.position.x, walls, +1, range);
    UpgradeWallToLevel(wallLeft, level);
    UpgradeWallToLevel(wallRight, level);
  }
  /// <summary>
  /// A foundation takes the requested level. A wreck with a repair prefab takes the larger of the
  /// requested level and that prefab's level, so a request of 1 on a wreck repairing to level 2
  /// gives 2. A standing wall or scaffolding is upgraded only when below the request. On success,
  /// wallPrefabs[wallLevel - 1] replaces the upgrade's object, and the method returns whether this
  /// happened.
  /// </summary>
  bool UpgradeWallToLevel(GameObject currentWall, int level) {
    var success = false;
    if (currentWall != null) {
      int wallLevel = 0;
      // The PayableUpgrade may be on a parent, and that object, not necessarily currentWall, is
      // what gets replaced.
      var payableUpgrade = currentWall.GetComponent<PayableUpgrade>() ?? currentWall.GetComponentInParent<PayableUpgrade>();
      switch (currentWall.tag) {
        case "WallFoundation":
          wallLevel = level;
          success = true;
          break;
        case "WallWreck":
          if (payableUpgrade.nextPrefab != null) {
            var nextPrefab = payableUpgrade.nextPrefab.GetComponent<Wall>();
            wallLevel = Mathf.Max(level, nextPrefab.level);
            success = true;
          }
          break;
        case "Wall":
          Debug.LogFormat(currentWall, "Found wall {0}", payableUpgrade);
          var wall = payableUpgrade.GetComponent<Wall>();
          if (level > wall.level) {
            wallLevel = level;
            success = true;
          }
          break;
        case "ScaffoldingWall":
          var finishedWall = currentWall.GetComponent<Scaffolding>().building.GetComponent<Wall>();
          // Scaffolding uses the finished wall's PayableUpgrade, so the new wall takes that
          // object's position and parent.
          payableUpgrade = finishedWall.GetComponent<PayableUpgrade>();
          if (level > finishedWall.level) {
            wallLevel = level;
            success = true;
          }
          break;
      }
      if (success) {
        var newWall = Instantiate(Controllers.holder.wallPrefabs[wallLevel - 1]);
        newWall.transform.SetParent(payableUpgrade.transform.parent);
        newWall.transform.position = payableUpgrade.transform.position;
        Destroy(payableUpgrade.gameObject);
        Controllers.achievementController.SetFlag(AchievementController.Flag.FreeWallBuilt);
      }
    }
    return success;
  }
  IEnumerator PlayFireSoundLater() {
    // Waits the exact length of the kindling clip so the loop begins as it ends.
    yield return new WaitForSeconds(fireKindledSound.clip.length);
    PlayFireSound();
  }
  void HandleOnBecameSafe() {
    // The curve is evaluated at the level's enum value and floored, so a curve value of 4.7 gives
    // 4 coins. Nothing is added on day 0, for a non-positive amount, or without a chest. Fill
    // replaces the chest's count rather than adding to it.
    int coins = Mathf.FloorToInt(Controllers.kingdom.dailyCoinsByCastle.Evaluate((int)level));
    if (coins > 0 && _chest != null && Controllers.director.currentDay > 0) {
      _chest.Fill(coins);
    }
  }
  public void ApplyData(object data) {
    _data = (CastleData)data;
  }
  /// <summary>
  /// Shield statuses are saved only at Castle6, matching WaitForCastle. The chest fields keep their
  /// defaults when there is no chest.
  /// </summary>
  public object RetrieveData(object instance=null) {
    var data = new CastleData();
    if (level == CastleLevel.Castle6) {
      data.shieldLeft0 = GetShieldIndicator(0, Kingdom.Side.Left).status;
      data.shieldLeft1 = GetShieldIndicator(1, Kingdom.Side.Left).status;
      data.shieldRight0 = GetShieldIndicator(0, Kingdom.Side.Right).status;
      data.shieldRight1 = GetShieldIndicator(1, Kingdom.Side.Right).status;
    }
    if (_chest != null) {
      data.chestEmpty = _chest.isEmpty;
      data.chestCoins = _chest.coins;
    }
    return data;
  }
  /// <summary>
  /// uniqueID is unused; the call only marks this castle as loaded.
  /// </summary>
  public void Consolidate(string uniqueID) {
    _onLoad = true;
  }
  void OnDestroy() {
    Kingdom.OnBecameSafe -= HandleOnBecameSafe;
    // Null if PlayFireSound has not run yet, for example when Castle1 is destroyed before its
    // kindling clip ends.
    if (_emitter != null) {
      _emitter.Stop();
    }
  }
}
