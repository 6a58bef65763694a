using System.ComponentModel;
using NodeCanvas.Framework;

namespace NodeCanvas.StateMachines{
	/// <summary>
	/// Contract for an FSM state: its elapsed time and outgoing transitions.
	/// </summary>
	public interface IState	{

		string name {get;}
		///Editor only single free text tagging
		string tag {get;}
		///The time elapsed since this State started
		float elapsedTime {get;}
		///The FSM this state belongs to
		FSM FSM {get;}
		///Get all outgoing transitions (FSMConnections) from this state. Returns empty array if none
		FSMConnection[] GetTransitions();
		///Check if any valid transition can occure and issue returning a target state if so
		bool CheckTransitions();
	}
}
