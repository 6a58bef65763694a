/*
 * Serializable pairing of a name with an AudioClip reference.
 */
using System;
using UnityEngine;

[Serializable]
public struct NamedClip {
    public string name;
    public AudioClip clip;
}
