/*
 * Runs the in-game pause menu for a networked local-play session. Input from LateUpdate or the
 * static CheckPause goes through TogglePause, which asks an optional pause checker and then calls
 * Pause or Unpause. Pause freezes time, pauses registered video wrappers, scene VideoPlayers and
 * every other playing AudioSource while keeping hold music going, and records what it paused so
 * Unpause can resume those. Submenus open and close through coroutines that cross-fade alpha and
 * scale the ticket using unscaled time, because timeScale is zero while paused. The
 * _optionsMenuOpen flag flips only when a fade finishes, and LateUpdate relies on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

public class LocalPlayWebPauseGame : MonoBehaviour
{
	[SerializeField] private GameObject _pauseUi = null;
	[SerializeField] private OptionsMenu _optionsMenu = null;
	[SerializeField] private MenuButtonGroup _pauseMenuGroup = null;
	[SerializeField] private MenuButtonGroup _kickPlayerMenuGroup = null;
	[SerializeField] private GameObject _menuUi = null;
	[SerializeField] private GameObject _kickPlayerUi = null;
	[SerializeField] private KickPlayerPanel _kickPlayerPanel = null;
	[SerializeField] private RectTransform _ticketRect = null;
	[SerializeField] private AnimationCurve _optionsMenuAnimationCurve = null;

	[Header("Quit Confirm")]
	[SerializeField] private GameObject _quitConfirmUi = null;
	[SerializeField] private MenuButtonGroup _quitConfirmMenuGroup = null;

	/// <summary>
	/// Single live instance: Awake removes later duplicates, and OnDestroy clears the field only if
	/// it still points here.
	/// </summary>
	private static LocalPlayWebPauseGame _instance = null;

	/// <summary>
	/// When null, TogglePause always allows pausing.
	/// </summary>
	private ICanPauseChecker _iCanPauseChecker = null;

	/// <summary>
	/// Captured in Pause and restored in Unpause.
	/// </summary>
	private bool _cursorWasVisible = false;

	/// <summary>
	/// True only from the end of an open fade until the end of a close fade; LateUpdate closes kick
	/// or quit panels only while it is true, so presses during a fade are ignored.
	/// </summary>
	private bool _optionsMenuOpen = false;
	private bool _paused = false;

	/// <summary>
	/// Decides whether Unpause forces the hold music to full volume or stops it.
	/// </summary>
	private bool _holdMusicAlreadyPlaying = false;

	/// <summary>
	/// Length in seconds of every fade and scale transition; also given to the options menu
	/// cross-fade in Awake.
	/// </summary>
	private const float _optionsOpenTime = 0.4f;
	/// <summary>
	/// The ticket grows from 1 to 1.65 times its size when a submenu opens, so a rect 200 units
	/// wide reaches 330.
	/// </summary>
	private const float _ticketMaxScale = 1.65f;


	private List<UnityEngine.UI.Graphic> _menuGraphics = null;
	private List<UnityEngine.UI.Graphic> _kickPlayerGraphics = null;
	private List<UnityEngine.UI.Graphic> _quitConfirmGraphics = null;

	/// <summary>
	/// Used for inputs
	/// </summary>
	public static bool CheckPause()
	{
		// Only ever pauses: it refuses when already paused, when this object is inactive or when
		// Photon is not connected, and otherwise returns false only if the checker forbids
		// pausing.
		if (_instance == null || _instance.IsPaused() || !_instance.gameObject.activeInHierarchy || !Photon.Pun.PhotonNetwork.IsConnected)
		{
			return false;
		}
		return _instance.TogglePause();
	}

	public static LocalPlayWebPauseGame Instance
	{
		get
		{
			return _instance;
		}
	}

	private void Awake()
	{
		if (_instance != null && _instance != this)
		{
			// Destroys only this component, not its GameObject.
			Destroy(this);
			return;
		}
		_instance = this;
		// These graphic lists are fetched once and reused by every fade, so Awake must run before
		// any menu opens.
		_menuGraphics = _menuUi.GetAlphaChangingGraphics();
		_kickPlayerGraphics = _kickPlayerUi.GetAlphaChangingGraphics();
		_quitConfirmGraphics = _quitConfirmUi.GetAlphaChangingGraphics();
		_optionsMenu.SetEnterExitCrossFadeTime(_optionsOpenTime);
	}

	/// <summary>
	/// Forces the unpaused state and hidden panels directly instead of going through Unpause, so
	/// the cursor, sleep setting, music and media paused by Pause are left as they are.
	/// </summary>
	public void Reset()
	{
		Time.timeScale = 1f;
		_optionsMenuOpen = false;
		_paused = false;
		_pauseUi.gameObject.SetActive(false);
		_optionsMenu.gameObject.SetActive(false);
		_kickPlayerUi.gameObject.SetActive(false);
		_quitConfirmUi.gameObject.SetActive(false);
		gameObject.SetActive(true);
	}

	private void OnDestroy()
	{
		if (_instance != null && _instance == this)
		{
			_instance = null;
		}
	}

	public void SetPauseChecker(ICanPauseChecker canPauseChecker)
	{
		_iCanPauseChecker = canPauseChecker;
	}

	private void LateUpdate()
	{
		// always AND with _paused so we don't pause ourselves after unpausing. That sucks
		if (InputDeviceManager.Input.GetButtonDown(RewiredActions.LocalJoinPauseMenu) || (_paused && InputDeviceManager.Input.GetButtonDown(RewiredActions.UiBack)))
		{
			if (!_optionsMenu.gameObject.activeSelf) // we need to check this, because if we are in an options menu we close the options menu instead.
			{
				// The kick and quit panels close only after their open fade has finished.
				if (_kickPlayerUi.activeSelf)
				{
					if (_optionsMenuOpen)
					{
						CloseKickPlayerMenu();
					}
				}
				else if (_quitConfirmUi.activeSelf)
				{
					if (_optionsMenuOpen)
					{
						CancelQuit();
					}
				}
				else
				{
					// With no submenu open, the pause button toggles, and the back button can only
					// unpause because it counts only while paused.
					TogglePause();
				}
			}
		}
	}

	public void OpenKickPlayerMenu()
	{
		_kickPlayerUi.SetActive(true);
		// Starts transparent so the open routine fades it in from zero.
		_kickPlayerGraphics.SetAlpha(0f);
		// Fills the panel with the players the game manager currently allows to be kicked.
		_kickPlayerPanel.Reset(PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetPlayersCanKick());
		StartCoroutine(OpenOptionsMenuRoutine(_kickPlayerUi, _kickPlayerMenuGroup, _kickPlayerGraphics));
	}

	public void CloseKickPlayerMenu()
	{
		CloseKickPlayerMenu(false);	
	}

	public void CloseKickPlayerMenu(bool resetMenu)
	{
		StartCoroutine(CloseOptionsMenuRoutine(_kickPlayerUi, _kickPlayerMenuGroup, _kickPlayerGraphics));
		if (resetMenu)
		{
			// Moves the pause menu selection back to its first entry.
			_pauseMenuGroup.UpdateSelected(0);
		}
	}

	public void QuitSelected()
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		// Passing false keeps the ticket at its current scale, so only alpha fades.
		StartCoroutine(OpenOptionsMenuRoutine(_quitConfirmUi, _quitConfirmMenuGroup, _quitConfirmGraphics, false));
	}

	public void CancelQuit()
	{
		StartCoroutine(CloseOptionsMenuRoutine(_quitConfirmUi, _quitConfirmMenuGroup, _quitConfirmGraphics, false));
	}

	public void EndGame()
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		// Pause leaves timeScale at zero, so it is restored before returning to the menu.
		Time.timeScale = 1f;
		PunCallbackSingleton<LocalPlayWebGameManager>.Instance.ReturnToMenu();
	}

	public void UnPauseSelected()
	{
		// Stops a menu button pressed while unpaused from pausing through the toggle.
		if(!_paused)
		{
			return;
		}
		TogglePause();
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
	}

	/// <summary>
	/// return true if we are now paused, false if we are not.
	/// Only returns false if we can't pause.
	/// </summary>
	public bool TogglePause()
	{
		// The checker is asked only when pausing; unpausing is always allowed, so this is the only
		// path that returns false.
		if (_iCanPauseChecker != null && !_paused && !_iCanPauseChecker.CanPause())
		{
			return false;
		}
		_paused = !_paused;
		if (_paused)
		{
			Pause();
		}
		else
		{
			Unpause();
		}
		return true;
	}

	public void Pause()
	{
		ScreenDimmingManager.Instance.AllowSleep();
		_cursorWasVisible = Cursor.visible;

		// Instance IDs of audio sources owned by paused videos or playing hold music; the
		// AudioSource sweep below skips them so they never land in _pausedAudioSources.
		HashSet<int> toNotPause = new HashSet<int>();
		_pausedVideoPlayers.Clear();
		for (int i = 0; i < _currentVideoPlayers.Count; ++i)
		{
			if (_currentVideoPlayers[i].IsPlaying())
			{
				_currentVideoPlayers[i].Pause();
				_pausedVideoPlayers.Add(_currentVideoPlayers[i]);

				AudioSource audioSource = _currentVideoPlayers[i].GetAudioSource();
				if (audioSource != null)
				{
					toNotPause.Add(audioSource.GetInstanceID());
				}
			}
		}

		_pausedOriginalVideoPlayers.Clear();
		VideoPlayer[] currentVideoPlayers = FindObjectsOfType<VideoPlayer>();
		for (int i = 0; i < currentVideoPlayers.Length; ++i)
		{
			// Players already paused are skipped, so Unpause will not start them.
			if (currentVideoPlayers[i].isPlaying && !currentVideoPlayers[i].isPaused)
			{
				currentVideoPlayers[i].Pause();
				_pausedOriginalVideoPlayers.Add(currentVideoPlayers[i]);

				AudioSource audioSource = currentVideoPlayers[i].GetAudioSource();
				if (audioSource != null)
				{
					toNotPause.Add(audioSource.GetInstanceID());
				}
			}
		}

		// hold music last so it takes precedence
		_holdMusicAlreadyPlaying = WaitMusic.Instance.IsPlaying();
		// If the hold music is not yet playing, it starts only after the sweep, so the sweep
		// cannot pause it.
		if (_holdMusicAlreadyPlaying)
		{
			toNotPause.Add(WaitMusic.Instance.GetAudioSource().GetInstanceID());
		}

		AudioSource[] currentAudioSources = FindObjectsOfType<AudioSource>();
		for (int i = 0; i < currentAudioSources.Length; ++i)
		{
			if (currentAudioSources[i].isPlaying && !toNotPause.Contains(currentAudioSources[i].GetInstanceID()))
			{
				currentAudioSources[i].Pause();
				_pausedAudioSources.Add(currentAudioSources[i]);
			}
		}

		if (!_holdMusicAlreadyPlaying)
		{
			WaitMusic.Instance.Play();
		}

		// Freezes scaled-time gameplay; the menu coroutines advance with unscaledDeltaTime.
		Time.timeScale = 0f;
		_pauseUi.gameObject.SetActive(true);
		_menuUi.gameObject.SetActive(true);
		_menuGraphics.SetAlpha(1f);
		_optionsMenu.gameObject.SetActive(false);
		// Each pause starts from the main menu: ticket at normal scale, submenu flag cleared and
		// first button selected.
		_ticketRect.localScale = Vector3.one;
		_optionsMenuOpen = false;
		_pauseMenuGroup.enabled = true;
		_pauseMenuGroup.UpdateSelected(0);
	}

	public void Unpause()
	{
		ScreenDimmingManager.Instance.PreventSleep();
		Cursor.visible = _cursorWasVisible;
		Time.timeScale = 1f;
		_pauseUi.gameObject.SetActive(false);
		for (int i = 0; i < _pausedVideoPlayers.Count; ++i)
		{
			// Exceptions from a wrapper are swallowed, so one failing player does not stop the
			// rest from resuming.
			try
			{
				_pausedVideoPlayers[i].Unpause();
			}
			catch (System.Exception)
			{

			}
		}
		_pausedVideoPlayers.Clear();

		for (int i = 0; i < _pausedOriginalVideoPlayers.Count; ++i)
		{
			_pausedOriginalVideoPlayers[i].Play();
		}
		_pausedOriginalVideoPlayers.Clear();

		for (int i = 0; i < _pausedAudioSources.Count; ++i)
		{
			try
			{
				if (_pausedAudioSources[i].isPlaying)
				{
					continue; // no need to play
				}

				_pausedAudioSources[i].Play();
			}
			catch(System.Exception)
			{

			}
		}
		_pausedAudioSources.Clear();
		// Music that was already playing before the pause keeps going at full volume; music
		// started by Pause is stopped.
		if (_holdMusicAlreadyPlaying)
		{
			WaitMusic.Instance.ForcePlayFullVolume();
		}
		else
		{
			WaitMusic.Instance.Stop();
		}
	}

	public bool IsPaused()
	{
		return _paused;
	}

	public void AddVideoPlayer(IVideoPlayerWrapper videoPlayer)
	{
		_currentVideoPlayers.Add(videoPlayer);
	}

	public void RemoveVideoPlayer(IVideoPlayerWrapper videoPlayer)
	{
		_currentVideoPlayers.Remove(videoPlayer);
	}

	/// <summary>
	/// Wrappers registered through AddVideoPlayer; Pause moves only those playing at that moment
	/// into _pausedVideoPlayers.
	/// </summary>
	private List<IVideoPlayerWrapper> _currentVideoPlayers = new List<IVideoPlayerWrapper>();
	private List<IVideoPlayerWrapper> _pausedVideoPlayers = new List<IVideoPlayerWrapper>();

	/// <summary>
	/// VideoPlayers found by scene search during Pause, which Unpause resumes with Play.
	/// </summary>
	private List<VideoPlayer> _pausedOriginalVideoPlayers = new List<VideoPlayer>();
	private List<AudioSource> _pausedAudioSources = new List<AudioSource>();

	public void OpenOptionsMenu()
	{
		StartCoroutine(OpenNewOptionsMenu());
	}

	private IEnumerator OpenNewOptionsMenu()
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		_pauseMenuGroup.enabled = false;
		// CloseOptionsMenu is handed to the options menu as its close callback.
		_optionsMenu.Open(CloseOptionsMenu);
		_menuUi.gameObject.SetActive(true);
		Vector3 start = Vector3.one;
		Vector3 end = start * _ticketMaxScale;
		_ticketRect.localScale = start;
		float elapsed = 0f;
		// The loop runs while elapsed is at most 0.4 s, so the last frame can pass a fraction
		// above 1: for example, elapsed 0.41 gives 1.025.
		while (elapsed <= _optionsOpenTime)
		{
			elapsed += Time.unscaledDeltaTime;
			_ticketRect.localScale = _optionsMenuAnimationCurve.Lerp(start, end, elapsed/_optionsOpenTime);
			_menuGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(1f, 0f, elapsed/_optionsOpenTime));
			yield return null;
		}
		// The pause menu is hidden only once it has fully faded, and only then is the menu marked
		// open.
		_menuUi.gameObject.SetActive(false);
		_optionsMenuOpen = true;
	}

	/// <summary>
	/// The pause menu fades from 1 to 0 while the opening panel fades from 0 to 1; adjustScale
	/// false leaves the ticket scale alone.
	/// </summary>
	private IEnumerator OpenOptionsMenuRoutine(GameObject openingUi, MenuButtonGroup openingMenu, List<UnityEngine.UI.Graphic> openingGraphics, bool adjustScale = true)
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		_pauseMenuGroup.enabled = false;
		_menuUi.gameObject.SetActive(true);
		openingUi.SetActive(true);
		openingMenu.UpdateSelected(0);
		Vector3 start = Vector3.one;
		Vector3 end = start * _ticketMaxScale;
		_ticketRect.localScale = start;
		float elapsed = 0f;
		while (elapsed <= _optionsOpenTime)
		{
			elapsed += Time.unscaledDeltaTime;
			if (adjustScale) {
				_ticketRect.localScale = _optionsMenuAnimationCurve.Lerp(start, end, elapsed / _optionsOpenTime);
			}
			_menuGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(1f, 0f, elapsed / _optionsOpenTime));
			openingGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(0f, 1f, elapsed / _optionsOpenTime));
			yield return null;
		}
		_menuUi.gameObject.SetActive(false);
		openingUi.SetActive(true);
		// Disabling and then re-enabling the group runs its OnDisable and OnEnable handlers once
		// the panel is fully shown.
		openingMenu.enabled = false;
		openingMenu.enabled = true;
		_optionsMenuOpen = true;
	}

	public void CloseOptionsMenu()
	{
		StartCoroutine(CloseNewOptionsMenuRoutine());
	}


	/// <summary>
	/// Reverse of the open: the ticket shrinks from 1.65 to 1 and the pause graphics fade back in,
	/// and input returns to the pause menu only at the end.
	/// </summary>
	private IEnumerator CloseNewOptionsMenuRoutine()
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		_menuUi.gameObject.SetActive(true);
		Vector3 end = Vector3.one;
		Vector3 start = end * _ticketMaxScale;
		float elapsed = 0f;
		while (elapsed <= _optionsOpenTime)
		{
			elapsed += Time.unscaledDeltaTime;
			_ticketRect.localScale = _optionsMenuAnimationCurve.Lerp(start, end, elapsed / _optionsOpenTime);
			_menuGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(0f, 1f, elapsed / _optionsOpenTime));
			yield return null;
		}
		_pauseMenuGroup.enabled = true;
		_optionsMenuOpen = false;
		_menuUi.gameObject.SetActive(true);
		SaveDataManager.Instance.Save(); // save since we may have changed something
	}

	/// <summary>
	/// The closing group is disabled first so it takes no input during the fade, and its panel is
	/// hidden only after the fade.
	/// </summary>
	private IEnumerator CloseOptionsMenuRoutine(GameObject closingUi, MenuButtonGroup closingMenu, List<UnityEngine.UI.Graphic> closingGraphics, bool adjustScale = true)
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
		closingMenu.enabled = false;
		_menuUi.gameObject.SetActive(true);
		closingUi.gameObject.SetActive(true);
		Vector3 end = Vector3.one;
		Vector3 start = end * _ticketMaxScale;
		float elapsed = 0f;
		while (elapsed <= _optionsOpenTime)
		{
			elapsed += Time.unscaledDeltaTime;
			if (adjustScale)
			{
				_ticketRect.localScale = _optionsMenuAnimationCurve.Lerp(start, end, elapsed / _optionsOpenTime);
			}
			_menuGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(0f, 1f, elapsed / _optionsOpenTime));
			closingGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(1f, 0f, elapsed / _optionsOpenTime));
			yield return null;
		}
		_pauseMenuGroup.enabled = true;
		_optionsMenuOpen = false;
		_menuUi.gameObject.SetActive(true);
		closingUi.gameObject.SetActive(false);
		SaveDataManager.Instance.Save(); // save since we may have changed something
	}
}
