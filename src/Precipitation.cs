/*
 * Turns the attached particles on while the blender's rain value is above 0.1, thins them by rain
 * strength, and drives the first manipulator's x velocity from wind speed.
 */
using UnityEngine;
using ParticlePlayground;

public class Precipitation : MonoBehaviour {

	public enum Type { Wind, Rain}

	PlaygroundParticlesC _particles;

	void Awake() {
		_particles = Require.Component<PlaygroundParticlesC>(this);
	}

	void Update() {
		var rain = Controllers.blender.state.rain.value;
		if(rain > 0.1f) {
			if(!_particles.emit) {
				_particles.Emit(true);
			}
			// 1000 particles at rain 0.3 gives a mask of 700.
			_particles.particleMask = Mathf.RoundToInt(_particles.particleCount * (1 - rain));
			if(_particles.manipulators.Count > 0) {
				_particles.manipulators[0].property.velocity.x = Controllers.windController.WindSpeed() * 20;
			}
		} else if(_particles.emit) {
			_particles.Emit(false);
		}
	}
}
