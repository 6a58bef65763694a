/*
 * Fills a building's scaffold pieces as construction advances, nearest to the local origin first.
 * Awake gathers every child ScaffoldModule and sorts them once. SetProgress turns the first share
 * of that list into fill sprites, and Remove spawns dust at each piece before destroying the
 * scaffold.
 */
using UnityEngine;
using System.Collections.Generic;

public class Scaffolding : MonoBehaviour {
  // Modules are sorted by their distance to the local origin.
  List<ScaffoldModule> _modules;

  public GameObject building { get; set; }

  void Awake() {
    _modules = new List<ScaffoldModule>(GetComponentsInChildren<ScaffoldModule>());
    _modules.Sort(CompareScaffoldModule);
  }

  int CompareScaffoldModule(ScaffoldModule a, ScaffoldModule b) {
    float distA = a.transform.localPosition.sqrMagnitude;
    float distB = b.transform.localPosition.sqrMagnitude;
    return distA.CompareTo(distB);
  }

  public void SetProgress(float completed, int total) {
    // Dividing by total-1 makes completed equal to total-1 count as full, e.g. 2 of 5 gives 0.5.
    SetProgress(completed / (total-1));
  }

  public void SetProgress(float progress) {
    // For example, 0.5 over 7 modules is 3.5, which RoundToInt rounds to the even value 4. Pieces
    // filled by earlier calls are never reset, so lower progress leaves them filled.
    int numFill = Mathf.RoundToInt(Mathf.Clamp01(progress) * _modules.Count);

    for (int i = 0; i < numFill; i++) {
      _modules[i].GetComponent<SpriteRenderer>().sprite = _modules[i].fillSprite;
    }
  }

  /// Destroys the scaffolding with a pop of dust.
  public void Remove() {
    foreach (ScaffoldModule module in _modules) {
      Controllers.particleFX.BuildingDust(module.gameObject);
    }
    Destroy(gameObject);
  }
}
