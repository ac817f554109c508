/*
 * Plays one video clip whose name is typed into the input field, and covers that clip's dub window
 * with static audio. The submit button or the up arrow tears down the previous player, builds a
 * new one through VideoPlayerHelper and waits for it to be prepared. PrepareComplete then starts
 * playback and the DubPlaybackTimeStuff coroutine, which reads the clip's dub start and end times
 * and swaps the video's own audio for static between them. The current player, clip name and both
 * audio sources are shared by these methods, and starting a new clip first stops every coroutine
 * on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class SinglePlaybackTest : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;

    [SerializeField] private AudioSource _staticAudioSource;

    [SerializeField] private TMP_Text _clipNameText;

    [SerializeField] private TMP_InputField _freeformInput;

    [SerializeField] private Button _submitButton;

    /// <summary>
    /// Taken from the AudioSource on this same GameObject in Awake, so the component needs one; its
    /// volume is what the static audio trades against.
    /// </summary>
    private AudioSource _videoAudioSource;

    private IVideoPlayerWrapper _videoPlayer;

    private String _clipName;

    /// <summary>
    /// Fade lengths are in seconds, and maxStaticVolume caps the static so it never plays louder
    /// than 0.3.
    /// </summary>
    private const float fadeUpStaticTime = 0.3f;

    private const float fadeoutStaticTime = 0.2f;

    private const float maxStaticVolume = 0.3f;

    void Awake()
    {
        _videoAudioSource = GetComponent<AudioSource>();
        _submitButton.onClick.AddListener(PlayNextMovie);
    }

    void Update()
    {
        CheckSkipClip();
    }

    private void CheckSkipClip()
    {
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            PlayNextMovie();
        }
    }

    private void PlayNextMovie()
    {
        // Stops a DubPlaybackTimeStuff still running for the previous clip, so it cannot keep
        // polling the disposed player or mute the new clip.
        StopAllCoroutines();
        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
        }

        _staticAudioSource.Stop();
        _staticAudioSource.time = 0;
        _clipName = _freeformInput.text;
        _clipNameText.text = _clipName;

        // playWhenPrepared is false, so playback starts only from PrepareComplete, and the frame
        // is fitted inside 960x540.
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(
            gameObject,
            _clipName,
            null,
            960,
            540,
            playWhenPrepared: false,
            VideoAspectRatio.FitInside
        );

        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
        // An already prepared player goes straight to PrepareComplete; otherwise PrepareComplete
        // is handed to Prepare as its callback, so both paths start playback the same way.
        if (_videoPlayer.IsPrepared())
        {
            PrepareComplete(_videoPlayer);
        }
        else
        {
            _videoPlayer.Prepare(PrepareComplete);
        }
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        // Restores full video volume, since the previous clip may have been switched off while it
        // was muted inside its dub window.
        _videoAudioSource.volume = 1;
        _staticAudioSource.time = 0;
        _videoPlayer.Play(_playbackTarget, null);
        StartCoroutine(DubPlaybackTimeStuff());
    }

    /// <summary>
    /// Over 0.3 s the static rises from 0 to 0.3 while the video falls from 1 to 0; at 0.15 s
    /// elapsed the static is 0.15 and the video 0.5. Mathf.Lerp clamps t to [0,1], so the final
    /// frame, where elapsed passes 0.3, cannot overshoot.
    /// </summary>
    private IEnumerator FadeUpStatic()
    {
        _staticAudioSource.time = 1;
        _staticAudioSource.volume = 0;
        _staticAudioSource.Play();
        _videoAudioSource.volume = 1;

        float elapsed = 0;
        while (elapsed <= fadeUpStaticTime)
        {
            elapsed += Time.deltaTime;
            _staticAudioSource.volume = Mathf.Lerp(0, maxStaticVolume, elapsed / fadeUpStaticTime);
            _videoAudioSource.volume = Mathf.Lerp(1, 0, elapsed / fadeUpStaticTime);
            yield return null;
        }
    }

    /// <summary>
    /// The reverse fade, over 0.2 s: the static drops from 0.3 to 0 while the video returns to 1.
    /// </summary>
    private IEnumerator FadeOutStatic()
    {
        float elapsed = 0;
        while (elapsed <= fadeoutStaticTime)
        {
            elapsed += Time.deltaTime;
            _staticAudioSource.volume = Mathf.Lerp(maxStaticVolume, 0, elapsed / fadeoutStaticTime);
            _videoAudioSource.volume = Mathf.Lerp(0, 1, elapsed / fadeoutStaticTime);
            yield return null;
        }
    }

    private IEnumerator DubPlaybackTimeStuff()
    {
        var (startTime, endTime) = Utils.GetMovieDubStartAndEndTimes(_clipName);
        var end = endTime ?? _videoPlayer.GetClipLength();

        // A dub that starts at 0 switches to static at once. Otherwise the loop waits until
        // playback is within one frame of the start; with startTime 12 at 60 fps it exits at about
        // 11.983 s, so the swap lands on the start frame.
        if (Mathf.Approximately(0, startTime))
        {
            _staticAudioSource.time = 1;
            _staticAudioSource.volume = maxStaticVolume;
            _staticAudioSource.Play();
            _videoAudioSource.volume = 0;
        }
        else
        {
            while (_videoPlayer.GetPlaybackTime() < startTime - Time.deltaTime)
            {
                yield return null;
            }

            _staticAudioSource.time = 1;
            _staticAudioSource.volume = maxStaticVolume * 0.5f;
            _staticAudioSource.Play();
            _staticAudioSource.volume = maxStaticVolume;
            _videoAudioSource.volume = 0;
        }

        // With no end time, the static keeps playing until the next clip starts or the loop point
        // is reached.
        if (endTime == null)
        {
            yield break;
        }

        while (_videoPlayer.GetPlaybackTime() < endTime.Value)
        {
            yield return null;
        }

        _videoAudioSource.volume = 1;
        _staticAudioSource.Stop();
    }

    /// <summary>
    /// Stops the static when the video reaches its end, so it does not outlast the clip.
    /// </summary>
    private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
    {
        _staticAudioSource.Stop();
    }
}
