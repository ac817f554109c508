/*
 * Plays one clip with a VideoPlayer added to the holder object. Frames go into a RenderTexture of
 * the requested size, shown by the RawImage given to Play; sound goes through an AudioSource of the
 * holder that no other prepared video there uses (one is added when there is none). A Play made before
 * preparation finishes starts playback once prepared when playWhenPrepared is set, and otherwise
 * only prepares. The wrapper registers with the pause menu while it lives, and Dispose removes the
 * player, the AudioSource it added and its texture. The camera helpers act on the player's target
 * camera, if one is set.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Video;

public class UnityVideoPlayerWrapper : IVideoPlayerWrapper
{
    protected VideoPlayer _videoPlayer;
    protected RawImage _targetRawImage;

    private readonly string _moviePath;
    private readonly bool _playWhenPrepared;
    private RenderTexture _renderTexture;
    private AudioSource _audioSource;
    /// <summary>
    /// True only when the constructor added the AudioSource itself. Dispose destroys that one and
    /// leaves a source found on the holder for other players.
    /// </summary>
    private bool _ownsAudioSource;
    /// <summary>
    /// Set by Play before preparation finishes when playWhenPrepared is on. OnPrepareCompleted uses
    /// it once to start playback, and Stop clears it.
    /// </summary>
    private bool _playRequested;
    private VideoPrepareCompleteCallback _prepareCompleteCallback;
    private VideoLoopPointReachedCallback _loopPointReachedCallback;
    private VideoSkipCompleteCallback _skipCompleteCallback;

    public UnityVideoPlayerWrapper(GameObject gameObject, string moviePath, float maxWidth, float maxHeight,
        VideoAspectRatio aspectRatio, bool playWhenPrepared = true)
    {
        _moviePath = moviePath;
        _playWhenPrepared = playWhenPrepared;

        // A source counts as free when no prepared player on the holder targets it. This wrapper's
        // own player is added only after this search, so it never counts.
        _audioSource = FindFreeAudioSource(gameObject);
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _ownsAudioSource = true;
        }

        // The float maximums are truncated to whole pixels, e.g. 1920.7 x 1080.2 gives a 1920 x
        // 1080 texture, with no depth buffer.
        _renderTexture = new RenderTexture((int)maxWidth, (int)maxHeight, 0);

        _videoPlayer = gameObject.AddComponent<VideoPlayer>();
        _videoPlayer.playOnAwake = false;
        _videoPlayer.source = VideoSource.Url;
        _videoPlayer.url = moviePath;
        _videoPlayer.aspectRatio = aspectRatio;
        _videoPlayer.renderMode = VideoRenderMode.RenderTexture;
        _videoPlayer.targetTexture = _renderTexture;
        _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        // Audio track 0 of the clip is sent to the chosen source, whose volume and mixer group
        // then control it.
        _videoPlayer.SetTargetAudioSource(0, _audioSource);
        _videoPlayer.prepareCompleted += OnPrepareCompleted;
        _videoPlayer.loopPointReached += OnLoopPointReached;
        _videoPlayer.seekCompleted += OnSeekCompleted;

        // Registers only if a pause menu exists right now. Dispose removes the registration again.
        if (LocalPlayWebPauseGame.Instance != null)
        {
            LocalPlayWebPauseGame.Instance.AddVideoPlayer(this);
        }
    }

    /// <summary>
    /// An AudioSource on the holder that no other prepared video player there sends its sound to (a stopped one
    /// is no longer prepared and frees its source).
    /// </summary>
    private static AudioSource FindFreeAudioSource(GameObject holder)
    {
        VideoPlayer[] videoPlayers = holder.GetComponents<VideoPlayer>();
        foreach (AudioSource audioSource in holder.GetComponents<AudioSource>())
        {
            bool used = false;
            foreach (VideoPlayer videoPlayer in videoPlayers)
            {
                // For example, with sources A and B where the only prepared player targets A, A is
                // marked used and B is returned. A stopped player targeting A would leave A free.
                used |= videoPlayer.isPrepared && videoPlayer.GetTargetAudioSource(0) == audioSource;
            }

            if (!used)
            {
                return audioSource;
            }
        }

        return null;
    }

    private void OnPrepareCompleted(VideoPlayer source)
    {
        // A Play made before preparation finished is carried out here, once, before the prepare
        // callback runs.
        if (_playRequested)
        {
            _playRequested = false;
            _videoPlayer.Play();
        }

        _prepareCompleteCallback?.Invoke(this);
    }

    private void OnLoopPointReached(VideoPlayer source)
    {
        _loopPointReachedCallback?.Invoke(this);
    }

    private void OnSeekCompleted(VideoPlayer source)
    {
        // The callback is cleared before it runs, so it fires for one seek only. A callback set
        // from inside it survives for the next seek.
        VideoSkipCompleteCallback callback = _skipCompleteCallback;
        _skipCompleteCallback = null;
        callback?.Invoke((float)source.time);
    }

    public virtual void Play(RawImage targetRawImage, AudioMixerGroup mixerGroup = null)
    {
        // After Dispose the player is null and Play does nothing.
        if (_videoPlayer == null)
        {
            return;
        }

        // A null group keeps the source's current mixer routing.
        if (mixerGroup != null)
        {
            _audioSource.outputAudioMixerGroup = mixerGroup;
        }

        _targetRawImage = targetRawImage;
        if (_targetRawImage != null)
        {
            _targetRawImage.texture = _renderTexture;
            _targetRawImage.enabled = true;
        }

        // Not yet prepared: the image is already set up, and playback waits for
        // OnPrepareCompleted, which starts it only when playWhenPrepared was set.
        if (!_videoPlayer.isPrepared)
        {
            _playRequested = _playWhenPrepared;
            _videoPlayer.Prepare();
            return;
        }

        _videoPlayer.Play();
    }

    public void Stop()
    {
        // Dropping the request keeps a preparation still in progress from starting playback after
        // the stop.
        _playRequested = false;
        _videoPlayer.Stop();
    }

    /// <summary>
    /// Puts the video's texture back on the target image if something else replaced it.
    /// </summary>
    public virtual void Update()
    {
        if (_targetRawImage != null && _renderTexture != null && _targetRawImage.texture != _renderTexture)
        {
            _targetRawImage.texture = _renderTexture;
        }
    }

    public void Pause()
    {
        // A video that is not playing, e.g. one still preparing, is left as it is.
        if (_videoPlayer.isPlaying)
        {
            _videoPlayer.Pause();
        }
    }

    public void Unpause()
    {
        if (_videoPlayer.isPaused)
        {
            _videoPlayer.Play();
        }
    }

    public float GetPlaybackTime()
    {
        return (float)_videoPlayer.time;
    }

    public void Prepare(VideoPrepareCompleteCallback prepareCompleteCallback = null)
    {
        // The callback replaces any earlier one and stays set, so it also fires when a later
        // preparation started by Play completes. When the clip is already prepared, it runs at
        // once, during this call.
        _prepareCompleteCallback = prepareCompleteCallback;
        if (_videoPlayer.isPrepared)
        {
            _prepareCompleteCallback?.Invoke(this);
            return;
        }

        _videoPlayer.Prepare();
    }

    public void SetLoopPointReachedCallback(VideoLoopPointReachedCallback loopPointReachedCallback)
    {
        _loopPointReachedCallback = loopPointReachedCallback;
    }

    public bool IsPrepared()
    {
        return _videoPlayer.isPrepared;
    }

    public bool IsPlaying()
    {
        return _videoPlayer.isPlaying;
    }

    public void SetLooping(bool looping)
    {
        _videoPlayer.isLooping = looping;
    }

    public virtual void Dispose()
    {
        if (LocalPlayWebPauseGame.Instance != null)
        {
            LocalPlayWebPauseGame.Instance.RemoveVideoPlayer(this);
        }

        if (_videoPlayer != null)
        {
            // Handlers are removed first, so stopping and destroying the player calls back into no
            // wrapper method.
            _videoPlayer.prepareCompleted -= OnPrepareCompleted;
            _videoPlayer.loopPointReached -= OnLoopPointReached;
            _videoPlayer.seekCompleted -= OnSeekCompleted;
            _videoPlayer.Stop();
            _videoPlayer.SetTargetAudioSource(0, null);
            Object.Destroy(_videoPlayer);
            _videoPlayer = null;
        }

        if (_ownsAudioSource && _audioSource != null)
        {
            Object.Destroy(_audioSource);
        }

        // The image is cleared only while it still shows this wrapper's texture, so a texture set
        // there by something else stays.
        if (_targetRawImage != null && _targetRawImage.texture == _renderTexture)
        {
            _targetRawImage.texture = null;
        }

        if (_renderTexture != null)
        {
            // Release frees the texture's GPU memory before the texture object itself is
            // destroyed.
            _renderTexture.Release();
            Object.Destroy(_renderTexture);
            _renderTexture = null;
        }
    }

    public string GetVideoPath()
    {
        return _moviePath;
    }

    /// <summary>
    /// The callback gets the time reached once the player reports the seek complete.
    /// </summary>
    public void SetPlaybackTime(float time, VideoSkipCompleteCallback callback = null)
    {
        // Assigning time starts the seek, and seekCompleted later runs OnSeekCompleted. A new call
        // replaces a callback still waiting on an earlier seek.
        _skipCompleteCallback = callback;
        _videoPlayer.time = time;
    }

    public void UpdateRenderQueue(int renderQueue)
    {
        // Does nothing when Play has not set an image or the image has no material.
        if (_targetRawImage != null && _targetRawImage.material != null)
        {
            _targetRawImage.material.renderQueue = renderQueue;
        }
    }

    public void StepForward()
    {
        _videoPlayer.StepForward();
    }

    public RawImage GetTargetImage()
    {
        return _targetRawImage;
    }

    public bool PlayedFirstFrame()
    {
        // True only once the frame index is past 0, that is from the second frame on.
        return _videoPlayer.frame > 0;
    }

    public virtual void SetCameraSettings(float cameraDepth = 0.0f, VideoRenderMode renderMode = VideoRenderMode.CameraFarPlane)
    {
        // Moving off RenderTexture mode sends frames to the camera instead of the texture the
        // RawImage shows. The mode changes even without a target camera, and only the depth needs
        // one.
        _videoPlayer.renderMode = renderMode;
        if (_videoPlayer.targetCamera != null)
        {
            _videoPlayer.targetCamera.depth = cameraDepth;
        }
    }

    public virtual void SetMatchViewportCamera(Camera camera)
    {
        // Only the camera is set here. The render mode stays whatever SetCameraSettings or the
        // constructor chose.
        _videoPlayer.targetCamera = camera;
    }

    public virtual void SetFullScreenCamera()
    {
        // When there is no main camera, the target becomes null and FitCameraToRect does nothing.
        _videoPlayer.targetCamera = Camera.main;
        FitCameraToRect();
    }

    public virtual void GoAway()
    {
        // Hides and pauses without freeing anything. A later Play enables the image again and
        // resumes.
        if (_targetRawImage != null)
        {
            _targetRawImage.enabled = false;
        }

        if (_videoPlayer != null)
        {
            _videoPlayer.Pause();
        }
    }

    public virtual void FitCameraToRect()
    {
        if (_videoPlayer.targetCamera != null)
        {
            _videoPlayer.targetCamera.LetterboxCamera(true);
        }
    }

    public virtual void IncreaseCameraDepth()
    {
        if (_videoPlayer.targetCamera != null)
        {
            // Each call adds 0.5, e.g. a depth of 0 becomes 1.0 after two calls.
            _videoPlayer.targetCamera.depth += 0.5f;
        }
    }

    public float GetClipLength()
    {
        return (float)_videoPlayer.length;
    }

    public Vector2 GetClipDimensions()
    {
        return new Vector2(_videoPlayer.width, _videoPlayer.height);
    }

    public long GetCurrentFrame()
    {
        return _videoPlayer.frame;
    }

    public ulong GetTotalFrames()
    {
        return _videoPlayer.frameCount;
    }

    public void SetCurrentFrame(long frame)
    {
        _videoPlayer.frame = frame;
    }

    public AudioSource GetAudioSource()
    {
        // This may be a source found on the holder rather than one added here. Dispose destroys it
        // only when it was added here.
        return _audioSource;
    }
}
