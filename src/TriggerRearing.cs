using UnityEngine;

public class TriggerRearing : MonoBehaviour
{
	public Kingdom.Side blockDirection;					// The direction rearing will be blocked from.
	
	
	public void OnTriggerStay2D(Collider2D other)
	{
		// Get player component.
		Player player = other.GetComponent<Player>();

		// Valid player?
		if (player != null)
		{
			// Facing the correct way to get blocked?
			int checkAgainst = blockDirection == Kingdom.Side.Left ? -1 : 1;

			// Rearing happens only when the player's facing, read from the sign of its x scale,
			// matches the blocked side; for example, Left blocks a player facing left (scale below
			// 0).
			if (checkAgainst*player.transform.localScale.x > 0.0f)
			{
				player.Rear();
			}
		}
	}
}
