/*
 * Starts the game clock the first time a Player-tagged collider stays in this trigger, then
 * destroys its object.
 */
using DG.Tweening;
using UnityEngine;

public class TriggerGameStart : MonoBehaviour
{
	void OnTriggerStay2D(Collider2D other)
	{
		if (_triggered == false)
		{
			if (other.tag == "Player")
			{
				_triggered = true;
				Controllers.game.StartTime();
				Destroy(gameObject);
			}
		}
	}
	
	private bool _triggered;
}
