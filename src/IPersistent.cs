/// <summary>
/// Contract for saved state: RetrieveData builds a data object, ApplyData takes one back, and
/// Consolidate receives a unique ID.
/// </summary>
public interface IPersistent {
	void ApplyData(object data);

	object RetrieveData(object instance = null);


    void Consolidate(string uniqueID);
}
