using System;
using UnityEngine;
using ParadoxNotion;

namespace NodeCanvas.Framework{
	
	///A Task system is either a Graph or an IAction. What needs to be implemented is basically an owner agent (monobehaviour component), blackboard parameter provider
	///and time.
	public interface ITaskSystem
	{
		///The GameObject or Component where the system is attached to
		Component agent {get;}
		///The working blackboard
		IBlackboard blackboard {get;}
		///The running elapsedTime for that system
		float elapsedTime {get;}
		///The GameObject to report errors for
		UnityEngine.Object baseObject {get;}

		///Invoke "Assign Owner Defaults" to the task system
		void SendTaskOwnerDefaults();
        ///Send an event to the task system alone
        void SendEvent(EventData eventData);
	}
}
