/*
 * Plays an ending clip from the TheEndClips streaming assets folder, in shuffled order.
 * PrepareVideo must run first: it disposes any previous player, hides the view and prepares a new
 * player for the next clip. PlayMovie then waits until that player is prepared before fading the
 * background and picture in. The loop-point callback sets the flag that IsVideoComplete reports.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TheEndVideo : MonoBehaviour {
    private const string FOLDER_NAME = "TheEndClips";

    [SerializeField]
    private Image _bg;

    [SerializeField]
    private RawImage _playbackTarget;

    private IVideoPlayerWrapper _videoPlayer;

    /// <summary>
    /// Starting at 10000 means that, with fewer clips than that, the first GetClip call wraps to
    /// zero and shuffles, so even the first clip comes from a shuffled order.
    /// </summary>
    private int _clipIndex = 10000;
    private List<string> _clips;

    private bool _videoComplete;

    private void Awake()
    {
        StoreClips();
    }

    /// <summary>
    /// Disabling the object always releases the player, so PrepareVideo is needed again before the
    /// next PlayMovie.
    /// </summary>
    void OnDisable()
    {
        DisposeVideoPlayer();
    }

    public void DisposeVideoPlayer()
    {
        if (_videoPlayer == null)
        {
            return;
        }

        _videoPlayer.Dispose();
        _videoPlayer = null;
    }

    public void PrepareVideo()
    {
        _videoComplete = false;
        DisposeVideoPlayer();
        Hide();

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject, GetClip(), FOLDER_NAME, 1658, 933);
        _videoPlayer.Prepare();
        _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
    }

    public void Hide()
    {
        SetAlpha(0);
    }

    private void SetAlpha(float a)
    {
        _bg.SetAlpha(a);
        _playbackTarget.SetAlpha(a);
    }

    public void PlayMovie(float fadeOnTime = 0.3f)
    {
        _videoComplete = false;
        StartCoroutine(PlayVideoAndFadeOn(fadeOnTime));
    }

    IEnumerator PlayVideoAndFadeOn(float fadeTime = 0.3f)
    {
        Singleton<HeaderRoomInfo>.Instance.Hide();
        TheaterVideoOverlay.Instance.Show();

        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }

        Hide();

        _videoPlayer.Play(_playbackTarget);

        float elapsed = 0;
        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;

            SetAlpha(Mathf.Lerp(0, 1, elapsed / fadeTime));
            yield return null;
        }
    }

    public bool IsVideoComplete()
    {
        return _videoComplete;
    }

    private void VideoComplete(IVideoPlayerWrapper vp)
    {
        _videoComplete = true;
    }

    /// <summary>
    /// Steps through the shuffled list and reshuffles on wrapping: with three clips the indices go
    /// 0, 1, 2, then back to 0 in a new order.
    /// </summary>
    private string GetClip()
    {
        StoreClips();
        _clipIndex++;
        if (_clipIndex >= _clips.Count)
        {
            _clipIndex = 0;
            _clips.Shuffle();
        }
        return _clips[_clipIndex];
    }

    private void StoreClips()
    {
        if (_clips != null)
        {
            return;
        }

        _clips = Utils.GetClipsFromStreamingAssetsFolder(FOLDER_NAME);
    }
}
