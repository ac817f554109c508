/*
 * Hosts a local-play lobby on Photon as the projector: it connects, creates a hidden room with a
 * random name, publishes game settings as room properties, then tracks who joins until a start
 * countdown runs out. CreateGame starts the flow, and Photon callbacks (OnConnectedToMaster or
 * OnJoinedLobby, OnCreateRoomFailed, OnJoinedRoom) carry it on, with _isConnecting letting only
 * the first connect callback create the room. Joiners fill the seats up to MAX_LOCAL_PLAYERS;
 * later ones become audience or are kicked, and audience members are promoted in join order when a
 * seat frees. UpdateUi is the shared refresh path, reading the _creatingRoom and
 * _countingDownToPlay flags that also gate input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.BWF;
using Crosstales.Common.Util;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Player = Photon.Realtime.Player;
using Random = UnityEngine.Random;

public class LocalPlayWebWaitForPlayersToJoinProjectorUi : ILocalPlayWebWaitForPlayersToJoinUi {
    /// <summary>
    /// Pool of replacement nicknames for names the word filter flags; a random index is drawn, so
    /// with one entry every censored name gets that entry.
    /// </summary>
    private readonly string[] CENSORED_NAME_REPLACEMENTS = {
        "POTTY MOUTH"
    };

    [SerializeField] private GameObject _uiHolder;
    [SerializeField] private GameObject _projectorRoomCodeInfo;
    [SerializeField] private GameObject _gameButtonHolder;
    [SerializeField] private Button _startGameButton;
    [SerializeField] private Button _cancelStartGameButton;
    [SerializeField] private TMP_Text _playerList;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private TMP_Text _countdown;
    /// <summary>
    /// Created in SetupTwitchLogin under the room code info; CreateGame shows it only when
    /// requireTwitchLogin is set.
    /// </summary>
    private GameObject _twitchRequiredImage;

    /// <summary>
    /// All maps and lists are keyed by GetInternalPlayerID. Each dictionary is paired with a
    /// join-order list holding the same IDs, since the lists give the display and promotion order;
    /// an ID sits in the player pair or the audience pair, not both.
    /// </summary>
    private readonly Dictionary<string, AudioClip> _playerAudioMap = new Dictionary<string, AudioClip>();
    private readonly Dictionary<string, Player> _playersMap = new Dictionary<string, Player>();
    private readonly List<string> _playerJoinOrder = new List<string>();
    private readonly Dictionary<string, Player> _audienceMap = new Dictionary<string, Player>();
    private readonly List<string> _audienceJoinOrder = new List<string>();
    
    /// <summary>
    /// Recomputed in UpdateDisplay; gates keyboard confirm and BeginStartGameCountdown.
    /// </summary>
    private bool _haveEnoughPlayers;
    private string _roomName;
    private bool _countingDownToPlay;
    private bool _hasConnected;
    /// <summary>
    /// True from CreateGame until OnJoinedRoom; blocks a second CreateGame and puts the UI in its
    /// connecting state.
    /// </summary>
    private bool _creatingRoom;
    /// <summary>
    /// Set from ConnectUsingSettings and cleared by CreateRoomInternal.
    /// </summary>
    private bool _isConnecting;
    /// <summary>
    /// Counts failed room creations; reset by each CreateGame.
    /// </summary>
    private int _createGameAttemptCount;
    private bool _startedGameFromTitle;
    /// <summary>
    /// Shuffled pool of join sounds: a clip leaves the pool when assigned and returns when its
    /// player leaves, so seated players do not share a clip.
    /// </summary>
    private List<AudioClip> _availablePlayerSfx;
    /// <summary>
    /// Set by HandleCheckedNetworkStateResult and consumed by Update on a later frame.
    /// </summary>
    private bool _forceReturnToMenu;

    private void Awake() {
        _uiHolder.SetActive(false);
        _projectorRoomCodeInfo.SetActive(false);
        _startGameButton.onClick.AddListener(StartGameButtonSelected);
        _cancelStartGameButton.onClick.AddListener(CancelStartGameButtonSelected);
        
        SetupTwitchLogin();
    }

    private void SetupTwitchLogin() {
        _twitchRequiredImage = Instantiate(Resources.Load<GameObject>("Prefabs/TwitchLoginImage"), _projectorRoomCodeInfo.transform);
    }

    /// <summary>
    /// Starts the delayed return once and clears the flag; input is skipped on that frame.
    /// </summary>
    private void Update() {
        if (_forceReturnToMenu) {
            StartCoroutine(DelayedReturnToMenu());
            _forceReturnToMenu = false;
        } else {
            CheckInput();
        }
    }

    private IEnumerator DelayedReturnToMenu() {
        yield return Yielders.Get(0.1f); //More reliable return to menu.
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.ReturnToMenu();
    }

    /// <summary>
    /// The label reset and server marking run on every call; the _creatingRoom check only prevents
    /// a second connection or room attempt.
    /// </summary>
    public void CreateGame() {
        RoomCodeLabel.Reset();
        PhotonNetwork.LocalPlayer.SetIsLocalPlayServer();

        _twitchRequiredImage.SetActive(SaveDataManager.Instance.GetGameSettings().requireTwitchLogin);
        
        if (_creatingRoom) {
            return;
        }
        _createGameAttemptCount = 0;
        _creatingRoom = true;
        _forceReturnToMenu = false;
        CreateGameInternal();
        UpdateUi();
    }

    /// <summary>
    /// A new 4-character name is drawn on each attempt, including each retry from
    /// OnCreateRoomFailed.
    /// </summary>
    private void CreateGameInternal() {
        _roomName = Utils.GetRandomRoomName(4);
        if (PhotonNetwork.IsConnected) {
            CreateRoom(); 
        }
        else {
            ConnectToPhoton();
        }
    }

    /// <summary>
    /// When ConnectUsingSettings returns false, _isConnecting stays false and the connect callbacks
    /// will not create a room; a thrown exception is reported as a CouldNotConnect alert.
    /// </summary>
    private void ConnectToPhoton() {
        AppSettings serverSettings = new AppSettings {
            AppIdRealtime = "YOUR_PHOTON_APP_ID",
            AppVersion = WtdConstants.GAME_VERSION,
            FixedRegion = "us",
            Protocol = ConnectionProtocol.Udp,
        };

        try {
            _isConnecting = PhotonNetwork.ConnectUsingSettings(serverSettings);
        } catch (Exception ex) {
            Debug.LogException(ex);
            OnCheckedNetworkState(AlertUi.AlertType.CouldNotConnect);
        }
        
        DebugConsole.Log($"Connecting to Photon");
    }

    private void OnCheckedNetworkState(AlertUi.AlertType? alertType) {
        // The result is handled as a coroutine queued on UnityMainThreadDispatcher, not in the
        // caller's context.
        UnityMainThreadDispatcher.Instance().Enqueue(HandleCheckedNetworkStateResult(alertType));
    }

    private IEnumerator HandleCheckedNetworkStateResult(AlertUi.AlertType? alertType) {
        DebugConsole.Log($"HandleCheckedNetworkStateResult - alertType? {alertType}");
        // A null alert means retry the connection; SwitchTokenError returns to the menu through
        // the Update flag; any other type is shown as an alert.
        if (alertType == null) {
            ConnectToPhoton();
        }
        else if (alertType == AlertUi.AlertType.SwitchTokenError) {
            //Setting this locally so that it can be used in Update to delay a frame before going to menu.
            _forceReturnToMenu = true;
        }
        else {
            PunCallbackSingleton<LocalPlayWebGameManager>.Instance.DisplayAlertMessage(alertType.Value);
        }

        yield break;
    }

    private void CreateRoom() {
        // When already in a room this call only leaves it; nothing on this path creates the new
        // room.
        if (PhotonNetwork.InRoom) {
            PhotonNetwork.LeaveRoom();
        }
        else {
            byte maxPlayers = 7;
            // Capacity example: 7 seats plus 2 gives 9; with a moderator and no audience it is 10,
            // and allowing audience adds MAX_AUDIENCE on top.
            maxPlayers += 2; //add projector and watcher
            bool allowAudience = SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers();
            if (allowAudience) {
                maxPlayers += WtdConstants.MAX_AUDIENCE;
            }

            if (SaveDataManager.Instance.GetGameSettings().AllowModerator()) {
                maxPlayers += 1;
            }

            // IsVisible false keeps the room out of lobby listings, so clients join by name;
            // PublishUserId exposes the UserId values that UpdatePlayers compares.
            RoomOptions roomOptions = new RoomOptions() {
                PublishUserId = true,
                MaxPlayers = maxPlayers,
                IsVisible = false
            };

            PhotonNetwork.CreateRoom(_roomName, roomOptions);    
        }
    }

    public override void OnCustomAuthenticationFailed(string debugMessage) {
        DebugConsole.Log("OnCustomAuthenticationFailed " + debugMessage);
        OnCheckedNetworkState(AlertUi.AlertType.CouldNotConnect);
    }

    public override void OnCreateRoomFailed(short returnCode, string message) {
        DebugConsole.Log("OnCreateRoomFailed " + message);
        Debug.LogError("OnCreateRoomFailed " + message);
        _createGameAttemptCount++;
        // With MAX_CREATE_ROOM_ATTEMPTS of 3, failures one to three retry and the fourth raises
        // the alert, giving four creation attempts in all.
        if (_createGameAttemptCount > WtdConstants.MAX_CREATE_ROOM_ATTEMPTS) {
            OnCheckedNetworkState(AlertUi.AlertType.CouldNotConnect);
        }
        else {
            CreateGameInternal();   
        }
    }

    public override void OnJoinedLobby() {
        // Both this and OnConnectedToMaster go through CreateRoomInternal, whose flag makes only
        // the first one create the room.
        _hasConnected = true;
        CreateRoomInternal();
    }

    public override void OnConnectedToMaster() {
        DebugConsole.Log("Connected to Photon Server");
        _hasConnected = true;
        CreateRoomInternal();
    }

    private void CreateRoomInternal() {
        if (_isConnecting) {
            _isConnecting = false;
            CreateRoom();   
        }
    }

    public override void OnJoinedRoom() {
        // The sound pool is rebuilt and reshuffled for every room joined.
        _availablePlayerSfx = new List<AudioClip>();
        _availablePlayerSfx.AddRange(AudioManager.Instance.GetPlayerActivityClips());
        _availablePlayerSfx.Shuffle();
        
        // Settings for the front end are published as room custom properties; max_inline_sfx is
        // present only when its constant has a value.
        ExitGames.Client.Photon.Hashtable options = new ExitGames.Client.Photon.Hashtable();
        options.Add("min_players", WtdConstants.MIN_PLAYERS);
        options.Add("client_can_manage", SaveDataManager.Instance.GetGameSettings().allowClientManagement);
        options.Add("js_version", WtdConstants.JAVASCRIPT_VERSION);
        options.Add("inline_sfx", AudioManager.Instance.GetInlineSfxForFrontEnd());
        options.Add("requires_twitch", SaveDataManager.Instance.GetGameSettings().requireTwitchLogin);
        options.Add("unity_version", Application.version);
        if (WtdConstants.MAX_INLINE_SFX.HasValue) {
            options.Add("max_inline_sfx", WtdConstants.MAX_INLINE_SFX.Value);
        }
        options.Add("max_dub_length", WtdConstants.MAX_DUB_LENGTH_CHARACTERS);
        options.Add("languages", WtdTtsManager.Instance.GetLanguageOptionsForFrontEnd());
        options.Add("allow_no_score_mode", WtdConstants.ALLOW_NO_SCORE_MODE);
        PhotonNetwork.CurrentRoom.SetCustomProperties(options);
        
        Singleton<ProfanityFilterManager>.Instance.ResetFilterType(SaveDataManager.Instance.GetGameSettings().profanityFilterType);
        // Cleared before ConnectedToRoom and UpdateUi so the UI leaves its connecting state.
        _creatingRoom = false;
        
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.ConnectedToRoom();
        UpdateUi();
        
        // A lobby opened from the title plays the new-game clip; otherwise the clip for a new game
        // with new players plays.
        if (_startedGameFromTitle) {
            AudioManager.Instance.PlayAudioClip(AudioManager.Instance.GetNewGameClip());
        }
        else {
            AudioManager.Instance.PlayAudioClip(AudioManager.Instance.GetNewGameNewPlayersClip());   
        }
    }
    
    public override void SetStartGameCallback(StartGameCallback callback) {
        _startGameCallback = callback;
    }

    public void ConnectToServerAndWaitForPlayers(bool cameFromTitleScreen) {
        RichPresenceHelper.UpdatePresence();
        // All lobby state is reset before CreateGame; _creatingRoom must be false here or
        // CreateGame would return early.
        _startedGameFromTitle = cameFromTitleScreen;
        _roomName = null;
        _haveEnoughPlayers = false;
        _creatingRoom = false;
        _hasConnected = false;
        _countingDownToPlay = false;

        _playersMap.Clear();
        _playerAudioMap.Clear();
        _playerJoinOrder.Clear();
        _audienceMap.Clear();
        _audienceJoinOrder.Clear();

        CreateGame();
        TheaterVideoOverlay.Instance.Hide();
        _uiHolder.SetActive(true);
        Singleton<HeaderRoomInfo>.Instance.Hide();
        _playersMap.Clear();
        _audienceMap.Clear();
        _audienceJoinOrder.Clear();
        Singleton<LocalPlayWebPlayerList>.Instance.Clear();
        Singleton<JoinGameMusic>.Instance.Play();
        UpdateUi();
    }

    public override void OnDisable() {
        base.OnDisable();
        // The header was hidden while the lobby showed; Unity's null test skips it if the
        // singleton is destroyed.
        if (Singleton<HeaderRoomInfo>.Instance) {
            Singleton<HeaderRoomInfo>.Instance.Show();
        }
        _projectorRoomCodeInfo.SetActive(false);
    }

    private void UpdateTitle(string text) {
        _title.text = text;
    }

    private void UpdateCountdown(string text) {
        _countdown.text = text;
    }

    /// <summary>
    /// Emits one name per line followed by an audience count, e.g. 1 gives "1 Audience Member" and
    /// 2 gives "2 Audience Members"; with no names and no audience the text is empty.
    /// </summary>
    private void UpdatePlayerList(List<string> players = null) {
        string value = "";

        if (players != null) {
            foreach (string player in players) {
                value += player + "\n";
            }   
        }

        if (_audienceJoinOrder.Count > 0) {
            string audienceText = _audienceJoinOrder.Count + " Audience Member";
            if (_audienceJoinOrder.Count > 1) {
                audienceText += "s";
            }
            value += audienceText;
        }

        _playerList.text = value;
    }

    /// <summary>
    /// Title priority: connecting, then countdown, then seats not full, then open audience slots,
    /// then ready.
    /// </summary>
    private void UpdateTitle() {
        if (_creatingRoom) {
            UpdateTitle("Conectando...");
        }
        else if (_countingDownToPlay) {
            UpdateTitle("Iniciando el juego");
        }
        else if (_playerJoinOrder.Count < WtdConstants.MAX_LOCAL_PLAYERS) {
            UpdateTitle("Esperando que se unan jugadores...");
        }
        else {
            bool allowAudience = SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers();
            if (allowAudience && _audienceJoinOrder.Count < WtdConstants.MAX_AUDIENCE) {
                UpdateTitle("Unirse al publico");
            }
            else {
                UpdateTitle("¡¿Estan listos?!");   
            }
        }
    }

    public override void PlayerEnteredRoom(Player newPlayer) {
        string internalID = newPlayer.GetInternalPlayerID();
        // Seating counts _playersMap. With seats full, Twitch integration wins over the audience
        // setting, and kicked joiners return before UpdateUi.
        if (_playersMap.Count < WtdConstants.MAX_LOCAL_PLAYERS) {
            _playersMap[internalID] = newPlayer;
            _playerJoinOrder.Add(internalID);
            AssignPlayerAudioClip(internalID);
        } else {
            SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
            if (settings.TwitchIntegrationSetup()) {
                PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseKickAudienceTwitchIntegrationEnabled(newPlayer);
                return;
            } else if (!settings.allowAudience) {
                PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseAudienceNotEnabledKickUser(newPlayer);
                return;
            } else {
                _audienceJoinOrder.Add(internalID);
                _audienceMap[internalID] = newPlayer;   
                AudioManager.Instance.PlayAudienceActivitySfx();
            }
        }
        
        UpdateUi();
    }

    /// <summary>
    /// Takes the head of the shuffled pool; when it is empty the ID gets no clip and no sound
    /// plays.
    /// </summary>
    private void AssignPlayerAudioClip(string internalId, bool playSfx = true) {
        if (_availablePlayerSfx.Count > 0) {
            AudioClip clip = _availablePlayerSfx[0];
            if (playSfx) {
                AudioManager.Instance.PlaySfx(clip);   
            }
            _playerAudioMap[internalId] = clip;
            _availablePlayerSfx.RemoveAt(0);
        }
    }

    public override void PlayerLeftRoom(Player player) {
        string internalId = player.GetInternalPlayerID();
        // A seated player's clip returns to the pool's end, and the earliest audience member is
        // promoted and takes the pool's head, which is the freed clip only if the pool was
        // otherwise empty.
        if (_playersMap.ContainsKey(internalId)) {
            if (_playerAudioMap.ContainsKey(internalId)) {
                _availablePlayerSfx.Add(_playerAudioMap[internalId]);
                _playerAudioMap.Remove(internalId);
            }
            _playersMap.Remove(internalId);
            _playerJoinOrder.Remove(internalId);

            if (_audienceJoinOrder.Count > 0) {
                //Swap an audience member into the player list
                string audienceId = _audienceJoinOrder[0];
                _playersMap[audienceId] = _audienceMap[audienceId];
                _playerJoinOrder.Add(audienceId);
                _audienceJoinOrder.RemoveAt(0);
                _audienceMap.Remove(audienceId);
                AssignPlayerAudioClip(audienceId);
            }
        } else if (_audienceMap.ContainsKey(internalId)) {
            _audienceMap.Remove(internalId);
            _audienceJoinOrder.Remove(internalId);
        }

        // Leaving during a countdown cancels it once seats drop below MIN_PLAYERS.
        if (_countingDownToPlay && _playerJoinOrder.Count < WtdConstants.MIN_PLAYERS) {
            CancelStartGameCountdown();
        }

        UpdateUi();
    }

    /// <summary>
    /// Display runs before title and players; the countdown text is cleared only when no countdown
    /// runs.
    /// </summary>
    public void UpdateUi() {
        UpdateDisplay();
        UpdateTitle();
        UpdatePlayers();
        if (!_countingDownToPlay) {
            UpdateCountdown("");
        }
    }

    /// <summary>
    /// Confirm cancels a running countdown, or starts one when enough players are seated; it does
    /// nothing while paused.
    /// </summary>
    private void CheckInput() {
        if (LocalPlayWebPauseGame.Instance.IsPaused()) {
            return;
        }
        
        if (_countingDownToPlay) {
            if (InputDeviceManager.MenuConfirmDown()) {
                CancelStartGameCountdown();
            }
        }
        else if (_haveEnoughPlayers) {
            if (InputDeviceManager.MenuConfirmDown()) {
                BeginStartGameCountdown();
            }
        }
    }

    private void UpdatePlayers() {
        // While connecting, the list shows only the audience count.
        if (_creatingRoom) {
            UpdatePlayerList();
            return;
        }
        
        if (_countingDownToPlay) {
            _playerList.gameObject.SetActive(false);
        } else {
            _playerList.gameObject.SetActive(true);

            // With only the projector in the room the list shows no names.
            if (PhotonNetwork.CurrentRoom.Players.Count == 1) {
                UpdatePlayerList();
            } else {
                List<string> cleanUpList = new List<string>();
                foreach (string key in _playerJoinOrder) {
                    Player player = _playersMap[key];
                    // The projector's own entry is skipped by comparing UserId.
                    if (PhotonNetwork.LocalPlayer.UserId != player.UserId) {
                        string cleanUpName = player.NickName;

                        SaveDataGameSettings saveDataGameSettings = SaveDataManager.Instance.GetGameSettings();
                        // The word filter applies only when the profanity setting uses it and
                        // Twitch login is not required.
                        bool badNameFound = (saveDataGameSettings.profanityFilterType.UseBadWordFilter() && !saveDataGameSettings.requireTwitchLogin) && BWFManager.Instance.GetAll(cleanUpName).Count > 0;
                        if (badNameFound) {
                            cleanUpName = CENSORED_NAME_REPLACEMENTS[Random.Range(0, CENSORED_NAME_REPLACEMENTS.Length)];
                        } else {
                            //Let's make sure we are under 10 characters
                            if (cleanUpName.Length > WtdConstants.MAX_PLAYER_NAME_LENGTH) {
                                // Trim runs after the cut, so the result may be shorter than
                                // MAX_PLAYER_NAME_LENGTH.
                                cleanUpName = cleanUpName.Substring(0, WtdConstants.MAX_PLAYER_NAME_LENGTH).Trim();
                            }   
                        }
                            
                        // Duplicates get numbered suffixes: three players named Sam become "Sam",
                        // "Sam 1" and "Sam 2", as each loop skips names already in cleanUpList.
                        string cleanupNameCopy = cleanUpName;
                        int suffix = 1;
                        while (cleanUpList.Contains(cleanupNameCopy)) {
                            cleanupNameCopy = cleanUpName + " " + suffix;
                            suffix++;
                        }

                        // The nickname is written and broadcast only when censored or suffixed;
                        // truncation alone changes just the displayed text.
                        if (cleanUpName != cleanupNameCopy || badNameFound) {
                            player.NickName = cleanupNameCopy;
                            PunCallbackSingleton<LocalPlayWebGameManager>.Instance.PlayerNameChanged(player);
                        }

                        cleanUpList.Add(cleanupNameCopy);
                    }
                }

                UpdatePlayerList(cleanUpList);
                UpdateTitle();
                UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// Returns new lists in dictionary order, not join order; GetPlayerIds gives join order.
    /// </summary>
    public override List<Player> GetPlayers() {
        return new List<Player>(_playersMap.Values);
    }
    
    public override List<Player> GetAudience() {
        return new List<Player>(_audienceMap.Values);
    }

    /// <summary>
    /// Returns the live map, so callers see later changes.
    /// </summary>
    public Dictionary<string, AudioClip> GetPlayerAudioClipMap() {
        return _playerAudioMap;
    }

    private void UpdateDisplay() {
        if (_creatingRoom) {
            //hide room code while we are connecting so that we don't flicker on the title screen
            Singleton<HeaderRoomInfo>.Instance.Hide();
            _gameButtonHolder.SetActive(false);
        } 
        else if (_countingDownToPlay) {
            _startGameButton.gameObject.SetActive(false);
            _cancelStartGameButton.gameObject.SetActive(true);
        } 
        else {
            _projectorRoomCodeInfo.SetActive(true);
            // Enough players means MIN_PLAYERS seated, or any one seated when ALLOW_NO_SCORE_MODE
            // is on; e.g. with a minimum of 3, two players qualify only in that mode.
            _haveEnoughPlayers = _playerJoinOrder.Count >= WtdConstants.MIN_PLAYERS || (WtdConstants.ALLOW_NO_SCORE_MODE && _playerJoinOrder.Count > 0);
            _gameButtonHolder.gameObject.SetActive(_haveEnoughPlayers);
            _startGameButton.gameObject.SetActive(_haveEnoughPlayers);
            _cancelStartGameButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// StopAllCoroutines ends the countdown and any pending return-to-menu coroutine; a set
    /// callback takes precedence over the game manager.
    /// </summary>
    private void StartGame() {
        WtdTtsManager.Instance.SilenceAll();
        StopAllCoroutines();
        if (_startGameCallback != null) {
            _startGameCallback();
        } else {
            PunCallbackSingleton<LocalPlayWebGameManager>.Instance.StartGame();   
        }
    }

    private void StartGameButtonSelected() {
        if (LocalPlayWebPauseGame.Instance.IsPaused()) {
            return;
        }
        
        BeginStartGameCountdown();
    }

    public override void BeginStartGameCountdown() {
        // The event is raised before the coroutine starts; StopAllCoroutines also ends a pending
        // StopCountdown.
        if (_countingDownToPlay || !_haveEnoughPlayers) {
            return;
        }

        LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.ServerTriggeredStartGame);
        StopAllCoroutines();
        StartCoroutine(StartGameCountdown());
    }

    /// <summary>
    /// The countdown flag is set only once any pause ends. The loop runs until time passes -1, and
    /// ceil is clamped at 0, so with a time of 5 it shows 5 to 1, then 0 for about a second, then
    /// starts.
    /// </summary>
    private IEnumerator StartGameCountdown() {
        WtdTtsManager.Instance.SilenceAll();
        while (LocalPlayWebPauseGame.Instance.IsPaused()) {
            yield return null;
        }

        _countingDownToPlay = true;
        UpdateUi();
        float countdownTime = WtdConstants.START_GAME_COUNTDOWN_TIME;
        UpdateCountdown(Mathf.CeilToInt(countdownTime).ToString());
        // Starts at a value the ceiling never takes, so the first tick plays its sound.
        int lastSpoke = 10000;
        while (countdownTime > -1) {
            while (LocalPlayWebPauseGame.Instance.IsPaused()) {
                yield return null;
            }
            
            countdownTime -= Time.deltaTime;
            int ceilTime = Mathf.CeilToInt(countdownTime);
            if (ceilTime < 0) {
                ceilTime = 0;
            }
            if (lastSpoke != ceilTime) { 
                AudioManager.Instance.PlayCountdownSfx(ceilTime);
                lastSpoke = ceilTime;
            }
            UpdateCountdown($"{ceilTime}");
            yield return null;
        }
        
        StartGame();
    }

    private void CancelStartGameButtonSelected() {
        if (LocalPlayWebPauseGame.Instance.IsPaused()) {
            return;
        }

        CancelStartGameCountdown();
    }

    /// <summary>
    /// Cancels whether or not a countdown runs; StopCountdown clears the flag only once any pause
    /// ends.
    /// </summary>
    public override void CancelStartGameCountdown() {
        LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.ServerCancelledStartGame);
        StopAllCoroutines();
        StartCoroutine(StopCountdown());
    }

    private IEnumerator StopCountdown() {
        while (LocalPlayWebPauseGame.Instance.IsPaused()) {
            yield return null;
        }

        _countingDownToPlay = false;
        UpdateUi();
    }

    public override void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    public bool HasConnected() {
        return _hasConnected;
    }

    /// <summary>
    /// Returns the live join-order list, not a copy.
    /// </summary>
    public List<string> GetPlayerIds() {
        return _playerJoinOrder;
    }

    /// <summary>
    /// Only seated IDs are handled: the Photon player is found by internal ID and passed to
    /// PlayerLeftRoom, which also promotes audience. Returns false when the ID is not seated or not
    /// in the room.
    /// </summary>
    public bool KickedPlayer(string id) {
        if (_playerJoinOrder.Contains(id)) {
            List<Player> players = new List<Player>(PhotonNetwork.CurrentRoom.Players.Values);
            Player player = players.Where(x => x.GetInternalPlayerID() == id).FirstOrDefault();
            if (player == null) {
                //probably disconnected already
                return false;
            }
            
            PlayerLeftRoom(player);

            if (_countingDownToPlay && _playerJoinOrder.Count < WtdConstants.MIN_PLAYERS) {
                CancelStartGameCountdown();   
                UpdateUi();
            }
            
            return true;
        }
        return false;
    }
}
