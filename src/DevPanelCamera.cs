/*
 * Keeps three camera debug settings consistent and mirrors them into the UI toggles and the main
 * camera's CameraDolly. Turning auto-pan on unlocks the player, locking on the player turns
 * auto-pan off, and a nonzero pan speed turns auto-pan on.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevPanelCamera : MonoBehaviour {
	public Toggle lockToggle;
	public Toggle autoPanToggle;

	private bool _autoPan = false;
	private float _autoPanSpeed = 0f;
	private bool _locked = false;

	public bool autoPan { 
		get { return _autoPan; }
		set {
			autoPanToggle.isOn = value;
			_autoPan = value;
			// The setters call each other, but the chain always ends: autoPan false sets speed 0,
			// which does not call back, and lockOnPlayer false does not touch autoPan.
			if (value) {
				lockOnPlayer = false;
			}
			else {
				autoPanSpeed = 0f;
			}
		}
	}

	public float autoPanSpeed {
		get { return _autoPanSpeed; }
		set {
			if (value != 0f) {
				autoPan = true;
			}
			_autoPanSpeed = value;
			Camera.main.GetComponent<CameraDolly>().autoPan = value;
		}
	}

	public bool lockOnPlayer {
		get { return _locked; }
		set {
			if (value) {
				autoPan = false;
				Camera.main.GetComponent<CameraDolly>().SetTarget(Controllers.kingdom.player.gameObject, false, true);
			}
			else {
				Camera.main.GetComponent<CameraDolly>().SetTarget(null, false, true);
			}
			lockToggle.isOn = value;
			_locked = value;
		}
	}

	public void LockCameraToLastSpawn() {
		var spawningPanel = transform.parent.GetComponentInChildren<DevPanelSpawning>();
		// Does nothing when there is no sibling spawning panel or nothing has been spawned yet.
		if (spawningPanel != null && spawningPanel.lastSpawned != null) {
			lockOnPlayer = false;
			Camera.main.GetComponent<CameraDolly>().SetTarget(spawningPanel.lastSpawned, false, true);
		}
	}

	public void MoveCamera(float dist = 1) {
		lockOnPlayer = false;
		Camera.main.GetComponent<CameraDolly>().MoveBy(new Vector3(dist, 0f, 0f));
	}
}
