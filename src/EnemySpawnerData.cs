/*
 * Serializable record of whether a spawner is an outer one.
 */
using UnityEngine;
using System;
using Lean;

using DG.Tweening;




[Serializable]
class EnemySpawnerData
{
    public bool outerSpawner;
}
