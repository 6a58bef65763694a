/*
 * Timeline event that asks the enemy controller to open the portal on one side. It saves that side
 * together with the shared event fields.
 */
using System;
using UnityEngine;

[Serializable]
internal class TimelineEventOpenPortalData : TimelineEventData
{
	public Kingdom.Side side;
}

public class TimelineEventOpenPortal : TimelineEvent
{
	public Kingdom.Side side;
	
	public override void ExecuteEvent(float currentSecondsPerInGameHour)
	{
		Controllers.enemyController.OpenPortal(side);
	}

	public override string Info()
	{
		return string.Format("Open {0} portal", side);
	}

	public override void ApplyData(object data)
	{
		base.ApplyData(data);
		
		TimelineEventOpenPortalData typedData = (TimelineEventOpenPortalData) data;
		side = typedData.side;
	}

	public override object RetrieveData(object instance = null)
	{
		// The base fills the shared fields into this subclass instance, and the side is added
		// afterwards.
		TimelineEventOpenPortalData typedData = new TimelineEventOpenPortalData();
		base.RetrieveData(typedData);
		
		typedData.side = side;
		return typedData;
	}
}
