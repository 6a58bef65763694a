/*
 * Plays a wreck sound, pushes the rear wheel up and away from the facing direction, and removes
 * each sprite piece after 3 to 9 whole seconds.
 */
using UnityEngine;

public class CatapultWreck : MonoBehaviour {
  public Rigidbody2D rearWheel;
  public AudioEmitter wreckedSound;
  void Start() {
    wreckedSound.Play(transform.position);
    rearWheel.AddForce( new Vector2( -transform.localScale.x, 0.3f)*2f, ForceMode2D.Impulse);
    var renderers = GetComponentsInChildren<SpriteRenderer>();
    foreach (var renderer in renderers) {
      Destroy( renderer.gameObject, Random.Range(3, 10));
    }
    // The whole wreck is removed after 12 seconds, which is later than any of its pieces.
    Destroy( gameObject, 12f);
  }
}
