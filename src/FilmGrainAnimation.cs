/*
 * Keeps one persistent film-grain overlay. PrepareVideoPlayer creates the grain video player on
 * the shared VideoPlayerHolder and starts it once preparation completes, and Show enables the
 * canvas. Hide disables the canvas and disposes the player, so showing the overlay again after
 * Hide needs another PrepareVideoPlayer call.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class FilmGrainAnimation : MonoBehaviour
{
	public static FilmGrainAnimation Instance;

	private Canvas _canvas;

	[SerializeField]
	private RawImage _videoPlaybackTarget;

	private IVideoPlayerWrapper _videoPlayer;

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;

		// Detached to the scene root because DontDestroyOnLoad applies only to root GameObjects.
		transform.SetParent(null);

		DontDestroyOnLoad(gameObject);

		_canvas = GetComponentInChildren<Canvas>(true);

		Hide();
	}

	public void PrepareVideoPlayer()
	{
		if (_videoPlayer != null)
		{
			return;
		}
		_videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject,
			"film-grain.mp4",
			"UiVideo",
			1920,
			1080,
			true,
			aspectRatio: VideoAspectRatio.FitOutside
		);
		_videoPlayer.Prepare(PrepareComplete);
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

	private void PrepareComplete(IVideoPlayerWrapper vp = null)
	{
		_videoPlayer.Play(_videoPlaybackTarget);
	}

	public void Hide()
	{
		_canvas.gameObject.SetActive(false);
		DisposeVideoPlayer();
	}

	public void Show()
	{
		_canvas.gameObject.SetActive(true);
	}
}
