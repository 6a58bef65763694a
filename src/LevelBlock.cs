/*
 * Describes one hand-built level chunk made of adjacent tiles and copies its content into a Level.
 * Validate measures the tile span once and caches the left edge and integer width, and GetWidth
 * and GetLeft trigger it lazily. Level.GenerateInternal uses both values to lay blocks end to end,
 * then calls cloneInto with an offset. Pool counters reached through AllPools decide, via CanPlace
 * and RequiresPlace, whether LevelLayout may or must add another copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelBlock : MonoBehaviour
{

    public List<LevelBlockPool> pools;
    public float minDistance;
    public float maxDistance = 1;
    public bool maximizeMutualDistance;

    public LevelBlockSide side;
    public bool absoluteCenter;

    /// <summary>
    /// Both start at infinities so an unvalidated block holds an empty span; Validate overwrites
    /// them.
    /// </summary>
    private float _left = float.PositiveInfinity;
    private float _right = float.NegativeInfinity;
    private bool _validated;
    /// <summary>
    /// Summed tile width, stored only when it matches the span and is a whole number.
    /// </summary>
    private int _width;

    public IEnumerable<LevelBlockPool> AllPools()
    {
        foreach (var pool in pools)
            yield return pool;
        foreach (var pool in this.GetComponents<LevelBlockPool>())
            yield return pool;
    }

    /// <summary>
    /// Moving each tile to the end in ascending x order leaves the hierarchy sorted left to right:
    /// tiles at x 4, -2, 0 end up ordered -2, 0, 4.
    /// </summary>
    public void OrderTiles()
    {
        Validate();

        var tiles = new List<Tile>(GetComponentsInChildren<Tile>());
        tiles = tiles.OrderBy(tile => tile.transform.localPosition.x).ToList();

        foreach (var tile in tiles)
        {
            tile.transform.SetAsLastSibling();
        }
    }

    void Awake()
    {
        gameObject.SetActive(false);
    }

    private void Validate()
    {
        // Inactive tiles are included, so a disabled tile still counts toward the block's width.
        var tiles = GetComponentsInChildren<Tile>(true);
        tiles = tiles.OrderBy(tile => tile.GetLeft()).ToArray();
        // Each tile must start exactly where the previous one ends. The floats are compared
        // directly, so 2.0 against 2.0001 is reported.
        for (var i = 1; i < tiles.Length; i++)
        {
            if (tiles[i].GetLeft() != tiles[i - 1].GetRight())
                KingdomException.Throw("Tile is not adjacent to neighbor (" + tiles[i].GetLeft() + " != " + tiles[i - 1].GetRight() + ")", tiles[i]);
        }

        _left = tiles.First().GetLeft();
        _right = tiles.Last().GetRight();

        // With adjacency holding, span equals the summed widths: tiles 0..3 and 3..8 give a span
        // of 8 and a sum of 8.
        var layoutWidth = _right - _left;
        var tileWidth = tiles.Sum(tile => tile.GetWidth());

        if (layoutWidth != tileWidth)
        {
            KingdomException.Throw("Total width of tiles in " + transform.name +
                                   " (" + tileWidth +
                                   ") doesn't match block width (" + layoutWidth +
                                   "). L: " + _left +
                                   " R: " + _right, gameObject);
        }
        else if (tileWidth != Mathf.Floor(tileWidth))
        {
            KingdomException.Throw("Width is not an integer: " + tileWidth, gameObject);
        }
        else
        {
            _width = Mathf.FloorToInt(tileWidth);
        }

        _validated = true;
    }

    public int GetWidth()
    {
        if (!_validated)
            Validate();
        return _width;
    }

    public float GetLeft()
    {
        if (!_validated)
            Validate();
        return _left;
    }

    /// <summary>
    /// A block with no pools has nothing to exhaust, so All returns true and it stays placeable.
    /// </summary>
    public bool CanPlace()
    {
        return AllPools().All(p => p.currentCount < p.maxCount);
    }

    /// <summary>
    /// Also needs some pool under its minimum, so a pool-less block is never required.
    /// </summary>
    public bool RequiresPlace()
    {
        return CanPlace() && AllPools().Any(p => p.currentCount < p.minCount);
    }

    /// <summary>
    /// posX is added to every child's local x. Level passes seekX minus GetLeft so the left edge
    /// lands on seekX: with left -3 and seekX 10, posX is 13 and a child at -3 ends at 10.
    /// </summary>
    public List<GameObject> cloneInto(Level level, float posX)
    {
        var createdGameObjects = new List<GameObject>();

        // Each direct child acts as a layer whose name must match one of the Level's content
        // layers.
        foreach (Transform layer in transform)
        {
            if (!layer.gameObject.activeSelf) continue;

            var containerGO = level.GetLayer(layer.transform.name);

            foreach (Transform child in layer)
            {
                if (!child.gameObject.activeSelf) continue;

                var pos = child.transform.localPosition;
                var clone = Cloner.Clone(child);

                var prefabHolder = clone.GetComponent<PrefabPlaceholder>();
                if (prefabHolder != null && !prefabHolder.doNotSwap)
                    clone = prefabHolder.Swap().transform;

                // The local position is written after parenting, so the result is the template's
                // local position plus posX, whatever SetParent kept in world space.
                clone.SetParent(containerGO.transform, true);
                pos.x += posX;
                clone.localPosition = Dejiggler.RoundToPixels(pos);
                clone.gameObject.SetActive(true);
                createdGameObjects.Add(clone.gameObject);
            }
        }
        return createdGameObjects;
    }

    private void OnDrawGizmos()
    {
        var tiles = GetComponentsInChildren<Tile>().OrderBy(tile => tile.GetLeft()).ToArray();
        var width = tiles.Sum(tile => tile.GetWidth());

        // Green when the block has no pools or some pool allows copies; gray when every pool's
        // maximum is zero or less.
        if (AllPools().Count() == 0 || AllPools().Any(pool => pool.maxCount > 0))
            Gizmos.color = Color.green;
        else
            Gizmos.color = Color.gray;

        var l = tiles.First().GetLeft();
        var r = tiles.Last().GetRight();

        // Box spans the tiles horizontally and 0..6 vertically, the same height Level uses for
        // scatter regions.
        Gizmos.DrawWireCube(transform.position + new Vector3((l + r) / 2f, 3, 0), new Vector3(width, 6, 1));
    }
}
