/*
 * Destroys grass or farmland objects whose colliders overlap the region from the GAPS component.
 * This happens in Start unless clearOnStart is off, or whenever ClearNow is called.
 */
using UnityEngine;

public class ClearSpaceOnStart : MonoBehaviour {
  public bool clearGrass;
  public bool clearFarms;
  public bool clearOnStart = true;
  GAPS _gaps;

  void Awake() {
    _gaps = Require.Component<GAPS>(this);
  }

  void Start() {
    if (clearOnStart) {
      ClearNow();
    }
  }
  public void ClearNow() {
    var region = _gaps.GetRegion();
    if (clearGrass) {
      // Only colliders on the NotGrassable layer are hit. The Grass component may sit on a parent
      // of the collider.
      var colliders = Physics2D.OverlapAreaAll(region.min, region.max, LayerMask.GetMask(Layers.NotGrassable));
      foreach (var collider in colliders) {
        var grass = collider.GetComponentInParent<Grass>();
        if (grass != null) {
          Destroy(grass.gameObject);
        }
      }
    }
    if (clearFarms) {
      // Farmland is found the same way through colliders on the NotFarmable layer.
      var colliders = Physics2D.OverlapAreaAll(region.min, region.max, LayerMask.GetMask(Layers.NotFarmable));
      foreach (var collider in colliders) {
        var farmland = collider.GetComponentInParent<Farmland>();
        if (farmland != null) {
          Destroy(farmland.gameObject);
        }
      }
    }
  }
}
