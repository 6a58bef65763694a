using UnityEngine;

/// <summary>
/// Marks a rectangular area: size and offset in the object's own space.
/// </summary>
public class GAPS : MonoBehaviour
{
    public Vector2 size = new Vector2(1f, 1f);
    public Vector2 offset;

    /// <summary>
    /// The area in world space (position, scale and flips applied).
    /// </summary>
    public Rect GetRegion()
    {
        Vector3 a = transform.TransformPoint(offset - size / 2f);
        Vector3 b = transform.TransformPoint(offset + size / 2f);
        return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
    }
}
