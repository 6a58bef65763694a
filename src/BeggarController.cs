/*
 * Keeps a minimum number of beggars across the kingdom. Every two seconds in daytime, if the live
 * count is below minBeggars, it waits spawnDelay and spawns one at a randomly chosen forest edge.
 * Camp beggars count toward the minimum too.
 */
using UnityEngine;
using System.Collections;

public class BeggarController : MonoBehaviour
{
    public int minBeggars;
    public float spawnDelay = 40f;

    void Start() {
        StartCoroutine(SlowUpdate());
    }

    IEnumerator SlowUpdate() {
        while (true) {
            yield return new WaitForSeconds(2);
            if (Controllers.kingdom.isDaytime && Beggar.numberOfInstances < minBeggars) {
                yield return new WaitForSeconds(spawnDelay);
                SpawnBeggar();
            }
        }
    }

    void SpawnBeggar() {
        var beggar = Instantiate(Controllers.holder.beggarPrefab);
        beggar.transform.parent = Controllers.kingdom.gameLayer;
        var x = (Random.value < 0.5f) ? Controllers.kingdom.leftForest : Controllers.kingdom.rightForest;
        beggar.transform.localPosition = new Vector3(x, 1);
    }
}
