/*
 * Each frame shows the director's day, time of day and next event name, and offers buttons that
 * advance the clock by an hour or a day.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevPanelDirector : MonoBehaviour {
	public Text timeField;
	public Text infoField;
	public Toggle playToggle;

	void Update() {
		// Time modulo 24 gives the hour within the day, so a currentTime of 50.5 shows as 2.5
		// passed to TimeToString; slashes in the event name become line breaks.
		timeField.text = string.Format("Day {0} {1}", Controllers.director.currentDay, HelperFunctions.TimeToString(Controllers.director.currentTime % 24));
		infoField.text = Controllers.director.nextEventName.Replace("/", "\n");
		playToggle.isOn = Controllers.director.playing;
	}

	public void SkipHour() {
		Controllers.director.AdvanceTime(1);
	}

	public void SkipDay() {
		Controllers.director.AdvanceTime(24);
	}
}
