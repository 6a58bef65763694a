/*
 * Pulses the SpriteFX alpha and the Light intensity together, between 40% and 100% of their base
 * values, along a sine of elapsed time.
 */
using UnityEngine;

public class Glow : MonoBehaviour
{
	public float period = 1f;

	private float _time;
	private SpriteFX _spriteFX;
	private Light _light;
	private float _lightOriginalIntensity;

	private void Awake()
	{
		_spriteFX = GetComponent<SpriteFX>();
		_light = GetComponent<Light>();
		if (_light != null)
		{
			_lightOriginalIntensity = _light.intensity;
		}
	}

	void Update()
	{
		_time += Time.deltaTime;
		// Sin(t/period) completes one cycle every 2π·period seconds.
		float value = Mathf.Sin(_time / period) * 0.3f + 0.7f;
		if (_spriteFX != null)
		{
			_spriteFX.alpha = value * _spriteFX.maxAlpha;
		}
		if (_light != null)
		{
			_light.intensity = _lightOriginalIntensity * value;
		}
	}
}
