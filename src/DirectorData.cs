/*
 * Serializable snapshot of the director's clock and timeline: day, time, clock speed, hour length
 * and a list of timeline events.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

[Serializable]
class DirectorData
{
	public int currentDay = 0;
	public float currentTime = 0;
	public int lastDayAdded = 0;
	public string state;
	public float clockSpeedModifier = 1f;
	public float secondsPerInGameHour = 5f;
	public List<object> timelineEvents;
}
