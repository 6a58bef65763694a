/*
 * Serializable pairing of a name with a Wave value.
 */
using System;
using UnityEngine;

[Serializable]
public struct NamedWave {
    public string name;
    public Wave wave;
}
