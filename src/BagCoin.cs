/*
 * Animates one coin inside a coin bag. Reset prepares the coin's layer, tint, depth and tilt. When
 * the coin lands on something, it starts a three-second freeze that makes the body kinematic; a
 * fresh coin also blinks once, and the touch sound plays once on contact with another coin.
 * Entering a trigger counts as falling out of the bag: the coin unfreezes, stops its coroutines,
 * turns off its collider, reports to bag and fades, so bag must be set first.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SpriteFX))]
[RequireComponent(typeof(Rigidbody2D))]
public class BagCoin : MonoBehaviour
{
    public AudioEmitter coinTouchSound;
    public Color[] colors;

    public CoinBag bag { get; set; }

    SpriteFX _spriteFX;
    Rigidbody2D _rigidbody;
    Collider2D _collider;
    bool _frozen;
    bool _isNew;
    bool _playedSound;

    void Awake() {
        _spriteFX = Require.Component<SpriteFX>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _collider = Require.ComponentInChildren<Collider2D>(this);
    }

    public void Reset(bool backLayer, int nthCoin, bool stack = true) {
        _isNew = true;
        _frozen = false;
        _playedSound = false;
        _rigidbody.isKinematic = false;
        Vector3 newPosition = transform.position;

        float brightness;
        // Loose coins are the dimmest, at 0.8, and sit furthest back in z; back-layer stack coins
        // are 0.9 and front ones are full brightness.
        if (!stack) {
            _collider.gameObject.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
            brightness = 0.8f;
            newPosition.z += 0.02f;
        }
        else {
            if (backLayer) {
                _collider.gameObject.layer = LayerMask.NameToLayer(Layers.Debris1);
                brightness = 0.9f;
                newPosition.z += 0.01f;
            }
            else {
                brightness = 1f;
                _collider.gameObject.layer = LayerMask.NameToLayer(Layers.Debris2);
            }
        }

        // Tints cycle through colors by coin number: with four colors, nthCoin 6 gives colors[2].
        // Scaling by brightness also scales alpha, so alpha is reset to 1.
        var colorIdx = nthCoin % colors.Length;
        var color = colors[colorIdx] * brightness;
        color.a = 1f;
        GetComponent<SpriteRenderer>().color = color;
        transform.position = newPosition;
        // The int overload of Random.Range gives whole degrees from -30 to 29.
        transform.localEulerAngles = new Vector3(0, 0, Random.Range(-30, 30));
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if (!_frozen) {
            StartCoroutine(Freeze());
        }
        if (_isNew) {
            Blink(0.5f);
        }
        if (!_playedSound && collision.gameObject.GetComponent<BagCoin>() != null) {
            coinTouchSound.Play(Controllers.kingdom.player.transform.position);
            _playedSound = true;
        }
    }

    void OnTriggerEnter2D() {
        // The collider check makes this run only once, since the collider is turned off right
        // after.
        if (_collider.enabled) {
            UnFreeze();
            StopAllCoroutines();
            _collider.enabled = false;
            bag.CoinFell(this);
            _spriteFX.FadeOut(0.1f);
        }
    }

    public void Blink(float delay) {
        StartCoroutine(BlinkInternal(delay));
    }

    IEnumerator BlinkInternal(float delay) {
        // Cleared before the wait, so collisions during the delay start no second blink.
        _isNew = false;
        yield return new WaitForSeconds(delay);

        const float blinkDuration = 0.2f;
        var elapsed = 0f;
        while (elapsed < blinkDuration) {
            elapsed += Time.deltaTime;
            _spriteFX.overlayAlpha = (elapsed / blinkDuration);
            yield return null;
        }

        var rot = transform.eulerAngles;
        // Folds the angle into -90..90: 200 becomes 20 and 350 becomes -10.
        rot.z = ((rot.z + 90f) % 180f) - 90f;
        transform.eulerAngles = rot;

        _spriteFX.overlayAlpha = 0f;
    }

    IEnumerator Freeze() {
        // Set at once, so repeated contacts during the wait start no further freeze.
        _frozen = true;
        const float freezeDelay = 3f;
        yield return new WaitForSeconds(freezeDelay);
        _rigidbody.isKinematic = true;
    }

    public void UnFreeze() {
        _frozen = false;
        _rigidbody.isKinematic = false;
    }
}
