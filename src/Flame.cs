using UnityEngine;

/// <summary>
/// One flame of a Fire: shown while burning, leaning with the wind.
/// </summary>
public class Flame : MonoBehaviour
{
    // Degrees of lean per unit of wind.
    const float WindLean = 15f;

    /// <summary>
    /// The size of fire this flame suits.
    /// </summary>
    public Vector2 size = new Vector2(1f, 1f);
    public float wind;

    bool _burning;

    public void StartFlame()
    {
        SetBurning(true);
    }

    public void StopFlame()
    {
        SetBurning(false);
    }

    void SetBurning(bool burning)
    {
        _burning = burning;
        foreach (var r in GetComponentsInChildren<Renderer>(true))
            r.enabled = burning;
    }

    void Update()
    {
        if (_burning)
            transform.localRotation = Quaternion.Euler(0f, 0f, -wind * WindLean);
    }
}
