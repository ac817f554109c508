/*
 * Plays one looping results track on this object's AudioSource, with fades. Awake records the
 * source's starting volume as the peak. Play fades from silence up to that peak, Stop fades to
 * zero and then stops, ForceStop cuts off at once, and FadeToVolume ramps to any level. Play, Stop
 * and ForceStop cancel any running fades first.
 */
using Crosstales.Common.Util;
using System.Collections;
using UnityEngine;

public class ResultsMusic : Singleton<ResultsMusic>
{
    private AudioSource _audioSource;
    private float _maxVolume;
    /// <summary>
    /// Set by Stop so that Play can take over during a fade-out instead of returning early because
    /// the source is still playing.
    /// </summary>
    private bool _fadingOut;

    private void Awake()
    {
        if (Singleton<ResultsMusic>.instance != null && Singleton<ResultsMusic>.instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Singleton<ResultsMusic>.instance = this;

        _audioSource = GetComponent<AudioSource>();
        _audioSource.playOnAwake = false;
        _audioSource.loop = true;
        _maxVolume = _audioSource.volume;
    }

    public void Play()
    {
        if (_audioSource == null || (_audioSource.isPlaying && !_fadingOut))
            return;

        _fadingOut = false;
        StopAllCoroutines();
        StartCoroutine(FadeMusic(true));
    }

    public void ForceStop()
    {
        if (_audioSource == null)
            return;

        StopAllCoroutines();
        _audioSource.Stop();
    }

    public void Stop(float fadeTime = 0.3f)
    {
        if (_audioSource == null || !_audioSource.isPlaying)
            return;

        _fadingOut = true;
        StopAllCoroutines();
        StartCoroutine(FadeMusic(false, fadeTime));
    }

    /// <summary>
    /// Fading in resets volume to 0 and starts playback first; with a peak of 0.8 and the default
    /// 0.3 s, volume climbs to 0.8 over about 0.3 s. Fading out starts from the current volume.
    /// </summary>
    private IEnumerator FadeMusic(bool play, float time = 0.3f)
    {
        var elapsed = 0f;

        var currentVolume = _audioSource.volume;
        var endVolume = play ? _maxVolume : 0;

        if (play)
        {
            currentVolume = 0;
            _audioSource.volume = currentVolume;
            _audioSource.Play();
        }

        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _audioSource.volume = Mathf.Lerp(currentVolume, endVolume, elapsed / time);
            yield return null;
        }

        if (!play)
        {
            _audioSource.Stop();
        }
    }

    public void FadeToVolume(float volume, float fadeTime = 0.3f)
    {
        StartCoroutine(FadeToVolumeRoutine(volume, fadeTime));
    }

    private IEnumerator FadeToVolumeRoutine(float volume, float fadeTime = 0.3f)
    {
        var elapsed = 0f;

        var start = _audioSource.volume;

        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            _audioSource.volume = Mathf.Lerp(start, volume, elapsed / fadeTime);
            yield return null;
        }
    }
}
