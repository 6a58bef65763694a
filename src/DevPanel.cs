/*
 * Hides the developer panel's CanvasGroup on start and toggles it with Tab. Until the panel is
 * unlocked, Tab must be pressed three times within half a second of the first press; after that,
 * single presses toggle it.
 */
using UnityEngine;

public class DevPanel : MonoBehaviour {
	private bool _showPanels = false;
	private float _timer = 0f;
	private int _timesPressed = 0;
	private bool _panelEnabled = false;

	private CanvasGroup _canvasGroup;

	public bool showPanels {
		get { return _showPanels; }
		set
		{ 
			if (value) {
				ShowPanels();
			}
			else {
				HidePanels();
			}
			_showPanels = value;
		}
	}

	void Awake() {
		_canvasGroup = Require.Component<CanvasGroup>(this);

		HidePanels();
	}

	void Update() {
		if (_timesPressed > 0) {
			// Unscaled time keeps the press window working even when timeScale is zero.
			_timer += Time.unscaledDeltaTime;
			if (_timer > 0.5f) {
				_timer = 0f;
				_timesPressed = 0;
			}
		}

		if (Input.GetKeyDown(KeyCode.Tab)) {
			if (_panelEnabled) {
				showPanels = !showPanels;
			}
			else {
				_timesPressed += 1;
				if (_timesPressed >= 3) {
					_panelEnabled = true;
					showPanels = !showPanels;
				}
			}
		}
	}
			
	private void ShowPanels() {
		_canvasGroup.alpha = 1f;
		_canvasGroup.interactable = true;
		_canvasGroup.blocksRaycasts = true;
		Cursor.visible = true;
	}

	private void HidePanels() {
		_canvasGroup.alpha = 0f;
		_canvasGroup.interactable = false;
		_canvasGroup.blocksRaycasts = false;
	}
}
