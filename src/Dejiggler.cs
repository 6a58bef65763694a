/*
 * Keeps an unrounded local position and snaps the object's world x and y to a 32-pixels-per-unit
 * grid whenever that position is set; Awake stores the starting position through the same setter.
 */
using UnityEngine;

public class Dejiggler : MonoBehaviour {
	public const float pixelsPerUnit = 32f;

	protected Vector3 _position;

	public Vector3 rawLocalPosition {
		get { return _position; }
		set {
			_position = value; 
			transform.localPosition = value; 
			transform.position = RoundToPixels(transform.position);
		}
	}

	void Awake() {
		rawLocalPosition = transform.localPosition;
	}

	public static Vector3 RoundToPixels(Vector3 p) {
        return new Vector3(RoundToPixels(p.x), RoundToPixels(p.y), p.z);
    }

    public static float RoundToPixels(float p) {
        // Example: 1.51 * 32 = 48.32, which rounds to 48, giving 1.5.
        return Mathf.Round(p * pixelsPerUnit) / pixelsPerUnit;
    }
}
