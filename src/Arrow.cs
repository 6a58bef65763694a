/*
 * Drives a pooled projectile from flight to removal. LateUpdate turns the sprite along its
 * velocity while it flies. Collisions and triggers both go into HitObject, which damages a Living,
 * plays a wall or ground sound, or ignores anything else; it then stops the body and despawns it
 * after a delay. DropInWater is a separate ending that sinks the arrow and splashes before
 * despawning. ShowPerfectShot attaches a particle trail, and both endings detach it so its
 * particles outlive the arrow.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Lean;

public class Arrow : MonoBehaviour
{
    public GameObject trailPrefab;

    [Header("Sounds")]
    public AudioEmitter wallHitSound;
    public AudioEmitter groundHitSound;
    public AudioEmitter waterHitSound;

    public GameObject archer;
    public int hitDamage = 1;

    [Header("Internal")]
    public bool orientToVelocity = true;

    Rigidbody2D _rigidBody;
    Collider2D _collider;
    ObjectPool _splashPool;
    GameObject _trail;

    // ******* UNITY MESSAGES *******

    void Awake() {
        _rigidBody = Require.Component<Rigidbody2D>(this);
        _collider = Require.Component<Collider2D>(this);
    }

    /// <summary>
    /// Pooled instances come back with the state HitObject left them in, so physics, collider and
    /// orientation are restored, and the last flight's trail let go, on each spawn.
    /// </summary>
    void OnEnable() {
        _rigidBody.isKinematic = false;
        _collider.enabled = true;
        orientToVelocity = true;
        _trail = null;
    }

    /// <summary>
    /// The splash pool is fetched here before the coroutine starts, so DropInWaterInternal has to
    /// be started through this method.
    /// </summary>
    public void DropInWater() {
        _splashPool = ObjectPool.GetPool(Controllers.holder.splashMidPrefab);
        StartCoroutine(DropInWaterInternal());
    }

    public void ShowPerfectShot() {
        _trail = ObjectPool.GetPool(trailPrefab).GetInstance(Vector3.zero);
        _trail.transform.SetParent(transform, false);
        _trail.GetComponent<ParticlePlayground.PlaygroundParticlesC>().Emit(true);
        GetComponent<SpriteFX>().BlinkOverlay();
    }

    IEnumerator DropInWaterInternal() {
        _collider.enabled = false;

        // With its collider off, the arrow keeps moving under its rigidbody, and the splash waits
        // until it drops below a random depth between -0.8 and -0.2.
        var randomSink = Random.Range(-0.8f, -0.2f);
        transform.DOMoveZ(-2, 0.5f);
        while (transform.position.y > randomSink) {
            yield return null;
        }

        var splash = _splashPool.GetInstance(transform.position + new Vector3(0f, 0.125f, -0.01f));
        splash.GetComponent<Animator>().Play("Splash", -1, 0f);
        waterHitSound.Play(transform.position);

        if (_trail != null) {
            // Unparenting while keeping the world position, then stopping emission, lets the
            // trail's live particles finish instead of vanishing with the despawned arrow.
            _trail.transform.SetParent(null, true);
            _trail.GetComponent<ParticlePlayground.PlaygroundParticlesC>().Emit(false);
        }
        LeanPool.Despawn(gameObject);
    }

    void LateUpdate() {
        if (orientToVelocity) {
            // Atan2 gives the flight angle in degrees: a velocity of (1, 1) yields 45 and (0, -1)
            // yields -90.
            var rotZ = Mathf.Atan2(_rigidBody.velocity.y, _rigidBody.velocity.x) * Mathf.Rad2Deg;
            transform.eulerAngles = new Vector3(0f, 0f, rotZ);
        }
    }

    void OnCollisionEnter2D(Collision2D collision) {
        HitObject(collision.gameObject, true);
    }

    void OnTriggerEnter2D(Collider2D collider) {
        // Trigger contacts pass physicalHit false, so a wall reached by trigger is not handled as
        // a wall and counts only if it is tagged Ground.
        HitObject(collider.gameObject, false);
    }

    void HitObject(GameObject target, bool physicalHit) {
        var despawnDelay = 2f;
        var wallBounce = false;

        var living = target.GetComponentInParent<Living>();
        var wall = target.GetComponentInParent<Wall>();

        if (living != null) {
            living.ReceiveHit(hitDamage, archer);
            // A hit on a living target despawns the arrow after 0.2 s instead of the default 2 s.
            despawnDelay = 0.2f;
        }
        else if (physicalHit && wall != null) {
            wallHitSound.Play(transform.position);
            // Only an undamaged wall can deflect the arrow, with even odds; a bounce skips the
            // freeze below, so physics carries the arrow off.
            if (wall.hitPoints >= wall.maxHitPoints) {
                wallBounce = Random.value < 0.5f;
            }
        }
        else if (target.tag == "Ground") {
            groundHitSound.Play(transform.position);
        }
        else {
            // Anything else is ignored, and the arrow keeps flying with its collider on.
            return;
        }

        if (_trail != null) {
            _trail.transform.SetParent(null, true);
            _trail.GetComponent<ParticlePlayground.PlaygroundParticlesC>().Emit(false);
        }

        if (!wallBounce) {
            _rigidBody.isKinematic = true;
            _rigidBody.velocity = Vector2.zero;
            _rigidBody.angularVelocity = 0f;
        }

        // Turning off the collider and the orientation stops further hits and rotation until
        // OnEnable restores them on the next spawn.
        _collider.enabled = false;
        orientToVelocity = false;
        LeanPool.Despawn(gameObject, despawnDelay);
    }
}
