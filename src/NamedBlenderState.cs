/*
 * Serializable pairing of a name with a BlenderState3 value.
 */
using System;
using UnityEngine;

[Serializable]
public struct NamedBlenderState {
    public string name;

    public BlenderState3 state;
}
