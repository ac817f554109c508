/*
 * Developer scene that cycles through the StreamingAssets MP4 clips and tests cross-fading between
 * the video's audio and a static noise track. When a clip has been prepared, it plays and a
 * coroutine follows the playback time. That coroutine fades the static in ahead of the clip's dub
 * window and fades it out near the window's end. Arrow keys change clips, and each change stops
 * the old coroutines before a new player is set up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class AudioManipulationTesting : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private AudioSource _staticAudioSource;
    [SerializeField] private TMP_Text _clipNameText;

    private AudioSource _videoAudioSource;
    private IVideoPlayerWrapper _videoPlayer;
    private List<string> _clips;
    private int _clipIndex;
    private string _clipName;

    private const float fadeUpStaticTime = 0.3f;
    private const float fadeoutStaticTime = 0.2f;
    private const float maxStaticVolume = 0.3f;

    private void Awake()
    {
        _videoAudioSource = GetComponent<AudioSource>();
        // Full file paths are stored; PlayNextMovie strips them down to file names.
        _clips = new List<string>(Directory.GetFiles(Application.streamingAssetsPath +
                                                     Path.DirectorySeparatorChar +
                                                     "VideoClips", "*.mp4"));

        PlayNextMovie();
    }

    private void Update()
    {
        CheckSkipClip();
    }

    private void CheckSkipClip()
    {
        var moveDelta = 0;
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            moveDelta = -1;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            moveDelta = 1;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
        }
        else
        {
            return;
        }

        _clipIndex += moveDelta;
        PlayNextMovie();
    }

    private void PlayNextMovie()
    {
        // Wraps around in both directions: -1 becomes the last index and Count becomes 0.
        if (_clipIndex < 0)
        {
            _clipIndex = _clips.Count - 1;
        }
        else if (_clipIndex >= _clips.Count)
        {
            _clipIndex = 0;
        }

        // Stopping coroutines matters because the timing coroutine reads the _videoPlayer field
        // and would otherwise act on the new clip with the old timings.
        StopAllCoroutines();
        _videoPlayer?.Stop();
        _staticAudioSource.Stop();
        _staticAudioSource.time = 0f;
        
        _clipName = _clips[_clipIndex];
        _clipName = _clipName.Substring(_clipName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        _clipNameText.text = _clipName;

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clipName, null, 960, 540,
            playWhenPrepared: false);
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);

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
        _videoAudioSource.volume = 1f;
        _staticAudioSource.time = 0f;
        _videoPlayer.Play(_playbackTarget);
        StartCoroutine(DubPlaybackTimeStuff());
    }

    private IEnumerator FadeUpStatic()
    {
        // Static playback starts one second into its clip.
        _staticAudioSource.time = 1f;
        _staticAudioSource.volume = 0f;
        _staticAudioSource.Play();
        
        _videoAudioSource.volume = 1f;
        var elapsed = 0f;
        // Over 0.3 seconds the static rises to 0.3 while the video audio falls to 0; Lerp clamps,
        // so a final frame that overshoots lands exactly on the end values.
        while (elapsed <= fadeUpStaticTime)
        {
            elapsed += Time.deltaTime;
            _staticAudioSource.volume = Mathf.Lerp(0f, maxStaticVolume, elapsed / fadeUpStaticTime);
            _videoAudioSource.volume = Mathf.Lerp(1f, 0f, elapsed / fadeUpStaticTime);
            yield return null;
        }
    }

    private IEnumerator FadeOutStatic()
    {
        var elapsed = 0f;
        while (elapsed <= fadeoutStaticTime)
        {
            elapsed += Time.deltaTime;
            _staticAudioSource.volume = Mathf.Lerp(maxStaticVolume, 0f, elapsed / fadeoutStaticTime);
            _videoAudioSource.volume = Mathf.Lerp(0f, 1f, elapsed / fadeoutStaticTime);
            yield return null;
        }
    }

    private IEnumerator DubPlaybackTimeStuff()
    {
        var (startTime, endTime) = Utils.GetMovieDubStartAndEndTimes(_clipName);

        // For a window that starts at zero there is no time to fade, so the static cuts in at once
        // at 0.5 and the video is muted.
        if (Mathf.Approximately(0f, startTime))
        {
            _staticAudioSource.time = 1f;
            _staticAudioSource.volume = .5f;
            _staticAudioSource.Play();
            _videoAudioSource.volume = 0f;
        }
        else
        {
            while (_videoPlayer.GetPlaybackTime() < startTime - fadeUpStaticTime) yield return null;
            StartCoroutine(FadeUpStatic());
        }

        // Without an end time, the static keeps playing until the loop-point callback stops it.
        if (!endTime.HasValue) yield break;
        
        while (_videoPlayer.GetPlaybackTime() < endTime.Value - fadeoutStaticTime) yield return null;
        yield return StartCoroutine(FadeOutStatic());
        // Volumes are forced to their final values after the fade.
        _videoAudioSource.volume = 1f;
        _staticAudioSource.Stop();
    }

    private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
    {
        _staticAudioSource.Stop();
    }
}
