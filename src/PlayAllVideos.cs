/*
 * Plays every clip from three StreamingAssets folders one after another and starts over once all
 * have played. LoadVideos fills _clips with each folder's clip names sorted by name. PlayNextVideo
 * takes and removes the first clip of the first folder the dictionary yields, disposes the
 * previous player and sets up a new one. That player's completion callback calls PlayNextVideo
 * again, so playback chains through callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayAllVideos : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private TMP_Text _text;

    private Dictionary<string, List<string>> _clips = new Dictionary<string, List<string>>();
    private IVideoPlayerWrapper _videoPlayer;

    // Use this for initialization
    void Awake()
    {
        LoadVideos();
        PlayNextVideo();
    }

    private void LoadVideos()
    {
        List<string> playNext = new List<string> { "TheEndClips", "VideoClips", "UiVideo" };
        
        foreach (string folderName in playNext)
        {
            _clips[folderName] = Utils
                                .GetClipsFromStreamingAssetsFolder(folderName)
                                .OrderBy(x => x)
                                .ToList();
        }
    }
    private void PlayNextVideo()
    {
        // _clips is empty only once every folder has been removed; it is reloaded, and the method
        // stops if every folder came back empty, so it does not recurse forever.
        if (_clips.Count == 0)
        {
            Debug.Log("\n ALL CLIPS PLAYED");
            LoadVideos();
            if (_clips.Values.All(x => x.Count == 0)) return;
        }

        var folder = _clips.Keys.First();
        var videos = _clips[folder];
        // A folder with no clips left is dropped and the call repeats. For example, after the last
        // VideoClips file has played, the next call removes that key and moves to another folder.
        if (videos.Count == 0)
        {
            _clips.Remove(folder);
            PlayNextVideo();
            return;
        }

        var clip = videos[0];
        videos.RemoveAt(0);

        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
        }
        Debug.Log($"\nPreparing {folder} - {clip}");

        _text.text = clip;
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, clip, folder, 576, 324);
        _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
        // Playback starts only in PrepareComplete, once preparation has finished.
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper wrapper)
    {
        _videoPlayer.Play(_playbackTarget);
    }

    private void VideoComplete(IVideoPlayerWrapper wrapper)
    {
        PlayNextVideo();
    }
}
