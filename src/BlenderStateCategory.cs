/// <summary>
/// Lists the two categories a blender state can be filed under.
/// </summary>
public enum BlenderStateCategory {
	None,
	Weather
}
