/*
 * Task that walks an agent in formation to a Workable's work spot, then runs the agent's
 * Worker.Work coroutine and reports the task done.
 */
using System.Collections;
using UnityEngine;

public class TaskWork : TaskMoveToObject {
	public Workable workable;

	public TaskWork(Workable target, bool run = false) : base(target.gameObject, run, false, 0, OffsetMode.Formation) {
		workable = target;
	}

	public override float MovePosition(out bool abortTask, TaskManager agent) {
		// The target can be destroyed while the agent walks there; the move is then aborted.
		if (workable == null) {
			abortTask = true;
			return 0;
		}

		abortTask = false;
		return workable.GetWorkPosition(agent.GetComponent<Worker>());
	}

	/// <summary>
	/// Work is stepped by hand so its yields pass through this task, and TaskDone runs whenever
	/// Work ends.
	/// </summary>
	public override IEnumerator OnPositionReached(TaskManager agent) {
		IEnumerator work = agent.GetComponent<Worker>().Work(workable);
		while (work.MoveNext()) {
			yield return work.Current;
		}
		agent.TaskDone();
	}
}
