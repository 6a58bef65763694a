/*
 * Switches every child PlaygroundParticlesC on when the blender's stars value exceeds 0.5 and off
 * otherwise.
 */
using DG.Tweening;
using ParticlePlayground;
using Rewired;


using UnityEngine;
using UnityEngine.UI;



public class Stars : MonoBehaviour
{
	/// <summary>
	/// Last applied state, so components are toggled only when the value crosses the threshold.
	/// </summary>
	public bool on = true;
	void Start()
	{
		foreach (PlaygroundParticlesC c in GetComponentsInChildren<PlaygroundParticlesC>()) {
			c.RefreshScatter();
			// Only the first child found is rescattered.
			break;
		}
	}
	void Update()
	{
		if (Controllers.blender.state.stars.value > 0.5f) {
			if (!on) {
				on = true;
				foreach (PlaygroundParticlesC c in GetComponentsInChildren<PlaygroundParticlesC>()) {
					c.enabled = true;
				}
			}
		} else {
			// A value of exactly 0.5 counts as off.
			if (on) {
				on = false;
				foreach (PlaygroundParticlesC c in GetComponentsInChildren<PlaygroundParticlesC>()) {
					c.enabled = false;
				}
			}
		}
	}
}
