/*
 * Execution outcomes: failure, success, still running, resting, or error.
 */
namespace NodeCanvas{
	public enum Status {
		Failure,
		Success,
		Running,
		Resting,
		Error
	}
}
