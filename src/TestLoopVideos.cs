/*
 * Lets a tester step through clips with the bumpers, with the current clip repeating, and dispose
 * the player with A. _index selects a name in _clips. PlayNext disposes any old player, sets up a
 * new one for that name and prepares it. PrepareComplete plays it and registers LoopPointReached,
 * which rewinds to zero and plays again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class TestLoopVideos : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private TMP_Text _text;

    private List<string> _clips;
    private List<string> _theEndClips;
    private int _index;
    
    private IVideoPlayerWrapper _videoPlayer;
    
    // Use this for initialization
    void Awake()
    {
        _clips = Utils.GetClipsFromStreamingAssetsFolder(@"VideoClips");
        _theEndClips = Utils.GetClipsFromStreamingAssetsFolder(@"TheEndClips");
        
        // Clearing the end clips means the AddRange below adds nothing and PlayNext always picks
        // the VideoClips folder.
        _theEndClips.Clear();
        
        _clips.AddRange(_theEndClips);
        PlayNext();
    }

    // Update is called once per frame
    void Update()
    {
        if (InputDeviceManager.Input.GetButtonDown(InputIcons.LeftBumper))
        {
            _index--;
            // Stepping left from the first clip wraps to the last; with 5 clips, _index goes from
            // 0 to 4.
            if (_index < 0)
            {
                _index = _clips.Count - 1;
            }

            PlayNext();
        }
        else if (InputDeviceManager.Input.GetButtonDown(InputIcons.RightBumper))
        {
            _index++;
            // Stepping right past the last clip wraps back to 0.
            if (_index >= _clips.Count)
            {
                _index = 0;
            }
            PlayNext();
        }
        else if (InputDeviceManager.Input.GetButtonDown(InputIcons.A_Button))
        {
            // Only the player is released; _index is kept, so the next bumper press rebuilds a
            // player from there.
            DisposeVideoPlayer();
        }
    }

    private void DisposeVideoPlayer()
    {
        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
        }
        _videoPlayer = null;
    }

    private void PlayNext()
    {
        DisposeVideoPlayer();
        _text.text = _clips[_index];

        var folder = _theEndClips.Contains(_clips[_index]) ? "TheEndClips" : "VideoClips";
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clips[_index], folder, 1658, 892);
        // Looping is off; repeats come from LoopPointReached rewinding to zero and calling
        // PrepareComplete again.
        _videoPlayer.SetLooping(false);
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper vp)
    {
        _videoPlayer.Play(_playbackTarget);
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
    }
    private void LoopPointReached(IVideoPlayerWrapper vp)
    {
        _videoPlayer.SetPlaybackTime(0);
        PrepareComplete(_videoPlayer);
    }
}
