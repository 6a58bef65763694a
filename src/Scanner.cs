using UnityEngine;
using System.Collections.Generic;

/**
 * Helper class to detect objects in front of a observer,
 * within a range and with an eventual overlap on behind direction.
 */
public static class Scanner {
  const bool DrawVisionCone = true;

  // These two variables represent the corners of a rectangle
  // in which to look for Gameobjects.
  static Vector2 _pointA;
  static Vector2 _pointB;

  // We save a static array to avoid allocating new memory every time
  // we need to check variables. The number of colliders to check is limited,
  // but can be ajusted.
  static Collider2D[] _colliders = new Collider2D[50];

  /// <summary>
  /// Returns the closest gameObject with the given tag and within layers. Null if none found.
  /// </summary>
  /// <param name="observer">The transform of the entity scanning.</param>
  /// <param name="range">The front range in which to look for gameObjects.</param>
  /// <param name="layers">The layers to consider.</param>
  /// <param name="tags">The tags the scanned objects need to have.</param>
  /// <param name="rangeBehind">The backwards range in which to look for gamObjects.</param>
  /// <returns>Gets the closest gameObject. Null if none found.</returns>
  public static GameObject ScanClosest(Transform observer, float range, int layers,
                                       string[] tags=null, float rangeBehind=-1,
                                       float height=0.5f) {
    // The area reaches range ahead and rangeBehind back, both times localScale.x, so a negative
    // scale flips the facing. Its top is observer y + height and its bottom is fixed at world y
    // 0.5.
    ComputeCorners(observer, range, rangeBehind, height);

    // At most 50 colliders fit the shared buffer, and further overlaps are dropped before the tag
    // filter runs.
    int count = Physics2D.OverlapAreaNonAlloc(_pointA, _pointB, _colliders, layers);

    GameObject foundObject = null;
    float minDistance = float.PositiveInfinity;
    for (int i = 0; i < count; i++) {
      if (tags == null || System.Array.IndexOf(tags, _colliders[i].gameObject.tag) >= 0) {
        // Distance is measured between transform positions, not collider edges, so a large object
        // can lose to a smaller one whose pivot is nearer.
        float distance = Vector3.Distance(observer.position, _colliders[i].gameObject.transform.position);
        if (distance < minDistance) {
          foundObject = _colliders[i].gameObject;
          minDistance = distance;
        }
      }
    }
    return foundObject;
  }

  /// <summary>
  /// Scans for any gameObject with the given tags among the given layers.
  /// </summary>
  /// <param name="observer">The transform of the entity scanning.</param>
  /// <param name="range">The front range in which to look for gameObjects.</param>
  /// <param name="layers">The layers in which to look.</param>
  /// <param name="tags">The possible tags to look for in the layers.</param>
  /// <param name="rangeBehind">The backwards range in which to look for gamObjects.</param>
  /// <returns>Gets the first matching gameObject. Null if none found.</returns>
  public static GameObject ScanAny(Transform observer, float range, int layers,
                        string[] tags, float rangeBehind=-1,
                        float height=0.5f) {
    ComputeCorners(observer, range, rangeBehind, height);

    int count = Physics2D.OverlapAreaNonAlloc(_pointA, _pointB, _colliders, layers);

    for (int i = 0; i < count; ++i) {
      // tags must not be null here, because Array.IndexOf throws on a null array. This returns the
      // first match in overlap order, not the closest.
      if (System.Array.IndexOf(tags, _colliders[i].gameObject.tag) >= 0) {
        return _colliders[i].gameObject;
      }
    }
    return null;
  }

  /// <summary>
  /// Scans for any gameObject of the given layers.
  /// </summary>
  /// <param name="observer">The transform of the entity scanning.</param>
  /// <param name="range">The front range in which to look for gameObjects.</param>
  /// <param name="layers">The layers to look for.</param>
  /// <param name="rangeBehind">The backwards range in which to look for gamObjects.</param>
  /// <returns>Gets the first matching gameObject. Null if none found.</returns>
  public static GameObject ScanAny(Transform observer, float range, int layers,
                                   float rangeBehind=-1, float height=0.5f) {
    ComputeCorners(observer, range, rangeBehind, height);

    // This returns a single collider with no ordering by distance.
    Collider2D c = Physics2D.OverlapArea(_pointA, _pointB, layers);

    return (c != null)? c.gameObject : null;
  }

  /// <summary>
  /// Scans for all gameObjects of the given layers and tags,
  /// returns a List of these GameObjects.
  /// </summary>
  /// <param name="observer">The transform of the entity scanning.</param>
  /// <param name="range">The front range in which to look for gameObjects.</param>
  /// <param name="layers">The Layers to consider.</param>
  /// <param name="tags">The tags the scanned objects need to have.</param>
  /// <param name="rangeBehind">The backwards range.</param>
  /// <returns>The matching gameObjects.</returns>
  public static List<GameObject> ScanAll(Transform observer, float range, int layers,
                                                string[] tags=null, float rangeBehind=-1,
                                                float height=0.5f) {
    // The results are copied out of the shared buffer at once, so a later scan cannot overwrite
    // them.
    ComputeCorners(observer, range, rangeBehind, height);

    int count = Physics2D.OverlapAreaNonAlloc(_pointA, _pointB, _colliders, layers);
    var found = new List<GameObject>();

    for (int i = 0; i < count; i++) {
      if (tags == null || System.Array.IndexOf(tags, _colliders[i].gameObject.tag) >= 0) {
        found.Add(_colliders[i].gameObject);
      }
    }
    return found;
  }

  /// <summary>
  /// This computes the corners of the rectangular region where to look for gameObjects.
  /// </summary>
  /// <param name="observer">The transform of the entity scanning.</param>
  /// <param name="range">The front range in which to look for gameObjects.</param>
  /// <param name="rangeBehind">The backwards range in which to look for gamObjects.</param>
  static void ComputeCorners(Transform observer, float range, float rangeBehind, float height) {

    // -1 is the sentinel for "same as range". Other negative values are caught only here, and
    // Debug.Assert is compiled only when DEBUG is defined.
    System.Diagnostics.Debug.Assert(
      -1 == rangeBehind || rangeBehind >= 0, 
      "It is not possible to scan with a negative rear range. Please use the default value" +
      "(-1) if you want the range to be the same for front and back.");

    // If not explicitely given, the back range will be the same as the front one.
    if (rangeBehind == -1) {
      rangeBehind = range;
    }

    // Point A is the upper right corner.
    _pointA = new Vector2(
      observer.position.x + range * observer.localScale.x,
      observer.position.y + height);

    // Point B is the lower left corner.
    _pointB = new Vector2(
      observer.position.x - rangeBehind * observer.localScale.x,
      0.5f);

    // Useful to draw the cone.
    Vector2 leftPoint  = new Vector2(_pointB.x, _pointA.y);
    Vector2 rightPoint = new Vector2(_pointA.x, _pointB.y);

    // Debug.DrawLine with no duration lasts one frame and is visible only in the editor.
    Debug.DrawLine(observer.position, leftPoint);
    Debug.DrawLine(observer.position, _pointB);
    Debug.DrawLine(leftPoint, _pointB);

    Debug.DrawLine(observer.position, _pointA);
    Debug.DrawLine(observer.position, rightPoint);
    Debug.DrawLine(rightPoint, _pointA);
  }
}
