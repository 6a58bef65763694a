/*
 * Keeps a flock of birds on a shrub and scatters it when threatened. Every scanInterval it looks
 * for the player or wildlife nearby. A player with controls enabled, or a fleeing deer, sends each
 * bird flying and empties the list. While the flock is short of maxBirds, a countdown spawns one
 * bird each time it runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BirdsShrub : MonoBehaviour
{
    public Bird birdPrefab;
    public float spawnInterval = 30f;
    public float scanInterval = 0.2f;
    public int maxBirds = 6;

    List<Bird> _birds;
    float _timeToSpawn;

    void Awake() {
        _birds = new List<Bird>();
    }

    void Start() {
        for (int i = 0; i < maxBirds; i++) {
            SpawnBird();
        }
        StartCoroutine(SlowUpdate());
    }

    IEnumerator SlowUpdate() {
        while (true) {
            yield return new WaitForSeconds(scanInterval);
            var threatMask = LayerMask.GetMask(Layers.Player, Layers.Wildlife);
            var threat = Scanner.ScanAny(transform, 5f, threatMask, -1f, 2f);
            if (threat != null) {
                var player = threat.GetComponent<Player>();
                if (player != null) {
                    if (player.controlsEnabled) {
                        ScatterBirds();
                    }
                }
                else {
                    var deer = threat.GetComponent<Deer>();
                    if (deer != null && deer.isRunningAway) {
                        ScatterBirds();
                    }
                }
            }
            if (_birds.Count < maxBirds) {
                // With the defaults, 30 s at 0.2 s per scan is 150 scans per new bird.
                _timeToSpawn -= scanInterval;
                if (_timeToSpawn <= 0) {
                    SpawnBird();
                }
            }
        }
    }

    void SpawnBird() {
        var bird = Instantiate(birdPrefab);
        _birds.Add(bird);
        var offset = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(1.1f, 1.5f));
        bird.transform.position = transform.position + offset;
        _timeToSpawn = spawnInterval;
    }

    void ScatterBirds() {
        foreach (var bird in _birds) {
            // Destroyed entries are skipped. Birds that fly destroy themselves, so the list is
            // cleared afterwards.
            if (bird != null) {
                bird.Fly();
            }
        }
        _birds.Clear();
        // After a scatter, the first respawn waits three intervals, which is 90 s by default.
        _timeToSpawn = spawnInterval * 3;
    }

    void OnDestroy() {
        ScatterBirds();
    }
}
