/*
 * Sorts tiles by local x once in ProcessTiles, which must run before GetContiguousRegions.
 * GetContiguousRegions then turns each run of consecutive tiles that pass the test into one
 * rectangle.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GeoData : MonoBehaviour
{

	private List<Tile> _tiles;


	public void ProcessTiles(Tile[] tiles)
	{
		_tiles = new List<Tile>(tiles);
		_tiles = _tiles.OrderBy(t => t.transform.localPosition.x).ToList();
	}

	public List<Rect> GetContiguousRegions(System.Func<Tile, bool> condition)
	{
		List<Rect> rects = new List<Rect>();
		bool isInContiguousRegion = false;
		Rect currentRect = new Rect();

		foreach (Tile t in _tiles)
		{
			bool conditionResult = condition(t);
			if (!isInContiguousRegion && conditionResult)
			{
				currentRect = new Rect(t.transform.localPosition.x, 0, 0, 0);
				rects.Add(currentRect);
			}
			if (conditionResult)
			{
				// Each matching tile stretches the open rect to x+1 and height 6. Rect is a
				// struct, so the copy is written back into the list. For matching tiles at x 3 and
				// 4, the rect spans 3 to 5.
				currentRect.max = new Vector2(t.transform.localPosition.x + 1, 6);
				rects[rects.Count - 1] = currentRect;
			}
			isInContiguousRegion = conditionResult;
		}

		return rects;
	}
}
