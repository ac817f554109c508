/*
 * Plays the intro video and keeps music, voice-over and the first round in step with its frames.
 * ShowIntro resets the flags, creates a player in its own child holder and starts DoTheIntro,
 * which waits for preparation before playing. The full intro plays instructions until
 * _fadeOutFrame or a skip, while the short form seeks straight to _zoomInFrame. At the zoom-in
 * frame the round state advances and a round sting plays. When the loop-point callback sets
 * _introComplete, a beep plays and CanStartFirstRound turns true.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameIntro : MonoBehaviour
{
	public delegate void NewGameSamePlayersIntroStarted();

	private NewGameSamePlayersIntroStarted _newGameSamePlayersIntroStarted = null;
	
	private const int _zoomInFrame = 424;
	private const int _fadeOutFrame = 412;

	[SerializeField]
	private RawImage _videoPlaybackTarget;

	private bool _skipIntro;
	private bool _canStartFirstRound = false;
	private bool _introComplete = false;
	private IVideoPlayerWrapper _videoPlayer;
	private GameObject _videoPlayerHolder;

	void Awake()
	{
		_videoPlaybackTarget.gameObject.SetActive(false);
	}

	void OnDisable()
	{
		DisposeVideoPlayer();
	}

	/// <summary>
	/// The holder is destroyed only when a player existed, since SetupVideoPlayer creates the two
	/// together. A running DoTheIntro is stopped with the player it drives.
	/// </summary>
	public void DisposeVideoPlayer()
	{
		if (_videoPlayer == null)
		{
			return;
		}

		StopAllCoroutines();
		_videoPlaybackTarget.gameObject.SetActive(false);
		_videoPlayer.Dispose();
		_videoPlayer = null;

		if (_videoPlayerHolder == null)
		{
			return;
		}

		Destroy(_videoPlayerHolder);
		_videoPlayerHolder = null;
	}

	public void SetupVideoPlayer()
	{
		if (_videoPlayer != null)
		{
			return;
		}

		_videoPlayerHolder = VideoPlayerHolder.Instance.GetNewChildHolder().gameObject;
		_videoPlayer = VideoPlayerHelper.SetupVideoPlayer(_videoPlayerHolder,
			"Game-Intro.mp4",
			"UiVideo",
			1920,
			1080,
			aspectRatio: VideoAspectRatio.FitInside
		);
		// This callback is what sets _introComplete; DoTheIntro cannot finish without it.
		_videoPlayer.SetLoopPointReachedCallback(IntroVideoComplete);
		_videoPlayer.Prepare();
	}

	public void SetupCallBack(NewGameSamePlayersIntroStarted newGameSamePlayers)
	{
		_newGameSamePlayersIntroStarted = newGameSamePlayers;
	}

	// Plays the intro video
	public void ShowIntro(bool includeInstructions = true)
	{
		// Make sure audience is clean
		Singleton<LocalPlayWebPlayerList>.Instance.Clear();

		_canStartFirstRound = false;
		_introComplete = false;
		_skipIntro = false;

		SetupVideoPlayer();

		PlayIntroVideo(includeInstructions);
	}

	public void SkipIntro()
	{
		_skipIntro = true;
	}

	private void PlayIntroVideo(bool includeInstructions = true)
	{
		StartCoroutine(DoTheIntro(includeInstructions));
	}

	private IEnumerator DoTheIntro(bool includeInstructions = true)
	{
		while (!_videoPlayer.IsPrepared())
		{
			yield return null;
		}

		AudioSource roundSting = null;
		_videoPlaybackTarget.SetAlpha(0);
		_videoPlaybackTarget.gameObject.SetActive(true);

		// Start playing the video
		_videoPlayer.Play(_videoPlaybackTarget, AudioManager.Instance.GetSfxMixerGroup());

		// The short form seeks to _zoomInFrame, then advances the round state at once and stops
		// the join music.
		if (!includeInstructions)
		{
			_videoPlayer.SetCurrentFrame(_zoomInFrame);
		}
		else
		{
			Singleton<JoinGameMusic>.Instance.TransitionToDrumAndBass();
		}

		if (!includeInstructions)
		{
			PunCallbackSingleton<LocalPlayWebGameManager>.Instance.SetNextRoundState();
			
			Singleton<JoinGameMusic>.Instance.Stop();
			
			// The target stays transparent until the reported frame passes _zoomInFrame, so frames
			// from before the seek are never shown.
			while (_videoPlayer.GetCurrentFrame() <= _zoomInFrame)
			{
				yield return null;
			}

         if (_newGameSamePlayersIntroStarted != null)
         {
            _newGameSamePlayersIntroStarted();
         }

         _videoPlaybackTarget.SetAlpha(1);

			AudioManager.Instance.PlayVoiceOver(AudioManager.Instance.GetNewGameSamePlayersClip());
			
			roundSting = AudioManager.Instance.PlayRoundSting();
		}

		_videoPlaybackTarget.SetAlpha(1);
		
		AudioSource instructions = null;
		if (includeInstructions)
		{
			instructions = AudioManager.Instance.PlayInstructions();
		}

		// A skip stops the instructions audio and jumps straight to _zoomInFrame. In the short
		// form the frame is already past _fadeOutFrame, so this loop exits at once.
		while (_videoPlayer.GetCurrentFrame() < _fadeOutFrame)
		{
			if (_skipIntro)
			{
				try
				{
					if(instructions != null)
					{
						instructions.Stop();
					}
				}
				catch (System.Exception)
				{
				}
				_videoPlayer.SetCurrentFrame(_zoomInFrame);
				break;
			}

			yield return null;
		}

		Singleton<JoinGameMusic>.Instance.FadeOut(1f);

		
		while (_videoPlayer.GetCurrentFrame() < _zoomInFrame)
		{
			yield return null;
		}

		// A sting still null here means the short-form branch did not start one, so the full intro
		// advances the round state and plays the sting at the zoom-in frame.
		if (roundSting == null)
		{
			PunCallbackSingleton<LocalPlayWebGameManager>.Instance.SetNextRoundState();

			roundSting = AudioManager.Instance.PlayRoundSting();
		}

		yield return null;

		while (!_introComplete)
		{
			yield return null;
		}

		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.CountdownBeepHigh);
		
		_canStartFirstRound = true;
	}

	private void IntroVideoComplete(IVideoPlayerWrapper player = null)
	{
		_introComplete = true;
	}

	public bool CanStartFirstRound()
	{
		return _canStartFirstRound;
	}

	public void Hide()
	{
		_videoPlaybackTarget.gameObject.SetActive(false);
		_videoPlaybackTarget.ClearRenderTexture();
		DisposeVideoPlayer();
	}
}
