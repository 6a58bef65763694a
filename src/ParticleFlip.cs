using UnityEngine;

public class ParticleFlip : MonoBehaviour {
	
	// Update is called once per frame
	void Update () {
		// Particle effects ignore the parent's rotation
		// We want to fix it by changing the local rotation
		transform.localRotation = Quaternion.Euler(0, 90 - transform.parent.localScale.x * 90, transform.localRotation.eulerAngles.z);
	}
}
