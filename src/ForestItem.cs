using UnityEngine;

/// <summary>
/// Something forests are made of (trees). Its rect is the world bounds of its sprites.
/// </summary>
public class ForestItem : MonoBehaviour
{
    public Rect rect;

    bool _hasRect;

    /// <summary>
    /// Measures the rect again; without force only when it was never measured.
    /// </summary>
    public void UpdateRect(bool force)
    {
        if (_hasRect && !force)
            return;
        _hasRect = true;
        float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
        foreach (var r in GetComponentsInChildren<SpriteRenderer>())
        {
            Bounds b = r.bounds;
            if (b.size.x <= 0f)
                continue;
            xMin = Mathf.Min(xMin, b.min.x);
            yMin = Mathf.Min(yMin, b.min.y);
            xMax = Mathf.Max(xMax, b.max.x);
            yMax = Mathf.Max(yMax, b.max.y);
        }
        if (xMin > xMax)
        {
            // Nothing visible: one unit around the position.
            Vector3 p = transform.position;
            rect = new Rect(p.x - 0.5f, p.y, 1f, 1f);
        }
        else
        {
            rect = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }
    }

    /// <summary>
    /// Overlap along x, the way forests run.
    /// </summary>
    public bool OverlapsForest(Forest forest)
    {
        Rect region = forest.GetRegion();
        return rect.xMin <= region.xMax && rect.xMax >= region.xMin;
    }

    internal bool IsIn(Forest forest)
    {
        UpdateRect(false);
        Rect region = forest.GetRegion();
        float x = rect.center.x;
        return region.xMin <= x && x <= region.xMax;
    }

    /// <summary>
    /// How far in from the nearer edge of its forest this item stands (0 at the edge, or when it is
    /// in no forest).
    /// </summary>
    public float DistanceFromForestEdge()
    {
        Forest forest = FindForest();
        if (forest == null)
            return 0f;
        Rect region = forest.GetRegion();
        return Mathf.Max(0f, Mathf.Min(rect.xMin - region.xMin, region.xMax - rect.xMax));
    }

    Forest FindForest()
    {
        foreach (var forest in FindObjectsOfType<Forest>())
        {
            if (IsIn(forest))
                return forest;
        }
        return null;
    }

    void OnDestroy()
    {
        if (!enabled)
            return;
        Forest forest = FindForest();
        if (forest != null)
            forest.RemoveItem(this);
    }
}
