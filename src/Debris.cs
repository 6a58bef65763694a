/*
 * A breakable piece that stays kinematic in place until Crumble drops it with a random sideways
 * impulse. On contacts while dynamic it can spawn pooled dust at the contact point. On ground
 * contact it can also switch layer and shake the camera, and it schedules a fade that deactivates
 * it after about 21 seconds. ResetPosition restores the layout captured in Start so the piece can
 * fall again.
 */
using UnityEngine;

using System.Collections;

[RequireComponent(typeof(SpriteFX))]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(PolygonCollider2D))]
public class Debris : MonoBehaviour
{
    public bool shakeCameraOnGround;
    public bool disableColliderOnGround = true;
    public bool disappear = true;
    public float crumbleForce;
    [Range(0f, 1f)]
    public float crumbleOrder = .5f;

    public GameObject dustParticlesPrefab;

    private Vector3 _originalPosition;
    private int _originalLayer;
    private bool _originalColliderEnabled;
    private PolygonCollider2D _collider;
    private Rigidbody2D _rigidbody;
    private SpriteFX _spriteFX;
    private CameraDolly _cameraDolly;
    private ObjectPool _dustParticlesPool;

    void Awake()
    {
        _collider = Require.Component<PolygonCollider2D>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _spriteFX = Require.Component<SpriteFX>(this);

        // The camera dolly is only fetched when shaking is enabled, and the ground shake relies on
        // it being set here.
        if (shakeCameraOnGround)
            _cameraDolly = Require.Component<CameraDolly>(Camera.main);
    }

    void Start()
    {
        if (dustParticlesPrefab != null)
            _dustParticlesPool = ObjectPool.GetPool(dustParticlesPrefab);

        // Captured in Start as the resting layout that ResetPosition returns to.
        _originalPosition = transform.localPosition;
        _originalLayer = gameObject.layer;
        _originalColliderEnabled = _collider.enabled;
    }

    void OnValidate()
    {
        // Editor check that the layer name begins with Debris.
        if (!(LayerMask.LayerToName(gameObject.layer).StartsWith("Debris")))
            Debug.LogWarning("Not in DebrisX layer.", this);
    }

    public void ResetPosition()
    {
        // Stopping coroutines first keeps a pending fade from hiding the piece after it has been
        // reset.
        StopAllCoroutines();
        gameObject.SetActive(true);
        gameObject.layer = _originalLayer;
        transform.localPosition = _originalPosition;
        transform.rotation = Quaternion.identity;
        _collider.enabled = _originalColliderEnabled;
        _rigidbody.isKinematic = true;
        _rigidbody.velocity = Vector2.zero;
        _rigidbody.angularVelocity = 0f;
        _spriteFX.alpha = 1;
    }

    public void Crumble()
    {
        // Only a resting piece crumbles, so repeated calls do not add more impulses. The direction
        // has x between −0.5 and 0.5 and y of 0.3. Scaling by mass gives light and heavy pieces
        // the same velocity change of direction × crumbleForce.
        if (_rigidbody.isKinematic)
        {
            _collider.enabled = true;
            _rigidbody.isKinematic = false;
            _rigidbody.AddForce(new Vector2(Random.value - 0.5f, 0.3f) * crumbleForce * _rigidbody.mass,
                ForceMode2D.Impulse);
        }
    }

    IEnumerator DisappearLater()
    {
        yield return new WaitForSeconds(20);
        // disappear is read after the 20 s wait, so clearing it in the meantime keeps the piece
        // visible.
        if (disappear)
        {
            _spriteFX.FadeOut(1);
            yield return new WaitForSeconds(1);
            gameObject.SetActive(false);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Resting, kinematic pieces ignore contacts.
        if (!_rigidbody.isKinematic)
        {
            if (_dustParticlesPool != null)
            {
                Vector3 particlesPosition = collision.contacts[0].point;
                particlesPosition.z = transform.position.z;

                GameObject particles = _dustParticlesPool.GetInstance(particlesPosition);
                particles.SetActive(true);
            }

            if (collision.gameObject.tag == "Ground")
            {
                if (disableColliderOnGround)
                    gameObject.layer = LayerMask.NameToLayer(Layers.CollideWithGround);

                if (shakeCameraOnGround)
                    _cameraDolly.Shake(transform.position);
            }

            if (disappear)
                StartCoroutine(DisappearLater());
        }
    }
}
