/*
 * Holds the current wind strength taken from the blender state, forced to zero when suppressed. It
 * scrolls a Perlin noise offset by that strength so gusts drift over time. The WindSpeed methods
 * sample the noise, at a given x or at a fixed point, and scale it by the wind.
 */
using UnityEngine;

public class WindController : MonoBehaviour {

	private const float WindScale = 0.2f;
	private const float WindScrollSpeedMultiplier = 1.2f;

	public bool suppressed;

	private float _offset;
	private float _wind;

	public float Wind () {
		return _wind;
	}

	public float WindSpeed () {
		// The position-free variant samples as if at x = 1.
		float scrolledZ = _offset + WindScale;
		return Mathf.PerlinNoise(scrolledZ, 0) * _wind;
	}

	public float WindSpeed (Vector3 position) {
		float scrolledZ = _offset + position.x * WindScale;
		return Mathf.PerlinNoise(scrolledZ, 0) * _wind;
	}

	public float WindSpeedCapped () {
		float scrolledZ = _offset + WindScale;
		// Boosts the noise by 1.5 and caps it at 1: noise 0.8 gives 1.2, capped to full wind.
		return Mathf.Min(1f, 1.5f * Mathf.PerlinNoise(scrolledZ, 0)) * _wind;
	}

	public float WindSpeedCapped (Vector3 position) {
		float scrolledZ = _offset + position.x * WindScale;
		return Mathf.Min(1f, 1.5f * Mathf.PerlinNoise(scrolledZ, 0)) * _wind;
	}

	void Update () {
		_wind = Controllers.blender.state.wind.value;
		if (suppressed) {
			_wind = 0;
		}
		// Stronger wind scrolls the gust pattern faster; zero wind freezes it.
		_offset -= Time.deltaTime * _wind * WindScrollSpeedMultiplier;
	}

	void OnDrawGizmos () {
		if (Controllers.blender != null) {
			Vector3 cameraPosition = Camera.main.transform.position;
			// Draws a ray every 0.1 units across 16 units centred on the camera.
			for (float x = cameraPosition.x - 8f; x <= cameraPosition.x + 8f; x += 0.1f) {
				float y = cameraPosition.y + 4f;
				Vector3 position = new Vector3(x, y, 0);
				Gizmos.color = Color.blue;
				Gizmos.DrawRay(position, Vector3.up * WindSpeed(position));
			}
		}
	}

}
