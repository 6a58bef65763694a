/*
 * Turns its GameObject on or off whenever the camera's active bounds change, depending on whether
 * its position lies inside them.
 */
using UnityEngine;

public class DisableOutsideViewport : MonoBehaviour {
	// Use this for initialization
	void Awake () {
		CameraDolly.OnActiveBoundsChanged += HandleActiveBoundsChanged;
	}

	private void HandleActiveBoundsChanged(Bounds activeBounds) {
		gameObject.SetActive(activeBounds.Contains(transform.position));
	}

	void OnDestroy() {
		CameraDolly.OnActiveBoundsChanged -= HandleActiveBoundsChanged;
	}
}
