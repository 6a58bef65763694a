using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ScatteredObject : MonoBehaviour {
  // Layer in which this object should be varied.
  public ContentLayers layer = ContentLayers.GameLayer;

  // Distance to nearby ScatteredObjects.
  public float spacing = 2f;
  // Distance to the nearest Region edge.
  [FormerlySerializedAs("padding")] 
  public float distFromRegionEdge;

  [Range(0f, 0.9f)]
  public float irregularity = .5f;

  public bool adjacent;

  // A list of ScatteredObjects to avoid overlapping with
  // when performing random distribution.
  public List<string> avoidOverlapWith;

  /// <summary>
  /// This prefers the renderer bounds, which are in world space, then half the GAPS region width.
  /// It returns 0 when the object has neither.
  /// </summary>
  public float GetHalfWidth() {
    if (GetComponent<Renderer>() != null) {
      return GetComponent<Renderer>().bounds.extents.x;
    } else if (GetComponent<GAPS>() != null) {
      return GetComponent<GAPS>().GetRegion().width / 2;
    } else {
      return 0f;
    }
  }

  /// <summary>
  /// Adjacent objects get a spacing equal to their sprite width and no irregularity, so copies sit
  /// edge to edge; e.g. a 64-pixel sprite at 32 pixels per unit gives a spacing of 2.
  /// </summary>
  void OnValidate() {
    if (adjacent) {
      SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
      Sprite sprite = spriteRenderer != null ? spriteRenderer.sprite : null;
      if (spriteRenderer == null || sprite == null) {
        // The flag is cleared before reporting, so the inspector does not keep an invalid setting.
        adjacent = false;
        KingdomException.Throw("ScatteredObject needs a SpriteRenderer to be adjacent.", this);
      } else {
        spacing = sprite.bounds.size.x; // SpriteRenderer.bounds are not appropriate for layout because they are global.
        irregularity = 0f;
      }
    }
  }
}
