namespace NodeCanvas.Framework{
	///Interface for Actions/Conditions that contain sub tasks to access them on editor.
	public interface ISubTasksContainer
	{
		/// <summary>
		/// Returns the contained sub tasks so the editor can show them.
		/// </summary>
		Task[] GetTasks();
	}
}
