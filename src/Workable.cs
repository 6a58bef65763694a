/*
 * Base for anything workers can work on. It tracks the workers currently on the job and leaves it
 * to subclasses to say whether work is available and what finishing a job does.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Workable : MonoBehaviour {
	
	/// <summary>
	/// A set, so starting the same worker twice counts once.
	/// </summary>
	protected HashSet<Worker> _currentWorkers = new HashSet<Worker>();

	public int NumWorkersNeeded() {
		if (!WorkAvailable()) {
			return 0;
		} else {
			// With the default two collaborators and one worker present this returns 1.
			return maxCollaborators - _currentWorkers.Count;
		}
	}

	virtual public int maxCollaborators {
		get { return 2; }
	}

	virtual public string workAnimation {
		get { return "Work"; }
	}

	virtual public float minWorkTime {
		get { return 0f; }
	}

	public void StartWork (Worker worker) {
		_currentWorkers.Add(worker);
		OnWorkStart();
	}

	public bool FinishWork(Worker worker) {
		// The worker is removed before OnWorkFinish runs, and the subclass's result is passed
		// back.
		_currentWorkers.Remove(worker);
		return OnWorkFinish();
	}

	public void CancelWork (Worker worker) {
		_currentWorkers.Remove(worker);
	}

	public abstract bool WorkAvailable();

	virtual public void OnWorkStart () {

	}

	public abstract bool OnWorkFinish();

	virtual public float GetWorkPosition (Worker worker) {
		return transform.position.x;
	}

}
