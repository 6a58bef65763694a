/*
 * Runs one bird. While idle, it turns and pecks every two to seven seconds. Fly sends it off and
 * destroys it five seconds later.
 */
using UnityEngine;
using System.Collections;

public class Bird : MonoBehaviour
{
    Animator _animator;
    bool _flying;
    Vector3 _flightSpeed;

    void Awake() {
        _animator = Require.Component<Animator>(this);
    }

    void OnEnable() {
        StartCoroutine(SlowUpdate());
    }

    IEnumerator SlowUpdate() {
        while (true) {
            yield return new WaitForSeconds(Random.Range(2f, 7f));
            if (!_flying) {
                transform.localScale = new Vector3(transform.localScale.x * -1, 1, 1);
                _animator.SetTrigger("Peck");
            }
        }
    }

    public void Fly() {
        _flying = true;
        _animator.SetBool("Flying", true);
        // The angle lies between 0.2π and 0.8π, from 36° to 144°, so the flight always starts
        // upward, at 5 to 6 units a second.
        var angle = Random.Range(0.2f * Mathf.PI, 0.8f * Mathf.PI);
        _flightSpeed = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(5f, 6f);
        transform.localScale = new Vector3(Mathf.Sign(_flightSpeed.x), 1f, 1f);
        Destroy(gameObject, 5f);
    }

    void Update() {
        if (_flying) {
            transform.position += _flightSpeed * Time.deltaTime;
            // Each frame, the speed shrinks by one percent and gets a small random jitter.
            _flightSpeed *= 0.99f;
            _flightSpeed += new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f));
        }
    }
}
