/*
 * Clones a template button for every Texts asset found among loaded resources and for each
 * ControlTexts in the inspector array, then hides the template. Each button is wired to switch
 * either the language controller's language or its control texts. Language buttons keep the order
 * in which they were found, and both kinds share the template's parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevPanelLanguage : MonoBehaviour {
	public Button languageButton;
	public ControlTexts[] controlSchemes;

	void Awake() {
		foreach (var languageObject in Resources.FindObjectsOfTypeAll<Texts>()) {
			var button = Instantiate(languageButton);
			button.transform.SetParent(languageButton.transform.parent, false);
            button.name = languageObject.name;
            button.GetComponentInChildren<Text>().text = languageObject.name;
			// Per-iteration copy so each click handler keeps its own Texts.
			var textsToSet = languageObject;
			button.onClick.AddListener(() => { SetLanguage(textsToSet) ;});
		}

		foreach (var controlsObject in controlSchemes) {
			var button = Instantiate(languageButton);
			button.transform.SetParent(languageButton.transform.parent, false);
            button.name = controlsObject.name;
            button.GetComponentInChildren<Text>().text = controlsObject.name;
			var controlsToSet = controlsObject;
			button.onClick.AddListener(() => { SetControls(controlsToSet) ;});
		}
		languageButton.gameObject.SetActive(false);
	}

	private void SetLanguage(Texts newLanguage) {
		Controllers.language.SetLanguage(newLanguage);
	}

	private void SetControls(ControlTexts newControls) {
		Controllers.language.SetControls(newControls);
	}
}
