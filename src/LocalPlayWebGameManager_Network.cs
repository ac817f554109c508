/*
 * Handles the host side of incoming Photon traffic: OnEvent filters each client event by game
 * state, room settings and sender, then hands valid dubs, votes, start requests and moderation
 * messages to GameDataHelper or to the lobby and next-game UIs. Kicking a player bans them, moves
 * the game manager room property off a kicked manager, broadcasts the kick and closes the
 * connection after a short realtime delay. Quit sets the flags that OnDisconnected reads to choose
 * between the menu and a new room, while StartNewGame can also restart with the same players
 * without disconnecting. The static RaiseEvent helper supplies the default receivers and reliable
 * sending used throughout the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;
using ReceiverGroup = Photon.Realtime.ReceiverGroup;

public partial class LocalPlayWebGameManager
{
    /// <summary>
    /// JsonUtility fills this from the string payload of a DubSubmitted event, so the field names
    /// must match the client's JSON keys; the submitter is taken from the Photon sender, not from
    /// playerID.
    /// </summary>
    [Serializable]
    public class LocalPlayDubSubmission
    {
        public string id;
        public string dub;
        public string playerID;
        public string languageCode;
    }

    /// <summary>
    /// Payload of a VoteSubmitted event; the voter is taken from the Photon sender, not from
    /// votingPlayerID.
    /// </summary>
    [SerializeField]
    class LocalPlayDubVote
    {
        public string dubID;
        public string votingPlayerID;
    }

    public void OnEvent(EventData photonEvent)
    {
        // Codes outside LocalPlayEventType still cast and simply fall through the switch
        // unhandled.
        var eventCode = (LocalPlayEventType) photonEvent.Code;
        switch (eventCode)
        {
            case LocalPlayEventType.DubSubmitted:
            {
                // Activity is reported before any check, so even a rejected event counts as user
                // activity.
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }

                // Identity comes from the connection that sent the event, never from the payload.
                var submittingPlayerID = GetSenderPlayerID(photonEvent);
                if (submittingPlayerID == null)
                {
                    return;
                }

                // With a moderator present, dubs that arrive after the input window closes are
                // refused.
                if (_gameDataHelper.HasModerator() && !_canSubmitRiffForModeration)
                {
                    return;
                }

                // A quick response means within 5 seconds of the window opening; for example, 60
                // allotted and 56.5 left gives 3.5 elapsed. It is skipped once the window has
                // restarted.
                if (!_noDubSubmissionsFirstLoop
                    && _waitingForPlayerTimeAllotted - _waitingForPlayerCountdown <= 5.0f)
                {
                    AchievementManager.UnlockAchievement(Achievement.QUICK_DUB_RESPONSE);
                }

                // Fires whenever the shared countdown is at or below 2 seconds, including its
                // negative tail.
                if (_waitingForPlayerCountdown <= 2.0f)
                {
                    AchievementManager.UnlockAchievement(Achievement.LAST_SECOND_RESPONSE);
                }

                var dubSubmission =
                    JsonUtility.FromJson<LocalPlayDubSubmission>((string) photonEvent.CustomData);
                _gameDataHelper.DubSubmitted(dubSubmission.id, dubSubmission.dub, submittingPlayerID,
                    _currentRoundDubGender, dubSubmission.languageCode);
            }
                break;
            case LocalPlayEventType.VoteSubmitted:
            {
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_state != GameState.VotingOnDubs)
                {
                    return;
                }

                var votingPlayerID = GetSenderPlayerID(photonEvent);
                if (votingPlayerID == null)
                {
                    return;
                }

                if (_waitingForPlayerCountdown <= 2.0f)
                {
                    AchievementManager.UnlockAchievement(Achievement.LAST_SECOND_RESPONSE);
                }

                var voteSubmission = JsonUtility.FromJson<LocalPlayDubVote>((string) photonEvent.CustomData);
                _gameDataHelper.VoteSubmitted(voteSubmission.dubID, votingPlayerID);
            }
                break;
            case LocalPlayEventType.ClientTriggeredStartGame:
            {
                ScreenDimmingManager.Instance.ReportUserActivity();

                // Clients may start or cancel a game only when the host's settings allow client
                // management.
                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    return;
                }

                // Starts the lobby countdown, or on the post-game screen restarts with the same
                // players; other states ignore the request.
                if (_state == GameState.WaitingForPlayersToJoin)
                {
                    _waitingToJoinUi.BeginStartGameCountdown();
                }
                else if (_state == GameState.WaitingForNextGame)
                {
                    _nextGameUi.StartGameSamePlayers();
                }
            }
                break;
            case LocalPlayEventType.ClientCancelledStartGame:
            {
                ScreenDimmingManager.Instance.ReportUserActivity();

                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    return;
                }

                if (_state == GameState.WaitingForPlayersToJoin)
                {
                    _waitingToJoinUi.CancelStartGameCountdown();
                }
                else if (_state == GameState.WaitingForNextGame)
                {
                    _nextGameUi.CancelStartGameCountdown();
                }
            }
                break;
            case LocalPlayEventType.ClientTriggeredNewRoom:
            {
                ScreenDimmingManager.Instance.ReportUserActivity();

                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    return;
                }

                // A new room can be requested only from the post-game screen; StartNewGame(false)
                // disconnects and then reconnects to a fresh room.
                if (_state != GameState.WaitingForNextGame)
                {
                    return;
                }

                StartNewGame(false);
            }
                break;
            case LocalPlayEventType.SkipIntro:
            {
                ScreenDimmingManager.Instance.ReportUserActivity();

                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    return;
                }

                if (_state != GameState.PlayingIntro)
                {
                    return;
                }

                // Ignored once the intro has already reached the point where the first round can
                // start.
                if (!_gameIntro.CanStartFirstRound())
                {
                    _gameIntro.SkipIntro();
                }
            }
                break;
            case LocalPlayEventType.ModerationEvent:
            {
                HandleModerationEvent(photonEvent);
            }
                break;
            case LocalPlayEventType.ReadyForNextGameEvent:
                break;
        }
    }

    private string GetSenderPlayerID(EventData photonEvent)
    {
        Player sender;
        // Returns null when there is no room or the sending actor has already left, and callers
        // then drop the event.
        if (PhotonNetwork.CurrentRoom == null
            || !PhotonNetwork.CurrentRoom.Players.TryGetValue(photonEvent.Sender, out sender)
            || sender == null)
        {
            return null;
        }

        return sender.GetInternalPlayerID();
    }

    private void HandleModerationEvent(EventData photonEvent)
    {
        var modEvent = JsonUtility.FromJson<ModerationEvent>((string) photonEvent.CustomData);
        switch (modEvent.eventType)
        {
            case ModerationEventType.VerifyPassword:
            {
                var verifyPasswordEvent = modEvent.GetEventObject<VerifyModerationPasswordEvent>();
                // A wrong password kicks the player named in the payload.
                if (!verifyPasswordEvent.IsPasswordValid())
                {
                    var kicked = new ModerationPlayerEvent
                    {
                        playerId = verifyPasswordEvent.playerId
                    };
                    new ModerationEvent(ModerationEventType.ModeratorKicked, kicked).RaiseEvent();
                    return;
                }

                // With a valid password, the sender becomes a moderator and leaves the pending
                // list, so AutoModeratorLoginKick will not kick it.
                var sender = PhotonNetwork.CurrentRoom.Players[photonEvent.Sender];
                _gameDataHelper.CheckAddModerator(sender);
                _waitingModerationLogin.Remove(sender);
            }
                break;
            case ModerationEventType.ApprovalSubmitted:
            {
                // Approvals count only while dubs are being entered and moderated.
                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }

                var moderationApprovalEvent = modEvent.GetEventObject<ModerationApprovalEvent>();
                if (!moderationApprovalEvent.IsPasswordValid())
                {
                    Debug.Log("Approval invalid password");
                    return;
                }

                _gameDataHelper.HandleModerationApprovalEvent(moderationApprovalEvent);
            }
                break;
        }
    }

    //raise events
    public void KickPlayer(string playerId)
    {
        if (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null)
        {
            return;
        }

        var kicked = false;
        // Before a room is joined there is nothing to kick; in the lobby the waiting UI removes
        // the player, later the helper does; only a successful removal leads to the ban and the
        // kick event.
        switch (_state)
        {
            case GameState.Inactive:
            case GameState.Connecting:
                return;
            case GameState.WaitingForPlayersToJoin:
                kicked = _waitingToJoinUi.KickedPlayer(playerId);
                break;
            default:
                kicked = _gameDataHelper.KickPlayer(playerId);
                break;
        }

        if (kicked)
        {
            RaiseKickPlayerEvent(playerId);
        }
    }

    private void RaiseKickPlayerEvent(string playerId)
    {
        // ALWAYS ban the kicked player
        _gameDataHelper.BanPlayer(playerId);
        _theaterTransitionAnimator.PlayerKicked(playerId);

        // if kicked player is game manager, need to reset
        if (PhotonNetwork.CurrentRoom.GetLocalPlayGameManager() == playerId)
        {
            // Banning first lets ComputeGameManager leave out the banned player; if it finds no
            // one, the old ID stays.
            var newGameManagerId =
                PhotonNetwork.CurrentRoom.ComputeGameManager(_gameDataHelper.GetBannedPlayers());
            if (newGameManagerId != null)
            {
                SetRoomProperty(GAME_MANAGER_ROOM_PROP, newGameManagerId);
            }
        }

        // All other clients get the kicked ID, and the connection is closed a second later, after
        // the event has been sent.
        RaiseEvent(LocalPlayEventType.KickPlayerFromGame, new Dictionary<string, string> {{"id", playerId}});

        StartCoroutine(DelayKickPlayerClosedConnection(playerId));
    }

    public void RaiseKickNonVotingAudienceMember(string playerId)
    {
        // Wraps a single ID so that both overloads send the same array payload.
        var playerIds = new List<string>();
        playerIds.Add(playerId);
        RaiseKickNonVotingAudienceMember(playerIds);
    }

    public void RaiseKickNonVotingAudienceMember(List<string> playerIds)
    {
        // The IDs go as an array, a type Photon serializes, rather than as a List.
        RaiseEvent(LocalPlayEventType.AudienceDidNotVoteKickFromGame,
            new Dictionary<string, object> {{"ids", playerIds.ToArray()}});
    }

    public IEnumerator DelayKickPlayerClosedConnection(string playerId, float delay = 1f)
    {
        // The player is looked up before the delay; if they are not in the room, nothing is
        // closed.
        Player kickedPlayer = null;
        foreach (var player in PhotonNetwork.CurrentRoom.Players.Values)
        {
            if (player.GetInternalPlayerID() == playerId)
            {
                kickedPlayer = player;
                break;
            }
        }

        if (kickedPlayer == null)
        {
            yield break;
        }

        // A realtime wait, so it is unaffected by Time.timeScale.
        yield return Yielders.GetRealtime(delay);

        // reconnect mid game will result in null if player left
        try
        {
            PhotonNetwork.CloseConnection(kickedPlayer);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void Quit()
    {
        // The parameterless form always ends at the menu.
        Quit(false);
    }

    public void Quit(bool newGame = false)
    {
        // Other clients hear that the game is over before the host disconnects.
        PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.DisconnectGameOver, null, DEFAULT_EVENT_OPTIONS, SendOptions.SendReliable);

        // OnDisconnected reads these flags: a new game reconnects to a fresh room, and otherwise
        // the disconnect counts as intentional and loads the menu.
        _createNewRoomOnDisconnect = newGame;
        if (!newGame)
        {
            _intentionalDisconnect = true;
        }

        PhotonNetwork.Disconnect();
    }

    public void QuitFromEndOfGameScreen()
    {
        StartCoroutine(QuitFromEndOfGameScreenRoutine());
    }

    private IEnumerator QuitFromEndOfGameScreenRoutine()
    {
        // Quitting is published first, so clients see it during the fade.
        UpdateState(GameState.Quitting);

        RaiseEvent(LocalPlayEventType.DisconnectGameOver);
        _nextGameUi.Lower();
        var voClip = AudioManager.Instance.GetQuitGameVoiceOver();
        // The fade lasts the voice-over plus half a second; for example, a 2.5-second clip gives a
        // 3-second fade of the credits and the music.
        var fadeTime = voClip.length + 0.5f;
        AudioManager.Instance.PlayVoiceOver(voClip);
        // Stops the credits' own coroutines so they cannot work against the fade.
        _creditsUi.StopAllCoroutines();
        CreditsMusic.Instance.FadeOut(fadeTime);

        yield return StartCoroutine(Utils.FadeAllGraphics(_creditsUi.gameObject, fadeTime));

        Quit();
    }

    public void StartNewGame(bool samePlayers)
    {
        if (!samePlayers)
        {
            Quit(true);
        }
        else
        {
            // Set directly, with no room property change; SetupInitDisplay(true) keeps the header
            // and the credits, which the intro's callback fades later.
            _state = GameState.PlayingVideoToDub;
            SetupInitDisplay(true);
            _gameDataHelper.StartingNewGameSamePlayers();
            StartNextRound();
        }
    }

    public bool CanPause()
    {
        // Pausing is refused only on the post-game screen.
        return _state != GameState.WaitingForNextGame;
    }

    public static void RaiseEvent(LocalPlayEventType eventType, object eventContent = null,
        RaiseEventOptions raiseEventOptions = null, SendOptions? sendOptions = null)
    {
        // By default the event goes to all other clients with reliable delivery.
        PhotonNetwork.RaiseEvent((byte) eventType, eventContent, raiseEventOptions ?? DEFAULT_EVENT_OPTIONS,
            sendOptions.HasValue ? sendOptions.Value : SendOptions.SendReliable);
    }

    public List<PlayerAndColor> GetPlayersCanKick()
    {
        if (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null)
        {
            return new List<PlayerAndColor>();
        }

        switch (_state)
        {
            case GameState.Inactive:
            case GameState.Connecting:
                return new List<PlayerAndColor>();
            case GameState.WaitingForPlayersToJoin:
            {
                // Lobby players are the room's connections whose IDs the waiting UI holds, sorted
                // by nickname and all drawn in white.
                var playerIds = _waitingToJoinUi.GetPlayerIds();
                return PhotonNetwork.CurrentRoom.Players.Values
                    .Where(x => playerIds.Contains(x.GetInternalPlayerID()))
                    .OrderBy(x => x.NickName)
                    .Select(x => new PlayerAndColor(x.GetInternalPlayerID(), x.NickName, Color.white))
                    .ToList();
            }
            default:
                return _gameDataHelper.GetActivePlayers();
        }
    }

    public List<string> GetWaitingOnPlayerIds()
    {
        return _gameDataHelper.GetWaitingInputForPlayerIds();
    }

    public GameState GetGameState()
    {
        return _state;
    }

    public void RaiseAudienceNotEnabledKickUser(Player player)
    {
        // Sent only to that player, with its internal ID as payload.
        RaiseEvent(LocalPlayEventType.AudienceNotEnabledKickUser, player.GetInternalPlayerID(),
            player.GetTargetedEventOptions());
    }

    public void RaiseKickAudienceTwitchIntegrationEnabled(Player player)
    {
        // Same targeted form as above, for audiences refused because Twitch integration is on.
        RaiseEvent(LocalPlayEventType.KickAudienceTwitchIntegrationEnabled, player.GetInternalPlayerID(),
            player.GetTargetedEventOptions());
    }
}
