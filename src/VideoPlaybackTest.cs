/*
 * Plays one named clip from the VideoClips folder onto a RawImage: Start adds ".mp4" when the name
 * lacks it ("Intro" becomes "Intro.mp4"), sets up a 1658x892 player and plays it once preparation
 * completes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class VideoPlaybackTest : MonoBehaviour
{
    [SerializeField] private string _movieName;
    [SerializeField] private RawImage _playbackTarget;

    private IVideoPlayerWrapper _videoPlayer;

    void Start()
    {
        if (_movieName.EndsWith(".mp4") == false)
        {
            _movieName += ".mp4";
        }
        
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _movieName, "VideoClips", 1658, 892);
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper vp)
    {
        _videoPlayer.Play(_playbackTarget);
    }
}
