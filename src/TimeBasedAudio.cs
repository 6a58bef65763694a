/*
 * Fades an AudioSource in and out on the director's in-game clock, so it plays only between
 * startTime and endTime.
 */
using DG.Tweening;
using UnityEngine;

public class TimeBasedAudio : MonoBehaviour
{
	[TimeOfDay]
	public float startTime;
	[TimeOfDay]
	public float endTime;

	public float fadeDuration = 2.0f;

	void Awake()
	{
		_audioSource = Require.Component<AudioSource>(this);
		// The playing flag starts from playOnAwake, so a source that plays on awake is not started
		// again at once.
		_playing = _audioSource.playOnAwake;
		// The volume set in the Inspector becomes the fade-in target.
		_maxVolume = _audioSource.volume;
	}
	
	private void Update()
	{
		// No time test?
		if (startTime == endTime)
		{
			if (_playing == false)
			{
				StartPlaying();
			}
		}
		// Time test.
		else if(_playing == false && InTimeInterval(Controllers.director.currentTime, startTime, endTime))
		{
			StartPlaying();
		}		
		else if(_playing && !InTimeInterval(Controllers.director.currentTime, startTime, endTime))
		{
			StopPlaying();
		}
	}

	private bool InTimeInterval(float value, float startAt, float stopAt)
	{
		// When start is after end the interval wraps past midnight: with start 20 and end 6, hours
		// 23 and 2 are inside and 12 is not.
		if (startAt < stopAt)
		{
			return value >= startAt && value < stopAt;
		}
		else
		{
			return value >= startAt || value < stopAt;
		}
	}
	
	void StartPlaying()
	{
		_playing = true;
		_audioSource.Play();
		_audioSource.DOFade(_maxVolume, fadeDuration);
	}
	
	void StopPlaying()
	{
		_playing = false;
		// Only the volume fades; the source keeps playing silently, and StartPlaying calls Play,
		// which starts the clip over.
		_audioSource.DOFade(0, fadeDuration);
	}
	
	
	private AudioSource _audioSource;
	private bool _playing;
	private float _maxVolume;
}
