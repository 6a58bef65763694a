/*
 * Runs a beggar's behaviour as public checks and coroutines for another component to drive. These
 * scan for player coins and enemies, duck while an enemy is near, wander, and walk to a claimed
 * coin. After timeToCamp seconds alive, a non-settler joins the nearest camp and wanders around
 * it. Picking up a player's coin promotes the beggar to a peasant. A static count tracks live
 * beggars, and settler status and age are saved and restored through BeggarData.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
class BeggarData {
    public bool settler;
    public float timeSinceBorn;
}

public class Beggar : MonoBehaviour, IPersistent
{
    public float coinSpotRange = 10;
    public float timeToCamp = 50;
    public float enemyScanInterval = 1f;
    public bool settler;
    public BeggarCamp camp;

    TaskManager _taskManager;
    Wallet _wallet;
    Character _character;
    Animator _animator;
    Mover _mover;
    GameObject _targetCoin;
    float _timeSinceBorn;
    bool _ducking;

    void Awake() {
        _taskManager = Require.Component<TaskManager>(this);
        _wallet = Require.Component<Wallet>(this);
        _character = Require.Component<Character>(this);
        _animator = Require.Component<Animator>(this);
        _mover = Require.Component<Mover>(this);
        _wallet.OnPickupPlayerCoin += HandleOnPickupPlayerCoin;
        // Paired with the decrement in OnDestroy, this counts live beggars for the spawners.
        numberOfInstances++;
    }

    void Update() {
        _timeSinceBorn += Time.deltaTime;
    }

    void HandleOnPickupPlayerCoin() {
        _character.Promote("Peasant");
    }

    public IEnumerator Duck() {
        _taskManager.StopTask();
        _mover.Stop();
        _ducking = true;
        _animator.SetBool("Stunned", true);
        // Stays stunned and rescans every enemyScanInterval seconds until no enemy is seen.
        while (SeesEnemy()) {
            yield return new WaitForSeconds(enemyScanInterval);
        }
        _ducking = false;
        _animator.SetBool("Stunned", false);
    }

    public IEnumerator Wander() {
        if (_timeSinceBorn > timeToCamp && !settler) {
            // A camp is looked up and joined only once. A loaded beggar has no camp and finds one
            // here again.
            if (camp == null) {
                camp = Controllers.kingdom.GetClosestBeggarCamp(transform.position.x);
                camp.AddBeggar(this);
            }
            _taskManager.DoTask(new TaskMoveAndStay(camp.transform.position.x + Random.Range(-2f, 2f)));
        }
        else {
            // Settlers stay within half a unit of where they are, and others within two.
            float range = settler ? 0.5f : 2;
            _taskManager.DoTask(new TaskMoveAndStay(transform.position.x + Random.Range(-range, range)));
        }
        while (!_taskManager.done) {
            yield return null;
        }
    }

    public IEnumerator GrabCoin() {
        // Relies on SeesCoin having set _targetCoin; claiming the coin makes other beggars skip
        // it.
        _targetCoin.GetComponent<Droppable>().goodReceiver = gameObject;
        _taskManager.DoTask(new TaskMoveToObject(_targetCoin, true));
        while (!_taskManager.done) {
            yield return null;
        }
    }

    public bool SeesCoin() {
        // Cleared first, so a failed scan leaves no stale target. The first coin in scan order
        // that the player dropped and that is unclaimed, or already claimed by this beggar, wins.
        _targetCoin = null;
        var coinMask = LayerMask.GetMask(Layers.Coins);
        var coins = Scanner.ScanAll(transform, coinSpotRange, coinMask);
        foreach (var coin in coins) {
            var droppable = coin.GetComponent<Droppable>();
            if (droppable.droppedByPlayer) {
                if (droppable.goodReceiver == null || droppable.goodReceiver == gameObject) {
                    _targetCoin = coin;
                    break;
                }
            }
        }
        return (_targetCoin != null);
    }

    public bool ShouldDuck() {
        // A beggar that is already ducking never asks to duck again.
        return (!_ducking && SeesEnemy());
    }

    public bool SeesEnemy() {
        var enemyMask = LayerMask.GetMask(Layers.Enemies);
        var enemy = Scanner.ScanAny(transform, 5f, enemyMask);
        // If the object found within 5 units is tagged EnemySpawn, it is not counted as an enemy.
        return (enemy != null && enemy.tag != "EnemySpawn");
    }

    public bool AllClear() {
        return (!_ducking);
    }

    public static int numberOfInstances = 0;

    void OnDestroy() {
        if (camp != null) {
            camp.RemoveBeggar(this);
        }
        _wallet.OnPickupPlayerCoin -= HandleOnPickupPlayerCoin;
        numberOfInstances--;
    }

    public void ApplyData(object data) {
        // data must be a BeggarData like the one RetrieveData builds; the camp is not stored.
        var beggarData = (BeggarData)data;
        settler = beggarData.settler;
        _timeSinceBorn = beggarData.timeSinceBorn;
    }

    public object RetrieveData(object instance = null) {
        return new BeggarData {
            settler = this.settler,
            timeSinceBorn = this._timeSinceBorn
        };
    }

    public void Consolidate(string uniqueID) {
    }
}
