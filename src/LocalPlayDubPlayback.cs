/*
 * Plays a queue of submitted dubs over one shared video clip, one dub for each pass through the
 * clip. PlayDubs stores the dubs and starts WaitForPrepare, which waits until the video player is
 * prepared and the game is unpaused. PrepareComplete then starts the video and picks a path: the
 * subtitle-driven one, or the ClipInfo start-time one. Both paths hand off to AlignTtsAndVideo,
 * which mutes the video, plays static and holds the video until the dub audio ends. EndOfMovie
 * then drops the front dub and either replays the clip for the next dub or reports completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class LocalPlayDubPlayback : MonoBehaviour
{
    /// <summary>
    /// EndOfMovie invokes the callback once the queue is empty; when it is null,
    /// LocalPlayGameManager.DubPlaybackComplete is called instead.
    /// </summary>
    public delegate void SubmittedDubPlaybackComplete();
    public SubmittedDubPlaybackComplete _playbackCompleteCallback;

    [SerializeField]
    private AudioSource _videoAudioSource;
    [SerializeField]
    private AudioSource _dubAudioSource;
    [SerializeField]
    private RawImage _videoPlaybackTarget;

    private IVideoPlayerWrapper _videoPlayer;
    /// <summary>
    /// Set by EndOfMovie when the loop point fires, and reset at the start of each pass; it ends
    /// both the subtitle loop and the wait in AlignTtsAndVideo.
    /// </summary>
    private bool _videoPlaybackComplete;
    /// <summary>
    /// The front element is the dub for the current pass; EndOfMovie removes it.
    /// </summary>
    private List<SubmittedDub> _dubsToPlay;
    private string _clipName;
    private SRTParser _srtParser;
    /// <summary>
    /// Stays false while PlaySubmittedDub works through the parts and turns true after the last
    /// part.
    /// </summary>
    private bool _dubAudioPlaybackComplete;

    private AudioSource _dubSfxAudioSource;
    /// <summary>
    /// Read from the game settings on each PlayDubs call.
    /// </summary>
    private bool _countdownBetweenClips;

    private AudioSource _staticSource;
    /// <summary>
    /// True from the start of a dub path until AlignTtsAndVideo finishes. While it is true,
    /// EndOfMovie only records that the video has ended and returns, so the queue cannot advance
    /// mid-dub.
    /// </summary>
    private bool _waitingForDubComplete;

    #region Mono

    private void Awake()
    {
        // A second AudioSource on the same object lets SFX parts and TTS parts route to separate
        // mixer groups.
        _dubSfxAudioSource = _dubAudioSource.gameObject.AddComponent<AudioSource>();
        _dubSfxAudioSource.outputAudioMixerGroup = AudioMixerManager.Instance.GetDubSfxMixerGroup();
        _dubAudioSource.outputAudioMixerGroup = AudioMixerManager.Instance.GetDubTtsMixerGroup();
    }

    /// <summary>
    /// Must be called before playback, because PrepareComplete, AlignTtsAndVideo and OnDisable all
    /// use _staticSource. It builds a child source that copies the given clip and mixer group and
    /// plays at a fixed low volume.
    /// </summary>
    public void SetupStaticSource(AudioSource source)
    {
        GameObject staticObject = new GameObject("WhiteNoise");
        staticObject.transform.parent = transform;
        _staticSource = staticObject.AddComponent<AudioSource>();
        _staticSource.volume = 0.07f;
        _staticSource.outputAudioMixerGroup = source.outputAudioMixerGroup;
        _staticSource.clip = source.clip;
        _staticSource.playOnAwake = false;
    }

    private void OnEnable()
    {
        TheaterVideoOverlay.Instance.Show();
        _dubAudioSource.playOnAwake = false;
        _dubSfxAudioSource.playOnAwake = false;
    }

    /// <summary>
    /// Stops every coroutine and disposes the player, so the next PlayDubs builds a fresh player
    /// through WaitForPrepare.
    /// </summary>
    private void OnDisable()
    {
        TheaterVideoOverlay.Instance.Hide();
        VideoPlaybackSubtitles.Instance.SetText("");
        StopAllCoroutines();
        _dubAudioSource.clip = null;
        _dubSfxAudioSource.clip = null;
        _videoPlaybackTarget.ClearRenderTexture();
        DisposeVideoPlayers();
        _staticSource.Stop();
    }

    #endregion

    #region Video Players

    private void DisposeMainVideoPlayer()
    {
        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
            _videoPlayer = null;
        }
    }

    private void DisposeCountdownVideoPlayer()
    {
        // Hides the countdown animation; no player object is released here.
        TwoSecondCountdownAnimation.INSTANCE.Hide();
    }

    private void DisposeVideoPlayers()
    {
        DisposeMainVideoPlayer();
        DisposeCountdownVideoPlayer();
    }

    #endregion

    public void SetPlaybackCompleteCallback(SubmittedDubPlaybackComplete callback)
    {
        _playbackCompleteCallback = callback;
    }

    private void PrepareVideoPlayer()
    {
        // Disposes any existing player first, so only one main player exists at a time.
        DisposeMainVideoPlayer();

        _videoPlayer = 
            VideoPlayerHelper.SetupVideoPlayer(gameObject, _clipName, "VideoClips", 1658, 892);
        _videoPlayer.Prepare();
    }

    public void PlayDubs(string clipName, List<SubmittedDub> dubs)
    {
        _countdownBetweenClips = SaveDataManager.Instance.GetGameSettings().delayBetweenDubs;

        _clipName = clipName;

        _srtParser = new SRTParser(clipName);
        _dubsToPlay = new List<SubmittedDub>(dubs);
		// Keeps only dubs with at least one playback part.
		_dubsToPlay = _dubsToPlay.Where(x => x.toPlayback.Count > 0).ToList();

        gameObject.SetActive(true);
        _videoPlaybackTarget.enabled = false;
        VideoPlaybackSubtitles.Instance.SetText("");
        StartCoroutine(WaitForPrepare());
    }

    private IEnumerator WaitForPrepare()
    {
        // An existing player is reused without being prepared again.
        if (_videoPlayer == null)
        {
            PrepareVideoPlayer();
        }

        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }

        while (LocalPlayWebPauseGame.Instance.IsPaused())
            yield return null;

        PrepareComplete(_videoPlayer);
    }

    /// <summary>
    /// StopAllCoroutines cancels anything left from the previous pass before new coroutines start.
    /// </summary>
    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        StopAllCoroutines();
        
        VideoPlaybackSubtitles.Instance.SetText("");
        
        if(_srtParser != null)
        {
            _srtParser.ResetToOriginal();
        }

        _staticSource.Stop();

        _videoAudioSource.volume = 1.0f;
        
        _videoPlaybackComplete = false;

        // The loop-point callback is detached before Play and attached again only by the chosen
        // path, after its setup is done.
        _videoPlayer.SetLoopPointReachedCallback(null);
        _videoPlayer.Play(_videoPlaybackTarget, AudioManager.Instance.GetVideoClipMixerGroup());
        TwoSecondCountdownAnimation.INSTANCE.Hide();
        if (_srtParser.HasSubtitles())
        {
            StartCoroutine(WaitAndPlayDubWithSubtitles());
        }
        else
        {
            StartCoroutine(WaitAndPlayDub());
        }
    }
    
    private IEnumerator WaitAndPlayDubWithSubtitles()
    {
        VideoPlaybackSubtitles.Instance.SetText("");
        // The current dub is always the front of the queue.
        var dub = _dubsToPlay[0];

        _waitingForDubComplete = true;

        SubtitleBlock lastBlock = null;

        // Works across a rewind: if the reported time is above 0.2s, the loop waits until it drops
        // below that reading. For example, a reading of 12.5s left over from the last pass holds
        // here until the seek back to 0 takes effect.
        var firstTime = _videoPlayer.GetPlaybackTime();
        if (firstTime > 0.2f)
        {
            while (_videoPlayer.GetPlaybackTime() >= firstTime)
            {
                yield return null;
            }
        }
        
        _videoPlaybackComplete = false;

        if (!_videoPlayer.IsPlaying())
        {
            _videoPlayer.Play(_videoPlaybackTarget);

            while (!_videoPlayer.IsPlaying())
            {
                yield return null;
            }
        }
        
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
        // Each frame looks up the block at the current time. A gap clears the text, and a repeat
        // of the last block's Index does nothing, so each block is handled once.
        while (_srtParser.HasSubtitles() && !_videoPlaybackComplete)
        {
            float currentTime = _videoPlayer.GetPlaybackTime();
            var subtitleAtTime = _srtParser.GetForTime(currentTime);
            if (subtitleAtTime == null)
            {
                VideoPlaybackSubtitles.Instance.SetText("");
                lastBlock = null;
                yield return null;
            }
            else if (lastBlock != null && subtitleAtTime.Index == lastBlock.Index)
            {
                yield return null;
            }
            else
            {
                lastBlock = subtitleAtTime;
                var subtitleText = "";

                if (subtitleAtTime.IsForDub)
                {
                    var clipLength = _videoPlayer.GetClipLength();
                    // An end time is kept only when the block ends more than 0.1s before the clip
                    // does. With a 20s clip, To = 15 gives 15, while To = 19.95 gives null, so
                    // AlignTtsAndVideo waits only for the dub audio.
                    float? endTime = subtitleAtTime.To < clipLength
                                     && clipLength - subtitleAtTime.To > 0.1f
                                        ? (float?) subtitleAtTime.To
                                        : null;

                    _videoAudioSource.volume = 1f;
                    _staticSource.Stop();

                    // With showAllSubtitles on, the original line is shown and the dub text is
                    // appended after it when showDubSubtitles is set.
                    if (string.IsNullOrWhiteSpace(subtitleAtTime.Text)
                        || !SaveDataManager.Instance.GetGameSettings().showAllSubtitles)
                    {
                        subtitleText = "";
                    }
                    else
                    {
                        subtitleText = subtitleAtTime.Text + " ";
                    }

                    if (SaveDataManager.Instance.GetGameSettings().showDubSubtitles)
                    {
                        subtitleText += dub.displayText;
                    }
                    
                    VideoPlaybackSubtitles.Instance.SetText(subtitleText, true);

                    // The dub runs as its own coroutine, while AlignTtsAndVideo is awaited, so the
                    // subtitle loop resumes only after the dub has finished.
                    StartCoroutine(PlaySubmittedDub(dub));

                    yield return StartCoroutine(AlignTtsAndVideo(endTime));
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(subtitleAtTime.Text))
                    {
                        subtitleText = "";
                    }
                    else
                    {
                        subtitleText = SaveDataManager.Instance.GetGameSettings().showAllSubtitles ? subtitleAtTime.Text : "";
                    }

                    VideoPlaybackSubtitles.Instance.SetText(subtitleText);
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Runs the parts in order. Parts with a clip play on the SFX or TTS source, and parts without
    /// one are spoken through WtdTtsManager. While the game is paused, each wait holds.
    /// </summary>
    private IEnumerator PlaySubmittedDub(SubmittedDub dub)
    {
        _dubAudioPlaybackComplete = false;

        for (var dubPart = 0; dubPart < dub.toPlayback.Count; dubPart++)
        {
            var playback = dub.toPlayback[dubPart];

            if (playback.audioClip != null)
            {
                // Only the first part gets the 0.1s delay before it plays.
                if (dubPart == 0) yield return Yielders.Get(0.1f);

                var source = playback.isSfx ? _dubSfxAudioSource : _dubAudioSource;

                source.clip = playback.audioClip;
                source.Play();

                // One frame passes so that isPlaying reflects the Play call before the polling
                // starts.
                yield return null;

                if (playback.cutOffEndAmount != null)
                {
                    // For a 3.0s clip with a cutoff of 0.5, the next part starts once source.time
                    // passes 2.5s. If the next part uses the same source, its Play replaces the
                    // remainder.
                    var waitTime = playback.audioClip.length - playback.cutOffEndAmount.Value;
                    while (LocalPlayWebPauseGame.Instance.IsPaused() || (source.time <= waitTime && source.isPlaying))
                    {
                        yield return null;
                    }
                }
                else
                {
                    while (LocalPlayWebPauseGame.Instance.IsPaused() || source.isPlaying)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                yield return WtdTtsManager.Instance.SpeakAndWait(playback.dub, dub.gender, dub.languageCode);
            }

            // The achievement unlocks after its part has finished.
            if (playback.unlockedAchievement != null)
            {
                AchievementManager.UnlockAchievement(playback.unlockedAchievement.Value);
            }
        }

        _dubAudioPlaybackComplete = true;
    }

    private IEnumerator WaitAndPlayDub()
    {
        SubmittedDub dub = _dubsToPlay[0];

        _waitingForDubComplete = true;

        ClipInfo clipInfo = Utils.GetClipInfo(_clipName);

        float startTime = clipInfo.startTime;
        float? endTime = clipInfo.endTime;

        // Waits 0.2s, then until playback is one frame short of the start time. With startTime 4.0
        // and deltaTime 0.016, the dub begins at 3.984s.
        if (!Mathf.Approximately(0, startTime))
        {
            yield return Yielders.Get(0.2f);
            while (_videoPlayer.GetPlaybackTime() < startTime - Time.deltaTime)
            {
                yield return null;
            }
        }

        _videoAudioSource.volume = 0f;
        _staticSource.time = 1f;
        _staticSource.Play();

        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
        StartCoroutine(PlaySubmittedDub(dub));
        VideoPlaybackSubtitles.Instance.SetText("\"" + dub.displayText + "\"");
        // This is not awaited, so this coroutine ends here and AlignTtsAndVideo carries the pass
        // to its end.
        StartCoroutine(AlignTtsAndVideo(endTime));
    }

    private IEnumerator AlignTtsAndVideo(float? dubEndTime)
    {
        _videoAudioSource.volume = 0f;
        // Starts the static at a random offset so that repeated dubs do not sound identical.
        _staticSource.time = UnityEngine.Random.Range(1f, 3f);
        _staticSource.Play();

        bool pausedVideo = false;

        // With no end time, the only wait is for the dub audio.
        if (dubEndTime == null)
        {
            // TTS doesn't know when to stop. Just wait for the TTS to stop.
        }
        else
        {
            while (_videoPlayer.GetPlaybackTime() < dubEndTime.Value
                    && !_videoPlaybackComplete)
            {
                _videoAudioSource.volume = 0f;
                yield return null;
            }

            // At the end time, the video is paused if the dub is still playing. If the dub has
            // already finished, static stops and the video sound comes back.
            if (_videoPlaybackComplete)
            {
                // Video is done, but Dub is not
            }
            else if (!_dubAudioPlaybackComplete)
            {
                _videoPlayer.Pause();
                pausedVideo = true;
            }
            else
            {
                _staticSource.Stop();
                _videoAudioSource.volume = 1f;
            }
        }

        while(!_dubAudioPlaybackComplete)
        {
            // The volume is reset every frame, so the video stays muted until the dub ends.
            _videoAudioSource.volume = 0f;
            yield return null;
        }
        
        // Cleared before the EndOfMovie call below so that it goes past its early return.
        _waitingForDubComplete = false;

        // If the loop point fired during the dub, EndOfMovie returned early then, so the pass is
        // finished here.
        if (_videoPlaybackComplete)
        {
            EndOfMovie(_videoPlayer);
        }
        else if (pausedVideo)
        {
            _videoPlayer.Unpause();
            _staticSource.Stop();
            _videoAudioSource.volume = 1f;
        }
    }

    private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
    {
        EndOfMovie();
    }

    private void EndOfMovie(IVideoPlayerWrapper videoPlayer = null)
    {
        _videoPlaybackComplete = true;
        if (_waitingForDubComplete)
        {
            return;
        }

        _staticSource.Stop();
        VideoPlaybackSubtitles.Instance.SetText("");
        
        // The guard avoids removing from an empty queue.
        if (_dubsToPlay.Count > 0)
        {
            _dubsToPlay.RemoveAt(0);
        }

        if (_dubsToPlay.Count.Equals(0))
        {
            if (_playbackCompleteCallback != null)
            {
                _playbackCompleteCallback();
            }
            else
            {
                LocalPlayGameManager.Instance.DubPlaybackComplete();
            }
        }
        else
        {
            if (_countdownBetweenClips && TwoSecondCountdownAnimation.INSTANCE != null)
            {
                // The animation calls SetupAndPlayNextMovie when it finishes, so the next pass
                // starts only after the countdown.
                TwoSecondCountdownAnimation.INSTANCE.Play(SetupAndPlayNextMovie);
            }
            else
            {
                SetupAndPlayNextMovie();
            }
        } 
    }

    /// <summary>
    /// Rewinds the shared player to 0 and restarts the pass through PrepareComplete; the subtitle
    /// path's time check then waits for the rewind.
    /// </summary>
    private void SetupAndPlayNextMovie()
    {
        _videoPlayer.SetPlaybackTime(0);

        PrepareComplete(_videoPlayer);
    }

    /// <summary>
    /// Pauses the video, starts the countdown with SetupAndPlayNextMovie as its completion, and
    /// after 0.1s sets the frame to 0.
    /// </summary>
    private IEnumerator PlayCountdownVideo()
    {
        _videoPlayer.Pause();
        TwoSecondCountdownAnimation.INSTANCE.Play(SetupAndPlayNextMovie);
        _videoPlayer.Pause();

        yield return Yielders.Get(0.1f);
        _videoPlayer.SetCurrentFrame(0);
    }
}
