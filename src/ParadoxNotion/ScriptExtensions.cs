/*
 * Option enums for mouse buttons, collision and trigger phases, pass/fail results, comparisons,
 * arithmetic operations, play directions and key press types.
 */
namespace ParadoxNotion
{
	public enum ButtonKeys
	{
		Left,
		Right,
		Middle
	}

	public enum CollisionTypes
	{
		CollisionEnter,
		CollisionExit,
		CollisionStay
	}

	/// <summary>
	/// Failure is 0 and Success is 1, by declaration order.
	/// </summary>
	public enum CompactStatus
	{
		Failure,
		Success
	}

	public enum CompareMethod
	{
		EqualTo,
		GreaterThan,
		LessThan
	}

	public enum MouseClickEvent
	{
		MouseDown,
		MouseUp
	}

	public enum MouseInteractionTypes
	{
		MouseEnter,
		MouseExit,
		MouseOver
	}

	public enum OperationMethod
	{
		Set,
		Add,
		Subtract,
		Multiply,
		Divide
	}

	public enum PlayDirections
	{
		Forward,
		Backward,
		Toggle
	}

	public enum PressTypes
	{
		Down,
		Up,
		Pressed
	}

	public enum TriggerTypes
	{
		TriggerEnter,
		TriggerExit,
		TriggerStay
	}
}
