/*
 * On start, switches on the stone building tech upgrade shared through Controllers.
 */
using UnityEngine;

public class MasonShrine : MonoBehaviour
{
	void Start()
	{
        Controllers.techUpgrades.stoneBuilding = true;
	}
}
