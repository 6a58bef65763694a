/*
 * A building that must collect buildPoints before it becomes active, either from workers or from a
 * timed auto-build. On a fresh build, Start deactivates the building and shows its scaffolding,
 * which displays progress. Each increment is clamped, plays a throttled sound and updates the
 * scaffolding. At full points the scaffolding is removed, the building is activated and its work
 * is dropped. Saving stores progress and a finished flag, and loading an unfinished building
 * restores the scaffolding.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
internal class WorkableBuildingData {
	public bool finished;
	public float currentBuildPoints;
}
public class WorkableBuilding : Workable, IPersistent {

	public int buildPoints;
	public float autoBuildRate;
	public AudioEmitter buildingAcknowledgedSound;
	public AudioEmitter buildingSound;
	public AudioEmitter buildingCompleteSound;

	private float _currentBuildPoints;
	private Scaffolding _scaffolding;
	private float _buildSoundLastPlayed;
	private AudioEmitter _buildSoundPlaying;

	private WorkableBuildingData _buildingData;
	private bool _onLoad;

	private void Start () {
		Scaffolding[] scaffoldings = GetComponentsInChildren<Scaffolding>(true);
		if (_onLoad) {
			// ApplyData keeps _buildingData only when the save was unfinished, so null here means
			// a finished building whose scaffolding is just hidden.
			if (_buildingData == null) {
				if (scaffoldings.Length > 0) {
					scaffoldings[0].gameObject.SetActive(false);
				}
			} else {
				_currentBuildPoints = _buildingData.currentBuildPoints;
				SetupScaffoldings(scaffoldings);
				_scaffolding.SetProgress(_currentBuildPoints, buildPoints);
				Controllers.kingdom.AddWork(this);
			}
		} else {
			SetupScaffoldings(scaffoldings);
			if (autoBuildRate > 0 && _scaffolding != null) {
				// Runs on the scaffolding because SetupScaffoldings deactivates this object, and
				// an inactive object cannot run coroutines.
				_scaffolding.StartCoroutine(AutoBuild());
			} else {
				Controllers.kingdom.AddWork(this);
				if (buildingAcknowledgedSound != null) {
					buildingAcknowledgedSound.Play(transform.position);
				}
			}
		}
	}

	private void SetupScaffoldings (Scaffolding[] scaffoldings) {
		if (scaffoldings.Length > 0) {
			_scaffolding = scaffoldings[0];
			_scaffolding.building = gameObject;
			_scaffolding.gameObject.SetActive(true);
			// Moved out from under the building so it stays active after the building is
			// deactivated.
			_scaffolding.transform.parent = transform.parent;
		}
		gameObject.SetActive(false);
	}

	public bool isBuilding {
		get { return _currentBuildPoints < buildPoints; }
	}

	public override bool WorkAvailable () {
		return _currentBuildPoints < buildPoints;
	}

	public override float GetWorkPosition (Worker worker) {
		// A workPositionOffset of 0 gives x - 0.25 and 1 gives x + 0.25.
		return transform.position.x - 0.25f + 0.5f * worker.workPositionOffset;
	}

	public override bool OnWorkFinish () {
		if (WorkAvailable()) {
			IncrementBuild();
		}
		return true;
	}

	private IEnumerator AutoBuild () {
		while (WorkAvailable()) {
			IncrementBuild();
			// An autoBuildRate of 2 adds one point every 0.5 seconds.
			yield return new WaitForSeconds(1f / autoBuildRate);
		}
	}

	private void IncrementBuild (int addPoints = 1) {
		_currentBuildPoints = Mathf.Clamp(_currentBuildPoints + addPoints, 0, buildPoints);
		// Replays only after the clip plus half a second: a 2-second clip repeats at most every
		// 2.5 seconds.
		if (buildingSound != null && Time.time - _buildSoundLastPlayed > buildingSound.clip.length + 0.5f) {
			_buildSoundLastPlayed = Time.time;
			_buildSoundPlaying = buildingSound.Play(transform.position);
		}
		if (_scaffolding != null) {
			_scaffolding.SetProgress(_currentBuildPoints, buildPoints);
		}
		if (_currentBuildPoints >= buildPoints) {
			if (_scaffolding != null) {
				_scaffolding.Remove();
			}
			gameObject.SetActive(true);
			Controllers.kingdom.RemoveWork(this);
			buildingCompleteSound.Play(transform.position);
			if (_buildSoundPlaying != null) {
				_buildSoundPlaying.Stop();
				_buildSoundPlaying = null;
			}
		}
	}
	
	public void ApplyData (object data) {
		WorkableBuildingData workableBuildingData = (WorkableBuildingData) data;
		if (!workableBuildingData.finished) {
			_buildingData = workableBuildingData;
		}
		_currentBuildPoints = workableBuildingData.currentBuildPoints;
	}

	public object RetrieveData (object instance = null) {
		WorkableBuildingData workableBuildingData = new WorkableBuildingData();
		// Finished is derived from the points, not stored separately.
		workableBuildingData.finished = _currentBuildPoints >= buildPoints;
		workableBuildingData.currentBuildPoints = _currentBuildPoints;
		return workableBuildingData;
	}

	public void Consolidate (string uniqueID) {
		_onLoad = true;
	}

	private void OnDestroy () {
		Controllers.kingdom.RemoveWork(this);
		if (_scaffolding != null) {
			Destroy(_scaffolding.gameObject);
		}
	}
}
