/*
 * Ways an offset position is chosen: distance, formation, or ranged formation.
 */
using UnityEngine;

public enum OffsetMode {
    Distance,
    Formation,
    RangedFormation
}
