/*
 * Builds one button per weather BlenderState3 asset, sorted by name, by cloning a template button,
 * then hides the template. Clicking a button passes its state and the current blendTime to the
 * blender controller.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class DevPanelBlender : MonoBehaviour {
	public Button blenderButton;
	public InputField blendTimeField;

	public int blendTime { get; set; }

	void Awake() {
		blendTime = 1;

		var states = Resources.FindObjectsOfTypeAll<BlenderState3>().OrderBy(state => state.name);
		foreach (var state in states) {
			if (state != null && state.category == BlenderStateCategory.Weather) {
				var button = Instantiate(blenderButton);
				button.transform.SetParent(blenderButton.transform.parent, false);
	            button.name = state.name;
	            button.GetComponentInChildren<Text>().text = state.name;
				// Copied into a per-iteration local so each listener captures its own state.
				var stateToAdd = state;
				button.onClick.AddListener(() => { AddState(stateToAdd) ;});
			}
		}
		blenderButton.gameObject.SetActive(false);
	}

	public void SetBlendTime(string inputString) {
		int val;
		// Non-integer input is ignored, leaving blendTime and the field unchanged.
		if (int.TryParse(inputString, out val)) {
			blendTime = val;
			blendTimeField.text = blendTime.ToString();
		}
	}

	private void AddState(BlenderState3 state) {
		Controllers.blender.AddState(state, blendTime);
	}
}
