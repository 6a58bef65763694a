/*
 * Serializable player appearance: a model index and two recolor arrays.
 */
using System;
using UnityEngine;
using Rewired;

[Serializable]
internal class PlayerData
{
    public int model;
    public float[] recolorA, recolorB;
}
