/*
 * Moves the agent to a fixed x position, waits there stayDuration seconds, then finishes the task.
 */
using System.Collections;
using Rewired;
using UnityEngine;

public class TaskMoveAndStay : TaskBase
{

	public TaskMoveAndStay(float targetPosition, float stayDuration = 0, bool run = false, bool useRubberband = false) : base(run, useRubberband)
	{
		this.targetPosition = targetPosition;
		this.stayDuration = stayDuration;
	}


	public override float MovePosition(out bool abortTask, TaskManager agent)
	{
		abortTask = false;
		return targetPosition;
	}

	public override IEnumerator OnPositionReached(TaskManager agent)
	{
		// With -1 the arrival coroutine ends without finishing the task, so the agent keeps
		// standing at the position until the task is replaced.
		if (stayDuration == -1)
		{
			yield break;
		}
		
		yield return new WaitForSeconds(stayDuration);

		agent.TaskDone();
	}

	public override string info
	{
		get
		{
			return $"Task: Move And Stay at {targetPosition:F1} for {stayDuration:F1}s";
		}
	}
	
	
	public float targetPosition;
	public float stayDuration;
}
