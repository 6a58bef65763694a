using UnityEngine;

// this script manages the dimension of the window,
// it must be attached to the Main Camera !
public class ScreenManager : MonoBehaviour {
  public bool inMainScene = false;

  /// <summary>
  /// 512 x 256 pixels at 32 pixels per unit gives 16 x 8 units.
  /// </summary>
  public static Vector2 renderSize = new Vector2(512, 256) / pixelsPerUnit;
  public float minHorizontalUnits = 12;
  public float verticalUnits = 4;

  public const float pixelsPerUnit = 32;

  const string WindowWidth = "WidthInWindowMode";
  const string WindowHeight = "HeightInWindowMode";
  const string ScreenWidth = "WidthInFullscreen";
  const string ScreenHeight = "HeightInFullscreen";
  const string FullScreen = "full screen";

  Transform _screenQuad;
  Mesh _screenQuadMesh;

  void Awake() {
    if (!inMainScene) {
      // When neither key is stored, no earlier run has saved any settings.
      if (!PlayerPrefs.HasKey(ScreenWidth) && !PlayerPrefs.HasKey(WindowWidth)) {
        // if the player prefs are not set (meaning it's the first time the game is started)
        // and if the current screen resolution is fullscreen, but using a wrong size ...
        if (Screen.fullScreen) {
          // On first run only a low fullscreen resolution is replaced; window mode and larger
          // fullscreen sizes are left as they are.
          if (Screen.width < 1024 || Screen.height < 768) { // Fullscreen resolution is to low!
            StoreNativeResolution();

            // ... set the right resolution ...
            Screen.SetResolution(PlayerPrefs.GetInt(ScreenWidth), PlayerPrefs.GetInt(ScreenHeight), true);
          }
        }
      } else {
        // otherwise check the player prefs for the previously saved state; a low or missing
        // fullscreen size is replaced only in fullscreen mode, as storing it marks that mode
        if (PlayerPrefs.GetInt(FullScreen, 1) == 1 && (PlayerPrefs.GetInt(ScreenWidth) < 1024 || PlayerPrefs.GetInt(ScreenHeight) < 768)) {
          StoreNativeResolution();
        }
        // Either screen or window mode.
        if (PlayerPrefs.GetInt(FullScreen, 1) == 1) {
          Screen.SetResolution(PlayerPrefs.GetInt(ScreenWidth), PlayerPrefs.GetInt(ScreenHeight), true);
        } else {
          Screen.SetResolution(PlayerPrefs.GetInt(WindowWidth), PlayerPrefs.GetInt(WindowHeight), false);
        }
      }
    } else {
      _screenQuad = Require.ChildWithTag("ScreenQuad", this);
      // MeshFilter.mesh gives this object its own mesh instance, so the UV edits in Update leave
      // the shared asset untouched.
      _screenQuadMesh = Require.Component<MeshFilter>(_screenQuad).mesh;
    }
  }

  void StoreNativeResolution() {
    // The last entry is taken as the highest resolution; an empty list would throw.
    Resolution resolution = Screen.resolutions[Screen.resolutions.Length-1];

    // Use highest resolution as fullscreen (will be adjusted depending on the actual screen)
    PlayerPrefs.SetInt(ScreenWidth, resolution.width);
    PlayerPrefs.SetInt(ScreenHeight, resolution.height);
    // Every call also marks fullscreen as the saved mode.
    PlayerPrefs.SetInt(FullScreen, 1);
    PlayerPrefs.Save();
  }

  void Update() {
    if (inMainScene) {
      // The quad shows the middle verticalUnits of the render texture; e.g. 4 of 8 units gives h =
      // 0.25 and v from 0.25 to 0.75. The UV order assumes vertices bottom-left, top-right,
      // bottom-right, top-left.
      float h = 0.5f * verticalUnits / renderSize.y;
      _screenQuad.localScale = new Vector3(renderSize.x, verticalUnits, 1f);

      Vector2[] uv = _screenQuadMesh.uv;
      uv[0] = new Vector2(0f, 0.5f - h);
      uv[1] = new Vector2(1f, 0.5f + h);
      uv[2] = new Vector2(1f, 0.5f - h);
      uv[3] = new Vector2(0f, 0.5f + h);
      _screenQuadMesh.uv = uv;

      // Devise a scaling factor to fit the minima. 
      // We want the maximum number of pixels that we know will fit, 
      // so we round down at all times to favor scaled up smaller view.
      float vZoom = Screen.height / (verticalUnits * pixelsPerUnit);
      float hZoom = Screen.width / (minHorizontalUnits * pixelsPerUnit);
      float pixelScale = Mathf.Min(vZoom, hZoom);

      // Then round to prettier pixel coords (if closer to a whole number).
      if (pixelScale > 1 && pixelScale < 5) {
        // Only scales strictly between 1 and 5 are floored; e.g. 1280 x 720 gives min(5.625,
        // 3.33), floored to 3, and an orthographic size of 720 / 32 / 2 / 3 = 3.75.
        pixelScale = Mathf.Floor(pixelScale);
      }
      // Orthographic size is half the view height in units, so each unit covers 32 x pixelScale
      // screen pixels.
      GetComponent<Camera>().orthographicSize = Screen.height / pixelsPerUnit / 2f / pixelScale;
    }
  }

  public void SetFullScreen(bool fullScreenEnabled) {
    // Toggle fullscreen.
    if (Screen.fullScreen != fullScreenEnabled) {
      if (!fullScreenEnabled) {
        // Without a saved window size, half the current desktop resolution is used.
        Resolution resolution = Screen.currentResolution;
        
        // ... set the right resolution ...
        resolution.width = PlayerPrefs.GetInt(WindowWidth, resolution.width / 2);
        resolution.height = PlayerPrefs.GetInt(WindowHeight, resolution.height / 2);

        Screen.SetResolution(resolution.width, resolution.height, false);
      } else {
        // The window size is saved before switching, so leaving fullscreen can restore it.
        PlayerPrefs.SetInt(WindowWidth, Screen.width);
        PlayerPrefs.SetInt(WindowHeight, Screen.height);

        StoreNativeResolution();

        // ... set the right resolution ...
        Screen.SetResolution(PlayerPrefs.GetInt(ScreenWidth), PlayerPrefs.GetInt(ScreenHeight), true);
      }
    }
  }

  /// <summary>
  /// The mode is saved on exit. In fullscreen the highest resolution is stored instead of the
  /// current one.
  /// </summary>
  void OnDestroy() {
    // Check if we're exiting fullscreen.
    if (Screen.fullScreen) {
      // Global fullscreen resolution setting.
      StoreNativeResolution();
    } else { // Store window resolution and fullscreen state.
      PlayerPrefs.SetInt(WindowWidth, Screen.width);
      PlayerPrefs.SetInt(WindowHeight, Screen.height);
      PlayerPrefs.SetInt(FullScreen, 0);
      PlayerPrefs.Save();
    }
  }
}
