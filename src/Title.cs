/*
 * Title object that scans once per second, at range 10, for objects on the Beggars or Player
 * layers. On a find it plays its crumble animation, then a sound 2.2 seconds later, and disables
 * all child colliders 30 seconds after that. Reset returns it to the static pose.
 */
using System.Collections;
using UnityEngine;


public class Title : MonoBehaviour
{
	public AudioEmitter crumblingSound;
	
	private Animator _animator;
	private bool _crumbling;
	
	void Awake()
	{
		_animator = Require.Component<Animator>(this);
	}

	void Start()
	{
		StartCoroutine(Scan());
	}

	public void Reset()
	{
		_animator.Play("Static");
		_crumbling = false;
		
		GetComponent<DebrisGroup>().ResetAll();
	}
	
	IEnumerator Scan()
	{
		while (true)
		{
			// The flag prevents repeated crumbles; Reset clears it, so the title can crumble
			// again.
			if (_crumbling == false)
			{
				var found = Scanner.ScanAny(transform, 10.0f, LayerMask.GetMask(Layers.Beggars, Layers.Player));

				if (found != null)
				{
					StartCoroutine(Crumble());
				}
			}
			
			yield return new WaitForSeconds(1.0f);
		}
	}

	IEnumerator Crumble()
	{
		_crumbling = true;
		_animator.Play("Crumble");

		yield return new WaitForSeconds(2.2f);
		crumblingSound.Play(transform.position);
		
		yield return new WaitForSeconds(30f);

		foreach (var collider in GetComponentsInChildren<Collider2D>())
		{
			collider.enabled = false;
		}
	}
}
