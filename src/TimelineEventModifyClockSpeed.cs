/*
 * Timeline event that sets the director's clock speed modifier when executed. It saves that value
 * together with the shared event fields.
 */
using System;
using UnityEngine;

[Serializable]
internal class TimelineEventModifyClockSpeedData : TimelineEventData
{
	public float clockSpeed;
}

public class TimelineEventModifyClockSpeed : TimelineEvent
{
	public float clockSpeed = 1.0f;
	
	public override void ExecuteEvent(float currentSecondsPerInGameHour)
	{
		Controllers.director.clockSpeedModifier = clockSpeed;
	}

	public override string Info()
	{
		return string.Format("Clock Speed {0:F}", clockSpeed);
	}

	public override void ApplyData(object data)
	{
		base.ApplyData(data);
		
		TimelineEventModifyClockSpeedData typedData = (TimelineEventModifyClockSpeedData) data;
		clockSpeed = typedData.clockSpeed;
	}

	public override object RetrieveData(object instance = null)
	{
		TimelineEventModifyClockSpeedData typedData = new TimelineEventModifyClockSpeedData();
		// Handing the subclass instance to the base lets it fill in type, start time and start day
		// before clockSpeed is added.
		base.RetrieveData(typedData);
		
		typedData.clockSpeed = clockSpeed;
		return typedData;
	}
}
