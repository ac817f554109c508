/*
 * Video playback contract that draws onto a UI RawImage. Callers Prepare with a callback, then
 * Play with an optional audio mixer group. They learn of loop ends and finished seeks through the
 * delegates declared here.
 */
using UnityEngine.UI;

public delegate void VideoPrepareCompleteCallback(IVideoPlayerWrapper videoPlayerWrapper);
public delegate void VideoLoopPointReachedCallback(IVideoPlayerWrapper videoPlayerWrapper);
/// <summary>
/// Receives the playback time, in seconds, reached after SetPlaybackTime.
/// </summary>
public delegate void VideoSkipCompleteCallback(float videoPlaybackTime);

public interface IVideoPlayerWrapper
{
    /// Starts video player and play video on target UI image
    void Play(RawImage targetRawImage, UnityEngine.Audio.AudioMixerGroup mixerGroup = null);

    /// Stops video and resets it to start
    void Stop();

    /// Update method
    void Update();

    /// Pauses video, if it is playing. Does nothing otherwise
    void Pause();

    /// Unpauses video, if it was paused. Does nothing otherwise
    void Unpause();

    float GetPlaybackTime();
    /// <summary>
    /// Readiness is signaled through the callback, or IsPrepared can be polled instead.
    /// </summary>
    void Prepare(VideoPrepareCompleteCallback prepareCompleteCallback = null);
    void SetLoopPointReachedCallback(VideoLoopPointReachedCallback loopPointReachedCallback);
    bool IsPrepared();
    bool IsPlaying();
    void SetLooping(bool looping);

    /// Clean up render textures when quitting
    void Dispose();

    /// Video clip path
    string GetVideoPath();

    /// Moves playback to other time mark. Seconds
    void SetPlaybackTime(float time, VideoSkipCompleteCallback callback = null);

    void UpdateRenderQueue(int renderQueue);
    void StepForward();

    RawImage GetTargetImage();

    bool PlayedFirstFrame();
    /// <summary>
    /// The defaults place the video at camera depth 0 on the camera's far plane.
    /// </summary>
    void SetCameraSettings(float cameraDepth = 0.0f, UnityEngine.Video.VideoRenderMode renderMode = UnityEngine.Video.VideoRenderMode.CameraFarPlane);
    void SetMatchViewportCamera(UnityEngine.Camera camera);
    void SetFullScreenCamera();
    void GoAway();
    /// usually this is called automatically internally when a video's dimensions are messed up
    void FitCameraToRect();

    /// usually this is called automatically internally when a video is prepared
    void IncreaseCameraDepth();
    float GetClipLength();
    UnityEngine.Vector2 GetClipDimensions();
    /// <summary>
    /// The current frame is a signed long while the total is an unsigned ulong, so comparing them
    /// needs an explicit cast.
    /// </summary>
    long GetCurrentFrame();
    ulong GetTotalFrames();
    /// <summary>
    /// Takes the same long type that GetCurrentFrame returns.
    /// </summary>
    void SetCurrentFrame(long frame);
    UnityEngine.AudioSource GetAudioSource();
}
