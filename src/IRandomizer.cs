/// <summary>
/// Single-method contract for anything that can randomize itself on request.
/// </summary>
public interface IRandomizer {
	void Randomize();
}
