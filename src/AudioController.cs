/*
 * Controls music and the audio mix. Two AudioSources on the same object take turns playing tracks.
 * Each switch transitions to the crossfader snapshot that matches the newly chosen source, so the
 * mix fades between them, and crossfaderSnapshots needs at least two entries. Init must run before
 * any track call. A queued track waits in Update until the current source stops. Volume and mute
 * states go through the mixer, and the volume is kept in player preferences.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Audio;

public class AudioController : Controller
{
    const float TrackCrossfadeDuration = 0.5f;
    const float SnapshotTransitionDuration = 0.5f;

    public AudioMixer mainMixer;

    [Header("Snapshots")]
    public AudioMixerSnapshot defaultSnapshot;
    public AudioMixerSnapshot mutedSnapshot;
    public AudioMixerSnapshot musicOnlySnapshot;
    public AudioMixerSnapshot soundOnlySnapshot;

    [FormerlySerializedAs("snapshots")]
    public AudioMixerSnapshot[] crossfaderSnapshots;

    public float soundVolume {
        get { return _soundVolume; }
        set {
            _soundVolume = value;
            // Linear volume is turned into decibels for the mixer: 1 gives about 0 dB and 0.5
            // about -6 dB. The small offset turns 0 into -80 dB instead of taking the log of zero.
            var volumeDB = 20f * Mathf.Log10(_soundVolume + 0.0001f);
            mainMixer.SetFloat("MasterVol", volumeDB);
            PlayerPrefs.SetFloat("soundVolume", _soundVolume);
        }
    }

    AudioSource[] _audioSources;
    int _sourceIdx;
    AudioSource _usedSource;
    float _soundVolume; // linear ([0,1])
    AudioClip _queuedTrack;

    public override void Init() {
        _audioSources = GetComponents<AudioSource>();
        if (_audioSources.Length != 2) {
            KingdomException.Throw("AudioController requires exactly TWO AudioSource components!");
        }
    }

    public override void OnLevelLoaded(Storage storage = null) {
        soundVolume = PlayerPrefs.GetFloat("soundVolume", 1f);
        // Clears any pause left from earlier before fading to the default mix over 3 s.
        AudioListener.pause = false;
        defaultSnapshot.TransitionTo(3f);
    }

    void Update() {
        // A queued track does not start while the listener is paused, and it starts with
        // ignorePause false.
        if (_queuedTrack != null && !AudioListener.pause) {
            if (_usedSource == null || !_usedSource.isPlaying) {
                PlayTrack(_queuedTrack, false);
                _queuedTrack = null;
            }
        }
    }

    public void PlayTrack(AudioClip clip, bool ignorePause = false) {
        // Alternates between sources 0 and 1, so the new track plays on the source that was idle.
        _sourceIdx = (_sourceIdx + 1) % 2;
        _usedSource = _audioSources[_sourceIdx];
        _usedSource.clip = clip;
        _usedSource.loop = false;
        _usedSource.ignoreListenerPause = ignorePause;
        _usedSource.Play();
        crossfaderSnapshots[_sourceIdx].TransitionTo(TrackCrossfadeDuration);
    }

    public void PlayMenuTrack(AudioClip clip) {
        PlayTrack(clip, true);
    }

    public void QueueTrack(AudioClip clip) {
        _queuedTrack = clip;
    }

    /// <summary>
    /// Stops the idle source and fades the mix over to it, which silences the playing one.
    /// _usedSource keeps pointing at the old source, so a queued track still waits for that source
    /// to finish.
    /// </summary>
    public void FadeCurrentTrack() {
        _sourceIdx = (_sourceIdx + 1) % 2;
        _audioSources[_sourceIdx].Stop();
        crossfaderSnapshots[_sourceIdx].TransitionTo(TrackCrossfadeDuration);
    }

    public void MuteAll() {
        mutedSnapshot.TransitionTo(SnapshotTransitionDuration);
    }

    public void MuteNone() {
        defaultSnapshot.TransitionTo(SnapshotTransitionDuration);
    }

    /// <summary>
    /// Muting sound leaves only music, hence the music-only snapshot; MuteMusicOnly mirrors this.
    /// </summary>
    public void MuteSoundOnly() {
        musicOnlySnapshot.TransitionTo(SnapshotTransitionDuration);
    }

    public void MuteMusicOnly() {
        soundOnlySnapshot.TransitionTo(SnapshotTransitionDuration);
    }

    public void Pause() {
        AudioListener.pause = true;
    }

    public void Resume() {
        AudioListener.pause = false;
    }

    public void StopTracks() {
        _audioSources[0].Stop();
        _audioSources[1].Stop();
    }
}
