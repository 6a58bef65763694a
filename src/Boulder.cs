using UnityEngine;

/// <summary>
/// The projectile of the Ogre and the catapult. Held or loaded it is a harmless fake; launched, it
/// hits the first thing of the other side it meets (an Ogre's boulder walls and bumpables, a
/// catapult's the living), then lies stuck in the ground, where an Ogre can pick it up.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class Boulder : MonoBehaviour
{
    public int hitDamage = 1;

    public bool isStuck { get; private set; }

    Rigidbody2D _rigidbody;
    Collider2D _collider;
    GameObject _launcher;
    bool _harmful;

    void Awake()
    {
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _collider = Require.ComponentInChildren<Collider2D>(this);
    }

    public void SetFake()
    {
        isStuck = false;
        _harmful = false;
        _rigidbody.isKinematic = true;
        _rigidbody.velocity = Vector2.zero;
        _collider.enabled = false;
    }

    public void Launch(Vector2 force, GameObject launcher)
    {
        _launcher = launcher;
        _harmful = true;
        _collider.enabled = true;
        _rigidbody.isKinematic = false;
        _rigidbody.AddForce(force, ForceMode2D.Impulse);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        Hit(collision.gameObject);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Hit(other.gameObject);
    }

    void Hit(GameObject target)
    {
        if (isStuck)
        {
            return;
        }
        if (target.CompareTag("Ground"))
        {
            isStuck = true;
            _harmful = false;
            _rigidbody.velocity = Vector2.zero;
            _rigidbody.isKinematic = true;
            return;
        }
        if (!_harmful || _launcher == null)
        {
            return;
        }

        if (_launcher.GetComponent<Enemy>() != null)
        {
            var wall = target.GetComponentInParent<Wall>();
            var bumpable = target.GetComponentInParent<Bumpable>();
            if (wall != null)
            {
                wall.ReceiveHit(hitDamage);
            }
            else if (bumpable != null)
            {
                bumpable.BumpedInto(gameObject, 0, 3, 1.4f);
            }
            else
            {
                return;
            }
        }
        else
        {
            var living = target.GetComponentInParent<Living>();
            if (living == null)
            {
                return;
            }
            living.ReceiveHit(hitDamage, _launcher);
        }
        _harmful = false;
    }
}
