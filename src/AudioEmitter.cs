/*
 * Plays sounds by copying its own object. Play clones the emitter at a position, through the pool
 * or by instantiation, and sets a clip on the copy's AudioSource. Unless the clip loops, it
 * schedules the copy's removal after the clip's length. The returned copy can be ended early with
 * Stop.
 */
using UnityEngine;
using Lean;

public class AudioEmitter : MonoBehaviour
{
    public bool random;
    public bool usePool;           // if true, use Lean Pool for spawning/despawning
    public bool ignorePause;

    public AudioClip[] clips;

    [HideInInspector]
    public bool original = true;   // flag used by Lean Pool -- filled in after creation

    void Awake() {
        original = false;
    }

    public AudioClip clip {
        get {
            // With no clips this yields null, which makes Play log a warning and return null.
            if (clips.Length > 0) {
                return random ? clips[Random.Range(0, clips.Length)] : clips[0];
            }
            return null;
        }
    }

    public AudioEmitter Play(int clipIndex = 0) {
        // Without a position, the sound plays where the main camera's listener is.
        var position = Camera.main.GetComponentInChildren<AudioListener>().transform.position;
        return Play(position, clipIndex);
    }

    public AudioEmitter Play(Vector3 position, int clipIndex = 0) {
        if (clip == null) {
            Debug.LogWarning("Audio Clip for " + name + " is empty.", this);
            return null;
        }
        GameObject tempGO;

        if (usePool) {
            tempGO = LeanPool.SpawnGO(gameObject, position, Quaternion.identity, null, false, false);
        }
        else {
            tempGO = Instantiate(gameObject, position, Quaternion.identity);
        }

        var source = Require.Component<AudioSource>(tempGO);
        source.ignoreListenerPause = ignorePause;
        // A nonzero index wraps around the clips, so index 5 with three clips plays clips[2];
        // index 0 uses the random or first clip.
        source.clip = (clipIndex != 0) ? clips[clipIndex % clips.Length] : clip;
        source.Play();

        // Looping copies stay until Stop is called on them.
        if (!source.loop) {
            if (usePool) {
                // The lifetime is the length of the clip playing.
                LeanPool.Despawn(tempGO, source.clip.length);
            }
            else {
                Destroy(tempGO, source.clip.length);
            }
        }
        // The copy's emitter is returned so the caller can Stop that copy.
        return tempGO.GetComponent<AudioEmitter>();
    }

    public void Stop() {
        if (usePool) {
            LeanPool.Despawn(gameObject);
        }
        else {
            Destroy(gameObject);
        }
    }
}
