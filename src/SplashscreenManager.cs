/*
 * Plays the startup logos by fading a curtain sprite in and out between them, then loads the
 * loading scene. On the first launch, tracked by a stored flag, the sequence cannot be skipped. On
 * later launches, pressing Pay or Start after the first 0.3 seconds stops the sequence and jumps
 * straight to Load.
 */
using System.Collections;
using UnityEngine;
using Rewired;
using DG.Tweening;

public class SplashscreenManager : MonoBehaviour {
  [Header("Links")]
  public SpriteRenderer licoriceLogo;
  public SpriteRenderer ixbelorLogo;
  public SpriteRenderer jalreRenLogo;
  public SpriteRenderer nordicGameLogo;
  public SpriteRenderer curtain;

  Rewired.Player _rewired;
  bool _canSkip;
  bool _firstTime;

  void Awake() {
    _rewired = ReInput.players.GetPlayer(0);

    _firstTime = PlayerPrefs.GetInt("firstTime", 1) == 1;
    // The flag is cleared at once, so only the very first run gets the unskippable sequence.
    PlayerPrefs.SetInt("firstTime", 0);

    jalreRenLogo.enabled = false;
    nordicGameLogo.enabled = false;
    Cursor.visible = false;
  }

  void Start() {
    StartCoroutine(Splash());
  }

  IEnumerator Splash() {
    yield return new WaitForSeconds(0.3f);
    _canSkip = !_firstTime;
    curtain.DOFade(0, 1);
    yield return new WaitForSeconds(1);
    // These two waits leave the first logos fully shown for about 3 seconds after the 1-second
    // curtain fade.
    yield return new WaitForSeconds(3);
    curtain.DOFade(1, 2);
    yield return new WaitForSeconds(2);
    // Licorice logo fades to black.
    licoriceLogo.enabled = false;
    ixbelorLogo.enabled = false;
    jalreRenLogo.enabled = true;
    curtain.DOFade(0, 2);
    yield return new WaitForSeconds(5);
    curtain.DOFade(1, 2);
    yield return new WaitForSeconds(2);
    jalreRenLogo.enabled = false;
    nordicGameLogo.enabled = true;
    curtain.DOFade(0, 2);
    yield return new WaitForSeconds(5);
    curtain.DOFade(1, 2);
    yield return new WaitForSeconds(2);
    yield return StartCoroutine(Load());
  }

  IEnumerator Load() {
    curtain.DOFade(1, .1f);
    // Skipping is turned off before the scene loads, so a second press cannot restart Load.
    _canSkip = false;
    yield return new WaitForSeconds(.1f);
    Application.LoadLevel("loading");
  }

  void Update() {
    if (_rewired.GetButtonDown("Pay") || _rewired.GetButtonDown("Start")) {
      if (_canSkip) {
        // Stopping every coroutine halts the Splash timeline before Load starts.
        StopAllCoroutines();
        StartCoroutine(Load());
      }
    }
  }
}
