/*
 * Instantiates a copy of a game object, or of a component's whole game object, and returns the
 * matching component on the copy.
 */
using System;
using UnityEngine;


public class Cloner {
  public static GameObject Clone(GameObject original) {
    return UnityEngine.Object.Instantiate(original);
  }
  public static T Clone<T>(T component) where T : UnityEngine.Component {
    return Clone(component.gameObject).GetComponent<T>();
  }
}
