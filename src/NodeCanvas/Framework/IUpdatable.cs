namespace NodeCanvas.Framework{
	///Interface for a Task that updates either constantly or for an amount of elapsed time and that can be Paused-Resumed
	///Used on IActions and Nodes
	public interface IUpdatable {
		///The update function for IUpdatable
		void Update();
	}
}
