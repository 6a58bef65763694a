/*
 * Condition on no particular agent that passes while the kingdom reports daytime.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Conditions {
    [Category("Kingdom")]
    [Name("Check Whether It's Daytime")]
    public class ConditionIsDayTime : ConditionTask
    {

		protected override string info {
			get { return "It's Daytime"; }
		}

        protected override bool OnCheck()
        {
            return Controllers.kingdom.isDaytime;
        }
    }
}
