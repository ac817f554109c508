/*
 * Remote-mode dub entry: DubMovies takes the clips this player has to dub (two per round) and
 * shows them one at a time, looping the clip while the player types. Submit sends the dub for the
 * current clip to GameManager and moves to the next clip; after the last one it tells GameManager
 * that all dubs are in and hides. With no clips to dub it reports done at once.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class DubVideoUi : MonoBehaviour
{
    [SerializeField]
    private RawImage _videoPlaybackTarget;
    [SerializeField]
    private TMP_InputField _dubInput;
    [SerializeField]
    private Button _submitButton;

    private List<string> _movies = new List<string>();
    private int _movieIndex;
    private IVideoPlayerWrapper _videoPlayer;

    private void Awake()
    {
        _submitButton.onClick.AddListener(SubmitDub);
    }

    public void DubMovies(List<string> movies)
    {
        _movies = movies;
        _movieIndex = 0;
        gameObject.SetActive(true);
        ShowMovie();
    }

    private void ShowMovie()
    {
        DisposeVideoPlayer();
        if (_movieIndex >= _movies.Count)
        {
            gameObject.SetActive(false);
            GameManager.INSTANCE.SubmittedAllDubs();
            return;
        }

        _dubInput.text = "";
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _movies[_movieIndex], null, 960, 540, false, VideoAspectRatio.FitInside);
        _videoPlayer.SetLooping(true);
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        videoPlayer.Play(_videoPlaybackTarget);
    }

    public void SubmitDub()
    {
        string dub = Utils.SanitizeDubInput(_dubInput.text).Trim();
        if (dub == "" || _movieIndex >= _movies.Count)
        {
            return;
        }

        if (dub.Length > WtdConstants.MAX_DUB_LENGTH_CHARACTERS)
        {
            dub = dub.Substring(0, WtdConstants.MAX_DUB_LENGTH_CHARACTERS);
        }

        GameManager.INSTANCE.SubmitDub(_movies[_movieIndex], dub, null);
        _movieIndex++;
        ShowMovie();
    }

    private void DisposeVideoPlayer()
    {
        if (_videoPlayer == null)
        {
            return;
        }

        _videoPlayer.Dispose();
        _videoPlayer = null;
    }

    private void OnDisable()
    {
        DisposeVideoPlayer();
    }
}
