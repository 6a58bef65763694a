using System;

namespace NodeCanvas.Framework{

	///Interface for a serializable Action or Condition that references a task type.
	public interface ITaskAssignable
	{
		///The task of the Action
		Task task {get;set;}
	}
}
