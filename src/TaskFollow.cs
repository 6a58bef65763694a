/*
 * Moves the agent toward a target object. Reaching it does nothing, so the task keeps following
 * until the target goes missing or the task is replaced.
 */
using System.Collections;
using UnityEngine;

public class TaskFollow : TaskMoveToObject
{
	public TaskFollow(GameObject target, bool run = false, bool useRubberband = false, float offset = 0, OffsetMode mode = OffsetMode.Formation)
		:base(target, run, useRubberband, offset, mode) { }

	public override IEnumerator OnPositionReached(TaskManager agent)
	{
		yield break;
	}
	
	public override string info => $"Task: Follow Object: {target}";
}
