/*
 * Plays title music as a one-shot intro that hands over to a loop. Play starts the intro unless
 * either source is already playing. A coroutine polls every frame until the intro ends, then
 * starts the loop silent and fades it to full volume over three seconds. FadeOutMusic cancels that
 * work and fades both sources to zero over fadeTime.
 */
using Crosstales.Common.Util;
using System.Collections;
using UnityEngine;

public class TitleScreenMusic : Singleton<TitleScreenMusic>
{
    [SerializeField]
    private AudioSource _mainAudioSource;
    [SerializeField]
    private AudioSource _loopingAudioSource;

    private void Awake()
    {
        if (Singleton<TitleScreenMusic>.instance != null && Singleton<TitleScreenMusic>.instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Singleton<TitleScreenMusic>.instance = this;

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

        _mainAudioSource.time = 0;
        _mainAudioSource.volume = 1;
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
        StartCoroutine(FadeAudioSource(_loopingAudioSource, 0, 1, 3));
    }

    public void FadeOutMusic(float fadeTime)
    {
        StopAllCoroutines();
        StartCoroutine(FadeAudioSource(_mainAudioSource, _mainAudioSource.volume, 0, fadeTime));
        // Only the loop fade stops at its end. Its Stop call also cancels the intro fade, which
        // has the same length, and halts both sources.
        StartCoroutine(FadeAudioSource(_loopingAudioSource, _loopingAudioSource.volume, 0, fadeTime, true));
    }

    /// <summary>
    /// Lerp clamps elapsed / duration, so the final frame settles exactly on endVolume even though
    /// elapsed overshoots.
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
        _mainAudioSource.Stop();
        _loopingAudioSource.Stop();
    }
}
