using UnityEngine;
using DG.Tweening;

public class AudioPlayer : MonoBehaviour
{
    public AudioEmitter sound;
    public float fadeDuration;
    public bool stopWhenDestroyed = true;

    AudioEmitter _emitter;
    AudioSource _audioSource;

    void Start() {
        StartPlaying();
    }

    void StartPlaying() {
        _emitter = sound.Play(transform.position);
        _audioSource = _emitter.GetComponent<AudioSource>();
        // From() fades in from silence to the current volume.
        _audioSource.DOFade(0f, fadeDuration).From();
    }

    public void FadeOut(float duration) {
        _audioSource.DOFade(0f, duration);
    }

    void OnDestroy() {
        if (_emitter != null && stopWhenDestroyed) {
            _emitter.Stop();
        }
    }
}
