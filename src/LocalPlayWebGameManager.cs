/*
 * Runs the host side of a networked dubbing party game: it connects to a Photon room and gathers
 * players, then takes each round through a clip, a timed window for typed dubs with optional
 * moderator approval, playback of the approved dubs, a timed vote and a score display, and ends
 * with an ending video and credits. PlayVideoToDub, ServerWaitForDubs, ServerWaitForVotes and
 * ShowRoundScores are coroutines that hand control on to one another, and DubPlaybackComplete is
 * the step after dub playback. Most phase changes go through UpdateState, which also writes the
 * state into a room property, and the script and dub lists are mirrored into room properties too.
 * Players, submissions and scores live in a GameDataHelper created again on each connection, and
 * Photon join, leave and disconnect callbacks and Twitch chat votes are routed by the current
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice.Model.Enum;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using ReceiverGroup = Photon.Realtime.ReceiverGroup;

/// <summary>
/// Shape that JsonUtility fills from the Twitch users response in CheckTwitchLogin; field names
/// must match the JSON keys, and keys with no matching field are ignored.
/// </summary>
[Serializable]
public class TwitchUserDetailList
{
    /// <summary>
    /// Only the first entry is read; an empty array makes that read throw, which CheckTwitchLogin
    /// catches.
    /// </summary>
    public TwitchUserDetailData[] data;
}

[Serializable]
public class TwitchUserDetailData
{
    public string display_name;
}

public partial class LocalPlayWebGameManager : PunCallbackSingleton<LocalPlayWebGameManager>, IOnEventCallback, ICanPauseChecker
{
    /// <summary>
    /// UpdateState publishes these values as bytes in the game_state room property, so the numbers
    /// matter to anything reading it; the two negative states are only ever assigned directly to
    /// _state and are never published.
    /// </summary>
    public enum GameState
    {
        Inactive = -2,
        Connecting = -1,
        WaitingForPlayersToJoin = 0,
        PlayingVideoToDub = 1,
        UserSubmittingDubs = 2,
        PlayingBackSubmittedDubs = 3,
        VotingOnDubs = 4,
        DisplayingVotingResults = 5,
        WaitingForNextGame = 6,
        PlayingIntro = 7,
        NextRound = 8,
        Quitting = 9,
    }

    /// <summary>
    /// Each value is cast to a byte and used as a Photon event code, so values must stay below 200,
    /// where Photon's own reserved codes begin; the host raises some of these codes and receives
    /// others in OnEvent.
    /// </summary>
    public enum LocalPlayEventType
    {
        PlayingVideoToDub = 0,
        EnterDubTime = 1,
        DubSubmitted = 2,
        PlayingBackDubs = 3,
        VoteTime = 4,
        VoteSubmitted = 5,
        ShowingRoundScores = 6,
        DisconnectGameOver = 7,
        PlayerNameChange = 8,
        GameOverWinner = 9,
        AudienceNotEnabledKickUser = 10,
        ClientTriggeredStartGame = 11,
        ClientCancelledStartGame = 12,
        ReadyForNextGameEvent = 13,
        ClientTriggeredNewRoom = 14,
        AlreadyJoinedFromBrowserKickPlayer = 15,
        AudienceFullKickUser = 16,
        PlayingInstructions = 17,
        SkipIntro = 18,
        ServerTriggeredStartGame = 19,
        ServerCancelledStartGame = 20,
        DisplayingIndividualRoundScore = 21,
        NextRound = 22,
        QuitGame = 23,

        KickPlayerFromGame = 100,
        AudienceDidNotVoteKickFromGame = 101,
        KickPlayerInvalidTwitchLogin = 102,

        // twitch integration enabled
        KickAudienceTwitchIntegrationEnabled = 103,

        ModerationEvent = 151,
    }

    /// <summary>
    /// Sends to everyone in the room except the local client, so the host does not get its own
    /// broadcasts back in OnEvent.
    /// </summary>
    public static RaiseEventOptions DEFAULT_EVENT_OPTIONS = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
    /// <summary>
    /// Serves both as the fade-out time of round results and as the delay before the next round
    /// card plays, so the two overlap.
    /// </summary>
    private const float ROUND_RESULTS_FADE_TIME = 0.3f;
    /// <summary>
    /// Room property holding the player ID that GetLocalPlayGameManager reads back; StartGame
    /// re-sends it and RaiseKickPlayerEvent replaces it when that player is kicked.
    /// </summary>
    private const string GAME_MANAGER_ROOM_PROP = "game_manager_id";

    //Scene UI
    [SerializeField] private GameObject _mainUi;
    /// <summary>
    /// InitPrefabs parents the spawned UI under these: gameplay pieces under _gameUi, credits and
    /// round results under _postProcessingUi, and the pause screen under _overlayCanvas.
    /// </summary>
    [SerializeField] private Canvas _gameUi;
    [SerializeField] private GameObject _postProcessingUi;
    [SerializeField] private Canvas _overlayCanvas;

    //Server Objects
    [SerializeField] private GameIntro _gameIntro;
    [SerializeField] private RoundCards _roundCards;
    [SerializeField] private LocalPlayVideoToDub _playVideoToDub;
    [SerializeField] private LocalPlayDubPlayback _submittedDubPlaybackUi;
    [SerializeField] private TheEndVideo _theEndVideo;
    [SerializeField] private LocalPlayWebNextGameUi _nextGameUi;
    [SerializeField] private SkipUi _skipUi;

    /// <summary>
    /// Null until InitPrefabs takes them from the scene's PrefabHolder, so nothing may use them
    /// before SetupInitDisplay has run.
    /// </summary>
    private LocalPlayWebPauseGame _pauseGame;
    private RoundResultsUi _roundResultsUi;
    private TheaterTransitionAnimator _theaterTransitionAnimator;
    private LocalPlayWebWaitForPlayersToJoinProjectorUi _waitingToJoinUi;
    private CreditsUi _creditsUi;
    private TwitchVoteUi _twitchVoteUi;

    //Internal Vars
    private List<Player> _waitingModerationLogin = new List<Player>();
    /// <summary>
    /// Replaced by ResetClipFinder on every connection, dropping whatever the previous finder had
    /// recorded.
    /// </summary>
    private VideoClipFinder _videoClipFinder;
    /// <summary>
    /// Drives Update and the state checks in OnEvent; set through UpdateState once in a room, and
    /// directly otherwise.
    /// </summary>
    private GameState _state = GameState.Inactive;
    /// <summary>
    /// Clip chosen for the current round, used again for the subtitle script and for dub playback.
    /// </summary>
    private string _currentClip = null;
    /// <summary>
    /// Set by Quit(true) so that OnDisconnected reconnects to a new room instead of going to the
    /// menu; cleared on each connect.
    /// </summary>
    private bool _createNewRoomOnDisconnect = false;
    /// <summary>
    /// True only during the timed input window of ServerWaitForDubs; when a moderator is present,
    /// OnEvent drops dubs that arrive while it is false.
    /// </summary>
    private bool _canSubmitRiffForModeration = true;
    /// <summary>
    /// Reset to null at the start of each clip and passed with every dub to
    /// GameDataHelper.DubSubmitted.
    /// </summary>
    private Gender? _currentRoundDubGender = null;
    /// <summary>
    /// Seconds left in the current dub, moderation or vote countdown; OnEvent reads it for the
    /// last-second achievement, so it is shared across phases.
    /// </summary>
    private float _waitingForPlayerCountdown = 0f;
    /// <summary>
    /// Full length of the current window, so OnEvent can compute the elapsed time as allotted minus
    /// remaining.
    /// </summary>
    private float _waitingForPlayerTimeAllotted = 0f;
    /// <summary>
    /// Marks a disconnect as requested, which makes OnDisconnected load the menu instead of showing
    /// an alert.
    /// </summary>
    private bool _intentionalDisconnect = false;
    /// <summary>
    /// Set once a full dub window ends while the helper still reports waiting for all players,
    /// which turns off the quick-response achievement because the timer has restarted.
    /// </summary>
    private bool _noDubSubmissionsFirstLoop = false;
    /// <summary>
    /// Created again on each connection, so nothing in it carries over from a previous connection.
    /// </summary>
    private GameDataHelper _gameDataHelper;
    
    //Server Setup
    private bool _hasInitPrefabs = false;

    //lifecycle
    private void Awake()
    {
        // Publishes the singleton first so that code reached from the calls below can already find
        // this manager through instance.
        instance = this;

        // Must run before the next lines, because it calls InitPrefabs, which assigns _pauseGame
        // and _waitingToJoinUi.
        SetupInitDisplay();
        _pauseGame.SetPauseChecker(this);
        ResetClipFinder();

        _waitingToJoinUi.SetStartGameCallback(StartGame);
        _submittedDubPlaybackUi.SetPlaybackCompleteCallback(DubPlaybackComplete);

        TheaterVideoOverlay.Instance.Hide();

        // Gives dub playback the same static audio source that the clip player uses.
        _submittedDubPlaybackUi.SetupStaticSource(_playVideoToDub.GetStaticAudioSource());
        // With no menu in the scene, the game scene was loaded on its own, so it connects at once;
        // otherwise connecting waits until ConnectToServerAndPlayGame is called.
        if (LocalPlayWebMenu.Instance == null)
        {
            ConnectToServerAndPlayGame();
        }
    }

    public void ResetClipFinder()
    {
        _videoClipFinder = new VideoClipFinder();
    }

    public VideoClipFinder GetVideoClipFinder()
    {
        return _videoClipFinder;
    }

    // server stuff
    public void ConnectToServerAndPlayGame(bool cameFromTitleScreen = true)
    {
        // Clears every per-game field so that a reconnect after Quit(true) starts from the same
        // state as the first connect.
        ResetClipFinder();
        ScreenDimmingManager.Instance.PreventSleep();
        _intentionalDisconnect = false;
        _currentRoundDubGender = null;
        _createNewRoomOnDisconnect = false;
        _currentClip = null;
        _gameDataHelper = new GameDataHelper();

        SetupInitDisplay();

        // Set directly rather than through UpdateState, because no room has been joined yet to
        // hold the property.
        _state = GameState.Connecting;
        // Turns Update back on, since Update switches the component off whenever the state is
        // Inactive.
        this.enabled = true;
        _mainUi.SetActive(true);
        _waitingToJoinUi.ConnectToServerAndWaitForPlayers(cameFromTitleScreen);
        SetupGameIntroVideoPlayer();
        // Preloads the first round card while players gather.
        _roundCards.PrepareRoundVideo(1);

        TwitchManager.Instance.ConnectToChannel();
    }

    public void SetupGameIntroVideoPlayer()
    {
        _gameIntro.SetupVideoPlayer();
    }

    private void InitPrefabs()
    {
        // The guard lets SetupInitDisplay call this on every connect and same-player restart while
        // the prefab instances are fetched and reparented only once.
        if (_hasInitPrefabs)
        {
            return;
        }

        // Instances come from the scene's PrefabHolder and are placed under this manager's
        // canvases, keeping their local layout rather than their world position.
        var prefabHolder = FindObjectOfType<PrefabHolder>();

        _waitingToJoinUi = prefabHolder.GetWaitingForPlayersUi();
        _waitingToJoinUi.transform.SetParent(_gameUi.transform, false);

        _theaterTransitionAnimator = prefabHolder.GetTheaterTransitionAnimator();
        _theaterTransitionAnimator.transform.SetParent(_gameUi.transform, false);

        _creditsUi = prefabHolder.GetCreditsUi();
        _creditsUi.transform.SetParent(_postProcessingUi.transform, false);
        // As the last sibling, the credits draw on top of the other post-processing UI such as
        // round results.
        _creditsUi.transform.SetAsLastSibling();

        _roundResultsUi = prefabHolder.GetRoundResultsUi();
        _roundResultsUi.transform.SetParent(_postProcessingUi.transform, false);

        _pauseGame = prefabHolder.GetPauseGame();
        _pauseGame.transform.SetParent(_overlayCanvas.transform, false);

        // Registers FadeOffCreditsNewGameSamePlayers as the intro's callback; this is how credits
        // kept visible by a same-players restart get faded out.
        _gameIntro.SetupCallBack(FadeOffCreditsNewGameSamePlayers);

        _twitchVoteUi = prefabHolder.GetTwitchVoteUi();
        _twitchVoteUi.transform.SetParent(_gameUi.transform, false);
        _twitchVoteUi.Hide();

        var countdown = prefabHolder.GetTwoSecondCountdown();
        countdown.transform.SetParent(_gameUi.transform, false);
        countdown.Hide();

        _hasInitPrefabs = true;
    }

    /// <summary>
    /// Returns the UI to its pre-game layout; with isSamePlayers the room header stays shown and
    /// the credits stay active so they can fade out instead of vanishing.
    /// </summary>
    private void SetupInitDisplay(bool isSamePlayers = false)
    {
        InitPrefabs();
        _pauseGame.Reset();
        VideoPlaybackSubtitles.Instance.SetText("", false);
        
        if (!isSamePlayers)
            HeaderRoomInfo.Instance.Hide();
        else
            HeaderRoomInfo.Instance.Show();

        _mainUi.SetActive(true);
        _playVideoToDub.gameObject.SetActive(false);
        _submittedDubPlaybackUi.gameObject.SetActive(false);
        _nextGameUi.gameObject.SetActive(false);
        
        if (!isSamePlayers)
            _creditsUi.gameObject.SetActive(false);
        
        _theEndVideo.Hide();
        _theaterTransitionAnimator.gameObject.SetActive(false);
    }

    private void FadeOffCreditsNewGameSamePlayers()
    {
        StartCoroutine(FadeOffCreditsNewGameSamePlayersRoutine());
    }

    private IEnumerator FadeOffCreditsNewGameSamePlayersRoutine()
    {
        // Fades the credits over 0.1 seconds, then deactivates them so the faded object no longer
        // draws.
        yield return StartCoroutine(Utils.FadeAllGraphics(_creditsUi.gameObject, 0.1f));
        _creditsUi.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Only the inactive, connecting and lobby states need per-frame work here; every other
        // state falls through.
        switch (_state)
        {
            case GameState.Inactive:
                // Disabling stops these per-frame checks until ConnectToServerAndPlayGame enables
                // the component again.
                this.enabled = false;
                _mainUi.SetActive(false);
                break;
            case GameState.Connecting:
            case GameState.WaitingForPlayersToJoin:
                _waitingToJoinUi.SetActive(true);
                break;
            case GameState.PlayingVideoToDub:
                _waitingToJoinUi.SetActive(false);
                break;
        }
    }
    
    public void ConnectedToRoom()
    {
        // First state to be published, because a room now exists to hold the property.
        UpdateState(GameState.WaitingForPlayersToJoin);
    }

    private void UpdateState(GameState state)
    {
        // The property is written before the field changes; for example, VotingOnDubs publishes
        // the byte 4.
        SetRoomProperty("game_state", (byte) state);
        _state = state;
    }

    public void StartGame()
    {
        HeaderRoomInfo.Instance.Show();
        // Snapshots the lobby's players, audience and audio map into the helper; anyone joining
        // later goes through CheckAddAudienceMember instead.
        _gameDataHelper.SetPlayers(_waitingToJoinUi.GetPlayers(),
            _waitingToJoinUi.GetAudience(),
            _waitingToJoinUi.GetPlayerAudioClipMap());

        var currentGameId = PhotonNetwork.CurrentRoom.GetLocalPlayGameManager();
        var customRoomProperties = new Dictionary<string, object>
        {
            {"player_ids", _gameDataHelper.GetPlayerUserIds().ToArray()},
            {"allowed_vote_count", _gameDataHelper.GetAllowedVoteCount()},
        };

        // A null value in Photon custom properties deletes the key, so the ID is included only
        // when one exists.
        if (currentGameId != null)
        {
            customRoomProperties[GAME_MANAGER_ROOM_PROP] = currentGameId;
        }
        
        // All keys go out in a single SetCustomProperties call.
        SetRoomProperties(customRoomProperties);

        _waitingToJoinUi.SetActive(false);
        StartNextRound();
    }

    private void StartNextRound()
    {
        // Runs at game start and after each round's results; when the helper says the coming round
        // would be past the end, credits play instead of another clip.
        if (_gameDataHelper.NextRoundIsGameComplete())
        {
            StartCoroutine(ShowCredits(ROUND_RESULTS_FADE_TIME));
        }
        else
        {
            _waitingToJoinUi.SetActive(false);
            StartCoroutine(PlayVideoToDub());
        }
    }

    public void SetNextRoundState()
    {
        // Publishes the new round twice: as an event carrying the number as a string, and as the
        // current_round room property holding it as an integer.
        UpdateState(GameState.NextRound);
        
        var eventParams = new Dictionary<string, string>
        {
            { "roundNumber", $"{_gameDataHelper.GetRoundCount()}" }
        };
        
        RaiseEvent(LocalPlayEventType.NextRound, eventParams);
        
        SetRoomProperty("current_round", _gameDataHelper.GetRoundCount());
    }

    private IEnumerator PlayVideoToDub()
    {
        // Round one shows the intro instead of announcing a round; later rounds publish the
        // NextRound state.
        if (_gameDataHelper.IsFirstRound())
        {
            // Players who have just played together see the intro without the instructions and are
            // never put in PlayingIntro, so OnEvent ignores SkipIntro events for them.
            if (_gameDataHelper.IsSamePlayers())
            {
                _gameIntro.ShowIntro(false); // don't play instructions
            }
            else
            {
                UpdateState(GameState.PlayingIntro);
                RaiseEvent(LocalPlayEventType.PlayingInstructions);
                // While the instructions play, the skip UI is pointed at SkipIntro; the target is
                // cleared once the first round may start.
                _skipUi.SetOnSkipComplete(_gameIntro.SkipIntro);
                _gameIntro.ShowIntro(true); // play instructions
            }
            while (!_gameIntro.CanStartFirstRound())
            {
                yield return null;
            }
            _skipUi.SetOnSkipComplete(null);
        }
        else
        {
            SetNextRoundState();
        }

        // The clip is picked before the round card plays, and marked recently used once its
        // playback begins.
        _currentClip = _videoClipFinder.GetClip();

        JoinGameMusic.Instance.Stop();
        _gameIntro.Hide();

        TheaterVideoOverlay.Instance.Show();

        // Later rounds wait ROUND_RESULTS_FADE_TIME so the round card starts as ShowRoundScores
        // finishes fading the results; round one starts at once.
        float videoStartDelay = _gameDataHelper.IsFirstRound() ? 0.0f : ROUND_RESULTS_FADE_TIME;
        _roundCards.PlayVideo(videoStartDelay);

        // For example, 0.3 + 0.5 gives a 0.8-second wait from round two on, and a 0.5-second wait
        // in round one.
        yield return Yielders.Get(videoStartDelay + 0.5f);

        LocalPlayWebPlayerList.Instance.Clear();

        // The round announcement voice-over plays in full before the music fades.
        var cachedRoundAudio = AudioManager.Instance.GetNextRoundAudioClip(_gameDataHelper.GetRoundCount());

        yield return StartCoroutine(
            AudioManager.Instance.PlayAudioClipAndWait(cachedRoundAudio));

        // Fades out over 0.75 seconds, then stops hard one second later, after the fade would have
        // ended.
        ResultsMusic.Instance.Stop(0.75f);
        yield return Yielders.Get(1.0f);
        ResultsMusic.Instance.ForceStop();

        TwitchManager.Instance.CheckAndReconnect();

        UpdateState(GameState.PlayingVideoToDub);
        RaiseEvent(LocalPlayEventType.PlayingVideoToDub);

        LocalPlayWebPlayerList.Instance.Clear();

        // Reset before the clip plays so that no gender from the last round reaches this round's
        // dubs; SetCurrentRoundDubGender can set it during the clip.
        _currentRoundDubGender = null;

        _videoClipFinder.SetClipRecentlyUsed(_currentClip);

        _playVideoToDub.PlayVideo(_currentClip);

        // The round card is hidden only after the clip's first frame shows, so the screen is not
        // blank between the two.
        while (!_playVideoToDub.HasPlayedFirstFrame())
        {
            yield return null;
        }

        _roundCards.Hide();

        while (!_playVideoToDub.IsVideoComplete())
        {
            yield return null;
        }

        // The script is built from the clip's subtitle file and stored as a room property as well
        // as sent in the event, because a property stays in the room for anyone who reads it
        // later, while an event reaches only the clients present.
        var scriptParser = new SRTParser(_currentClip);
        var scriptHtml = scriptParser.GetScriptHtml();

        SetRoomProperty("script", scriptHtml);
        var eventContent = new Dictionary<string, object>()
        {
            {"script", scriptHtml}
        };

        RaiseEvent(LocalPlayEventType.EnterDubTime, eventContent);
        UpdateState(GameState.UserSubmittingDubs);

        _playVideoToDub.gameObject.SetActive(false);

        // Started as a separate coroutine, so this one ends here.
        StartCoroutine(ServerWaitForDubs());
    }

    public void SetCurrentRoundDubGender(Gender? gender)
    {
        _currentRoundDubGender = gender;
    }

    private IEnumerator ServerWaitForDubs()
    {
        // Opens moderated submissions for the timed window; they are closed again once the window
        // ends.
        _canSubmitRiffForModeration = true;
        _gameDataHelper.InitWaitingForDubs();
        TwitchManager.Instance.CheckAndReconnect();
        LocalPlayWebPlayerList.Instance.Clear();

        var twitchChatVotingForClip = false;
        string twitchToolTip = null;
        // When Twitch chat picks the next clip, the countdown is drawn on the vote UI instead of
        // the transition animator.
        if (_gameDataHelper.CanTwitchSelectNextClip())
        {
            twitchChatVotingForClip = true;
            var twitchChoices = _gameDataHelper.GetTwitchVoteVideoClips();

            _twitchVoteUi.SetupClipSelectionDisplay(twitchChoices);
            _twitchVoteUi.Show(ROUND_RESULTS_FADE_TIME, 0.75f);
            var numbers = _gameDataHelper.GetTwitchVoteNumbersDisplay();
            twitchToolTip = $"Pick the next clip by entering {numbers} in the chat.";
            TwitchManager.Instance.SendMessage(twitchToolTip);
        }
        
        _twitchVoteUi.UpdateCountdown("");
        _theaterTransitionAnimator.UpdateCountdown("");

        // Not awaited, so the countdown starts while the voice-over plays.
        StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetEnterDubClip()));

        // Publishes current_round_dubs right after InitWaitingForDubs, overwriting the previous
        // round's list.
        StoreCurrentRoundDubs();

        WaitMusic.Instance.Play();
        _theaterTransitionAnimator.StartTransition("EnterDub", _gameDataHelper.GetPlayers(), twitchToolTip);
        // Kept outside the outer loop, so each second from 10 down to 0 beeps at most once however
        // many frames show it.
        int lastCountdownBeep = -1;
        int timeRunningOutStart = 10;
        _noDubSubmissionsFirstLoop = false;
        // The outer loop restarts the whole window at the same length for as long as the helper
        // still reports waiting for all players.
        while (_gameDataHelper.IsWaitingForAllPlayers())
        {
            _waitingForPlayerCountdown = SaveDataManager.Instance.GetGameSettings().enterDubTime;
            _waitingForPlayerTimeAllotted = _waitingForPlayerCountdown;
            var playedTimeRunningOut = false;

            // The inner loop ends when the timer passes -1, which keeps 0 on screen for about a
            // second, or when no player is still awaited.
            while (_waitingForPlayerCountdown > -1f && _gameDataHelper.IsWaitingForAPlayer())
            {
                _waitingForPlayerCountdown -= Time.deltaTime;
                // CeilToInt shows a whole second until it has fully passed; for example, 9.3
                // seconds left displays and beeps as 10.
                var countdownSec = Mathf.CeilToInt(_waitingForPlayerCountdown);
                if (countdownSec < 0)
                {
                    countdownSec = 0;
                }

                if (countdownSec <= timeRunningOutStart && countdownSec >= 0 && lastCountdownBeep != countdownSec)
                {
                    lastCountdownBeep = countdownSec;
                    AudioManager.Instance.PlayCountdownSfx(lastCountdownBeep);
                }

                if (twitchChatVotingForClip)
                {
                    _twitchVoteUi.UpdateCountdown(Mathf.CeilToInt(countdownSec).ToString());
                }
                else
                {
                    _theaterTransitionAnimator.UpdateCountdown(Mathf.CeilToInt(countdownSec).ToString());
                }


                _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, true);

                // The warning plays once per window, on the first frame below 10 seconds.
                if (!playedTimeRunningOut && _waitingForPlayerCountdown < timeRunningOutStart)
                {
                    AudioManager.Instance.PlayVoiceOver(AudioManager.Instance.GetTimeRunningOutDubClip());
                    playedTimeRunningOut = true;
                }

                yield return null;
            }

            // Still waiting for all players after a full window: announce it, flag the restart for
            // the quick-response achievement, and loop again.
            if (_gameDataHelper.IsWaitingForAllPlayers())
            {
                StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(
                    AudioManager.Instance.GetNoDubEnteredClip()));
                _noDubSubmissionsFirstLoop = true;
            }
        }

        // Input has closed with dubs still awaiting approval, so the moderation event tells the
        // moderator that time is up.
        if (_gameDataHelper.WaitingForModeration())
        {
            _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, true);
            new ModerationEvent(ModerationEventType.InputTimeExpired).RaiseEvent();
        }

        // From here on, dubs are refused when a moderator is present, and the moderator has
        // SUBMISSION_MODERATION_COUNTDOWN seconds, running down to -0.5, to finish approvals.
        _canSubmitRiffForModeration = false;
        _waitingForPlayerCountdown = WtdConstants.SUBMISSION_MODERATION_COUNTDOWN;
        while (_gameDataHelper.WaitingForModeration() && _waitingForPlayerCountdown > -0.5f)
        {
            _waitingForPlayerCountdown -= Time.deltaTime;
            var countdownSec = Mathf.CeilToInt(_waitingForPlayerCountdown);
            if (countdownSec < 0)
            {
                countdownSec = 0;
            }

            _theaterTransitionAnimator.UpdateCountdown(Mathf.CeilToInt(countdownSec).ToString());
            _twitchVoteUi.UpdateCountdown(Mathf.CeilToInt(countdownSec).ToString());
            _theaterTransitionAnimator.ShowWaitingForModeratorText();

            yield return null;
        }

        // Chat voting for the next clip closes together with dub input, before the dubs play back.
        if (twitchChatVotingForClip)
        {
            TwitchManager.Instance.SendMessage("Voting for the next clip is now closed for this round.");
            _gameDataHelper.TwitchChatNextClipVotingComplete();
            _twitchVoteUi.FadeAway(ROUND_RESULTS_FADE_TIME);
        }
        
        _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, true);
        _theaterTransitionAnimator.FadeCountdown();

        // One-second pause after the countdown fades; the transition does not end while the game
        // is paused.
        yield return Yielders.Get(1f);
        LocalPlayWebPlayerList.Instance.Clear();

        while (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            yield return null;
        }

        _theaterTransitionAnimator.EndTransition();

        while (!_theaterTransitionAnimator.IsAnimationComplete())
        {
            yield return null;
        }

        WaitMusic.Instance.Stop();

        RaiseEvent(LocalPlayEventType.PlayingBackDubs);

        UpdateState(GameState.PlayingBackSubmittedDubs);

        // Only approved, de-duplicated dubs are played and voted on.
        var dubs = _gameDataHelper.GetApprovedDeduplicatedCurrentRoundDubs();

        // When scoring is skipped, ShowRoundScores, which otherwise preloads the next video, is
        // not reached, so the video is preloaded now; the same happens when there is nothing to
        // play.
        if (_gameDataHelper.SkipScoreAndVoting() || dubs.Count == 0)
        {
            PrepareNextRoundVideo();
        }

        // With no dubs the playback UI is not started, so its completion step is called directly.
        if (dubs.Count == 0)
        {
            DubPlaybackComplete();
        }
        else
        {
            _submittedDubPlaybackUi.PlayDubs(_currentClip, dubs);
            TwitchManager.Instance.CheckAndReconnect();
        }
    }

    public void DubPlaybackComplete()
    {
        // Sets up vote tracking and returns the VoteTime payload, or null, in which case voting is
        // skipped and results show at once.
        var eventContent = _gameDataHelper.InitWaitingForVotes();

        _submittedDubPlaybackUi.gameObject.SetActive(false);

        // Games without scoring never vote or show scores: the last round goes to the ending
        // video, and other rounds restart the results music that PlayVideoToDub later fades.
        if (_gameDataHelper.SkipScoreAndVoting())
        {
            if (_gameDataHelper.IsLastRound())
            {
                StartCoroutine(PlayTheEnd());
            }
            else
            {
                ResultsMusic.Instance.Play();
                StartNextRound();
            }

            return;
        }

        if (eventContent == null)
        {
            DisplayVotingResults();
        }
        else
        {
            RaiseEvent(LocalPlayEventType.VoteTime, eventContent);

            // Refreshes current_round_dubs with the list prepared for voting.
            StoreCurrentRoundDubs();

            TwitchManager.Instance.CheckAndReconnect();

            UpdateState(GameState.VotingOnDubs);
            StartCoroutine(ServerWaitForVotes());
        }
    }

    public void SetRoomProperty(string name, object value)
    {
        // Single-key shortcut for SetRoomProperties.
        var roomProp = new Dictionary<string, object> { { name, value } };
        SetRoomProperties(roomProp);
    }

    private void SetRoomProperties(Dictionary<string, object> properties)
    {
        // Photon takes its own Hashtable type, so the dictionary is copied into one; dictionary
        // keys are unique, so Add never meets a duplicate.
        var roomProp = new Hashtable();
        foreach (var key in properties.Keys)
        {
            roomProp.Add(key, properties[key]);
        }

        PhotonNetwork.CurrentRoom.SetCustomProperties(roomProp);
    }

    private void StoreCurrentRoundDubs()
    {
        SetRoomProperty("current_round_dubs", _gameDataHelper.GetVotingDubs());
    }

    private IEnumerator ServerWaitForVotes()
    {
        WaitMusic.Instance.Play();
        LocalPlayWebPlayerList.Instance.Clear();

        // Decides whether chat votes are counted and which UI shows the countdown.
        var twitchAudience = SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup();
        string twitchToolTip = null;
        if (twitchAudience)
        {
            var dubs = _gameDataHelper.GetApprovedDeduplicatedCurrentRoundDubs();
            _twitchVoteUi.Setup(dubs);
            _twitchVoteUi.Show(ROUND_RESULTS_FADE_TIME, 0.75f);
            var numbers = _gameDataHelper.GetTwitchSelectionNumberDisplay(dubs.Count);
            twitchToolTip = $"Vote by entering {numbers} in the chat.";
            TwitchManager.Instance.SendMessage($"It's voting time! Vote for your favorite dub by entering {numbers} in the chat.");

        }

        StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetVoteTimeClip()));

        _theaterTransitionAnimator.StartTransition("Vote", _gameDataHelper.GetPlayers(), twitchToolTip);
        _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), false,
            !twitchAudience);
        _theaterTransitionAnimator.UpdateCountdown("");
        _twitchVoteUi.UpdateCountdown("");
        
        _waitingForPlayerCountdown = SaveDataManager.Instance.GetGameSettings().voteTime;
        _waitingForPlayerTimeAllotted = _waitingForPlayerCountdown;
        var playedTimeRunningOut = false;
        int timeRunningOutStart = 5;
        int lastCountdownBeep = -1;
        List<string> audienceCheckKick = null;
        // The bitwise | lets twitchAudience keep the loop going, so a Twitch audience gets the
        // full vote time even after every player has voted; without it the loop stops once no
        // player is awaited.
        while (_waitingForPlayerCountdown > -1f && (_gameDataHelper.IsWaitingForAPlayer() | twitchAudience))
        {
            _waitingForPlayerCountdown -= Time.deltaTime;

            // Audience IDs are captured once, when the timer first drops to
            // MIN_VOTE_TIME_KICK_AUDIENCE; the list stays null if voting ends earlier, and after a
            // non-Twitch vote it goes to CheckWaitingAudienceToKick.
            if (audienceCheckKick == null && _waitingForPlayerCountdown <= WtdConstants.MIN_VOTE_TIME_KICK_AUDIENCE)
            {
                audienceCheckKick = _gameDataHelper.GetAudienceUserIds();
            }

            var countdownSec = Mathf.CeilToInt(_waitingForPlayerCountdown);
            if (countdownSec < 0)
            {
                countdownSec = 0;
            }

            // Beeps from 5 seconds down, once per displayed value.
            if (countdownSec <= timeRunningOutStart && countdownSec >= 0 && lastCountdownBeep != countdownSec)
            {
                lastCountdownBeep = countdownSec;
                AudioManager.Instance.PlayCountdownSfx(lastCountdownBeep);
            }
            
            if (twitchAudience)
            {
                _twitchVoteUi.UpdateCountdown(Mathf.CeilToInt(countdownSec).ToString());
            }
            else
            {
                _theaterTransitionAnimator.UpdateCountdown(Mathf.CeilToInt(countdownSec).ToString());

            }

            _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true,
                !twitchAudience);

            if (!playedTimeRunningOut && _waitingForPlayerCountdown < timeRunningOutStart)
            {
                AudioManager.Instance.PlayVoiceOver(AudioManager.Instance.GetTimeRunningOutVoteClip());
                playedTimeRunningOut = true;
            }

            yield return null;
        }

        _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true,
            true);
        _theaterTransitionAnimator.FadeCountdown();
        if (twitchAudience)
        {
            _twitchVoteUi.FadeAway(ROUND_RESULTS_FADE_TIME);
        }

        // The results video player is prepared now, ahead of the transition and DisplayResults.
        _roundResultsUi.PrepareVideoPlayer(_gameDataHelper.IsLastRound());

        yield return Yielders.Get(1f);

        LocalPlayWebPlayerList.Instance.Clear();

        while (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            yield return null;
        }

        _theaterTransitionAnimator.EndTransition();

        while (!_theaterTransitionAnimator.IsAnimationComplete())
        {
            yield return null;
        }

        // Twitch votes are not checked for audience kicks; otherwise the audience captured earlier
        // is checked.
        if (twitchAudience)
        {
            TwitchManager.Instance.SendMessage("Voting is now closed for this round.");
        }
        else
        {
            _gameDataHelper.CheckWaitingAudienceToKick(audienceCheckKick);
        }

        DisplayVotingResults();
    }

    private void DisplayVotingResults()
    {
        UpdateState(GameState.DisplayingVotingResults);

        StartCoroutine(ShowRoundScores());
    }

    private IEnumerator ShowRoundScores()
    {
        WaitMusic.Instance.Stop();
        var scores = _gameDataHelper.GetRoundScores();
        // The event carries no payload and only signals that scores are showing.
        PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.ShowingRoundScores, null, DEFAULT_EVENT_OPTIONS,
            SendOptions.SendReliable);
        // Preloads the next round card or the ending video while the results display.
        PrepareNextRoundVideo();

        yield return StartCoroutine(_roundResultsUi.DisplayResults(
            scores,
            _gameDataHelper.GetRoundCount(),
            _gameDataHelper.IsLastRound()));

        // The next round starts at once while the results fade over 0.3 seconds, which matches the
        // delay PlayVideoToDub gives later rounds.
        if (!_gameDataHelper.IsLastRound())
        {
            StartNextRound();
            StartCoroutine(_roundResultsUi.FadeEverything(ROUND_RESULTS_FADE_TIME));
        }
        else
        {
            // After the last round, clearing the results and the ending video start together and
            // are given the same 0.3-second time.
            float delayTime = ROUND_RESULTS_FADE_TIME;
            StartCoroutine(_roundResultsUi.ClearResultsEndOfGame(delayTime));
            StartCoroutine(PlayTheEnd(delayTime));
        }
    }

    private void PrepareNextRoundVideo()
    {
        // For example, after round 2 of a longer game this preloads round card 3; after the last
        // round it preloads the ending video.
        if (_gameDataHelper.IsLastRound())
        {
            _theEndVideo.PrepareVideo();
        }
        else
        {
            _roundCards.PrepareRoundVideo(_gameDataHelper.GetRoundCount() + 1);
        }
    }

    private IEnumerator PlayTheEnd(float transitionTime = 0.3f)
    {
        // Polls each frame until the ending video finishes, then frees its player before the
        // credits.
        _theEndVideo.PlayMovie(transitionTime);
        while (!_theEndVideo.IsVideoComplete())
        {
            yield return null;
        }

        _theEndVideo.Hide();
        _theEndVideo.DisposeVideoPlayer();
        yield return StartCoroutine(ShowCredits(transitionTime));
    }

    private IEnumerator ShowCredits(float fadeBgTime = 0.3f)
    {
        // The third argument is false for games that skip scoring and voting.
        _creditsUi.DisplayCredits(_gameDataHelper.GetEndOfGameScores(), fadeBgTime,
            !_gameDataHelper.SkipScoreAndVoting());
        while (!_creditsUi.IsVoiceOverComplete())
        {
            yield return null;
        }

        // The published state also blocks pausing through CanPause, and round card 1 is preloaded
        // for another game.
        UpdateState(GameState.WaitingForNextGame);
        PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.ReadyForNextGameEvent, null, DEFAULT_EVENT_OPTIONS,
            SendOptions.SendReliable);
        _roundCards.PrepareRoundVideo(1);
        _nextGameUi.Raise(_creditsUi);
    }

    public void PlayerNameChanged(Player player)
    {
        var eventContent = new Dictionary<string, string>()
        {
            {"playerID", player.GetInternalPlayerID()},
            {"name", player.NickName}
        };
        // Broadcasts the player's internal ID and new nickname to all other clients.
        PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.PlayerNameChange, eventContent, DEFAULT_EVENT_OPTIONS,
            SendOptions.SendReliable);
    }

    public void ReturnToMenu()
    {
        // The flag makes OnDisconnected load the menu; when already disconnected there will be no
        // such callback, so the menu loads now.
        _intentionalDisconnect = true;
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            LoadMenu();
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        ScreenDimmingManager.Instance.ReportUserActivity();

        // Every real join first passes the Twitch login check when that setting is on.
        OnPlayerEnteredRoom(newPlayer, true);
    }

    /// <summary>
    /// Order matters: moderators are handled before the Twitch login and ban checks, and
    /// checkTwitchLogin is false only on the re-entry from CheckTwitchLogin.
    /// </summary>
    private void OnPlayerEnteredRoom(Player newPlayer, bool checkTwitchLogin)
    {
        if (newPlayer.IsModerator())
        {
            // Moderators are never added as players; if moderation is off, the NotEnabled event is
            // raised and nothing else happens.
            if (!SaveDataManager.Instance.GetGameSettings().AllowModerator())
            {
                new ModerationEvent(ModerationEventType.NotEnabled).RaiseEvent();
                return;
            }

            // The moderator has 5 seconds to verify a password before being kicked.
            StartCoroutine(AutoModeratorLoginKick(newPlayer));
            return;
        }

        if (checkTwitchLogin && SaveDataManager.Instance.GetGameSettings().requireTwitchLogin)
        {
            StartCoroutine(CheckTwitchLogin(newPlayer, newPlayer.GetTwitchAccessToken()));
            return;
        }

        // give a second chance for connect
        newPlayer.ClearTwitchAccessToken();

        // Bans are keyed by internal player ID, so a kicked player who joins again on another
        // connection is kicked again.
        var playerID = newPlayer.GetInternalPlayerID();
        if (_gameDataHelper.CheckNewPlayerWasPreviouslyKicked(playerID))
        {
            RaiseKickPlayerEvent(playerID);
            return;
        }

        // only add when not playing, otherwise catch new player on next game creation
        if (_state == GameState.WaitingForPlayersToJoin)
        {
            // A second connection with the same internal ID is refused: the event goes to all
            // clients with the new actor number as content, and the first connection stays.
            foreach (var playerEntry in PhotonNetwork.CurrentRoom.Players)
            {
                var roomPlayer = PhotonNetwork.CurrentRoom.Players[playerEntry.Key];
                if (roomPlayer.ActorNumber != newPlayer.ActorNumber && roomPlayer.GetInternalPlayerID() == playerID)
                {
                    PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.AlreadyJoinedFromBrowserKickPlayer,
                        newPlayer.ActorNumber,
                        DEFAULT_EVENT_OPTIONS, SendOptions.SendReliable);
                    return;
                }
            }

            _waitingToJoinUi.PlayerEnteredRoom(newPlayer);
        }
        else
        {
            _gameDataHelper.CheckAddAudienceMember(newPlayer);
        }
    }

    private IEnumerator AutoModeratorLoginKick(Player player)
    {
        // A valid VerifyPassword event in HandleModerationEvent removes this entry; if it is still
        // here after 5 seconds, the moderator is kicked.
        _waitingModerationLogin.Add(player);
        yield return Yielders.Get(5f);

        if (_waitingModerationLogin.Contains(player))
        {
            _waitingModerationLogin.Remove(player);

            var kicked = new ModerationPlayerEvent
            {
                playerId = player.GetInternalPlayerID()
            };
            new ModerationEvent(ModerationEventType.ModeratorKicked, kicked).RaiseEvent();
        }
    }

    private IEnumerator CheckTwitchLogin(Player player, string accessToken)
    {
        player.ClearTwitchAccessToken(); // make sure cleared for initial set
        // A missing or blank token fails at once.
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            RaiseRequireTwitchLoginEvent(player);
            yield break;
        }

        // validate login - request current user
        var header = new System.Collections.Hashtable();
        // The Twitch users request needs both the bearer token and the client ID; with null post
        // data, WWW sends a GET.
        header.Add("Authorization", $"Bearer {accessToken}");
        header.Add("Client-Id", WtdConstants.TWITCH_CLIENT_ID);
        var www = new WWW("https://api.twitch.tv/helix/users/", null, header);

        yield return www;
        // Any request error, such as a rejected token, fails the login.
        if (www.error != null)
        {
            RaiseRequireTwitchLoginEvent(player);
            yield break;
        }

        try
        {
            var result = JsonUtility.FromJson<TwitchUserDetailList>(www.text);
            // The Twitch display name replaces the player's nickname, cut to its first
            // MAX_PLAYER_NAME_LENGTH characters when longer.
            var displayName = result.data[0].display_name;
            if (displayName.Length > WtdConstants.MAX_PLAYER_NAME_LENGTH)
            {
                displayName = displayName.Substring(0, WtdConstants.MAX_PLAYER_NAME_LENGTH);
            }

            player.NickName = displayName;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            RaiseRequireTwitchLoginEvent(player);
        }

        OnPlayerEnteredRoom(player, false);
    }

    private void RaiseRequireTwitchLoginEvent(Player player)
    {
        // Sent only to that player, through its targeted options.
        RaiseEvent(LocalPlayEventType.KickPlayerInvalidTwitchLogin,
            new Dictionary<string, object> {{"id", player.GetInternalPlayerID()}}, player.GetTargetedEventOptions());
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        ScreenDimmingManager.Instance.ReportUserActivity();

        // A moderator who leaves is only taken off the helper's moderator list, not the lobby or
        // the audience.
        if (otherPlayer.IsModerator())
        {
            _gameDataHelper.CheckRemoveModerator(otherPlayer);
            return;
        }

        if (_state == GameState.WaitingForPlayersToJoin)
        {
            _waitingToJoinUi.PlayerLeftRoom(otherPlayer);
        }
        else
        {
            _gameDataHelper.CheckRemoveAudienceMember(otherPlayer);
        }
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // Only unexpected drops are logged as errors.
        if (!_intentionalDisconnect)
        {
            Debug.LogError("Disconnected from Photon - cause: " + cause);
        }

        WtdTtsManager.Instance.SilenceAll();

        // Quit(true) sets this: reconnect to a fresh room without the title step, or load the menu
        // scene when the game scene runs on its own.
        if (_createNewRoomOnDisconnect)
        {
            if (LocalPlayWebMenu.Instance == null)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("LocalPlayWebMenu");
            }
            else
            {
                ConnectToServerAndPlayGame(false);
            }
        }
        else if (_intentionalDisconnect)
        {
            LoadMenu();
        }
        else
        {
            // Tells a drop after connecting apart from a failure to connect at all; both alerts
            // lead back to LoadMenu when closed.
            if (_waitingToJoinUi.HasConnected())
            {
                DisplayAlertMessage(AlertUi.AlertType.Disconnected);
            }
            else
            {
                DisplayCouldNotConnectMessage();
            }
        }
    }

    public void DisplayCouldNotConnectMessage()
    {
        DisplayAlertMessage(AlertUi.AlertType.CouldNotConnect);
    }

    public void DisplayAlertMessage(AlertUi.AlertType alertType)
    {
        AlertUi.Instance.Open(alertType, LoadMenu);
    }

    private void LoadMenu()
    {
        // When the game scene runs on its own, the menu scene is loaded; otherwise the game is
        // torn down in place and control passes back to the loaded menu.
        if (LocalPlayWebMenu.Instance == null)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("LocalPlayWebMenu");
        }
        else
        {
            _gameIntro.DisposeVideoPlayer();
            _roundCards.DisposeVideoPlayer();
            _roundResultsUi.DisposeVideoPlayer();
            _theEndVideo.DisposeVideoPlayer();
            // Stops every round coroutine so that none keeps driving the game after the return to
            // the menu.
            StopAllCoroutines();

            LocalPlayWebMenu.Instance.ReturnedToMenuFromGame();
            // Inactive also makes the next Update disable this component.
            _state = GameState.Inactive;
            _mainUi.SetActive(false);
            AudioManager.Instance.CleanupAudioSources();
            LocalPlayWebPauseGame.Instance.Reset();
        }
    }

    public void OnTwitchChatVote(TwitchChatConnect.Data.TwitchUser user, string votedFor)
    {
        if (!gameObject.activeSelf) // not set up
        {
            return;
        }

        // Chat messages count as next-clip picks while dubs are entered and as dub votes while
        // voting; in any other state they are dropped.
        switch (_state)
        {
            case GameState.UserSubmittingDubs:
                _gameDataHelper.TwitchChatNextClipVoteSubmitted(user, votedFor);
                break;
            case GameState.VotingOnDubs:
                _gameDataHelper.TwitchChatVoteSubmitted(user, votedFor);
                break;
        }
    }
}
