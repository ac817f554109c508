/*
 * Measures how long a VideoPlayer takes to prepare, either with a clip assigned or from a URL into
 * StreamingAssets. Awake picks _clipPlayer when set, otherwise _urlPlayer with a fixed file URL,
 * hooks PrepareComplete and starts DelayStart. DelayStart waits three seconds, starts the
 * stopwatch and calls Prepare. PrepareComplete shows the player's texture on the RawImage, plays
 * it and logs the elapsed milliseconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;

public class VideoLoadTimeTest : MonoBehaviour
{
    [SerializeField] private VideoPlayer _clipPlayer;
    [SerializeField] private VideoPlayer _urlPlayer;

    private Stopwatch _timer;
    private RawImage _rawImage;
    private VideoPlayer _videoPlayer;
    private bool _isClipPlayer;
    private IVideoPlayerWrapper _wrapper;

    void Awake()
    {
        _timer = new Stopwatch();
        _rawImage = GetComponent<RawImage>();
        _rawImage.enabled = false;
        
        // If both players are assigned, the clip player is used.
        _isClipPlayer = _clipPlayer != null;
        _videoPlayer = _isClipPlayer ? _clipPlayer : _urlPlayer;
        
        if (_isClipPlayer == false)
        {
            _videoPlayer.url = $"{Application.streamingAssetsPath}{System.IO.Path.DirectorySeparatorChar}VideoClips/HorrorExpress_0_06_03-m-1.70-3.8.mp4";
        }
        
        _videoPlayer.prepareCompleted += PrepareComplete;

        StartCoroutine(DelayStart());
    }

    private IEnumerator DelayStart()
    {
        yield return Yielders.Get(3f);
        // The stopwatch starts only after the wait, so the logged time covers Prepare alone.
        _timer.Start();
        _videoPlayer.Prepare();
    }

    private void PrepareComplete(VideoPlayer vp = null)
    {
        var name = _isClipPlayer == true ? "clip" : "url";
        _rawImage.texture = _videoPlayer.texture;
        _videoPlayer.Play();
        _rawImage.enabled = true;
        Debug.LogError(name + "  prepared in " + _timer.ElapsedMilliseconds);
    }
    private void WrapperReady(IVideoPlayerWrapper wrapper = null)
    {
        _wrapper.Play(_rawImage);
        Debug.LogError("wrapper" + "  prepared in " + _timer.ElapsedMilliseconds);
    }
}
