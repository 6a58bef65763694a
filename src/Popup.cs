using DG.Tweening;
using UnityEngine;

public class Popup : MonoBehaviour {

	public float startAt = -1f;
	public float delay = 0.1f;
	public float duration = 0.3f;
	public bool delayMultipliedByX;
	public AnimationCurve curve;

	// Use this for initialization
	void Start () {
		// Delay grows with distance from x zero, giving a pop-in wave outward.
		if(delayMultipliedByX) delay *= Mathf.Abs(transform.localPosition.x);
		var sequence = DOTween.Sequence();
		sequence.PrependInterval(delay);
		// From() makes it start startAt units off and move back.
		var tween = transform.DOMoveY(transform.position.y + startAt, duration).From();
		tween.SetEase(curve);
		sequence.Append(tween);
	}
}
