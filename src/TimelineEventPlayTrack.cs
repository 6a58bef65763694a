using System;
using UnityEngine;

[Serializable]
internal class TimelineEventPlayTrackData : TimelineEventData
{
	public string trackName;
}


public class TimelineEventPlayTrack : TimelineEvent
{
	public AudioClip track;

	/// <summary>
	/// Converts the clip length in seconds to in-game hours, e.g. 120 s at 60 s per hour is 2
	/// hours. An empty track has no duration.
	/// </summary>
	public override float duration => track != null ? track.length/Controllers.director.secondsPerInGameHour : 0f;

	public override void ExecuteEvent(float currentSecondsPerInGameHour)
	{
		Controllers.audioController.QueueTrack(track);
	}

	public override string Info()
	{
		if (track != null)
		{
			return string.Format("Play '{0}'", track.name);
		}
		else
		{
			Debug.LogWarning("Track is empty.", this);
			return "WARNING TRACK IS EMPTY";
		}
	}

	public override void ApplyData(object data)
	{
		base.ApplyData(data);
		
		TimelineEventPlayTrackData typedData = (TimelineEventPlayTrackData) data;
		// The clip is found by name in the holder, so renaming a clip breaks saves that refer to
		// it.
		track = Controllers.holder.GetClip(typedData.trackName);
	}

	public override object RetrieveData(object instance = null)
	{
		TimelineEventPlayTrackData typedData = new TimelineEventPlayTrackData();
		base.RetrieveData(typedData);
		
		typedData.trackName = Controllers.holder.GetClipName(track);
		
		return typedData;
	}
}
