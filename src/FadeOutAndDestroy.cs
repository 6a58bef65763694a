using UnityEngine;
using DG.Tweening;

/// <summary>
/// Fades every child sprite to transparent after delay, then destroys the object the moment the
/// fade ends.
/// </summary>
public class FadeOutAndDestroy : MonoBehaviour 
{
    public float delay;
    public float fadeDuration = 1.0f;

	// Use this for initialization
	void Start () 
    {
        // Get all sprite renderers in children
        SpriteRenderer[] srs = GetComponentsInChildren<SpriteRenderer>();

        // Tween all sprites to go alpha 0 after a delay.
        foreach (SpriteRenderer sr in srs)
        {
            Sequence seq = DOTween.Sequence();

            // Each sprite gets its own sequence, all sharing the same delay, so they fade
            // together.
            seq.PrependInterval(delay);

            seq.Append(sr.DOFade(0.0f, fadeDuration));
        }

        // Destroy this thing after a delay.
        Destroy(gameObject, delay + fadeDuration);
	}
	
}
