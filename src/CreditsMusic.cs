/*
 * Plays the credits music as a one-shot intro followed by a looping track. Play starts the intro
 * and a coroutine that polls every frame until the intro ends. It then starts the loop at zero
 * volume and fades it to half volume over three seconds. FadeOut cancels that work and fades both
 * sources to silence, after which Stop halts both.
 */
using Crosstales.Common.Util;
using System.Collections;
using UnityEngine;

public class CreditsMusic : Singleton<CreditsMusic>
{
	[SerializeField]
	private AudioSource _mainAudioSource;
	[SerializeField]
	private AudioSource _loopingAudioSource;

	private void Awake()
	{
		if (Singleton<CreditsMusic>.instance != null && Singleton<CreditsMusic>.instance != this)
		{
			Destroy(gameObject);
			return;
		}

		Singleton<CreditsMusic>.instance = this;

		_mainAudioSource.volume = 1;
		_mainAudioSource.playOnAwake = false;
		_mainAudioSource.loop = false;

		_loopingAudioSource.volume = 1;
		_loopingAudioSource.playOnAwake = false;
		_loopingAudioSource.loop = true;
	}

	public void Play()
	{
		if (_mainAudioSource.isPlaying || _loopingAudioSource.isPlaying)
			return;

		_mainAudioSource.volume = 1;
		_mainAudioSource.time = 0;
		_mainAudioSource.Play();
		StartCoroutine(WaitToPlayLoop());
	}

	private IEnumerator WaitToPlayLoop()
	{
		while (_mainAudioSource.isPlaying)
		{
			yield return null;
		}

		_loopingAudioSource.time = 0;
		_loopingAudioSource.volume = 0;
		_loopingAudioSource.Play();
		StartCoroutine(FadeAudioSource(_loopingAudioSource, 0, .5f, 3f));

	}

	public void FadeOut(float duration = .5f)
	{
		if (!_mainAudioSource.isPlaying && !_loopingAudioSource.isPlaying)
			return;

		StopAllCoroutines();
		StartCoroutine(FadeAudioSource(_mainAudioSource, _mainAudioSource.volume, 0, duration, true));
		StartCoroutine(FadeAudioSource(_loopingAudioSource, _loopingAudioSource.volume, 0, duration, true));
	}

	/// <summary>
	/// Lerp clamps its fraction, so the last frame, which pushes elapsed past duration, lands
	/// exactly on endVolume; for example, a 0.5 s fade at 60 fps takes about 31 frames.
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

		// Stop also ends the twin fade started by FadeOut, which has the same duration, and halts
		// both sources.
		if (stopAtEnd)
			Stop();
	}

	public void Stop()
	{
		StopAllCoroutines();
		_mainAudioSource.Stop();
		_loopingAudioSource.Stop();
	}
}
