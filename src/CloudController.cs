/*
 * Keeps the number of live clouds near maxClouds times the density value. Each frame, surplus
 * clouds are faded out and dead ones are reused before any new ones are created. Every cloud then
 * scrolls with the wind, moves against this object's motion scaled by a depth-based parallax
 * ratio, and wraps across ±width.
 */
using System;
using System.Collections.Generic;
using Lean;
using UnityEngine;

public class CloudController : MonoBehaviour {
  public Cloud cloudPrefab;
  public float depth;
  public float width;
	public int maxClouds;
	public BlenderFloatReference density;
  public bool useHighlight;
  public BlenderColorReference highlightColor;
  public AnimationCurve yCurve;
  public AnimationCurve scaleCurve;
  public AnimationCurve parallaxRatioCurve;
	public float windMultiplier = 1f;	

  public SpriteRenderer cloudRenderer {get; private set;}
  Vector3 _cameraLastPosition;
  List<Cloud> _clouds;
  int _numCloudsAlive;

  void Awake() {
    _clouds = new List<Cloud>();
  }
  void Update() {
    // Positive means too many clouds and negative too few. With maxClouds 20 and density 0.5, the
    // target is 10, so 12 alive gives 2 to fade out.
    int delta = _numCloudsAlive - (int)(maxClouds * density.GetValue());
    var cameraDelta = (transform.localPosition - _cameraLastPosition);
    _cameraLastPosition = transform.localPosition;
    if (useHighlight) {
      // Sets the color on the shared material, so it applies to every cloud at once.
      cloudPrefab.GetComponent<Renderer>().sharedMaterial.SetColor("_LightColor", highlightColor.GetValue());
    }
    // Recounted below. Clouds told to fade out this frame are not counted.
    _numCloudsAlive = 0;
    foreach (var cloud in _clouds) {
      if (cloud.alive) {
        if (delta > 0) {
          cloud.FadeOut();
          delta--;
        }
        else {
          _numCloudsAlive++;
        }
      }
      else if (delta < 0) {
        SetRandomPosition(cloud);
        cloud.FadeIn();
        _numCloudsAlive++;
        delta++;
      }
      var localPosition = cloud.rawLocalPosition;
      // t is the depth fraction from 0 to 1 that SetRandomPosition stored in z.
      var t = localPosition.z / depth;
      var parallaxRatio = parallaxRatioCurve.Evaluate(t);
      localPosition.x += windMultiplier * Controllers.windController.Wind() * Time.deltaTime * parallaxRatio * 0.75f;
      localPosition.x -= parallaxRatio * cameraDelta.x;
      // Wraps to the opposite edge so clouds circulate within ±width.
      if (localPosition.x < -width) {
        localPosition.x += 2*width;
      }
      else if (localPosition.x > width) {
        localPosition.x -= 2*width;
      }
      cloud.rawLocalPosition = localPosition;
      float scale = scaleCurve.Evaluate(t);
      var inverted = cloud.transform.localScale.x < 0;
      cloud.transform.localScale = new Vector3(inverted ? -scale : scale, scale, 1f);
    }
    // Any shortfall left after reusing dead clouds is filled with new ones.
    for (;delta < 0; delta++) {
      CreateCloud();
    }
  }
  Cloud CreateCloud() {
    var cloud = Instantiate(cloudPrefab);
    cloud.transform.parent = transform;
    SetRandomPosition(cloud);
    _clouds.Add(cloud);
    if (cloudRenderer == null) {
      cloudRenderer = cloud.GetComponent<SpriteRenderer>();
    }
    return cloud;
  }
  void SetRandomPosition(Cloud cloud) {
    float z = UnityEngine.Random.value; 
    // One random depth fraction sets height through yCurve, depth as depth*z, and scale through
    // scaleCurve.
    Vector3 position = new Vector3(UnityEngine.Random.Range(-width, width), yCurve.Evaluate(z), depth*z);
    cloud.rawLocalPosition = Dejiggler.RoundToPixels(position);
    float scale = scaleCurve.Evaluate(z);
    var inverted = cloud.transform.localScale.x < 0;
    cloud.transform.localScale = new Vector3(inverted ? -scale : scale, 1f);
  }

  void OnDrawGizmos() {
    // Draws the cloud volume's outline in the editor, using the lower end of yCurve for its
    // height.
    Gizmos.color = new Color( 0f, 0.2f, 0.9f, 1f);
    float minY = Mathf.Min( yCurve.Evaluate(0), yCurve.Evaluate(1));
    Gizmos.DrawWireCube( transform.position + new Vector3(0f, minY/2, depth / 2), new Vector3(width, minY, depth));
  }
}
