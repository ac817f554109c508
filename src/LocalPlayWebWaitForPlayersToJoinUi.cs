/*
 * Drives the lobby screen shown while people join a web local-play room. Photon join and leave
 * callbacks sort each arrival into players, up to WtdConstants.MAX_LOCAL_PLAYERS, or the audience,
 * and the earliest audience member is promoted when a player leaves. Every change ends in
 * UpdateUi, which refreshes the title, the buttons and the name list. While building that list,
 * names are censored, made unique, written back and queued for a spoken greeting. A countdown
 * coroutine speaks the seconds and then starts the game.
 */
using Crosstales.BWF;
using Crosstales.BWF.Model.Enum;
using Crosstales.Common.Util;
using Crosstales.RTVoice.Model.Enum;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LocalPlayWebWaitForPlayersToJoinUi : ILocalPlayWebWaitForPlayersToJoinUi
{
	[SerializeField]
	private GameObject _headerRoomInfo;
	[SerializeField]
	private GameObject _roomInfoHeader;
	[SerializeField]
    private GameObject _startGameButton;
	[SerializeField]
	private GameObject _cancelStartGameButton;
	[SerializeField]
	private TMP_Text _playerList;
	[SerializeField]
	private TMP_Text _title;
	[SerializeField]
	private TMP_Text _subTitle;
	[SerializeField]
	private TMP_Text _countdown;

	private bool _haveEnoughPlayers;
	private bool _playingWelcome;
	private bool _countingDownToPlay;

	/// <summary>
	/// Not cleared in OnEnable, so a name greeted once is not greeted again when the screen is
	/// re-enabled.
	/// </summary>
	private List<string> _welcomedList = new List<string>();
	private List<string> _toWelcome = new List<string>();

	private string[] CENSORED_NAME_REPLACEMENTS = new string[] { "POTTY MOUTH" };

	/// <summary>
	/// Map and join-order list are kept in step: the map gives lookup by internal player id, and
	/// the list gives display and promotion order.
	/// </summary>
	private Dictionary<string, Player> _playersMap = new Dictionary<string, Player>();
	private List<string> _playerJoinOrder = new List<string>();

	private Dictionary<string, Player> _audienceMap = new Dictionary<string, Player>();
	private List<string> _audienceJoinOrder = new List<string>();

	public override void SetStartGameCallback(StartGameCallback callback)
	{
		_startGameCallback = callback;
	}

	private void OnEnable()
	{
		PhotonNetwork.AddCallbackTarget(this);
		_playersMap.Clear();
		_playerJoinOrder.Clear();
		_audienceMap.Clear();
		_audienceJoinOrder.Clear();
		Singleton<LocalPlayWebPlayerList>.Instance.Clear();

		Singleton<WaitMusic>.Instance.Play();
		UpdateUi();
	}

	private void OnDisable()
	{
		PhotonNetwork.RemoveCallbackTarget(this);
		_playingWelcome = false;
		if (Singleton<WaitMusic>.Instance != null)
			Singleton<WaitMusic>.Instance.Stop();
	}

	private void UpdateTitle(string text)
	{
		_title.text = text;
	}

	private void UpdateCountdown(string text)
	{
		_countdown.text = text;
		_roomInfoHeader.SetActive(string.IsNullOrWhiteSpace(text));
	}

	private void UpdatePlayerList(List<string> players = null)
	{
		var str = "";
		if (players != null)
		{
			foreach (var name in players)
			{
				str += name + "\n";
			}
		}

		_playerList.text = str;
	}

	private void UpdateSubtitle(string text)
	{
		_subTitle.text = text;
	}

	/// <summary>
	/// Picks the first title that matches: countdown running, players still short of the maximum,
	/// audience open and not full (two members give "Join the Audience (2)"), and otherwise the
	/// ready prompt.
	/// </summary>
	private void UpdateTitle()
	{
		if (_countingDownToPlay)
		{
			UpdateTitle("Starting the Game");
			return;
		}

		if (_playerJoinOrder.Count < WtdConstants.MAX_LOCAL_PLAYERS)
		{
			UpdateTitle("Waiting for Players to Join...");
			return;
		}

		if (SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers() && _audienceJoinOrder.Count < WtdConstants.MAX_AUDIENCE)
		{
			UpdateTitle("Join the Audience" + (_audienceJoinOrder.Count > 0 ? " (" + _audienceJoinOrder.Count + ")" : ""));
			return;
		}

		UpdateTitle("Are You Ready?!");
	}

	public override void OnPlayerEnteredRoom(Player newPlayer) => PlayerEnteredRoom(newPlayer);

	public override void OnPlayerLeftRoom(Player otherPlayer) => PlayerLeftRoom(otherPlayer);

	public override void PlayerEnteredRoom(Photon.Realtime.Player newPlayer)
	{
		var playerId = newPlayer.GetInternalPlayerID();
		// Capacity is checked on the map count, so once the player slots are full every later
		// arrival goes to the audience.
		if (_playersMap.Count < WtdConstants.MAX_LOCAL_PLAYERS)
		{
			_playersMap[playerId] = newPlayer;
			_playerJoinOrder.Add(playerId);
		}
		else
		{
			_audienceJoinOrder.Add(playerId);
			_audienceMap[playerId] = newPlayer;
		}

		UpdateUi();
	}

	public override void PlayerLeftRoom(Photon.Realtime.Player player)
	{
		var playerId = player.GetInternalPlayerID();
		if (_playersMap.ContainsKey(playerId))
		{
			_playersMap.Remove(playerId);
			_playerJoinOrder.Remove(playerId);

			// Fill in their old spot with an audience member
			if (_audienceJoinOrder.Count > 0)
			{
				// Index 0 is the earliest audience arrival, so promotion is first come, first
				// served, and the promoted id goes to the end of the player order.
				var promotedPlayerId = _audienceJoinOrder[0];

				_playersMap[promotedPlayerId] = _audienceMap[promotedPlayerId];
				_playerJoinOrder.Add(promotedPlayerId);
				_audienceJoinOrder.RemoveAt(0);
				_audienceMap.Remove(promotedPlayerId);
			}

		}
		else if (_audienceMap.ContainsKey(playerId))
		{
			_audienceMap.Remove(playerId);
			_audienceJoinOrder.Remove(playerId);
		}

		UpdateUi();
	}

	public void UpdateUi()
	{
		UpdateDisplay();
		UpdateTitle();
		UpdatePlayers();

		// Outside a countdown the number is blanked, which also brings back the room info header
		// through UpdateCountdown.
		if (!_countingDownToPlay)
		{
			UpdateCountdown("");
		}

		_headerRoomInfo.SetActive(_countingDownToPlay);
	}

	private void UpdatePlayers()
	{
		if (_countingDownToPlay)
		{
			UpdateSubtitle("");
			UpdatePlayerList(null);
			return;
		}

		// Counts every room member including the local client, so a room holding only this client
		// shows the solo subtitle.
		if (PhotonNetwork.CurrentRoom.Players.Count == 1)
		{
			UpdateSubtitle("a:Only Me :(");
			UpdatePlayerList(null);
			return;
		}
		List<string> names = new List<string>();

		foreach (var playerId in _playerJoinOrder)
		{
			var player = _playersMap[playerId];
			if (PhotonNetwork.LocalPlayer.UserId == player.UserId)
				continue;

			var name = player.NickName;
			// The bad-word lookup runs only when the saved filter setting enables it; a match
			// swaps in a replacement name.
			var isBad = SaveDataManager.Instance.GetGameSettings().profanityFilterType.UseBadWordFilter() && Crosstales.Common.Util.Singleton<BWFManager>.Instance.GetAll(name, ManagerMask.BadWord).Count > 0;
			if (isBad)
			{
				name = CENSORED_NAME_REPLACEMENTS[Random.Range(0, CENSORED_NAME_REPLACEMENTS.Length)];
			}

			// Appends a counter until the name is unused in this pass: two players named Sam
			// become "Sam" and "Sam 1", and a third becomes "Sam 2".
			var uniqueName = name;
			var count = 1;
			while (names.Contains(uniqueName))
			{
				uniqueName = name + " " + (count);
				count++;
			}

			// Only renamed or censored players get their NickName changed and the game manager
			// notified.
			if (name != uniqueName || isBad)
			{
				player.NickName = uniqueName;
				PunCallbackSingleton<LocalPlayWebGameManager>.Instance?.PlayerNameChanged(player);
			}

			names.Add(uniqueName);
			// Greetings are keyed by the displayed name, and one PlayWelcomeMessage coroutine
			// drains the queue.
			if (!_welcomedList.Contains(uniqueName))
			{
				_welcomedList.Add(uniqueName);
				_toWelcome.Add(uniqueName);
				if (!_playingWelcome)
				{
					StartCoroutine(PlayWelcomeMessage());
				}
			}
		}

		UpdateSubtitle("PLAYERS:");
		UpdatePlayerList(names);

		UpdateTitle();
		UpdateDisplay();
	}

	public override List<Photon.Realtime.Player> GetPlayers()
	{
		return new List<Player>(_playersMap.Values);
	}

	public override List<Photon.Realtime.Player> GetAudience()
	{
		return new List<Player>(_audienceMap.Values);
	}

	/// <summary>
	/// Takes names from the front of the queue, including names added while it speaks. It waits for
	/// the speech engine to go idle plus 0.3 s if it was busy, then speaks each greeting to the
	/// end.
	/// </summary>
	private IEnumerator PlayWelcomeMessage()
	{
		_playingWelcome = true;
		while (_toWelcome.Count > 0)
		{
			var nickname = _toWelcome[0];
			_toWelcome.RemoveAt(0);


			var needWait = false;
			while (WtdTtsManager.Instance.IsSpeaking())
			{
				needWait = true;
				yield return null;
			}

			if (needWait)
			{
				yield return Yielders.Get(0.3f);
			}

			var greetings = new string[] { "Welcome", "Hello", "How's it going" };
			var text = greetings[Random.Range(0, greetings.Length)] + " " + nickname;
			yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait(text));
		}

		_playingWelcome = false;
	}

	private void UpdateDisplay()
	{
		var clientManaged = SaveDataManager.Instance.GetGameSettings().allowClientManagement;
		
		if (_countingDownToPlay)
		{
			_startGameButton.SetActive(false);
			_cancelStartGameButton.SetActive(!clientManaged);
			return;
		}

		// PlayerCount includes the local client. The start button appears only with at least four
		// in the room and when clients do not manage the game.
		_haveEnoughPlayers = PhotonNetwork.CurrentRoom.PlayerCount >= 4;
		_startGameButton.gameObject.SetActive(_haveEnoughPlayers && !clientManaged);
		_cancelStartGameButton.SetActive(false);
	}

    private void StartGame()
    {
		WtdTtsManager.Instance.SilenceAll();

		StopAllCoroutines();
        if(_startGameCallback != null)
        {
            _startGameCallback();
        }
        else
        {
			PunCallbackSingleton<LocalPlayWebGameManager>.Instance?.StartGame();
		}
    }

    public override void BeginStartGameCountdown()
    {
		// Stopping coroutines ends any welcome coroutine before it clears its flag, so the flag is
		// reset here to let later arrivals start a new one.
		StopAllCoroutines();
		_playingWelcome = false;
		StartCoroutine(StartGameCountdown());
	}

	private IEnumerator StartGameCountdown()
    {
		WtdTtsManager.Instance.SilenceAll();

		// Pausing holds the countdown both before it starts and on every frame, because time only
		// drops on unpaused frames.
		while (LocalPlayWebPauseGame.Instance.IsPaused())
			yield return null;

		_countingDownToPlay = true;
		UpdateUi();

		var time = WtdConstants.START_GAME_COUNTDOWN_TIME;
		UpdateCountdown("" + Mathf.CeilToInt(time));

		yield return WtdTtsManager.Instance.SpeakAndWait("Starting the game in");

		// 10000 never equals a second, so the first whole second is spoken. With a count of 5, the
		// display holds 5 during the intro phrase, and then each of 5 to 1 is spoken once. 0 is
		// shown but not spoken, and it stays up until time passes -1.
		var lastSpoke = 10000;
		while (time > -1f)
		{
			while (LocalPlayWebPauseGame.Instance.IsPaused())
			{
				yield return null;
			}

			time -= Time.deltaTime;

			var ceil = Mathf.CeilToInt(time);
			if (ceil < 0)
				ceil = 0;

			if (lastSpoke != ceil && ceil != 0)
			{
				WtdTtsManager.Instance.Speak("" + ceil);
				lastSpoke = ceil;
			}

			UpdateCountdown("" + ceil);

			yield return null;
		}

		StartGame();
	}

	public override void CancelStartGameCountdown()
    {
		// Stops the countdown itself; StopCountdown then waits out any pause before clearing the
		// flag and redrawing.
		StopAllCoroutines();
		_playingWelcome = false;
		StartCoroutine(StopCountdown());
    }

    private IEnumerator StopCountdown()
    {
		while (LocalPlayWebPauseGame.Instance.IsPaused())
			yield return null;

		_countingDownToPlay = false;
		UpdateUi();
	}

    public override void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
