/*
 * Each frame, checks whether the tutorial is completed and then destroys this wall's GameObject.
 */
using UnityEngine;

public class TutorialWall : MonoBehaviour {

    private void Update() {
        if (Controllers.tutorialController.IsCompleted())
        {
            Destroy(this.gameObject);
        }
    }
}
