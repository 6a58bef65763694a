/*
 * Animates a water material. Each frame it copies screenTexture into waterBuffer and scrolls two
 * displacement textures, one pushed against the wind and one at a steady rate, both shifted by
 * camera movement. Rain from the blender state sets the displacement and reflection values, and
 * the water color comes from the same state.
 */
using UnityEngine;

public class Water : MonoBehaviour {

	public RenderTexture screenTexture;
	public RenderTexture waterBuffer;
	public Vector2 maxDisplacement;
	[Range(-2, 2)]
	public float motion;

	private float _cameraLastPos;
	private float _scrollFast;
	private float _scrollSlow;
	private Material _material;

	private Vector4 _maxDisplacement;
	private Vector4 _reflectionRange;

	void Start () {
		_cameraLastPos = Camera.main.transform.position.x;
		_material = GetComponent<Renderer>().material;

		_maxDisplacement = _material.GetVector("_MaxDisplacement");
		// Converts pixel displacement to texture units: 4 pixels on a 256-wide texture gives
		// 0.015625.
		_maxDisplacement.x = maxDisplacement.x / _material.mainTexture.width;
		_maxDisplacement.y = maxDisplacement.y / _material.mainTexture.height;
		_material.SetVector("_MaxDisplacement", _maxDisplacement);

		_reflectionRange = _material.GetVector("_ReflectionRange");
	}

	void Update () {
		Graphics.Blit(screenTexture, waterBuffer);

		float currentCameraPos = Camera.main.transform.position.x;
		// Only a quarter of the camera's movement is added, so the water scrolls at a different
		// rate than the camera.
		float deltaCameraPos = 0.25f * (currentCameraPos - _cameraLastPos);
		_cameraLastPos = currentCameraPos;

		_scrollFast += Time.deltaTime * -Controllers.windController.Wind() * 0.1f + deltaCameraPos;
		_scrollSlow += Time.deltaTime * 0.08f + deltaCameraPos;

		float rain = Controllers.blender.state.rain.value;
		// Rain 0 gives z 0.3 and w 0.2; rain 1 gives z 0 and w 0.4.
		_maxDisplacement.z = (1 - rain) * 0.3f;
		_maxDisplacement.w = (1 + rain) * 0.2f;
		_reflectionRange.z = 0.4f * (1 - rain);
		// Rain 1 gives a reflection z of 0 and w of 0.2.
		_reflectionRange.w = 1 - 0.8f * rain;

		_material.SetColor("_Color", Controllers.blender.state.waterColor.value);
		_material.SetTextureOffset("_Displacement1Tex", new Vector2(_scrollSlow, 0));
		_material.SetTextureOffset("_Displacement2Tex", new Vector2(_scrollFast, 0));
		_material.SetVector("_ReflectionRange", _reflectionRange);
		_material.SetVector("_MaxDisplacement", _maxDisplacement);
	}
}
