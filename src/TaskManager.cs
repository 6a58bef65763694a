/*
 * Drives one agent along the x axis through its current task. Each frame it asks the task for a
 * target x and steers the Mover toward it. Once within PositionEpsilon, it stops and runs the
 * task's arrival coroutine, and movement pauses while that coroutine runs. TaskDone, or an abort
 * reported by the task, clears the task. PushTask stores one queued task, and DoNextTask promotes
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;


[RequireComponent(typeof(Mover))]
public class TaskManager : MonoBehaviour
{
	public float walkSpeed = 0.5f;
	public float runSpeed = 0.65f;

	public bool done => _task == null;
	public bool hasQueuedTask => _nextTask != null;

	public TaskBase task => _task;
	
	public void DoTask(TaskBase task)
	{
		if (_task != null)
		{
			StopTask();
		}

		_task = task;
		_interacting = false;

		if (logToConsole && task != null)
		{
			Debug.LogFormat(this, "{0} doing {1}", this, task.info);
		}
	}

	public void DoNextTask()
	{
		// With nothing queued, this clears the current task.
		DoTask(_nextTask);
		_nextTask = null;
	}

	public void PushTask(TaskBase task)
	{
		_nextTask = task;
	}

	private void Awake()
	{
		_mover = Require.Component<Mover>(this);
	}

	private void Update()
	{
		if (_task == null)
		{
			return;
		}

		if (_interacting)
		{
			return;
		}

		bool abortTask;
		float targetPosition = _task.MovePosition(out abortTask, this);
		
		if (abortTask)
		{
			TaskDone();
			return;
		}
		
		float dist = Mathf.Abs(transform.position.x - targetPosition);

		if (dist > PositionEpsilon)
		{
			int direction = targetPosition - transform.position.x > 0.0f ? 1 : -1;

			float speed = _task.run ? runSpeed : walkSpeed;

			float useSpeed;

			if (_task.useRubberband)
			{
				// Below RubberBandDist the speed shrinks with distance: at dist 0.25 and walk
				// speed 0.5, Lerp(0.25, 0.5, 0.5) gives 0.375. At or beyond 0.5 the clamped lerp
				// gives full speed.
				useSpeed = Mathf.Lerp(RubberBandDist*speed, speed, dist / RubberBandDist);
			}
			else
			{
				useSpeed = speed;
			}
			
			_mover.SetSpeed(useSpeed , direction);
		}
		else
		{
			// Reached destination.
			_mover.Stop();
			// _interacting blocks movement until this coroutine ends. If the task is still current
			// afterwards and the agent is still in place, a new arrival coroutine starts on the
			// next frame.
			StartCoroutine(TaskInteractionInternal(_task.OnPositionReached(this)));
		}
	}

	public void StopTask()
	{
		// Stops every coroutine on this component, including a running arrival coroutine, before
		// the task is cleared.
		StopAllCoroutines();
		TaskDone();
	}

	public void TaskDone()
	{
		_task = null;
		_interacting = false;
	}

	private IEnumerator TaskInteractionInternal(IEnumerator interactionCoroutine)
	{
		_interacting = true;

		while (interactionCoroutine.MoveNext())
		{
			yield return interactionCoroutine.Current;
		}

		_interacting = false;
	}
	
	public bool logToConsole;

	private const float PositionEpsilon = 0.0625f;
	private const float RubberBandDist = 0.5f;
	
	private Mover _mover;
	private TaskBase _task;
	private TaskBase _nextTask;
	private bool _interacting;
}
