/*
 * Every half second, for as long as the coroutine runs, spawns a random prefab from the list
 * through the Lean pool near this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lean;

public class PrefabRain : MonoBehaviour {
    public GameObject[] prefabs;

    private void Start() {
        StartCoroutine(Spam());
    }

    private IEnumerator Spam() {
        while (true) {
            yield return new WaitForSeconds(0.5f);
            // The integer Random.Range excludes its upper bound, so idx stays below
            // prefabs.Length.
            int idx = Random.Range(0, prefabs.Length);
            // Integer offsets from -8 to 7 are added horizontally, and the spawned object gets no
            // parent.
            LeanPool.SpawnOrInstantiateGO(
                prefabs[idx],
                transform.position + new Vector3(Random.Range(-8, 8), 0),
                Quaternion.identity,
                null);
        }
    }
}
