/*
 * Serializable record of maximum and current hit points and a death flag.
 */
using System;
using UnityEngine;

[Serializable]
class LivingData {
  public int maxHitPoints;
  public int currentHitPoints;
  public bool destroyOnDeath;
}
