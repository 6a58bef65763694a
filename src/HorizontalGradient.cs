/*
 * Each frame, writes bottom and top colours into the mesh's vertex colours, so the vertices at
 * indices 1 and 3 can fade to transparent.
 */
using UnityEngine;

public class HorizontalGradient : MonoBehaviour
{
	public bool topIsTransparent = true;
	public BlenderColorReference topColor;
	public BlenderColorReference bottomColor;

	private Color[] _colors;
	private MeshFilter _meshFilter;

	void Awake()
	{
		_meshFilter = Require.Component<MeshFilter>(this);
		// The array matches the mesh's vertex count, but only indices 0 to 3 are written, so the
		// mesh needs at least 4 vertices.
		_colors = new Color[_meshFilter.mesh.vertexCount];
	}

	void Update()
	{
		Color bottom = bottomColor.GetValue();
		Color top;
		if (topIsTransparent)
		{
			// Reuses the bottom colour with alpha 0, so the fade keeps the same hue.
			top = bottomColor.GetValue();
			top.a = 0;
		} else
        {
			top = topColor.GetValue();
		}

		_colors[0] = bottom;
		_colors[1] = top;
		_colors[2] = bottom;
		_colors[3] = top;

		_meshFilter.mesh.colors = _colors;
	}
}
