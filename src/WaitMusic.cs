/*
 * Plays one looping wait track on this object's AudioSource. Play fades up to 1, Stop fades down
 * to 0 and then stops, and ForcePlayFullVolume jumps straight to 1. IsPlaying reports the last
 * request, not the source's own state.
 */
using Crosstales.Common.Util;
using System.Collections;
using UnityEngine;

public class WaitMusic : Singleton<WaitMusic>
{
    private AudioSource _audioSource;
    private bool _playing;

    private void Awake()
    {
        if (Singleton<WaitMusic>.instance != null && Singleton<WaitMusic>.instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Singleton<WaitMusic>.instance = this;

        _audioSource = GetComponent<AudioSource>();
        _audioSource.playOnAwake = false;
        _audioSource.loop = true;
    }

    public bool IsPlaying()
    {
        return _playing;
    }

    public void Play()
    {
        // Returns only when already playing at full volume, so a call during a fade-out or a
        // partial fade takes over and fades back up.
        if (_audioSource == null || (_audioSource.isPlaying && Mathf.Approximately(_audioSource.volume, 1)))
            return;

        _playing = true;
        StopAllCoroutines();
        _audioSource.Play();
        StartCoroutine(FadeAudioSource(1));
    }

    public void ForcePlayFullVolume()
    {
        _playing = true;
        StopAllCoroutines();

        if (!_audioSource.isPlaying)
            _audioSource.Play();

        _audioSource.volume = 1;
    }

    public AudioSource GetAudioSource()
    {
        return _audioSource;
    }

    public void Stop()
    {
        if (_audioSource == null || !_audioSource.isPlaying)
            return;

        _playing = false;
        StopAllCoroutines();
        StartCoroutine(FadeAudioSource(0));
    }

    private IEnumerator FadeAudioSource(float endVolume)
    {
        var startVolume = _audioSource.volume;
        // Fade time scales with distance, half a second per full unit: 0 to 1 takes 0.5 s, and 0.4
        // to 1 takes 0.3 s.
        var duration = Mathf.Abs(startVolume - endVolume) * 0.5f;

        var elapsed = 0f;
        while (elapsed <= duration)
        {
            // Unscaled time keeps the fade going while the game's time scale is 0.
            elapsed += Time.unscaledDeltaTime;
            _audioSource.volume = Mathf.Lerp(startVolume, endVolume, elapsed / duration);
            yield return null;
        }

        _audioSource.volume = endVolume;

        if (Mathf.Approximately(0, endVolume))
        {
            _audioSource.Stop();
        }
    }
}
