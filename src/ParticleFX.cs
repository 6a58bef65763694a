using UnityEngine;

public class ParticleFX : MonoBehaviour {

	public ParticleSystem buildingDust;
	public ParticleSystem transformSparkles;
	public ParticleSystem trollPunch;
	public ParticleSystem treeChopLeaves;
	
	// Use this for initialization
	void Awake () {
	}
	
	// Building is the object to position the effect at
	public void BuildingDust(GameObject building)
	{
		// Every effect is a new instance that is destroyed once it has played, not a pooled one.
		ParticleSystem effect = Instantiate(buildingDust); 
		// Place it slightly in front of the shop's camera position so it can be seen easily.
		Vector3 position = building.transform.position;
		position.z -= 0.2f;
		effect.transform.position = position;
		effect.Play();
		
		Destroy(effect.gameObject, 2f);
	}
	
	public void TransformSparkles(GameObject citizen) {
		ParticleSystem effect = Instantiate(transformSparkles); 
		// Place it slightly in front of the shop's camera position so it can be seen easily.
		Vector3 position = citizen.transform.position;
		position.z -= 0.1f; // camera farther than tool
		position.y += .25f;
		effect.transform.position = position;
		effect.Play();
		
		Destroy(effect.gameObject, 1f);
	}
	
	public void TrollPunch(GameObject troll) {
		ParticleSystem effect = Instantiate(trollPunch); 
		// Place it slightly in front of the shop's camera position so it can be seen easily.
		Vector3 position = troll.transform.position;
		// Sets an absolute depth in front of the scene instead of an offset from the troll.
		position.z = -.1f;
		position.y += 0.35f;
		// localScale.x is the facing sign, so the punch appears on the troll's front side and
		// points in its facing direction.
		position.x += 0.2f * troll.transform.localScale.x;
		effect.transform.localEulerAngles = new Vector3(0f, 90f * troll.transform.localScale.x, 0f);
		effect.transform.position = position;
		effect.Play();
		
		Destroy(effect.gameObject, 1);
	}
}
