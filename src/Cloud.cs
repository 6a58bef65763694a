/*
 * Fades a cloud in over fadeTime, holds it, and fades it out over the last fadeTime of its
 * lifetime. It is then deactivated and marked not alive so CloudController can reuse it.
 */
using UnityEngine;

public class Cloud : Dejiggler {
  public float lifetime = 3600f;
  public float fadeTime = 2f;
  public float verticalMotion;

  public BlenderColorReference baseColor;
  public BlenderColorReference highlightColor;

  float _age;
  public bool useHighlight;
  SpriteRenderer _base;
  float _alpha;
  public bool alive {get; private set;}

  void Awake() {
    _base = Require.Component<SpriteRenderer>(this);
    _base.color = Vector4.zero;
  }

  public void FadeIn() {
    _age = 0f;
    alive = true;
    gameObject.SetActive(true);
  }
  public void FadeOut() {
    // Jumps the age to the start of the fade-out window but never moves it backwards.
    _age = Mathf.Max(_age, lifetime - fadeTime);
  }
  void Update() {
    _age += Time.deltaTime;
    if (_age < fadeTime) {
      _alpha = _age / fadeTime;
    }
    else if (_age < lifetime - fadeTime) {
      _alpha = 1;
    }
    else if (_age < lifetime) {
      // The Min stops alpha from jumping up when FadeOut is called during fade-in. An alpha of 0.3
      // stays at most (lifetime - age) / fadeTime.
      _alpha = Mathf.Min(_alpha, (lifetime - _age)/fadeTime);
    }
    else {
      alive = false;
      _alpha = 0;
      gameObject.SetActive(false);
    }
    if (verticalMotion != 0) {
      // t runs from -0.5 to 0.5 over the lifetime, so the cloud rises during the first half and
      // sinks during the second.
      var t = (_age/lifetime) - 0.5f;
      _position.y -= t * verticalMotion * Time.deltaTime;
      rawLocalPosition = _position;
    }

    var color = baseColor.GetValue();
    color.a *= _alpha;

    _base.color = color;
  }
}
