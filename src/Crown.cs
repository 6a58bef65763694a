/*
 * Drives a dropped crown. On Start the camera follows it and game time eases toward
 * finalTimescale. On ground contact it restores normal speed, becomes kinematic, rises to
 * hoverHeight.min, then bobs within hoverHeight with a pulsing glow until it is picked up or its
 * body stops being kinematic. MoveToHead, run as a coroutine by the caller, cancels the hover and
 * slides the crown onto a target's head over 0.2 s. It then parents the crown there and can
 * destroy it 0.8 s later.
 */
using System.Collections;
using DG.Tweening;
using ParticlePlayground;
using UnityEngine;

public class Crown : MonoBehaviour
{
    private const float MoveToHeadTime = 0.2f;

    public FloatRange hoverHeight = new FloatRange(1.3f, 1.5f);

    public float finalTimescale;
    public float transitionDuration;
    public AnimationCurve transition;
    
    [Header("Links")]
    public PlaygroundParticlesC particles;
    public SpriteFX glow;
    
    private CameraDolly _dolly;
    private Droppable _droppable;
    private Rigidbody2D _rigidbody;
    private Collider2D _collider;
    private SpriteFX _spriteFX;
    private PlaygroundParticlesC _particles;
    
    private bool _hovering;
    private IEnumerator _hoverCoroutine;
    private Coroutine _slowDown;

    void Awake()
    {
        _dolly = Camera.main.GetComponent<CameraDolly>();
        _droppable = Require.Component<Droppable>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _collider = Require.Component<Collider2D>(this);
        _spriteFX = Require.Component<SpriteFX>(this);
        _particles = Require.ComponentInChildren<PlaygroundParticlesC>(this);

        // Hover turns the collider on and MoveToHead turns it off again.
        _collider.enabled = false;
    }

    void Start()
    {
        _dolly.SetTarget(gameObject, false, false);
        // The handle is kept so Hover can stop this slow-down before it tweens back to normal
        // speed.
        _slowDown = StartCoroutine(TweenTimescale(endValue: finalTimescale, duration: transitionDuration));
    }

    // ReSharper disable once RedundantAssignment
    private IEnumerator TweenTimescale(float endValue, float duration)
    {
        // Interpolates from the timescale at call time along the transition curve, stepping by
        // unscaled time so the duration is in real seconds however slow the clock runs. For
        // example, start 1, end 0.2 and a curve value of 0.5 give 0.6. A duration of 0 skips the
        // loop and sets endValue at once.
        float elapsedTime = 0;
        var startValue = Time.timeScale;
        while (elapsedTime < duration)
        {
            Time.timeScale = startValue + (endValue - startValue) * transition.Evaluate(elapsedTime / duration);
            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }
        Time.timeScale = endValue;
    }

    IEnumerator Hover()
    {
        // Restores normal speed over the same 0.2 s used for the move to the head, ending the
        // slow-down first if it is still running, so it cannot set the slow value again.
        StopCoroutine(_slowDown);
        StartCoroutine(TweenTimescale(endValue: 1f, duration: MoveToHeadTime)); // undo slow-mo

        _hovering = true;
        _collider.enabled = true;

        // WaitForSeconds counts scaled time, so this wait stretches while the timescale is still
        // below 1.
        yield return new WaitForSeconds(1);
        _rigidbody.isKinematic = true;
        
        transform.DOMoveY(hoverHeight.min, 0.3f);
        transform.DORotate(new Vector3(0, 0, 0), 0.1f);
        
        yield return new WaitForSeconds(0.3f);
        
        // t advances in scaled time. The loop ends once the Droppable reports pickedUp or
        // something else makes the body non-kinematic.
        for (float t = 0; !_droppable.pickedUp && _rigidbody.isKinematic; t += Time.deltaTime)
        {
            var p = transform.position;
            // Maps sin from −1..1 onto min..max. With 1.3 and 1.5 the crown sits at 1.4 when t is
            // 0 and peaks at 1.5 when sin reaches 1.
            p.y = (Mathf.Sin(t) + 1) * 0.5f * (hoverHeight.max - hoverHeight.min) + hoverHeight.min;
            transform.position = p;
            
            // The glow alpha swings between 0.1 and 0.5.
            glow.alpha = 0.3f + 0.2f * Mathf.Sin(t * 1.7f);
            
            yield return null;
        }
        
        _particles.Emit(false);
    }

    public IEnumerator MoveToHead(GameObject target, Vector3 headPosition, bool destroyAfter)
    {
        // _hovering is only true once Hover has started, which is after _hoverCoroutine was
        // assigned.
        if (_hovering)
            StopCoroutine(_hoverCoroutine);
        _particles.Emit(false);

        // Collisions and physics are switched off so nothing pushes the crown during the slide.
        _droppable.fake = true;
        _collider.enabled = false;
        _rigidbody.isKinematic = true;
        transform.DORotate(new Vector3(0, 0, 0), 0.1f);
        
        float timer = 0;
        var start = transform.position;
        // The end point is recomputed each frame so the crown follows a moving target. Lerp clamps
        // the fraction, and the position is snapped to the exact end afterwards.
        while (timer < MoveToHeadTime)
        {
            timer += Time.deltaTime;
            var end = target.transform.position + headPosition;
            transform.position = Vector3.Lerp(start, end, timer / MoveToHeadTime);
            yield return null;
        }
        transform.position = target.transform.position + headPosition;

        _spriteFX.BlinkOverlay();
        glow.FadeOut(0.4f);
        // Parenting keeps the crown on the head as the target moves.
        transform.SetParent(target.transform);
        
        yield return new WaitForSeconds(0.8f);

        if (destroyAfter)
            Destroy(gameObject);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // _hovering is never cleared, so only the first ground contact starts Hover.
        if (!_hovering)
            if (collision.gameObject.tag == "Ground")
            {
                _hoverCoroutine = Hover();
                StartCoroutine(_hoverCoroutine);
            }
    }
}
