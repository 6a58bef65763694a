/*
 * Treats the child Debris pieces as one breakable object. CrumblePercentage drops the pieces whose
 * crumbleOrder is at or below a fraction. ResetAll restores the pieces and Cleanup freezes them,
 * while FlashOverlay flashes every child sprite. With demo set, it loops crumbling in 21 steps and
 * then resets.
 */
using UnityEngine;
using System.Collections;

public class DebrisGroup : MonoBehaviour
{
    public bool demo;

    private Debris[] _allDebris;

    void Awake()
    {
        // Includes inactive children so pieces hidden after falling can still be reset.
        _allDebris = GetComponentsInChildren<Debris>(true);

        if (demo)
            StartCoroutine(CrumbleDemo());
    }

    void Start()
    {
        // Copies the group's world scale onto each direct child, then sets the group's own local
        // scale to 1.
        foreach (Transform child in transform)
            child.localScale = transform.lossyScale;
        transform.localScale = new Vector3(1, 1, 1);
    }

    public void FlashOverlay(float maxAlpha, float duration, Color color)
    {
        foreach (SpriteFX spriteFX in GetComponentsInChildren<SpriteFX>())
            spriteFX.FlashOverlay(maxAlpha, duration, color);
    }

    public void ResetAll()
    {
        foreach (var debris in _allDebris)
            if (debris != null)
                debris.ResetPosition();
            else
                Debug.LogWarning("Resetting debris that was Destroyed.", this);
    }

    public void Cleanup()
    {
        foreach (var debris in _allDebris)
            if (debris != null)
            {
                debris.GetComponent<Collider2D>().enabled = false;
                debris.GetComponent<Rigidbody2D>().isKinematic = true;
            }
    }

    public void CrumblePercentage(float percentage)
    {
        // For example, 0.5 crumbles the pieces with order 0 through 0.5. Pieces that have already
        // fallen are skipped inside Crumble.
        foreach (Debris debris in _allDebris)
            if (debris != null && debris.crumbleOrder <= percentage)
                debris.Crumble();
    }

    IEnumerator CrumbleDemo()
    {
        while (true)
        {
            // The fraction i/20 climbs from 0 to 1 in steps of 0.05 every 0.3 s, so the final step
            // drops every piece.
            for (int i = 0; i <= 20; i++)
            {
                yield return new WaitForSeconds(0.3f);
                CrumblePercentage(i / 20f);
            }
            yield return new WaitForSeconds(5f);
            ResetAll();
        }
    }
}
