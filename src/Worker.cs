/*
 * A worker component that registers with the kingdom on Start and completes the
 * PeasantBecameWorker tutorial step. Its Work coroutine repeats start, animate, wait and finish
 * cycles on a Workable while work remains, and follows the workable if it moves. Chill idles near
 * the campfire or a nearer level-2 farmhouse. GetTaskCost scores candidate work, and OnDestroy
 * cancels any current work and unregisters.
 */
using System.Collections;
using UnityEngine;

public class Worker : MonoBehaviour {
    /// <summary>
    /// Incremented in Awake and decremented in OnDestroy.
    /// </summary>
    public static int numberOfInstances;
    /// <summary>
    /// Seconds per work cycle, raised to the workable's minWorkTime when that is larger.
    /// </summary>
    public float workTime = 1;
    public AudioEmitter buildingSound;

    private Animator _animator;
    private Mover _mover;
    private Workable _currentWork;
    private TaskManager _taskManager;

    /// <summary>
    /// Random value from 0 to 1 that WorkableTree uses to pick a side; re-rolled every 2 or 3
    /// cycles.
    /// </summary>
    private float _workPositionOffset;
    /// <summary>
    /// Starts at 0, so the first cycle re-rolls the offset.
    /// </summary>
    private int _numWorksBeforeMoving;

    public bool isAvailable {
        get {
            // A worker is free whenever no Work coroutine holds a workable.
            return _currentWork == null;
        }
    }

    public float workPositionOffset {
        get {
            return _workPositionOffset;
        }
        private set {
            _workPositionOffset = value;
        }
    }

    void Awake() {
        _animator = Require.Component<Animator>(this);
        _mover = Require.Component<Mover>(this);
        _taskManager = Require.Component<TaskManager>(this);
        numberOfInstances++;
    }

    void Start() {
        _workPositionOffset = Random.value;
        Controllers.kingdom.AddWorker(this);
        Controllers.tutorialController.CompleteStep(TutorialController.Step.PeasantBecameWorker);
    }

    public IEnumerator Work(Workable workable) {
        _currentWork = workable;

        // Starting gap to the workable, rounded to pixels, kept so the worker moves along with a
        // pushed workable.
        float offsetFromWorkable = Dejiggler.RoundToPixels(transform.position.x - workable.transform.position.x);

        while (workable != null && workable.WorkAvailable()) {
            _numWorksBeforeMoving--;
            if (_numWorksBeforeMoving <= 0) {
                _workPositionOffset = Random.value;
                // The integer Range excludes 4, so this gives 2 or 3.
                _numWorksBeforeMoving = Random.Range(2, 4);
            }

            workable.StartWork(this);
            _animator.SetTrigger(workable.workAnimation);
            // Clears any Done trigger left from the previous cycle.
            _animator.ResetTrigger("Done");
            // Speed 0, with 1 or -1 depending on which side of the worker the workable is.
            _mover.SetSpeed(0, transform.position.x < workable.transform.position.x ? 1 : -1);

            // A workTime of 1 against a pushed catapult's 2 gives 2 seconds.
            float timeToWork = Mathf.Max(workTime, workable.minWorkTime);
            float workablePreviousPosition = workable.transform.position.x;

            while (timeToWork > 0) {
                timeToWork -= Time.deltaTime;
                yield return null;

                // If the workable was destroyed mid-cycle, the worker stops without finishing or
                // cancelling.
                if (workable == null) {
                    _currentWork = null;
                    yield break;
                }

                // If the workable moved this frame, the worker snaps to its starting offset from
                // it.
                float diff = workable.transform.position.x - workablePreviousPosition;
                if (diff != 0) {
                    Vector3 pos = transform.position;
                    pos.x = workable.transform.position.x + offsetFromWorkable;
                    transform.position = pos;
                }
                // Same as storing the workable's current x.
                workablePreviousPosition += diff;
            }

            _animator.SetTrigger("Done");

            // Checked again after the wait: available work counts the cycle through FinishWork,
            // otherwise the work is cancelled and the loop ends.
            if (workable.WorkAvailable()) {
                bool continueWorking = workable.FinishWork(this);
                if (!continueWorking) {
                    break;
                }
            } else {
                workable.CancelWork(this);
                break;
            }
        }

        // Reached when the loop ends, not after the destroyed-workable exit, which clears it
        // itself.
        _currentWork = null;
    }

    public void CheckForNewWorkFromFSM() {
        // Asks the kingdom to redistribute work among workers.
        Controllers.kingdom.ReassignWork();
    }

    public IEnumerator Chill() {
        float position = Controllers.kingdom.campfirePosition;
        float distance = Mathf.Abs(position - transform.position.x);

        Farmhouse[] farmhouses = FindObjectsOfType<Farmhouse>();

        // The first level-2 farmhouse closer than the campfire wins, not the nearest one: with the
        // campfire 20 away and farmhouses 15 then 5 away in that order, it picks the one 15 away.
        foreach (Farmhouse farmhouse in farmhouses) {
            if (farmhouse.level == 2) {
                if (Mathf.Abs(transform.position.x - farmhouse.transform.position.x) < distance) {
                    position = farmhouse.transform.position.x;
                    break;
                }
            }
        }

        // Goes within ±3 of the chosen spot and stays 5 to 8 seconds.
        _taskManager.DoTask(new TaskMoveAndStay(position + Random.Range(-3f, 3f), Random.Range(5f, 8f)));

        // Yields until the task manager reports the task done.
        while (!_taskManager.done) {
            yield return null;
        }
    }

    public int GetTaskCost(Workable workable, int workersNeeded) {
        // Cost is whole-unit distance, minus 5 per needed worker, plus 40 for walls; a wall 12.7
        // away needing 2 workers scores 12 - 10 + 40 = 42.
        int distance = (int)Mathf.Abs(workable.transform.position.x - transform.position.x);
        int importance = workersNeeded * 5;
        int weight = (workable is Wall) ? 40 : 0;
        return distance - importance + weight;
    }

    void PlayBuildingSound() {
        buildingSound.Play(transform.position, 0);
    }

    void OnDestroy() {
        // Gives up its place on unfinished work before leaving the kingdom's worker list.
        if (_currentWork != null) {
            _currentWork.CancelWork(this);
        }
        numberOfInstances--;

        Controllers.kingdom.RemoveWorker(this);
    }
}
