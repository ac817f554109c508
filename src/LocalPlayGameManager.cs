using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Player = Photon.Realtime.Player;

/// <summary>
/// LocalPlayGameManager class is responsible for managing the game state and the flow of the game in the LocalPlay scene. It handles player joining, starting the game, running rounds, giving instructions, submitting dubs, voting, and displaying results.
/// </summary>
public class LocalPlayGameManager : PunCallbackSingleton<LocalPlayGameManager>
{
    private const string SERVER_KEY = "server_player_id";

    [SerializeField] private GameObject _hostGone;
    [SerializeField] private GameObject _mainUi;
    [SerializeField] private TMP_Text _infoText;

    [SerializeField] private LocalPlayWaitForPlayersToJoinUi _waitingToJoinUi;
    [SerializeField] private LocalPlayVideoToDub _playVideoToDub;
    [SerializeField] private LocalPlayDubMovieUi _enterDubUi;
    [SerializeField] private LocalPlayDubPlayback _submittedDubPlaybackUi;
    [SerializeField] private LocalPlayVoteOnDubs _dubVoteUi;
    [SerializeField] private LocalPlayTheEnd _theEnd;

    private List<string> _playerUserIds = new List<string>();
    private Dictionary<string, string> _playerNicknameLookup = new Dictionary<string, string>();
    private GameState _state = GameState.WaitingForPlayersToJoin;
    private Dictionary<string, int> _gameScore = new Dictionary<string, int>();
    // Votes for the current round.
    private Dictionary<string, int> _currentRoundVotes = new Dictionary<string, int>();
    // User id : dub
    private Dictionary<string, string> _currentRoundDubs = new Dictionary<string, string>();
    private List<string> _waitingForInputPlayerIds = new List<string>();
    private bool _isServer;
    private bool _serverGone = false;
    private VideoClipFinder _videoClipFinder;
    private int _roundCount;
    // The clip for the current round
    private string _currentClip;

    /// <summary>
    /// Awake is called when the script instance is being loaded. It initializes the game state and UI elements.
    /// </summary>
    private void Awake()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(SERVER_KEY))
            {
                ExitGames.Client.Photon.Hashtable masterClientData = new ExitGames.Client.Photon.Hashtable();
                masterClientData.Add(SERVER_KEY, PhotonNetwork.LocalPlayer.UserId);
                PhotonNetwork.CurrentRoom.SetCustomProperties(masterClientData);
                _isServer = true;
                _videoClipFinder = new VideoClipFinder();
            }
        }

        _infoText.text = "";
        _hostGone.SetActive(false);
        _mainUi.SetActive(true);
        _submittedDubPlaybackUi.SetupStaticSource(_playVideoToDub.GetStaticAudioSource());
        _playVideoToDub.gameObject.SetActive(false);
        _enterDubUi.gameObject.SetActive(false);
        _submittedDubPlaybackUi.gameObject.SetActive(false);
        _dubVoteUi.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns whether this is the server or not.
    /// </summary>
    public bool IsServer()
    {
        return _isServer;
    }

    /// <summary>
    /// Update is called once per frame by Unity, handling updates based on the current game state.
    /// </summary>
    private void Update()
    {
        if (_serverGone)
        {
            return;
        }

        if (CheckServerGone())
        {
            return;
        }

        switch (_state)
        {
            case GameState.WaitingForPlayersToJoin:
                _waitingToJoinUi.gameObject.SetActive(true);
                break;
            case GameState.PlayingVideoToDub:
                PlayingVideoToDubUpdate();
                break;
            case GameState.UserSubmittingDubs:
                _infoText.text = "";
                // Nothing to do here really
                break;
            case GameState.PlayingBackSubmittedDubs:
                if (!_isServer)
                {
                    _infoText.text = "Mira los videos doblados, ¡no esta pantalla!";
                }
                break;
            case GameState.VotingOnDubs:
                if (_isServer)
                {
                    break;
                }
                _infoText.text = "";
                break;
            case GameState.DisplayingVotingResults:
                if (!_isServer)
                {
                    _infoText.text = "";
                }
                break;
        }
    }

    /// <summary>
    /// Handles the update logic for the PlayingVideoToDub game state based on whether it's the server or not.
    /// </summary>
    private void PlayingVideoToDubUpdate()
    {
        _waitingToJoinUi.gameObject.SetActive(false);
        if (!_isServer)
        {
            _infoText.text = "Mira al anfitrión";
            return;
        }
    }

    /// <summary>
    /// Starts the game only if it's the server.
    /// </summary>
    public void StartGame()
    {
        if (!_isServer)
        {
            return;
        }

        // Setup game data
        _playerUserIds.Clear();

        foreach (int actorNumber in PhotonNetwork.CurrentRoom.Players.Keys)
        {
            Player p = PhotonNetwork.CurrentRoom.Players[actorNumber];
            if (PhotonNetwork.LocalPlayer.UserId == p.UserId)
            {
                continue;
            }

            _playerUserIds.Add(p.UserId);
            _playerNicknameLookup[p.UserId] = p.NickName;
        }

        StartNextRound();
    }

    /// <summary>
    /// Starts the next round of the game, or ends the game if it's the last round.
    /// </summary>
    private void StartNextRound()
    {
        _roundCount++;
        _infoText.text = "";

        if (_roundCount > 3)
        {
            StartCoroutine(ShowGameEndScores());
            return;
        }
        photonView.RPC("StartNextRoundRpc", RpcTarget.All);
    }

    /// <summary>
    /// Starts the next round via an RPC call, updating the local UI and state before proceeding with server-specific actions.
    /// </summary>
    [PunRPC]
    public void StartNextRoundRpc()
    {
        _state = GameState.PlayingVideoToDub;
        _waitingToJoinUi.gameObject.SetActive(false);

        if (!_isServer)
        {
            return;
        }

        StartCoroutine(PlayVideoToDub());
    }

    /// <summary>
    /// Coroutine to play a video that clients will dub over, waiting until the video is complete before enabling dubbing.
    /// </summary>
    private IEnumerator PlayVideoToDub()
    {
        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait("Ronda " + _roundCount));
        yield return new WaitForSeconds(1f);
        _currentClip = _videoClipFinder.GetClip();

        _playVideoToDub.PlayVideo(_currentClip);
        while (!_playVideoToDub.IsVideoComplete())
        {
            yield return null;
        }
        photonView.RPC("EnterYourDub", RpcTarget.All);
    }

    /// <summary>
    /// Prepares the game for clients to submit their dubs after the video has played.
    /// </summary>
    [PunRPC]
    public void EnterYourDub()
    {
        _state = GameState.UserSubmittingDubs;
        _playVideoToDub.gameObject.SetActive(false);
        if (_isServer)
        {
            StartCoroutine(ServerWaitForDubs());
            return;
        }
        _enterDubUi.ReadyToSubmit();
    }

    /// <summary>
    /// Waits for all players to submit their dubs or until time runs out. It also handles the display of remaining time and announcements.
    /// </summary>
    private IEnumerator ServerWaitForDubs()
    {
        // Reset dubs
        _currentRoundDubs.Clear();

        _waitingForInputPlayerIds = new List<string>(_playerUserIds);

        while (_playerUserIds.Count == _waitingForInputPlayerIds.Count)
        {
            float timeRemaining = 45f;
            bool playedTimeRunningOut = false;
            while (timeRemaining > 0 && _waitingForInputPlayerIds.Count > 0)
            {
                timeRemaining -= Time.deltaTime;
                _infoText.text = "Tiempo restante: " + Mathf.CeilToInt(timeRemaining) + "\n\n";
                _infoText.text += "Esperando a:\n";
                foreach (string userId in _waitingForInputPlayerIds)
                {
                    _infoText.text += _playerNicknameLookup[userId] + "\n";
                }

                if (!playedTimeRunningOut && timeRemaining < 10)
                {
                    Speaker.Instance.SpeakNative("¡Casi no queda tiempo!");
                    playedTimeRunningOut = true;
                }
                yield return null;
            }

            if (_playerUserIds.Count == _waitingForInputPlayerIds.Count)
            {
                // Nobody submitted a dub for this one
                Speaker.Instance.SpeakNative("Vamos, al menos uno tiene que enviar algo. Intentémoslo otra vez");
            }
        }

        photonView.RPC("PlaybackDubsRpc", RpcTarget.All);
    }

    /// <summary>
    /// Called when all submitted dubs have finished playing back, preparing for the voting phase.
    /// </summary>
    public void DubPlaybackComplete()
    {
        _submittedDubPlaybackUi.gameObject.SetActive(false);

        // Begin voting
        _currentRoundVotes.Clear();

        // Start every player at zero votes so everyone shows up in the round results
        foreach (string userId in _playerUserIds)
        {
            _currentRoundVotes[userId] = 0;
        }

        string[] userIds = new string[_currentRoundDubs.Count];
        string[] dubs = new string[_currentRoundDubs.Count];

        int ind = 0;
        foreach (string userId in _currentRoundDubs.Keys)
        {
            userIds[ind] = userId;
            dubs[ind] = _currentRoundDubs[userId];
            ind++;
        }

        _waitingForInputPlayerIds = new List<string>(_playerUserIds);

        photonView.RPC("SetupVotingRpc", RpcTarget.All, userIds, dubs);
    }

    /// <summary>
    /// Sets up the voting phase by informing clients of the available dubs to vote on.
    /// </summary>
    /// <param name="userIDs">Array of user IDs corresponding to the dubs submitted.</param>
    /// <param name="dubs">Array of the dubs that players have submitted and can be voted upon.</param>
    [PunRPC]
    public void SetupVotingRpc(string[] userIDs, string[] dubs)
    {
        _state = GameState.VotingOnDubs;

        if (_isServer)
        {
            StartCoroutine(ServerWaitForVotes());
            return;
        }

        List<SubmittedDubOld> submittedDubs = new List<SubmittedDubOld>();

        for (int i=0; i<userIDs.Length; i++)
        {
            submittedDubs.Add(new SubmittedDubOld()
            {
                userId = userIDs[i],
                dub = dubs[i],
            });
        }

        _dubVoteUi.SetupVoting(submittedDubs);
    }

    /// <summary>
    /// Waits for all players to submit their votes or until time runs out, with updates to the UI regarding remaining time and who still needs to vote.
    /// </summary>
    private IEnumerator ServerWaitForVotes()
    {
        float timeRemaining = 45f;
        bool playedTimeRunningOut = false;
        while (timeRemaining > 0 && _waitingForInputPlayerIds.Count > 0)
        {
            timeRemaining -= Time.deltaTime;
            _infoText.text = "Tiempo restante: " + Mathf.CeilToInt(timeRemaining) + "\n\n";
            _infoText.text += "Esperando a:\n";
            foreach (string userId in _waitingForInputPlayerIds)
            {
                _infoText.text += _playerNicknameLookup[userId] + "\n";
            }

            if (!playedTimeRunningOut && timeRemaining < 10)
            {
                Speaker.Instance.SpeakNative("¡Vota ya!");
                playedTimeRunningOut = true;
            }
            yield return null;
        }
        photonView.RPC("ShowRoundScoresRpc", RpcTarget.All);
    }

    /// <summary>
    /// Transitions the game state to display voting results and starts the process to show round scores.
    /// </summary>
    [PunRPC]
    public void ShowRoundScoresRpc()
    {
        _state = GameState.DisplayingVotingResults;

        if (!_isServer)
        {
            _dubVoteUi.gameObject.SetActive(false);
            return;
        }

        StartCoroutine(ShowRoundScores());
    }

    /// <summary>
    /// Displays the scores for the current round, including each player's votes and their dubs, then proceeds to the next round or ends the game.
    /// </summary>
    private IEnumerator ShowRoundScores()
    {
        List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
        foreach (string userId in _playerUserIds)
        {
            int votes = _currentRoundVotes.ContainsKey(userId) ? _currentRoundVotes[userId] : 0;
            string dub = _currentRoundDubs.ContainsKey(userId) ? "\"" + _currentRoundDubs[userId] + "\"" : "Nada entregado";
            string nickname = _playerNicknameLookup[userId];
            entries.Add(new LeaderboardEntry()
            {
                score = votes,
                dub = dub,
                userId = userId,
                nickname = nickname,
            });
        }

        entries = entries.OrderByDescending(x => x.score).ThenBy(x => x.nickname).ToList();
        string text = "Resultados Ronda " + _roundCount + "\n\n";
        foreach (LeaderboardEntry entry in entries)
        {
            text += entry.nickname + "\n";
            text += entry.dub + "\n";
            text += "Total de votos: " + entry.score + "\n\n";
        }

        _infoText.text = text;

        float showScoresTime = Time.time;

        yield return new WaitForSeconds(0.5f);

        // Sound cue
        if (entries[0].score > 0)
        {
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait("Buen trabajo " + entries[0].nickname));
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            string[] options =
            {
                "Realmente pateaste fuera del campo ",
                "Mejor suerte la proxima vez ",
                "Wow... que decepción eres resultaste ser ",
                "Que paso ahi ",
                "Puedes intentarlo ",
                "Lo hiciste muy mal "
            };
            string badScore = options[UnityEngine.Random.Range(0, options.Length)] + " " + entries[entries.Count - 1].nickname;
            yield return new WaitForSeconds(1);
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait(badScore));
        }

        while (Time.time - showScoresTime < 10)
        {
            yield return null;
        }

        StartNextRound();
    }

    /// <summary>
    /// Displays the final scores at the end of the game, including each player's total score and their dubs, plays The End credits, then returns players to the menu after a delay. Only called by the 
    /// server.
    /// </summary>
    private IEnumerator ShowGameEndScores()
    {
        List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
        foreach (string userId in _playerUserIds)
        {
            int totalScore = _gameScore.ContainsKey(userId) ? _gameScore[userId] : 0;
            string nickname = _playerNicknameLookup[userId];
            entries.Add(new LeaderboardEntry()
            {
                score = totalScore,
                userId = userId,
                nickname = nickname,
            });
        }

        entries = entries.OrderByDescending(x => x.score).ThenBy(x => x.nickname).ToList();
        string text = "Resultados finales\n\n";
        foreach (LeaderboardEntry entry in entries)
        {
            text += entry.dub + "\n";
            text += entry.nickname + "\n";
            text += "Puntaje Total: " + entry.score + "\n\n";
        }

        _infoText.text = text;

        float showScoresTime = Time.time;

        yield return new WaitForSeconds(0.5f);

        // Sound cue
        if (entries[0].score > 0)
        {
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait("Felicitaciones " + entries[0].nickname + "¡! Eres el ganador"));
        }

        _theEnd.PlayEndCredits(entries.Select(e => new global::LeaderboardEntry { userId = e.userId, player = new PlayerAndColor(e.userId, e.nickname, Color.white), totalScore = e.score }).ToList());
        while (!_theEnd.AreCreditsComplete())
        {
            yield return null;
        }

        while (Time.time - showScoresTime < 8)
        {
            yield return null;
        }

        photonView.RPC("DisconnectGameOverRpc", RpcTarget.All);

        while (Time.time - showScoresTime < 10)
        {
            yield return null;
        }

        ReturnToMenu();
    }

    /// <summary>
    /// RPC method for clients to disconnect when the game is over, only triggered by the server.
    /// </summary>
    [PunRPC]
    public void DisconnectGameOverRpc()
    {
        if (_isServer)
        {
            // no-op
            return;
        }

        ReturnToMenu();
    }

    /// <summary>
    /// Submits a dub to the server, to be played back later.
    /// </summary>
    public void SubmitDub(string dub)
    {
        photonView.RPC("DubSubmittedRpc", RpcTarget.MasterClient, dub);
    }

    /// <summary>
    /// Receives a dub submission from a client, updating the server's state to reflect which players have submitted their dubs.
    /// </summary>
    [PunRPC]
    public void DubSubmittedRpc(string dub, PhotonMessageInfo info)
    {
        if (_state != GameState.UserSubmittingDubs)
        {
            return;
        }

        Debug.Log("Submitted " + dub);
        _waitingForInputPlayerIds.Remove(info.Sender.UserId);
        _currentRoundDubs[info.Sender.UserId] = dub;
    }

    /// <summary>
    /// Submits a vote by sending the user ID of the player being voted for to the server.
    /// </summary>
    public void SubmitVote(string userId)
    {
        photonView.RPC("SubmitVoteRpc", RpcTarget.MasterClient, userId);
    }

    /// <summary>
    /// Receives a vote submission from a client, updating the current round and overall game scores for the voted player, and marking the voting player as having voted.
    /// </summary>
    [PunRPC]
    public void SubmitVoteRpc(string userId, PhotonMessageInfo info)
    {
        if (_state != GameState.VotingOnDubs)
        {
            return;
        }

        if (userId == null || !_currentRoundDubs.ContainsKey(userId))
        {
            return;
        }

        // Each player gets a single vote per round
        if (!_waitingForInputPlayerIds.Remove(info.Sender.UserId))
        {
            return;
        }

        if (!_currentRoundVotes.ContainsKey(userId))
        {
            _currentRoundVotes[userId] = 0;
        }

        if (!_gameScore.ContainsKey(userId))
        {
            _gameScore[userId] = 0;
        }
        _currentRoundVotes[userId]++;
        _gameScore[userId]++;
    }

    /// <summary>
    /// Hides the dub entry UI and changes the game state to PlayingBackSubmittedDubs; the server plays the round's dubs back.
    /// </summary>
    [PunRPC]
    public void PlaybackDubsRpc()
    {
        _enterDubUi.gameObject.SetActive(false);
        _state = GameState.PlayingBackSubmittedDubs;
        if (_isServer)
        {
            var gender = Utils.GetClipInfo(_currentClip).gender;
            _submittedDubPlaybackUi.PlayDubs(_currentClip, _currentRoundDubs.Select(d => new SubmittedDub(null, d.Key, d.Value, gender)).ToList());
        }
    }

    /// <summary>
    /// Checks if the client is still connected to the server and if the server has left the room, triggering a server-gone state.
    /// </summary>
    private bool CheckServerGone()
    {
        if (!_isServer && PhotonNetwork.IsMasterClient)
        {
            // Server left room - tell everyone else
            photonView.RPC("ServerGoneRpc", RpcTarget.All);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Triggers the "Server left room" UI to be displayed to other clients if the room master leaves.
    /// </summary>
    [PunRPC]
    public void ServerGoneRpc()
    {
        _hostGone.SetActive(true);
        _mainUi.SetActive(false);
        _serverGone = true;
    }

    /// <summary>
    /// Returns to the main menu.
    /// </summary>
    public void ReturnToMenu()
    {
        PhotonNetwork.Disconnect();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        if (_isServer)
        {
            SceneManager.LoadScene("Scenes/LocalPlay/LocalPlayServerMenu");
            return;
        }

        SceneManager.LoadScene("Scenes/LocalPlay/LocalPlayClientMenu");
    }



    private enum GameState
    {
        WaitingForPlayersToJoin,
        PlayingVideoToDub,
        UserSubmittingDubs,
        PlayingBackSubmittedDubs,
        VotingOnDubs,
        DisplayingVotingResults
    }

    private struct LeaderboardEntry
    {
        public string userId;
        public string nickname;
        public int score;
        public string dub;
    }
}
