/*
 * Runs the title menu for local web play. After the splash, it prepares and plays an intro video,
 * raises the menu panel at a set video frame, and hands off to the game manager or the options
 * transition when a button is chosen. Coroutines chain the steps from ShowMenuAfterSplash through
 * SyncRaiseMenuToIntroVideo to RaiseUpMenuPanelRoutine and the What's New check. The _canTakeInput
 * flag gates StartGame and the options panel. A null _videoPlayer ends the frame-watching loops.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Photon.Pun;

public class LocalPlayWebMenu : Singleton<LocalPlayWebMenu> {
	[SerializeField]
	private GameObject _uiHolder;

	[SerializeField]
	private OptionsMenu _optionsMenu;

	[SerializeField]
	private MenuButtonGroup _menuOptions;

	[SerializeField]
	private GameObject _pressA;

	[SerializeField]
	private AnimationCurve _menuPanelCurve;

	[SerializeField]
	private RectTransform _menuPanel;

	[SerializeField]
	private GameObject _discordButton;

	[SerializeField]
	private GameObject _quitButton;

	[SerializeField]
	private GameObject _achievementButton;

	[SerializeField]
	private RawImage _videoPlaybackTarget;

	[SerializeField]
	private GameObject _menuBg;

	[SerializeField]
	private XboxUsernameMenuPanel _usernamePanel;

	[SerializeField]
	private GameObject _updatedOptionsMenuLabel;

	private IVideoPlayerWrapper _videoPlayer;

	private AchievementUi _achievementUi;

	private bool _canTakeInput;

	private bool _canSkipIntro;

	private bool _hasCheckedWhatsNew;

	/// <summary>
	/// The menu sequence starts only when no Splash instance exists; otherwise the UI is hidden and
	/// this component is disabled.
	/// </summary>
	private void Awake() {
		instance = this;

		if (Splash.Instance == null) {
			StartCoroutine(ShowMenuAfterSplash());
		} else {
			_uiHolder.SetActive(false);
			enabled = false;
			FixAspectRatioCamera.UpdateCanvasScaling(false);
		}
	}

	/// <summary>
	/// Returns at once if a player already exists, so repeated calls neither create a second player
	/// nor restart preparation.
	/// </summary>
	public void SetupVideoPlayer() {
		if (_videoPlayer != null) {
			return;
		}

		_videoPlayer = VideoPlayerHelper.SetupVideoPlayer(
			VideoPlayerHolder.Instance.gameObject,
			"title.mp4",
			"UiVideo",
			1920,
			1080,
			null,
			VideoAspectRatio.FitInside
		);
		_videoPlayer.Prepare(null);
	}

	/// <summary>
	/// Setting the field to null is what makes the polling loops in ShowMenuAfterSplash and
	/// SyncRaiseMenuToIntroVideo exit early.
	/// </summary>
	private void DisposeVideoPlayer() {
		if (_videoPlayer == null) {
			return;
		}

		_videoPlaybackTarget.enabled = false;
		_videoPlayer.Dispose();
		_videoPlayer = null;
	}


	public IEnumerator ShowMenuAfterSplash() {
		string userId = SaveDataManager.Instance.GetGameSettings().userId;
		CrashReportHandler.SetUserMetadata("user_id", userId);
		Debug.Log("User Id:" + userId);
		RichPresenceHelper.UpdatePresence();

		SetupVideoPlayer();

		while (!_videoPlayer.IsPrepared()) {
			yield return null;
		}

		// Enabling the component only after preparation is what runs OnEnable and restarts the
		// title music.
		enabled = true;

		InitPrefabs();

		_menuBg.SetActive(false);

		InitForPlatform();

		ReturnedToMenuFromGame();

		PhotonNetwork.GameVersion = WtdConstants.GAME_VERSION;

		PhotonNetwork.LocalPlayer.SetIsLocalPlayServer();

		_uiHolder.SetActive(true);

		_videoPlayer.SetLoopPointReachedCallback(VideoComplete);
		_videoPlayer.Play(_videoPlaybackTarget, null);

		_canSkipIntro = true;

		// Waits until playback has advanced, or for at most about 2 seconds, or until the player
		// has been disposed, before frame syncing starts.
		var timeElapse = 0f;
		while (_videoPlayer != null) {
			if (_videoPlayer.GetPlaybackTime() > 0f || timeElapse >= 2f) {
				break;
			}

			timeElapse += Time.deltaTime;

			yield return null;
		}

		StartCoroutine(SyncRaiseMenuToIntroVideo());
	}

	/// <summary>
	/// Polls the video frame: at frame 87 it starts the intro voice clip, at frame 192 it raises
	/// the panel, and it stops once both have happened. If the player is disposed first, as by
	/// SkipIntro, the loop exits without the voice clip and the panel is raised after the loop
	/// instead.
	/// </summary>
	private IEnumerator SyncRaiseMenuToIntroVideo() {
		bool playedVoiceOver = false;
		bool raisedMenu = false;

		while (_videoPlayer != null) {
			if (!playedVoiceOver && _videoPlayer.GetCurrentFrame() >= 87) {
				playedVoiceOver = true;
				StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetIntroClip(), null));
			}

			if (!raisedMenu && _videoPlayer.GetCurrentFrame() >= 192) {
				raisedMenu = true;
				RaiseUpMenuPanel();
			}


			if (raisedMenu && playedVoiceOver) {
				break;
			}

			yield return null;
		}

		if (!raisedMenu) {
			RaiseUpMenuPanel();
		}
	}

	private void InitPrefabs() {
		var prefabHolder = FindObjectOfType<PrefabHolder>();

		//Menu UI
		var optionsTransition = prefabHolder.GetMainMenuOptionsTransition();
		optionsTransition.Hide();
		optionsTransition.transform.SetParent(_uiHolder.transform, false);
		optionsTransition.transform.SetAsFirstSibling();
	}

	private void OnEnable()
	{
		TitleScreenMusic.Instance.Stop();
		TitleScreenMusic.Instance.Play();
		JoinGameMusic.Instance.Stop();
		TwitchManager.Instance.Disconnect();
	}

	private void OnDisable() {
		DisposeVideoPlayer();
	}

	/// <summary>
	/// Resets post processing and the other music tracks, then shows the menu with its buttons
	/// disabled until RaiseUpMenuPanelRoutine finishes.
	/// </summary>
	public void ReturnedToMenuFromGame() {
		_pressA.SetActive(false);
		WtdPostProcessingCamera.Instance.Reset();
		WaitMusic.Instance.Stop();
		ResultsMusic.Instance.Stop(0.0f);
		JoinGameMusic.Instance.Stop();
		_menuOptions.UpdateDisplay();
		_menuOptions.enabled = false;
		gameObject.SetActive(true);
		// With no video player, as on a return from a game, the intro is skipped: the background
		// shows and the panel is raised straight away.
		if (_videoPlayer == null) {
			SkipIntro();
		}

		_optionsMenu.gameObject.SetActive(false);

		GameBehaviorLogger.Instance.SubmitData();
	}

	private IEnumerator PlayIntro() {
		yield return Yielders.Get(0.05f);
	}

	private void Update() {
	}

	private void OnDestroy() {
	}

	private void InitForPlatform() {
		_discordButton.SetActive(true);
		_quitButton.SetActive(true);
		_achievementButton.SetActive(false);
		_menuOptions.AutoLayout(true);
	}


	private void SkipIntro() {
		VideoComplete();
		RaiseUpMenuPanel();
	}

	private void VideoComplete(IVideoPlayerWrapper vp = null) {
		DisposeVideoPlayer();

		_menuBg.SetActive(true);

		_canSkipIntro = false;
	}

	public void RaiseUpMenuPanel() {
		ScreenDimmingManager.Instance.AllowSleep();
		_menuOptions.AutoLayout(true);

		StartCoroutine(RaiseUpMenuPanelRoutine());
	}

	/// <summary>
	/// Slides the panel from y -130 to 0 over 0.5 seconds along _menuPanelCurve. Input opens at the
	/// halfway point, 0.25 seconds, but the button group is enabled only at the end.
	/// </summary>
	private IEnumerator RaiseUpMenuPanelRoutine() {
		_updatedOptionsMenuLabel.gameObject.SetActive(false);

		//Play everything
		float total = 0.5f;
		float elapsed = 0f;

		Vector2 start = new Vector2(0f, -130f);
		Vector2 end = new Vector2(0f, 0f);

		_menuPanel.anchoredPosition = start;
		_menuPanel.gameObject.SetActive(true);

		while (elapsed <= total) {
			elapsed += Time.deltaTime;
			if (elapsed > total / 2f) {
				_canTakeInput = true;
			}

			_menuPanel.anchoredPosition = _menuPanelCurve.Lerp(start, end, elapsed / total);

			yield return null;
		}

		_canTakeInput = true;
		_menuOptions.enabled = true;

		CheckShowWhatsNew();
	}

	private void LowerMenuPanel() {
		StartCoroutine(LowerMenuPanelRoutine());
	}

	/// <summary>
	/// Plays the raise animation backwards. Elapsed counts down from 0.5, so with the default total
	/// the curve parameter goes from 1 to just below 0 and the panel moves from y 0 down to -130.
	/// </summary>
	private IEnumerator LowerMenuPanelRoutine(float total = 0.5f) {
		_menuOptions.enabled = false;

		//Play everything
		float elapsed = 0.5f;

		Vector2 start = new Vector2(0f, -130f);
		Vector2 end = new Vector2(0f, 0f);

		_menuPanel.anchoredPosition = start;
		_menuPanel.gameObject.SetActive(true);

		while (elapsed >= 0f) {
			elapsed -= Time.deltaTime;

			_menuPanel.anchoredPosition = _menuPanelCurve.Lerp(start, end, elapsed / total);

			yield return null;
		}
	}

	public void StartGame() {
		if (!_canTakeInput) {
			return;
		}
		StartCoroutine(StartGameRoutine());
	}

	/// <summary>
	/// Waits for the panel to finish lowering. It then loads the game scene if no game manager
	/// exists. Otherwise it asks the manager to connect and play and deactivates this menu, which
	/// disposes the video player through OnDisable.
	/// </summary>
	private IEnumerator StartGameRoutine() {
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		TitleScreenMusic.Instance.FadeOutMusic(1.0f);

		yield return StartCoroutine(LowerMenuPanelRoutine()); 

		_menuOptions.enabled = false;

		if (LocalPlayWebGameManager.Instance == null) {
			SceneManager.LoadScene("LocalPlayWebGame");
		} else {
			AudioManager.Instance.CleanupAudioSources();
			LocalPlayWebGameManager.Instance.ConnectToServerAndPlayGame(true);
			gameObject.SetActive(false);
		}
		
	}

	public void OpenDiscord() {
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		Application.OpenURL("https://discord.gg/exampleinvite");
	}

	/// <summary>
	/// Clears _canTakeInput before lowering the panel, so a second press can't open another panel;
	/// returns false if input was already closed.
	/// </summary>
	private bool OpeningMenuPanel() {
		if (!_canTakeInput) {
			return false;
		}

		_canTakeInput = false;
		_menuBg.SetActive(false);
		LowerMenuPanel();

		return true;
	}

	/// <summary>
	/// The steps chain through callbacks: the settings transition opens, OptionsTransitionComplete
	/// opens the options menu, and closing that menu runs the closing transition and finally
	/// SettingsPanelClosed.
	/// </summary>
	public void OpenOptionsPanel() {
		if (!OpeningMenuPanel()) {
			return;
		}

		FilmGrainAnimation.Instance.PrepareVideoPlayer();
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		GameSettingsPanelTransition.Instance.Open(OptionsTransitionComplete);
	}

	private void OptionsTransitionComplete() {
		FilmGrainAnimation.Instance.Show();
		_optionsMenu.Open(CloseOptionsMenuTransition, true);
	}

	
	private void CloseOptionsMenuTransition() {
		GameSettingsPanelTransition.Instance.Close(SettingsPanelClosed);
	}

	public void SettingsPanelClosed() {
		_menuBg.SetActive(true);
	}

	public void OpenAchievementsPanel() {
	}
	
	
	public void Quit() {
		Application.Quit();
	}

	/// <summary>
	/// Runs only once per menu instance. If an alert is shown, input and buttons stay off until
	/// WhatsNewUi calls WhatsNewAlertClosed; if none is shown, that method runs at once to restore
	/// them.
	/// </summary>
	private void CheckShowWhatsNew() {
		if (_hasCheckedWhatsNew) {
			return;
		}

		bool didShow = WhatsNewUi.Instance.CheckDisplayWhatsNew(WhatsNewAlertClosed);
		_hasCheckedWhatsNew = true;

		if (!didShow) {
			WhatsNewAlertClosed();
			return;
		}

		_menuOptions.enabled = false;
		_canTakeInput = false;
	}

	private void WhatsNewAlertClosed() {
		WhatsNewUi.Instance.Destroy();
		_menuOptions.enabled = true;
		_canTakeInput = true;
	}
}
