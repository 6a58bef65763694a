/*
 * Exposes saving, loading and deleting the saved game as button actions that forward to the
 * persistent controller.
 */
using UnityEngine;

public class DevPanelSavedGames : MonoBehaviour {

	public void Save() {
		Controllers.persistentController.Save();
	}

	public void Load() {
		Controllers.persistentController.Load();
	}

	public void Delete() {
		Controllers.persistentController.DeleteSavedGame();
	}
}
