/*
 * Behaviour-tree action that starts the TaskManager's next task and keeps running until the
 * manager reports done. Stopping the action stops that task.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Name("Do Next Task")]
[Category("Kingdom")]
public class ActionDoNextTask : ActionTask<TaskManager>
{

	protected override string info {
		get { return "Do Next Task"; }
	}

    protected override void OnExecute()
    {
        agent.DoNextTask();
    }

    protected override void OnUpdate()
    {
        if (agent.done) {
            EndAction();
        }
    }

    protected override void OnStop() {
        agent.StopTask();
    }
}
