/*
 * Fades the on-screen day counter, the game-over texts and a vignette sprite. Awake hides every
 * text at once. ShowGameOverText runs a timed sequence: it picks a font for the current language,
 * shows the day count in lowercase Roman numerals with a particle reveal sized to the text width,
 * shifts that text from a glow color to a dark one, and finally shows the restart hint. Hide fades
 * everything out over one second.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ParticlePlayground;
using UnityEngine;
using UnityEngine.UI;

public class TextOverlay : MonoBehaviour
{
    void Awake()
    {
        // A zero duration applies the alpha immediately, so the texts start invisible with no
        // fade.
        dayCounter.CrossFadeAlpha(0.0f, 0.0f, false);
        gameOverText.CrossFadeAlpha(0.0f, 0.0f, false);
        gameOverDays.CrossFadeAlpha(0.0f, 0.0f, false);
        gameOverDaysPanel.CrossFadeAlpha(0.0f, 0.0f, false);
        restartHint.CrossFadeAlpha(0.0f, 0.0f, false);
    }

    public void ShowVignette()
    {
        vignette.DOFade(0.6f, 1.0f);
    }

    public void ShowGameOverText(int numDays, string text, string restartText = "")
    {
        StartCoroutine(ShowGameOverTextInternal(numDays, text, restartText));
    }

    private IEnumerator ShowGameOverTextInternal(int numDays, string text, string restartText)
    {
        // Only the game-over message text switches font and size; the days and hint texts are
        // untouched.
        AdjustFontToAlphabet(Controllers.language.current.standardAlphabet);
        
        gameOverDays.text = HelperFunctions.RomanNumeral(numDays).ToLower();
        gameOverText.text = text;
        restartHint.text = restartText;

        // Starts from the glow color; later in the sequence DOColor shifts it to textDark over
        // five seconds.
        gameOverDays.color = textGlow;
        
        // The panel appears almost at once and the message over two seconds. The days number is
        // revealed one second after the start.
        gameOverDaysPanel.CrossFadeAlpha(1.0f, 0.2f, false);
        gameOverText.CrossFadeAlpha(1.0f, 2.0f, false);

        yield return new WaitForSeconds(1.0f);

        // Enable the particles to reveal the days.
        RectTransform daysRect = gameOverDays.GetComponent<RectTransform>();
        // Takes the centers of the left and right edges of the days text rect in local space and
        // converts them to world space. The width is then in world units, matching what the
        // particle scatter uses.
        Vector2 leftPointRaw = daysRect.rect.center - new Vector2(daysRect.rect.width / 2.0f, 0.0f);
        Vector2 rightPointRaw = daysRect.rect.center + new Vector2(daysRect.rect.width / 2.0f, 0.0f);
        Vector3 leftPointWorld = gameOverDays.transform.TransformPoint(leftPointRaw);
        Vector3 rightPointWorld = gameOverDays.transform.TransformPoint(rightPointRaw);
        float width = rightPointWorld.x - leftPointWorld.x;

        // The scatter spans plus and minus half the width, so text 4 units wide scatters particles
        // from -2 to 2 along x.
        particles.sourceScatterMin.x = -width/2.0f;
        particles.sourceScatterMax.x = width/2.0f;
        
        gameOverDays.CrossFadeAlpha(1.0f, 0.1f, false);
        particles.gameObject.SetActive(true);
        
        daysAppearSound.Play();
        yield return new WaitForSeconds(2.0f);
        
        // Transition to real color.
        gameOverDays.DOColor(textDark, 5f);

        // The restart hint fades in six seconds after the sequence starts, three seconds into the
        // color change.
        yield return new WaitForSeconds(3.0f);
        
        restartHint.CrossFadeAlpha(1.0f, 1.0f, false);
    }

    private void AdjustFontToAlphabet(bool standardAlphabet = true)
    {
        if (standardAlphabet)
        {
            gameOverText.font = standardFont;
            gameOverText.fontSize = standardSize;
        }
        else
        {
            gameOverText.font = altFont;
            gameOverText.fontSize = altSize;
        }
    }


    public void ShowDayCounter(int numDays)
    {
        StartCoroutine(ShowDayCounterInternal(numDays));
    }

    private IEnumerator ShowDayCounterInternal(int numDays)
    {
        dayCounter.text = HelperFunctions.RomanNumeral(numDays).ToLower();

        dayCounter.CrossFadeAlpha(1.0f, 0.3f, false);

        // The counter stays fully visible for about ten seconds, then fades out over one.
        yield return new WaitForSeconds(10.0f);

        dayCounter.CrossFadeAlpha(0.0f, 1.0f, false);
    }

    public void Hide()
    {
        dayCounter.CrossFadeAlpha(0.0f, 1.0f, false);
        gameOverText.CrossFadeAlpha(0.0f, 1.0f, false);
        gameOverDays.CrossFadeAlpha(0.0f, 1.0f, false);
        gameOverDaysPanel.CrossFadeAlpha(0.0f, 1.0f, false);
        restartHint.CrossFadeAlpha(0.0f, 1.0f, false);
        
        vignette.DOFade(0.0f, 1.0f);
    }

    public SpriteRenderer vignette;
    public Text dayCounter;
    public Text gameOverDays;
    public Text gameOverText;
    public Image gameOverDaysPanel;
    public Text restartHint;
    public PlaygroundParticlesC particles;
    public Color textGlow;
    public Color textDark;
    public AudioEmitter daysAppearSound;
    [Header("Font Options")]
    public Font standardFont;
    public int standardSize;
    public Font altFont;
    public int altSize;
}
