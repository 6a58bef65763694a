/*
 * Base for objects the player pays coins into. It lays out one hidden coin indicator per coin of
 * the price and tracks whether payment is allowed for its tag through the payable controller.
 * Select shows particles, highlight children and a glow that fades over eight seconds; Highlight
 * flashes the glow; Deselect undoes Select. Subclasses decide CanPay and Pay, and
 * TransactionComplete calls Pay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ParticlePlayground;

[RequireComponent(typeof(Collider2D))]
public abstract class Payable : MonoBehaviour
{
    public int price = 1;
    public Vector2 floatingCoinPosition = new Vector2(0f, 2.8f);
    public float floatingCoinSpacing = .4f;
    public bool allowPayment = true;
    public ObjectPoolSpawner particleSpawner;
    public bool glowOnSelect;
    /// <summary>
    /// The alpha here scales the faded glow, so the default of zero gives no overlay alpha.
    /// </summary>
    public Color glowColor = new Color(255f / 255f, 206f / 255f, 78f / 255f, 0f);

    protected List<GameObject> _highlightObjects;
    private List<SpriteRenderer> _coinIndicators;
    private PlaygroundParticlesC _particles;
    protected SpriteFX[] _spriteFXs;
    protected bool _hasStarted;
    private Coroutine _fadeRoutine;

    #region Virtual Methods

    /// <summary>
    /// Overriden by subclasses to determine if the payable can be paid.
    /// </summary>
    public virtual bool CanPay() {
        return allowPayment;
    }

    /// <summary>
    /// Paid for
    /// </summary>
    public abstract void Pay();
    #endregion

    public virtual void Awake() {
        // The static subscription is removed in OnDestroy. The inspector's allowPayment is
        // overwritten from the controller by tag.
        PayableController.OnPayableEnabledChange += HandleOnPayableEnabledChange;
        allowPayment = Controllers.payableController.IsEnabled(tag);
        _highlightObjects = new List<GameObject>();
        _coinIndicators = new List<SpriteRenderer>();
        Require.Component<Collider2D>(this);
        if (glowOnSelect) {
            // Without glow, an empty array makes the glow loops do nothing.
            _spriteFXs = Require.ComponentsInChildren<SpriteFX>(this);
        } else {
            _spriteFXs = new SpriteFX[0];
        }
    }

    public virtual void Start() {
        _hasStarted = true;
        // One indicator per coin is placed at its world slot converted to local space, pushed
        // 0.005 back in z, and hidden.
        for (int i = 0; i < price; i++) {
			SpriteRenderer coinIndicator = Instantiate(Controllers.holder.coinIndicator);
            coinIndicator.transform.parent = transform;
            Vector3 localPosition = transform.InverseTransformPoint(FloatingCoinPosition(i));
            localPosition.z += .005f;
            coinIndicator.transform.localPosition = localPosition;
            coinIndicator.gameObject.SetActive(false);
            _coinIndicators.Add(coinIndicator);
        }

        // Direct children tagged PayableHighlight are collected and hidden until Select.
        foreach (Transform t in transform) {
            if (t.CompareTag("PayableHighlight")) {
                _highlightObjects.Add(t.gameObject);
                t.gameObject.SetActive(false);
            }
        }
    }

    void HandleOnPayableEnabledChange() {
        allowPayment = Controllers.payableController.IsEnabled(tag);
    }

    public Vector3 FloatingCoinPosition(int index) {
        Vector3 result = transform.TransformPoint(floatingCoinPosition);
        // Up to six coins sit in one row. Larger prices split into a top row of ceil(price/2) and
        // a bottom row 0.4 higher. For example, with price 7 the top row holds 4 and index 5 is
        // slot 1 of 3 in the other row.
        if (price < 7) {
            result += FloatingCoinInRow(index, price);
        }
        else {
            int numInTop = Mathf.CeilToInt(price / 2f);
            int numInBottom = price - numInTop;
            if (index < numInTop) {
                result += FloatingCoinInRow(index, numInTop);
            }
            else {
                result += FloatingCoinInRow(index - numInTop, numInBottom);
                result.y += .4f;
            }
        }
        return result;
    }
	
	Vector3 FloatingCoinInRow(int index, int numInRow) {
        // Each row is centred on x 0. With spacing 0.4 and three coins, x is -0.4, 0 and 0.4, and
        // y = 0.3(cos x - 1) dips the outer coins by about 0.024.
        float length = floatingCoinSpacing * (numInRow - 1);
        float x = -0.5f * length + index * floatingCoinSpacing;
        return new Vector3(x, 0.3f * (Mathf.Cos(x) - 1), -0.01f);
    }

    public void Select() {
        // Particles are spawned only once per selection and loop until Deselect.
        if (particleSpawner != null && _particles == null) {
            _particles = particleSpawner.Spawn().GetComponent<PlaygroundParticlesC>();
            _particles.Emit(true);
            _particles.loop = true;
        }

        foreach (GameObject g in _highlightObjects) {
            g.SetActive(true);
        }

        foreach (SpriteFX fx in _spriteFXs) {
            fx.overlay = glowColor;
        }

        // Restarting resets the fade to full glow.
        if (_fadeRoutine != null) {
            StopCoroutine(_fadeRoutine);
        }
        _fadeRoutine = StartCoroutine(FadeSelection());
    }

    private IEnumerator FadeSelection() {
        float duration = 8;
        float elapsed = 0f;
        while (elapsed < duration) {
            elapsed += Time.deltaTime;
            yield return null;

            // The alpha falls linearly from 1 to 0.2 over eight seconds and then stays; at four
            // seconds it is 0.6.
            float amount = (1f - elapsed / duration) * 0.8f + 0.2f;
            foreach (SpriteFX spriteFX in _spriteFXs) {
                spriteFX.overlayAlpha = glowColor.a * amount;
            }
            foreach (SpriteRenderer indicator in _coinIndicators) {
                indicator.color = new Color(1f, 1f, 1f, amount);
            }
        }
        _fadeRoutine = null;
    }

    public void Highlight()
    {
        // Stopping the fade leaves the overlay at its current alpha before the flash.
        if (_fadeRoutine != null) {
            StopCoroutine(_fadeRoutine);
        }
        if (glowOnSelect) {
            StartCoroutine(HighlightInternal());
        }
    }

    private IEnumerator HighlightInternal() {
        yield return new WaitForSeconds(.15f);
        foreach (SpriteFX spriteFX in _spriteFXs) {
            spriteFX.FlashOverlay(.45f, .3f, glowColor);
        }
    }

    public void Deselect()
    {
        if (_fadeRoutine != null) {
            StopCoroutine(_fadeRoutine);
        }
        if (_particles != null) {
			// Releasing the reference lets the next Select spawn fresh particles.
			_particles.Emit(false);
			_particles.loop = false;
			_particles = null;
            
        }
		foreach (GameObject g in _highlightObjects) {
            g.SetActive(false);
        }
        if (glowOnSelect) {
            foreach (SpriteFX spriteFX in _spriteFXs) {
                spriteFX.overlayAlpha = 0;
            }
        }
    }

    public void TransactionComplete() {
        Pay();
    }

    public virtual void OnDestroy() {
        PayableController.OnPayableEnabledChange -= HandleOnPayableEnabledChange;
    }

    public virtual void OnDrawGizmos() {
        Gizmos.color = Color.yellow;
        for (int i = 0; i < price; i++) {
            Vector3 center = FloatingCoinPosition(i);
            center.y += 0.15625f; // push up from icon a little
            Gizmos.DrawWireSphere(center, 0.16f);
        }
    }
}

/// <summary>
/// A banner that accepts payment only while the coat of arms is not stored; paying stores it and
/// blinks the sprites.
/// </summary>
public class PayableBanner : Payable
{

    public override void Awake() {
        base.Awake();
    }

    public override bool CanPay() {
        return base.CanPay() && !Controllers.kingdom.coatOfArms.stored;
    }

    public override void Pay() {
        Controllers.kingdom.coatOfArms.Store();
        foreach (SpriteFX spriteFX in _spriteFXs) {
            spriteFX.BlinkOverlay();
        }
    }
}
