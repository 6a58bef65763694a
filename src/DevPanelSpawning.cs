/*
 * Builds a spawn button for each non-null prefab, sorted by name, from a cloned template. A click
 * spawns the prefab through LeanPool at the camera's x plus an integer offset typed into the input
 * field. The result is kept in lastSpawned, which the camera panel can lock onto.
 */
using UnityEngine;
using UnityEngine.UI;
using Lean;

using System.Linq;

public class DevPanelSpawning : MonoBehaviour {
	[Header("Component Links")]
	public Button spawnButton;
	public InputField spawnPositionInputField;

	[Header("Settings")]
	public GameObject[] spawnablePrefabs;

	public GameObject lastSpawned;

	private float spawnDistance{ get; set; }

	private void Awake() {
		foreach (var prefab in spawnablePrefabs.Where(prefab => prefab != null).OrderBy(prefab => prefab.name)) {
			var button = Instantiate(spawnButton);
			button.transform.SetParent(spawnButton.transform.parent, false);
            button.name = "Spawn " + prefab.name + " Button";
            button.GetComponentInChildren<Text>().text = prefab.name;
			var prefabToSpawn = prefab;
			button.onClick.AddListener(() => { SpawnPrefab(prefabToSpawn) ;});
		}
		spawnButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Non-integer text is ignored; the offset starts at 0.
	/// </summary>
	public void SetSpawnDistanceOffset(string offset) {
		int val;
		if (int.TryParse(offset, out val)) {
			spawnDistance = val;
			spawnPositionInputField.text = val.ToString();
		}
	}

	public void SpawnPrefab(GameObject prefab) {
		var spawnPosition = Camera.main.transform.position;
		spawnPosition.x += spawnDistance;
		// y and z come from the prefab's own local position rather than the camera's, so it spawns
		// at the prefab's height and depth.
		spawnPosition.y = prefab.transform.localPosition.y;
		spawnPosition.z = prefab.transform.localPosition.z;
		lastSpawned = LeanPool.SpawnOrInstantiateGO(prefab, spawnPosition, Quaternion.identity);
	}
}
