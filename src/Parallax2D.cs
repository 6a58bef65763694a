/*
 * Each frame shifts the object by (1 - ratio) of the camera's movement. For example, with ratio.x
 * 0.25 and a camera step of 4, the object moves 3.
 */
using UnityEngine;

public class Parallax2D : Dejiggler {

	public Vector2 ratio;

	[HideInInspector]
	public Vector3 cameraLastPosition;

	private void Update() {

		Vector3 cameraDelta = Camera.main.transform.position - cameraLastPosition;

		Vector3 position = rawLocalPosition;
		position.x += (1f - ratio.x) * cameraDelta.x;
		position.y += (1f - ratio.y) * cameraDelta.y;
		rawLocalPosition = position;

		cameraLastPosition = Camera.main.transform.position;
	}

}
