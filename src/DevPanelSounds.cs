/*
 * Builds a play button for each AudioEmitter asset marked original, sorted by name, from a cloned
 * template. A click spawns a speaker sprite one unit below and 8 units along z from the camera and
 * plays the emitter there. The played emitter is destroyed after 20 seconds, and the speaker fades
 * out over 5.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class DevPanelSounds : MonoBehaviour {
	public Button audioButton;
	public SpriteFX speakerPrefab;

	void Start() {
		var emitters = Resources.FindObjectsOfTypeAll<AudioEmitter>().OrderBy(e => e.name);
		foreach (var emitter in emitters) {
			if (emitter.original) {
				var button = Instantiate(audioButton);
				button.transform.SetParent(audioButton.transform.parent, false);
	            button.name = emitter.name;
	            button.GetComponentInChildren<Text>().text = emitter.name;
				var emitterToPlay = emitter;
				button.onClick.AddListener(() => { PlayEmitter(emitterToPlay) ;});
			}
		}
		audioButton.gameObject.SetActive(false);
	}

	private void PlayEmitter(AudioEmitter emitter) {
		var speaker = Instantiate(speakerPrefab);
		speaker.transform.position = Camera.main.transform.position + new Vector3(0f, -1f, 8f);

		var newEmitter = emitter.Play(speaker.transform.position);
		Destroy(newEmitter, 20f);
		speaker.FadeOut(5f, SpriteFX.EndAction.Destroy);
	}
}
