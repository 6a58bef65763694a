/*
 * A tutorial hint label that starts hidden, with Update disabled. Show, after its delay, enables
 * Update. Update fades the text in once the player is within appearRange, or at once if showNow is
 * set. The text's alpha follows the ambient brightness. Optional coroutines spawn trails toward
 * the hint and destroy it after the player has been near it. Text is rebuilt on every language
 * change.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HintText : MonoBehaviour {

    public float appearRange = 7f;
    public float trailInterval = 10f;

    public Hint hint;
    public AudioEmitter stepStartedSound;
    public TutorialTrail trailPrefab;
    public bool selfDestruction;
    
    private bool _visible;
    private bool _showNow;
    private bool _playSound;

    /// <summary>
    /// Each access searches the children again.
    /// </summary>
    private Text _label
    {
        get { return GetComponentInChildren<Text>(); }
    }

    private Language _language
    {
        get { return FindObjectOfType<Language>(); }
    }

    private void Awake()
    {
        // Hides the label instantly, and disabling keeps Update from running until ShowInternal
        // enables it.
        _label.CrossFadeAlpha(0, 0, false);
        Language.OnLanguageChanged += HandleOnLanguageChanged;
        enabled = false;
    }

    private void Start()
    {
        SetText();
    }
    
    private void HandleOnLanguageChanged()
    {
        SetText();
    }

    public void Show(bool showTrail = true, float delay = 0, bool usePlayerPosition = false, bool showNow = false, bool playSound = true)
    {
        _showNow = showNow;
        _playSound = playSound;
        // When hint text is turned off, Show does nothing and the hint never appears.
        if (Controllers.tutorialController.showText)
        {
            StartCoroutine(ShowInternal(delay, usePlayerPosition));
            if (showTrail)
            {
                StartCoroutine(SpawnTrail());
            }
        }
    }

    private IEnumerator ShowInternal(float delay, bool usePlayerPosition)
    {
        yield return new WaitForSeconds(delay);
        if (usePlayerPosition)
        {
            // Only x moves to the player; y and z stay.
            Vector3 position = transform.position;
            position.x = Controllers.kingdom.player.transform.position.x;
            transform.position = position;
        }
        enabled = true;
    }

    public void Update()
    {
        if (!_visible)
        {
            // Once visible it never checks again. The fade targets the ambient colour's grayscale,
            // so darker ambient light gives fainter text.
            if (_showNow || Mathf.Abs(Controllers.kingdom.player.transform.position.x - transform.position.x) < appearRange)
            {
                _visible = true;
                if (_playSound)
                {
                    stepStartedSound.Play(transform.position, 0);
                }
                float ambientGrayscale = Controllers.blender.state.ambientColor.value.grayscale;
                _label.CrossFadeAlpha(ambientGrayscale, 0.8f, false);

                if (selfDestruction)
                {
                    StartCoroutine(SelfDestruct());
                }
            }
        }
    }

    private IEnumerator SelfDestruct()
    {
        while (true)
        {
            // After the player comes within 4 units, waits 10 seconds, then fades out. The Destroy
            // in the fade ends this loop too.
            if (Mathf.Abs(Controllers.kingdom.player.transform.position.x - transform.position.x) < 4)
            {
                yield return new WaitForSeconds(10);
                yield return StartCoroutine(FadeOutInternal());
            } 
            else
            {
                yield return null;
            }           
        }
    }

    public void FadeOut()
    {
        if (Controllers.tutorialController.showText)
        {
            StartCoroutine(FadeOutInternal());
        }
    }

    private IEnumerator FadeOutInternal()
    {
        // Pauses 0.5 s, fades over 0.8 s like the fade-in, then destroys the hint.
        yield return new WaitForSeconds(0.5f);
        _label.CrossFadeAlpha(0, 0.8f, false);
        yield return new WaitForSeconds(0.8f);
        Destroy(gameObject);
    }

    private IEnumerator SpawnTrail()
    {
        while (true)
        {
            // Trails spawn only while the player is more than 8 units right of the hint, checked
            // every trailInterval.
            if (Controllers.kingdom.player.transform.position.x - transform.position.x > 8)
            {
                TutorialTrail trail = Instantiate(trailPrefab);
                trail.targetHint = this;
            }
            yield return new WaitForSeconds(trailInterval);
        }
    }

    public void SetText()
    {
        if (_label == null)
        {
            // Logs and returns when no Text child exists.
            Debug.LogWarningFormat(this, "Label is null");
            return;
        }
        // Hint values not listed here leave the text unchanged.
        switch (hint)
        {
            case Hint.Move:
                _label.text = Language.GetCurrent().hintMove;
                break;

            case Hint.Introduction:
                // The first playthrough shows the introduction; later ones alternate. Count 2
                // picks introductionRetry and count 3 picks introductionRetry2.
                if (GlobalState.numberOfPlaythroughsInCurrentSession == 1)
                {
                    _label.text = Language.GetCurrent().introduction;
                }
                else
                {
                    string[] retryLines = { Language.GetCurrent().introductionRetry, Language.GetCurrent().introductionRetry2 };
                    _label.text = retryLines[GlobalState.numberOfPlaythroughsInCurrentSession % retryLines.Length];
                }
                break;

            case Hint.LightFire:
                _label.text = Language.GetCurrent().hintLightCampfire;
                break;

            case Hint.PromoteBeggar:
                _label.text = Language.GetCurrent().hintPromoteBeggar;
                break;

            case Hint.BuyBow:
                _label.text = Language.GetCurrent().hintBuyBow;
                break;

            case Hint.BuyHammer:
                _label.text = Language.GetCurrent().hintBuyHammer;
                break;

            case Hint.Run:
                _label.text = Language.GetCurrent().hintRun;
                break;

            case Hint.BuildWall:
                _label.text = Language.GetCurrent().hintBuildWall;
                break;

            case Hint.WaitForWall:
                _label.text = Language.GetCurrent().hintWaitForWall;
                break;

            case Hint.FinalHint:
                _label.text = Language.GetCurrent().hintFinal;
                break;

            case Hint.SkipIntro:
                _label.text = Language.GetCurrent().hintSkipIntro;
                break;
        }
    }

    void OnDestroy()
    {
        // Unsubscribes from the static event so it stops calling this destroyed hint.
        Language.OnLanguageChanged -= HandleOnLanguageChanged;
    }
}
