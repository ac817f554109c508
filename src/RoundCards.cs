/*
 * Loads a round title video into a shared video player, runs it briefly while hidden so its first
 * frames are loaded, and later plays it with an optional fade. PrepareRoundVideo must come before
 * PlayVideo, which does nothing while no player exists. Disabling the object or calling Hide
 * disposes the player and hides the target.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class RoundCards : MonoBehaviour
{
    [SerializeField]
    private RawImage _videoPlaybackTarget;

    private IVideoPlayerWrapper _videoPlayer;

    public void PrepareRoundVideo(int round)
    {
        DisposeVideoPlayer();
        var roundString = round.ToString();
        // The last round, equal to numberOfRounds in the settings, uses the Final video. With 5
        // rounds, round 3 loads Round_3.mp4 and round 5 loads Round_Final.mp4.
        if (round == SaveDataManager.Instance.GetGameSettings().numberOfRounds)
        {
            round = 10;
            roundString = "Final";
        }
        var videoName = "Round_" + roundString + ".mp4";
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject, videoName, "UiVideo",
   1658, 933, true, VideoAspectRatio.FitOutside);
        _videoPlayer.Prepare(VideoPlayerPrepared);
    }

    private void VideoPlayerPrepared(IVideoPlayerWrapper vp)
    {
        StartCoroutine(WaitForFirstFrame());
    }

    private IEnumerator WaitForFirstFrame()
    {
        // Makes sure first frame is loaded. _videoPlayer.Prepare() doesn't seem to do this
        _videoPlaybackTarget.SetAlpha(0);
        if (_videoPlayer == null)
        {
            yield break;
        }
        _videoPlayer.Play(_videoPlaybackTarget);
        // The video runs until it is past frame 1 and is then paused with the target still
        // transparent. The null checks end the loop if the player is disposed in the meantime.
        while (_videoPlayer != null && _videoPlayer.GetCurrentFrame() <= 1)
        {
            yield return null;
        }
        _videoPlayer?.Pause();
    }

    public void PlayVideo(float fadeTime = 0f)
    {
        if (_videoPlayer == null)
        {
            return;
        }
        StartCoroutine(Play(fadeTime));
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        _videoPlaybackTarget.SetAlpha(0);
        DisposeVideoPlayer();
    }

    private IEnumerator Play(float fadeTime = 0f)
    {
        while (_videoPlayer != null && !_videoPlayer.IsPrepared())
        {
            yield return null;
        }
        if (_videoPlayer == null)
        {
            yield break;
        }
        _videoPlayer.Play(_videoPlaybackTarget);
        if (fadeTime > 0)
        {
            _videoPlaybackTarget.SetAlpha(0);
            float elapsed = 0f;
            // Lerp clamps its t, so the last step lands at full alpha. The fade uses scaled time,
            // so a zero time scale stalls it. Example: a fadeTime of 0.5 at 60 frames per second
            // takes about 30 frames.
            while (elapsed <= fadeTime)
            {
                elapsed += Time.deltaTime;
                _videoPlaybackTarget.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / fadeTime));
                yield return null;
            }
        }
        _videoPlaybackTarget.SetAlpha(1);
    }

    public void DisposeVideoPlayer()
    {
        _videoPlaybackTarget.SetAlpha(0);
        if (_videoPlayer == null)
        {
            return;
        }
        _videoPlayer.Dispose();
        _videoPlayer = null;
    }

    public void Hide()
    {
        DisposeVideoPlayer();
    }
}
