/*
 * Plays lobby music as two looping tracks kept in sync. Play starts both from time zero at silence
 * and fades up only the full mix, leaving the drum and bass track running muted.
 * TransitionToDrumAndBass then crossfades over one second, taking the full mix to zero and drum
 * and bass to half volume. FadeOut and Stop end both tracks.
 */
using Crosstales.Common.Util;
using System.Collections;
using UnityEngine;

public class JoinGameMusic : Singleton<JoinGameMusic>
{
	[SerializeField]
	private AudioSource _fullAudioSource;
	[SerializeField]
	private AudioSource _drumAndBassAudioSource;
	
	private void Awake()
	{
		if (Singleton<JoinGameMusic>.instance != null && Singleton<JoinGameMusic>.instance != this)
		{
			Destroy(gameObject);
			return;
		}

		Singleton<JoinGameMusic>.instance = this;

		_fullAudioSource.playOnAwake = false;
		_fullAudioSource.loop = true;


		_drumAndBassAudioSource.playOnAwake = false;
		_drumAndBassAudioSource.loop = true;
	}

	public void Play(float fadeUpTime = 1)
	{
		if (_fullAudioSource == null || _fullAudioSource.isPlaying)
			return;


		_fullAudioSource.time = 0;
		_fullAudioSource.volume = 0;
		_fullAudioSource.Play();

		_drumAndBassAudioSource.time = 0;
		_drumAndBassAudioSource.volume = 0;
		_drumAndBassAudioSource.Play();


		StartCoroutine(FadeAudioSource(_fullAudioSource, 0, 1, fadeUpTime));
	}

	public void TransitionToDrumAndBass()
    {
		StartCoroutine(FadeAudioSource(_fullAudioSource, _fullAudioSource.volume, 0, 1));
		StartCoroutine(FadeAudioSource(_drumAndBassAudioSource, _drumAndBassAudioSource.volume, 0.5f, 1));
    }

	/// <summary>
	/// Only the full mix is checked; after a transition it is still playing at zero volume, so
	/// FadeOut still fades and stops both tracks.
	/// </summary>
	public void FadeOut(float duration = 0.5f)
	{
		if (!_fullAudioSource.isPlaying)
			return;

		StopAllCoroutines();
		StartCoroutine(FadeAudioSource(_fullAudioSource, _fullAudioSource.volume, 0, duration, true));
		StartCoroutine(FadeAudioSource(_drumAndBassAudioSource, _drumAndBassAudioSource.volume, 0, duration, true));
	}

	/// <summary>
	/// With stopAtEnd, the first fade to finish calls Stop, which cancels the other fade and halts
	/// both sources.
	/// </summary>
	private IEnumerator FadeAudioSource(AudioSource source, float startVolume, float endVolume, float duration, bool stopAtEnd = false)
	{
		var elapsed = 0f;
		while (elapsed <= duration)
		{
			elapsed += Time.deltaTime;
			source.volume = Mathf.Lerp(startVolume, endVolume, elapsed / duration);
			yield return null;
		}

		if (stopAtEnd)
			Stop();
	}

	public void Stop()
	{
		StopAllCoroutines();
		_fullAudioSource.Stop();
		_drumAndBassAudioSource.Stop();
	}
}
