using UnityEngine;

// The shadow camera renders shadow casters with a replacement shader.
// It keeps looking at the clouds from half the height of the highest
// celestial body and hands its view projection matrix and clip planes
// to the cloud material.

[RequireComponent(typeof(Camera))]
public class ShadowCamera : MonoBehaviour {
  public Shader shadowShader;
  public CloudController clouds;
  public GameObject sun;
  public GameObject moon;

  Camera _camera;
  Vector4 _camParams;
  Matrix4x4 _shadowVPMatrix;

  void Awake() {
    _camera = Require.Component<Camera>(this);

    // This camera draws only objects whose shaders carry a ShadowCaster tag.
    _camera.SetReplacementShader(shadowShader, "ShadowCaster");
    // Always look at the clouds.
    transform.LookAt(clouds.transform.position);

    // Pack close and far plane for depth calculation.
    _camParams = new Vector4(_camera.nearClipPlane, _camera.farClipPlane, 1f, 1f);
  }

  void OnPreRender() {
    // Use height of celestial bodies.
    Vector3 cameraPos = transform.position;
    // e.g. a sun at y 10 and a moon at y -4 put the camera at y 5.
    cameraPos.y = Mathf.Max(sun.transform.position.y, moon.transform.position.y) / 2;
    transform.position = cameraPos;
    transform.LookAt(clouds.transform.position);

    // These are re-read every frame so clip plane changes reach the shader; z and w stay 1.
    _camParams.x = _camera.nearClipPlane;
    _camParams.y = _camera.farClipPlane;

    // The view matrix is applied first, then the projection: clip = P * V * world.
    _shadowVPMatrix = _camera.projectionMatrix * _camera.worldToCameraMatrix;

    if (clouds.cloudRenderer != null) {
      // sharedMaterial changes every renderer using this material, and in the editor the change
      // lands on the material asset.
      clouds.cloudRenderer.sharedMaterial.SetMatrix("_ShadowVP", _shadowVPMatrix);
      clouds.cloudRenderer.sharedMaterial.SetVector("_CameraParams", _camParams);
    }
  }
}
