/*
 * Walks the agent to a target object, then runs a caller-supplied interaction coroutine, passing
 * each value it yields on to the manager's coroutine. The task can end itself when the interaction
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class TaskInteract : TaskMoveToObject
{
	public TaskInteract(GameObject target, Interaction interaction, bool run = false, bool doneAfterInteraction = true)
		: base(target, run, false)
	{
		_interaction = interaction;
		_doneAfterInteraction = doneAfterInteraction;
	}

	public override IEnumerator OnPositionReached(TaskManager agent)
	{
		var coroutine = _interaction(agent, this);

		while (coroutine.MoveNext())
		{
			yield return coroutine.Current;
		}

		// When false, the task stays current, so the manager starts a fresh interaction on a later
		// frame while the agent is still at the target.
		if (_doneAfterInteraction)
		{
			agent.TaskDone();
		}
	}

	public override string info => $"Task: Interact With Object: {target}";
	
	public delegate IEnumerator Interaction(TaskManager agent, TaskInteract task);
    
	private Interaction _interaction;
	private bool _doneAfterInteraction;
}
