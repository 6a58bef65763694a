/*
 * Keeps a camp's beggar count near maxBeggars. The camp registers with the kingdom and spawns a
 * full set at start. Then every five seconds it either spawns one more after spawnInterval when
 * short, or, after hungerInterval, removes one when too many are close. Beggars join the list here
 * or through AddBeggar, and leave it through RemoveBeggar when destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeggarCamp : MonoBehaviour
{
    public int maxBeggars = 2;
    public float spawnInterval = 120f;
    public float hungerInterval = 10f;

    List<Beggar> _beggars;

    void Awake() {
        _beggars = new List<Beggar>();
    }

    void Start() {
        Controllers.kingdom.AddBeggarCamp(this);
        for (int i = 0; i < maxBeggars; i++) {
            SpawnBeggar();
        }
        StartCoroutine(SlowUpdate());
    }

    IEnumerator SlowUpdate() {
        while (true) {
            yield return new WaitForSeconds(5);

            if (_beggars.Count < maxBeggars) {
                yield return new WaitForSeconds(spawnInterval);
                SpawnBeggar();
            }
            else if (_beggars.Count > maxBeggars) {
                yield return new WaitForSeconds(hungerInterval);
                var closeBeggars = new List<Beggar>();
                foreach (var beggar in _beggars) {
                    if (Mathf.Abs(beggar.transform.position.x - transform.position.x) < 5f) {
                        closeBeggars.Add(beggar);
                    }
                }
                // Only beggars within 5 units count. With maxBeggars 2, three nearby means the
                // first is destroyed, while two nearby and the rest away removes none.
                if (closeBeggars.Count > maxBeggars) {
                    var toBeRemoved = closeBeggars[0];
                    _beggars.Remove(toBeRemoved);
                    Destroy(toBeRemoved.gameObject);
                }
            }
        }
    }

    void SpawnBeggar() {
        var beggar = Instantiate(Controllers.holder.beggarPrefab).GetComponent<Beggar>();
        beggar.transform.parent = transform.parent;
        var facing = transform.localScale.x;
        // The x offset equals the camp's x scale, so a scale of -1 places the beggar one unit to
        // the left, 0.875 up.
        beggar.transform.position = transform.position + new Vector3(facing, 0.875f);
        beggar.camp = this;
        _beggars.Add(beggar);
    }

    public void AddBeggar(Beggar beggar) {
        _beggars.Add(beggar);
    }

    public void RemoveBeggar(Beggar beggar) {
        _beggars.Remove(beggar);
    }

    void OnDestroy() {
        Controllers.kingdom.RemoveBeggarCamp(this);
    }
}
