/*
 * Condition that passes while the agent's TaskManager reports a queued task.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Conditions {
    [Category("Kingdom")]
    public class ConditionHasQueuedTask : ConditionTask<TaskManager>
    {

		protected override string info {
			get { return "Has Queued Task"; }
		}

        protected override bool OnCheck()
        {
            return agent.hasQueuedTask;
        }
    }
}
