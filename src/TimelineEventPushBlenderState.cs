/*
 * Timeline event that pushes a blender state with a transition lasting transitionDuration in-game
 * hours. The state is saved by name and looked up through the holder when loaded.
 */
using System;
using UnityEngine;

[Serializable]
internal class TimelineEventPushBlenderStateData : TimelineEventData
{
	public string stateName;
	public float transitionDuration;
}


public class TimelineEventPushBlenderState : TimelineEvent
{
	public BlenderState3 state;
	public float transitionDuration;

	/// <summary>
	/// The transition length doubles as the event's duration, so TimeSpan shows when the blend
	/// ends.
	/// </summary>
	public override float duration => transitionDuration;

	public override void ExecuteEvent(float currentSecondsPerInGameHour)
	{
		// Converts hours to real seconds using the rate the caller passes: 0.5 hours at 60 seconds
		// per hour gives a 30-second transition.
		Controllers.blender.AddState(state, transitionDuration*currentSecondsPerInGameHour, 0.0f, 1.0f);
	}

	public override string Info()
	{
		return string.Format("Blend '{0}'", state != null ? state.name : "None");
	}

	public override void ApplyData(object data)
	{
		base.ApplyData(data);
		
		TimelineEventPushBlenderStateData typedData = (TimelineEventPushBlenderStateData) data;
		state = Controllers.holder.GetBlenderState(typedData.stateName);
		transitionDuration = typedData.transitionDuration;
	}

	public override object RetrieveData(object instance = null)
	{
		TimelineEventPushBlenderStateData typedData = new TimelineEventPushBlenderStateData();
		base.RetrieveData(typedData);
		
		typedData.stateName = Controllers.holder.GetBlenderStateName(state);
		typedData.transitionDuration = transitionDuration;
		
		return typedData;
	}
}
