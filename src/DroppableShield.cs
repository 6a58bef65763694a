/*
 * A droppable tool that tells its shield indicator when it is destroyed.
 */
using UnityEngine;
using DG.Tweening;

public class DroppableShield : DroppableTool {
	public ShieldIndicator shieldIndicator;

	public void OnDestroy() {
		shieldIndicator.OnShieldDestroyed();
	}
}
