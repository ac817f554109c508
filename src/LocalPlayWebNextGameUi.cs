/*
 * Shows the end-of-game panel, which lets players start again with new players or the same
 * players, or quit. Raise resets the state and slides the panel up over 0.5 seconds.
 * _canAcceptInput stays false until that slide ends, so the button handlers do nothing
 * mid-animation. Choosing the same players runs a pause-aware countdown, shown through the given
 * CreditsUi, before the game manager starts the next game.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LocalPlayWebNextGameUi : MonoBehaviour {
	private bool _canAcceptInput;

	[SerializeField]
	private RectTransform _rect;

	private Vector2 _loweredPosition = new Vector2(0f, -135f);

	private Vector2 _raisedPosition = new Vector2(0f, 0f);

	[SerializeField]
	private AnimationCurve _raiseCurve;

	[SerializeField]
	private MenuButtonGroup _nextGameButtons;

	[SerializeField]
	private GameObject _cancelButtonGroup;

	private CreditsUi _creditsUi;

	private bool _countingDownToPlay;

	public void Raise(CreditsUi creditsUi) {
		_creditsUi = creditsUi;
		_countingDownToPlay = false;
		_canAcceptInput = false;
		_nextGameButtons.UpdateSelected(0);
		_rect.anchoredPosition = _loweredPosition;
		UpdateUi();
		gameObject.SetActive(true);

		StartCoroutine(RaiseUpRoutine());
	}

	private void UpdateUi() {
		_nextGameButtons.gameObject.SetActive(!_countingDownToPlay);
		_cancelButtonGroup.SetActive(_countingDownToPlay);
	}

	private IEnumerator RaiseUpRoutine() {
		float elapsed = 0f;
		float totalTime = 0.5f;

		while (elapsed <= totalTime) {
			elapsed += Time.deltaTime;


			_rect.anchoredPosition = _raiseCurve.Lerp(_loweredPosition, _raisedPosition, elapsed / totalTime);

			yield return null;
		}

		_canAcceptInput = true;
	}

	public void Lower() {
		_canAcceptInput = false;
		StartCoroutine(LowerRoutine());
	}

	/// <summary>
	/// Starts from the panel's current position rather than the raised one.
	/// </summary>
	private IEnumerator LowerRoutine() {
		float elapsed = 0f;
		float totalTime = 0.5f;

		Vector2 startPosition = _rect.anchoredPosition;

		while (elapsed <= totalTime) {
			elapsed += Time.deltaTime;


			_rect.anchoredPosition = _raiseCurve.Lerp(startPosition, _loweredPosition, elapsed / totalTime);

			yield return null;
		}

		_canAcceptInput = false;
	}

	public void StartGameNewPlayers() {
		if (!_canAcceptInput) {
			return;
		}
		LocalPlayWebGameManager.Instance.StartNewGame(false);
	}

	public void StartGameSamePlayers() {
		if (!_canAcceptInput) {
			return;
		}
		
		StartCoroutine(StartGameCountdown());
	}

	public void Quit() {
		if (!_canAcceptInput) {
			return;
		}

		LocalPlayWebGameManager.Instance.QuitFromEndOfGameScreen();
	}

	/// <summary>
	/// Counts down from START_GAME_COUNTDOWN_TIME and freezes while the game is paused. The loop
	/// runs until the time drops to -1, with negative values clamped to 0, so 0 stays on screen for
	/// a whole second before the game starts. If the constant were 3, the first frame would show
	/// ceil(2.98) = 3 and, because lastSpoke starts at 10000, speak 3; then 2, 1 and 0 would each
	/// be spoken once as the ceiling changes.
	/// </summary>
	private IEnumerator StartGameCountdown() {
		while (LocalPlayWebPauseGame.Instance.IsPaused()) {
			yield return null;
		}
		
		LocalPlayWebGameManager.Instance.SetupGameIntroVideoPlayer();

		_countingDownToPlay = true;
		UpdateUi();
		float countdownTime = WtdConstants.START_GAME_COUNTDOWN_TIME;
		_creditsUi.UpdateCountdownText(Mathf.CeilToInt(countdownTime)+"");

		int lastSpoke = 10000;

		while (countdownTime > -1f) {
			while (LocalPlayWebPauseGame.Instance.IsPaused()) {
				yield return null;
			}
			
			countdownTime -= Time.deltaTime;

			int countdownCeil = Mathf.CeilToInt(countdownTime);

			if (countdownCeil < 0) {
				countdownCeil = 0;
			}

			if (lastSpoke != countdownCeil && countdownCeil >= 0) {
				AudioManager.Instance.PlayCountdownSfx(countdownCeil);
				lastSpoke = countdownCeil;
			}

			_creditsUi.UpdateCountdownText(countdownCeil + "");
			yield return null;
		}

		LocalPlayWebGameManager.Instance.StartNewGame(true);
	}

	/// <summary>
	/// StopAllCoroutines stops the countdown but also any raise or lower slide on this component;
	/// the buttons come back only once any pause ends.
	/// </summary>
	public void CancelStartGameCountdown() {
		StopAllCoroutines();
		StartCoroutine(StopCountdown());
	}

	private IEnumerator StopCountdown() {
		while (LocalPlayWebPauseGame.Instance.IsPaused()) {
			yield return null;
		}
		_countingDownToPlay = false;
		_creditsUi.UpdateCountdownText("");
		UpdateUi();
	}
}
