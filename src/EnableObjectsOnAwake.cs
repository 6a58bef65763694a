using UnityEngine;
using System.Collections.Generic;


//this script exists for the script execution order optimization to work
public class EnableObjectsOnAwake : MonoBehaviour {
	public List<GameObject> children;

	void Awake()
	{
		foreach(var child in children)
		{
			// Enables the listed objects when this component wakes.
			child.SetActive(true);
		}
	}
}
