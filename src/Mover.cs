/*
 * Moves a 2D rigidbody horizontally at a set speed, with facing given by the sign of localScale.x,
 * and reports the actual horizontal speed to the animator's Speed parameter. A speed multiplier
 * lasts for its timeout, and after that FixedUpdate resets it to 1.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Rigidbody2D))]
public class Mover : MonoBehaviour
{
	public int forwards = 1;

	float _moveSpeed;
	float _multiplier;
	float _multiplierTimeout;
	Rigidbody2D _rigidbody;
	Animator _animator;

	public float speed { get { return _moveSpeed; } }

	void Awake()
	{
		_rigidbody = Require.Component<Rigidbody2D>(this);
		_animator = Require.Component<Animator>(this);
	}

	void FixedUpdate()
	{
		if (_multiplierTimeout > 0f)
		{
			_multiplierTimeout -= Time.deltaTime;
		}
		else
		{
			_multiplier = 1f;
		}

		float currentSpeed = Mathf.Abs(_rigidbody.velocity.x);
		_animator.SetFloat("Speed", currentSpeed);

		// Velocity is pushed only while the body is slower than the set speed, so faster motion
		// from forces such as Jump is left alone. At speed 0 nothing is pushed. Example: speed 2
		// with multiplier 0.5 sets 1 each step.
		if (currentSpeed < _moveSpeed)
		{
			Vector2 velocity = _rigidbody.velocity;
			velocity.x = _moveSpeed * _multiplier * transform.localScale.x * forwards;
			_rigidbody.velocity = velocity;
		}
	}

	public void SetSpeed(float moveSpeed)
	{
		_moveSpeed = moveSpeed;
	}

	public void SetSpeed(float moveSpeed, int direction)
	{
		transform.localScale = new Vector3(direction * forwards, 1f, 1f);
		SetSpeed(moveSpeed);
	}

	public void Stop()
	{
		SetSpeed(0f);
	}

	public void Jump(Vector2 force)
	{
		// Horizontal force follows facing, so a positive x always pushes forwards.
		force.x *= transform.localScale.x;
		_rigidbody.AddForce(force, ForceMode2D.Impulse);
	}

	public void Jump(Vector2 force, int direction)
	{
		transform.localScale = new Vector3(direction, 1f, 1f);
		Jump(force);
	}

	public void SetSpeedMultiplier(float multiplier, float timeout)
	{
		_multiplier = multiplier;
		_multiplierTimeout = timeout;
	}
}
