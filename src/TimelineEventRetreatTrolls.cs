/*
 * Timeline event that calls the enemy controller's Retreat with false.
 */
using UnityEngine;

public class TimelineEventRetreatTrolls : TimelineEvent
{
	public override void ExecuteEvent(float currentSecondsPerInGameHour)
	{
		Controllers.enemyController.Retreat(false);
	}

	public override string Info()
	{
		return "Enemy Retreat";
	}
}
