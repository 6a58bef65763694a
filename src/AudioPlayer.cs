using UnityEngine;
using DG.Tweening;

public class AudioPlayer : MonoBehaviour
{
    public AudioEmitter sound;
    public float fadeDuration;
    public bool stopWhenDestroyed = true;

    AudioEmitter _emitter;
    AudioSource _audioSource;
    float _endTime;

    void Start() {
        StartPlaying();
    }

    void StartPlaying() {
        _emitter = sound.Play(transform.position);
        _audioSource = _emitter.GetComponent<AudioSource>();
        // A non-looping copy removes itself at the clip's end.
        _endTime = _audioSource.loop ? float.MaxValue : Time.time + _audioSource.clip.length;
        // A pooled copy may come back faded out, so it starts from the sound's own volume.
        _audioSource.volume = sound.GetComponent<AudioSource>().volume;
        // From() fades in from silence to that volume.
        _audioSource.DOFade(0f, fadeDuration).From();
    }

    public void FadeOut(float duration) {
        _audioSource.DOFade(0f, duration);
    }

    void OnDestroy() {
        // After its end, a pooled copy may already play for another player.
        if (_emitter != null && stopWhenDestroyed && Time.time < _endTime) {
            _emitter.Stop();
        }
    }
}
