/*
 * Drives one scaffold piece: it derives its depth from its local position and, on Awake, sets its
 * sprite fully opaque in a coroutine that finishes on its first step.
 */
using UnityEngine;
using System.Collections;

public class ScaffoldModule : MonoBehaviour {
  public Sprite fillSprite;

  /**
   * Order all scaffold pieces in relation to their coordinates.
   */
  public void OrderZPosition() {

    Vector3 position = transform.localPosition;

    // Higher and more off-centre pieces get a larger z, e.g. x=-2, y=3 gives -0.05 + 0.03 + 0.01 =
    // -0.01.
    position.z = -0.05f + position.y * 0.01f + Mathf.Abs(position.x) * 0.005f;

    transform.localPosition = position;
  }

  public void Awake() {

    StartCoroutine(FadeIn());
  }
  IEnumerator FadeIn() {
    SpriteRenderer renderer = GetComponent<SpriteRenderer>();
    Color color = renderer.color;

    color.a = 1f;
    renderer.color = color;
    yield break;
  }
}
