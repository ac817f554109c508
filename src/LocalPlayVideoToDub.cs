/*
 * Plays a clip for players to dub over, muting the clip's own audio and playing a quiet static
 * track during dub sections. PrepareVideo builds a player on a fresh child holder and loads the
 * clip's subtitle parser. PlayVideo reuses that preparation when the clip name matches and starts
 * WaitForPrepare, which waits for preparation and for the game to be unpaused before
 * PrepareComplete starts playback. Playback then drives one of two coroutines: subtitle-based
 * switching when the parser has subtitles, or a single start/end window from Utils otherwise. At
 * the clip's end, the repeat-clip setting can replay it once after a countdown; otherwise
 * IsVideoComplete turns true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class LocalPlayVideoToDub : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget = default;

    [SerializeField] private AudioSource _staticAudioSource = default;
    [SerializeField] private AudioSource _videoAudioSource = default;
    private IVideoPlayerWrapper _videoPlayer = default;

    private RectTransform _playbackRect;
    private string _clipName;
    private bool _videoComplete = false;
    private GameObject _videoHolder;

    public AudioSource GetStaticAudioSource()
    {
        return _staticAudioSource;
    }

    private SRTParser _srtParser;
    /// <summary>
    /// Limits the countdown replay to once per PlayVideo call.
    /// </summary>
    private bool _looped = false;
    private bool _repeatClip;
    /// <summary>
    /// Set when the clip reaches its end; the subtitle coroutine checks it to stop waiting on
    /// regular lines and to leave its loop.
    /// </summary>
    private bool _currentVideoLoopComplete = false;

    private const float maxStaticVolume = 0.15f;

    private void Awake()
    {
        _playbackRect = _playbackTarget.GetComponent<RectTransform>();
    }

    public void PrepareVideo(string clip, bool isRepeatingPrepare = false)
    {
        // The previous player and its holder object are released before a new pair is made, so
        // only one clip player exists at a time.
        DisposeMainVideoPlayer();
        _clipName = clip;
        _videoComplete = false;
        _playbackTarget.enabled = isRepeatingPrepare; //setting this true so we don't show the black stuff on low performance computers

        _videoAudioSource = VideoPlayerHolder.Instance.GetNewChildHolder();
        _videoHolder = _videoAudioSource.gameObject;

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(_videoHolder, clip, "VideoClips");

        _videoPlayer.SetLooping(false);

        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
        _videoPlayer.Prepare();
        _srtParser = new SRTParser(_clipName);
    }

    public void PlayVideo(string clip)
    {
        // A clip already prepared under the same name is reused, so calling PrepareVideo ahead of
        // PlayVideo avoids preparing twice.
        if (_videoPlayer == null || _clipName != clip)
        {
            PrepareVideo(clip);
        }

        _currentVideoLoopComplete = false;
        _videoComplete = false;
        _looped = false;

        // Ends subtitle or dub coroutines left over from an earlier playback before new ones
        // start.
        StopAllCoroutines();
        _staticAudioSource.Stop();
        _staticAudioSource.time = 0;
        gameObject.SetActive(true);

        StartCoroutine(WaitForPrepare());
        // The repeat setting is read only here, so a change takes effect from the next PlayVideo
        // call.
        _repeatClip = SaveDataManager.Instance.GetGameSettings().repeatClip;
    }

    private IEnumerator WaitForPrepare()
    {
        //wait for this case, where very rarely on server they haven't been able to prepare yet
        if (_videoPlayer == null)
        {
            PrepareVideo(_clipName, true);
        }

        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }

        // Playback starts only after the pause ends, so pausing during loading delays the start of
        // the clip.
        while (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            yield return null;
        }

        PrepareComplete(_videoPlayer);
    }

    private void DisposeMainVideoPlayer()
    {
        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
            _videoPlayer = null;
        }

        if (_videoHolder != null)
        {
            Destroy(_videoHolder);
            _videoHolder = null;
        }
    }

    private void DisposeCountdownVideoPlayer()
    {
        TwoSecondCountdownAnimation.INSTANCE.Hide();
    }

    private void DisposeVideoPlayers()
    {
        DisposeMainVideoPlayer();
        DisposeCountdownVideoPlayer();
    }

    public bool HasPlayedFirstFrame()
    {
        // Frame 0 means no frame has been shown yet, and a missing player counts as not started.
        return _videoPlayer != null && _videoPlayer.GetCurrentFrame() > 0;
    }

    private void OnEnable()
    {
        VideoPlaybackSubtitles.Instance.SetText("");
    }

    private void OnDisable()
    {
        TheaterVideoOverlay.Instance.Hide();
        VideoPlaybackSubtitles.Instance.SetText("");
        _playbackTarget.ClearRenderTexture();
        DisposeVideoPlayers();
        _srtParser = null;
        ResetVideoClipVolume();
    }

    private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
    {
        _currentVideoLoopComplete = true;
        _staticAudioSource.Stop();
        VideoPlaybackSubtitles.Instance.SetText("");

        // The countdown replay happens only when repeat is on, the clip has not already looped and
        // a countdown animation exists. The clip volume is zeroed during the countdown, and the
        // subtitle parser is rewound for the second pass.
        if (_repeatClip && !_looped && TwoSecondCountdownAnimation.INSTANCE != null)
        {
            // Stopping coroutines ends the running dub coroutine, so the replay starts a fresh one
            // from PrepareComplete.
            StopAllCoroutines();
            AudioManager.Instance.SetVideoClipVolume(0);
            TwoSecondCountdownAnimation.INSTANCE.Play(CountdownVideoComplete);
            if (_srtParser != null)
            {
                _srtParser.ResetToOriginal();
            }
        }
        else
        {
            _videoComplete = true;
        }
    }

    private void CountdownVideoComplete()
    {
        _looped = true;
        // Rewinds to the start and reuses PrepareComplete, which restores the volumes and starts a
        // new dub coroutine for the second pass.
        _videoPlayer.SetPlaybackTime(0);
        PrepareComplete(_videoPlayer);
    }

    private void ResetVideoClipVolume()
    {
        AudioManager.Instance.SetVideoClipVolume(SaveDataManager.Instance.GetGameSettings().videoVolume);
    }

    public bool IsVideoComplete()
    {
        return _videoComplete;
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        _currentVideoLoopComplete = false;
        AdjustSubtitleWidth();

        ResetVideoClipVolume();
        // The dub coroutines set this source to 0 during dub sections, so it is restored before
        // every play, including replays.
        _videoAudioSource.volume = 1;
        _videoPlayer.Play(_playbackTarget, AudioManager.Instance.GetVideoClipMixerGroup());
        TwoSecondCountdownAnimation.INSTANCE.Hide();

        if (_srtParser.HasSubtitles())
        {
            StartCoroutine(DubPlaybackSubtitles(_srtParser));
        }
        else
        {
            StartCoroutine(DubPlaybackTimeStuff());
        }
    }

    private void AdjustSubtitleWidth()
    {
        // keep the subtitles from overflowing the actual playback clip, given the aspect ratio of the clip
        var clipSize = _videoPlayer.GetClipDimensions();
        var rectSize = _playbackRect.sizeDelta;
        var newWidth = rectSize.x;
        var wRatio = rectSize.x / clipSize.x;
        var hRatio = rectSize.y / clipSize.y;

        // Example: a 1920x900 rect and a 1280x720 clip give ratios 1.5 and 1.25. The clip is
        // height-limited and drawn 1600 wide, so the subtitles get 1600 minus 60 minus the clip's
        // extra padding. When the width ratio is not larger, the full rect width is used.
        if (wRatio > hRatio)
        {
            newWidth = clipSize.x * hRatio;
        }

        VideoPlaybackSubtitles.Instance.UpdateTextWidth(newWidth - 60 - Utils.GetAdditionalSubtitlePadding(_clipName));
    }

    private IEnumerator DubPlaybackSubtitles(SRTParser srtParser)
    {
        var endTime = Utils.GetMovieDubStartAndEndTimes(_clipName).endTime;
        _videoPlayer.GetClipLength();

        VideoPlaybackSubtitles.Instance.SetText("");

        while (_videoPlayer.GetCurrentFrame() <= 30) //give it a little buffer so the clip doesn't always start before actors start singing
        {
            yield return null;
        }

        while (!HasPlayedFirstFrame())
        {
            yield return null;
        }

        SubtitleBlock currentSubtitle = null;

        while (srtParser.HasSubtitles() && !_currentVideoLoopComplete)
        {
            var newSubtitle = srtParser.GetForTime(_videoPlayer.GetPlaybackTime());

            // Between subtitle blocks the clip audio comes back if the previous block was a dub
            // line, and the text is cleared.
            if (newSubtitle == null)
            {
                if (currentSubtitle != null && currentSubtitle.IsForDub)
                {
                    _videoAudioSource.volume = 1;
                    _staticAudioSource.Stop();
                }
                VideoPlaybackSubtitles.Instance.SetText("");
                currentSubtitle = null;

                yield return null;
                continue;
            }

            if (currentSubtitle != null && newSubtitle.Index == currentSubtitle.Index)
            {
                // we are currently displaying this subtitle, nothing to do yet
                yield return null;
                continue;
            }

            currentSubtitle = newSubtitle;

            // A dub block reports its gender to the web game manager when that manager exists. It
            // starts the static one second into its track at 0.15 volume and mutes the clip's own
            // audio.
            if (newSubtitle.IsForDub)
            {
                LocalPlayWebGameManager.Instance?.SetCurrentRoundDubGender(newSubtitle.Gender);
                _staticAudioSource.time = 1;
                _staticAudioSource.volume = maxStaticVolume;
                _staticAudioSource.Play();
                _videoAudioSource.volume = 0;

                if (SaveDataManager.Instance.GetGameSettings().showAllSubtitles)
                {
                    // With showAllSubtitles on, dub lines are shown with a "[Missing Audio]" tag;
                    // otherwise the text stays empty during dub lines.
                    VideoPlaybackSubtitles.Instance.SetText(newSubtitle.Text.Trim() + "[Missing Audio]");
                }
                else
                {
                    VideoPlaybackSubtitles.Instance.SetText("");
                }

                // The wait ends at the block's end time, or sooner when the time lookup finds no
                // block or a non-dub block, so the following line is handled on the next pass of
                // the outer loop.
                while (_videoPlayer.GetPlaybackTime() < newSubtitle.EndTime)
                {
                    yield return null;

                    // this gets around completion weirdness when showAllSubtitles is on and there is a missing dub at the end
                    newSubtitle = srtParser.GetForTime(_videoPlayer.GetPlaybackTime());

                    if (newSubtitle == null || !newSubtitle.IsForDub)
                    {
                        break;
                    }
                }
            }
            else
            {
                _videoAudioSource.volume = 1;
                _staticAudioSource.Stop();

                if (SaveDataManager.Instance.GetGameSettings().showAllSubtitles)
                {
                    VideoPlaybackSubtitles.Instance.SetText(newSubtitle.Text);
                }
                else
                {
                    VideoPlaybackSubtitles.Instance.SetText("");
                }

                // Regular lines keep the clip audio on and wait until their end time or the end of
                // the clip.
                while (_videoPlayer.GetPlaybackTime() < newSubtitle.EndTime && !_currentVideoLoopComplete)
                {
                    yield return null;
                }
            }
        }

        VideoPlaybackSubtitles.Instance.SetText("");

        // Leaving the loop during a dub line would otherwise leave the clip muted and the static
        // playing.
        if (currentSubtitle != null && currentSubtitle.IsForDub)
        {
            try
            {
                _videoAudioSource.volume = 1;
            } catch (System.Exception) {}
            _staticAudioSource.Stop();
        }
    }

    private IEnumerator DubPlaybackTimeStuff()
    {
        var times = Utils.GetMovieDubStartAndEndTimes(_clipName);
        var startTime = times.startTime;
        var endTime = times.endTime;

        //overly complex way to sync a bigger start buffer up on the web
        if (Mathf.Approximately(0f, startTime))
        {
            _staticAudioSource.time = 1;
            _staticAudioSource.volume = maxStaticVolume;
            _staticAudioSource.Play();
            _videoAudioSource.volume = 0;
        }
        else
        {
            while (_videoPlayer.GetPlaybackTime() < (startTime - Time.deltaTime))
            {
                yield return null;
            }

            _staticAudioSource.time = 1;
            _staticAudioSource.volume = maxStaticVolume;
            _staticAudioSource.Play();
            _staticAudioSource.volume = maxStaticVolume;
            _videoAudioSource.volume = 0;
        }

        // Without an end time the clip stays muted until LoopPointReached stops the static or the
        // next PrepareComplete restores the volume.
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
}
