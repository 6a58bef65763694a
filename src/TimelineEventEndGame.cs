/*
 * Timeline event labeled End Game; executing it does nothing by itself.
 */
using UnityEngine;

public class TimelineEventEndGame : TimelineEvent
{
	public override void ExecuteEvent(float currentSecondsPerInGameHour)
	{
	}

	public override string Info()
	{
		return "End Game";
	}
}
