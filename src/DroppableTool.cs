/*
 * A Droppable subtype that adds no behaviour of its own.
 */
using UnityEngine;
using Lean;
using DG.Tweening;

public class DroppableTool : Droppable {
}
