/*
 * Holds a tower's level, shown as a 1 to 4 slider in the Inspector.
 */
using UnityEngine;

public class Tower : MonoBehaviour
{
	[Range(1,4)]
	public int level;
}
