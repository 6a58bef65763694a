/*
 * Each frame, maps the director's time of day to an angle on an elliptical orbit around
 * orbitCenter, then recolors the body and every glow child from their color references.
 */
using UnityEngine;
using System.Collections.Generic;

public class CelestialBody : MonoBehaviour {
  public Vector2 orbitScale;
  public Vector2 orbitCenter;
  [TimeOfDay]
  public float risesAt;
  [TimeOfDay]
  public float setsAt;
  public BlenderColorReference tintColor;
  public BlenderColorReference glowColor;
  List<SpriteRenderer> _glowRenderers;
  SpriteRenderer _renderer;
  void Awake() {
    _glowRenderers = new List<SpriteRenderer>();
    foreach (Transform child in transform) {
      _glowRenderers.Add(Require.Component<SpriteRenderer>(child));
    }
    _renderer = Require.Component<SpriteRenderer>(this);
  }
  void Update() {
    var t = Controllers.director.currentTime;
    float angle;
    // Between rising and setting the angle runs from 0 to π, above the center; the rest of the
    // 24-hour day covers π to 2π. For example, with rise 6, set 18 and t=12: (12-6)/12 = 0.5,
    // giving π/2, the top. At t=0: (0+24-18)%24/(6+24-18)+1 = 1.5, giving the bottom.
    if (risesAt < setsAt) {
      angle = CircularInterval(t, risesAt, setsAt, 24f) * Mathf.PI;
    }
    else {
      // When rising comes after setting, the set-to-rise span maps to 1..2 and the remainder to
      // 2..3, so daylight again falls on 0..π modulo 2π.
      angle = (1f+CircularInterval(t, setsAt, risesAt, 24f)) * Mathf.PI;
    }
    transform.localPosition = new Vector3(
      -Mathf.Cos(angle) * orbitScale.x + orbitCenter.x,
       Mathf.Sin(angle) * orbitScale.y + orbitCenter.y,
      transform.localPosition.z
    );

    _renderer.color = tintColor.GetValue();

    foreach (var child in _glowRenderers) {
      child.color = glowColor.GetValue();
    }
  }

  /// <summary>
  /// Returns a value in 0..1 inside the open interval (left, right). Outside it, the value runs
  /// 1..2 across the wrapped remainder of the divisor-long cycle.
  /// </summary>
  static float CircularInterval(float t, float left, float right, float divisor) {
    if (left < t && t < right) {
      return (t - left)/(right - left);
    }
    else {
      return (t + divisor - right)%divisor/(left + divisor - right) + 1f;
    }
  }

  // http://stackoverflow.com/questions/5385024/mod-in-java-produces-negative-numbers
  static float Modulo(float a, float b) {
    return a - b * Mathf.Floor(a / b);
  }
}
