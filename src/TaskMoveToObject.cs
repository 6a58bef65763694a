/*
 * Gives the manager a target x taken from a GameObject, shifted according to the offset mode. It
 * aborts the task when the object is null or inactive in the hierarchy.
 */
using Rewired;
using UnityEngine;

public class TaskMoveToObject : TaskBase
{
	public TaskMoveToObject(GameObject target, bool run = false, bool useRubberband = false, float offset = 0, OffsetMode offsetMode = OffsetMode.Formation)
		: base(run, useRubberband)
	{
		this.target = target;
		this.offset = offset;
		this.offsetMode = offsetMode;
	}

	public override float MovePosition(out bool abortTask, TaskManager agent)
	{
		if (target == null || !target.activeInHierarchy)
		{
			abortTask = true;
			return 0;
		}

		abortTask = false;

		float targetPosition = target.transform.position.x;

		if (offsetMode == OffsetMode.Formation)
		{
			// The offset is scaled by the target's x scale, so a target flipped to scale -1 gets
			// the offset mirrored to its other side.
			targetPosition += offset*target.transform.localScale.x;
		}
		else if (offsetMode == OffsetMode.RangedFormation)
		{
			// Keeps the agent's own x while it is within offset of the target: with target 10 and
			// offset 2, an agent at 11 gets 11 and one at 15 gets 12.
			targetPosition = Mathf.Clamp(agent.transform.position.x, targetPosition - offset, targetPosition + offset);	
		}
		
		return targetPosition;
	}

	public override string info => $"Task: Move To Object: {target}";

	public GameObject target;
	public float offset;
	public OffsetMode offsetMode;
}
