/*
 * Runs the networked dubbing game on every client in a Photon room. The master client assigns
 * clips to players, everyone submits dubs, each clip's dubs are voted on, and scores are tallied.
 * The master writes the current GameState to a room property, so a client that arrives later reads
 * it in Awake. Each step that every client must run is sent as an RPC to the others and then
 * called directly on the sender, so all clients build the same dubs, votes and scores. Update
 * polls the current phase each frame, and only the master advances to the next phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using TMPro;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// DisplayEndOfRoundScoresRPC compares _currentRound against this, so with 1 the scores at the
    /// end of the first round are already the final ones.
    /// </summary>
    private const int TOTAL_ROUNDS = 1;
    public static bool SKIP_VIDEO_MODE = false;

    /// <summary>
    /// The state is stored in the room property as a byte, so values must fit in 0–255 and keep
    /// their order for clients that read it.
    /// </summary>
    private enum GameState
    {
        WaitingForPlayers = 0,
        UsersSubmittingDubs,
        VotingOnDubs,
        DisplayVotingResults,
        DisplayEndOfRoundScores
    }

    /// <summary>
    /// Points at the most recently awakened instance; OnDestroy clears it only if it still points
    /// at that object.
    /// </summary>
    public static GameManager INSTANCE;

    private const string STATE_PROPERTY = "state";
    private GameState _state;

    [SerializeField] private WaitingForPlayersUi _waitingForPlayersUi;
    [SerializeField] private DubVideoUi _dubVideoUi;
    [SerializeField] private TMP_Text _waitingForDubPlayerList;
    [SerializeField] private VoteOnDubsUi _voteOnDubsUi;

    /// <summary>
    /// Every dub submitted this round by any player. SubmitDubRPC fills it on all clients, and
    /// StartGameRPC clears it.
    /// </summary>
    private List<SubmittedDubOld> _submittedDubs = new List<SubmittedDubOld>();

    private List<DubCommand> _currentCommands;
    /// <summary>
    /// Set through SubmittedAllDubs once the local player has finished its own dubs. Until then,
    /// the submitting phase shows no waiting list.
    /// </summary>
    private bool _submittedAllDubs;

    /// <summary>
    /// Snapshot of the room's players taken at round start. Waiting lists, voters and score tables
    /// use it rather than the live list.
    /// </summary>
    private Player[] _players;
    /// <summary>
    /// Clips chosen for the round, filled on the master. SetupVoteOnNextClip removes them one at a
    /// time until the list is empty.
    /// </summary>
    private List<string> _currentRoundClips = new List<string>();
    /// <summary>
    /// Maps each voter's userId to the userId of the author they voted for. Because it is keyed by
    /// voter, a repeat vote replaces the earlier one.
    /// </summary>
    private Dictionary<string, string> _currentClipVoting = new Dictionary<string, string>();
    private List<SubmittedDubOld> _currentClipVotingDubs;
    /// <summary>
    /// Votes received per author, summed across all clips and rounds. Nothing here clears it.
    /// </summary>
    private Dictionary<string, int> _totalScore = new Dictionary<string, int>();
    private int _currentRound;
    /// <summary>
    /// Players who still have to vote on the current clip, keyed by userId.
    /// </summary>
    private Dictionary<string, Player> _waitingForVotePlayers = new Dictionary<string, Player>();

    void Awake()
    {
        INSTANCE = this;
        // Restores the phase from the room so a client joining mid-game starts in the same state.
        // Without the property, _state stays at WaitingForPlayers.
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(STATE_PROPERTY))
        {
            // The property was written as a byte, so it is unboxed as a byte before the enum cast;
            // unboxing it straight to GameState would throw.
            _state = (GameState) (byte) PhotonNetwork.CurrentRoom.CustomProperties[STATE_PROPERTY];
        }

        _waitingForDubPlayerList.text = "";
    }

    private void OnDestroy()
    {
        if (this == INSTANCE)
        {
            INSTANCE = null;
        }
    }

    void Start()
    {
        _dubVideoUi.gameObject.SetActive(false);
        _waitingForPlayersUi.gameObject.SetActive(true);
        _voteOnDubsUi.gameObject.SetActive(false);
    }

    void Update()
    {
        // DisplayVotingResults and DisplayEndOfRoundScores fall to default and do nothing per
        // frame. Coroutines started in their RPCs move them on.
        switch (_state)
        {
            default:
                return;
            case GameState.WaitingForPlayers:
                UpdateWaitingForPlayers();
                return;
            case GameState.UsersSubmittingDubs:
                UpdateUserSubmittingDubs();
                return;
            case GameState.VotingOnDubs:
                UpdateVotingOnDubs();
                return;
        }
    }

    private void SetState(GameState state)
    {
        _state = state;
        // Every client tracks the phase locally, but only the master writes it to the room, so the
        // room property has a single writer.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        
        Hashtable props = new Hashtable()
        {
            {STATE_PROPERTY, (byte)_state}
        };
        PhotonNetwork.CurrentRoom.SetCustomProperties(props);
    }

    private void UpdateUserSubmittingDubs()
    {
        //Don't start voting until each player has submitted al dubs
        if (!_submittedAllDubs || _submittedDubs.Count == 0)
        {
            return;
        }
        
        //Check if there are any players haven't submitted their dubs
        Dictionary<string,int> submittedDubCounts = new Dictionary<string, int>();
        for (int i = 0; i < _submittedDubs.Count; i++)
        {
            SubmittedDubOld dub = _submittedDubs[i];
            if (!submittedDubCounts.ContainsKey(dub.userId))
            {
                submittedDubCounts[dub.userId] = 0;
            }

            submittedDubCounts[dub.userId]++;
        }

        List<Player> waitingPlayers = new List<Player>();
        for (int i = 0; i < _players.Length; i++)
        {
            // SetupNextRound gives each player two assignments, so a player with fewer than two
            // received dubs is still being waited on.
            if (!submittedDubCounts.ContainsKey(_players[i].UserId) || submittedDubCounts[_players[i].UserId] < 2)
            {
                waitingPlayers.Add(_players[i]);
            }
        }

        //All players have submitted dubs
        if (waitingPlayers.Count == 0)
        {
            _waitingForDubPlayerList.text = "";
            // Only the master moves on to voting. Other clients switch state when its
            // ShowDubsAndVoteRPC arrives.
            if (PhotonNetwork.IsMasterClient)
            {
                SetupVoteOnNextClip();    
            }
        }
        else
        {
            _waitingForDubPlayerList.text = "Esperando a los jugadores:\n";
            for (int i = 0; i < waitingPlayers.Count; i++)
            {
                _waitingForDubPlayerList.text += (waitingPlayers[i].NickName + "\n");
            }
        }
    }

    private void UpdateWaitingForPlayers()
    {
        if (!_waitingForPlayersUi.ShouldStartGame())
        {
            return;
        }

        // Called every frame while waiting. Non-master clients return inside SetupNextRound, and
        // the master's StartGameRPC changes the state so this stops running.
        SetupNextRound();
    }

    private void SetupNextRound()
    {
        //Only setup when you're the master client
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        
        _currentRoundClips.Clear();
        // Entries are "userId|moviePath" strings, which ToCommands turns back into DubCommand
        // objects on each client.
        List<string> allDubCommands = new List<string>();
        int dubsPerPlayer = 2;
        // PlayerCount * 2 / 2 equals PlayerCount, so one clip is drawn per player. With two
        // authors per clip, 3 players give 3 clips and 6 assignments.
        List<string> randomVideos = Utils.GetRandomVideos(PhotonNetwork.CurrentRoom.PlayerCount * dubsPerPlayer / dubsPerPlayer, "VideoClips");
        List<string> allUserIds = Utils.GetPhotonPlayerIds();
        // Players are drawn from this pool without replacement and the pool is refilled when it is
        // empty, which spreads assignments evenly.
        List<string> userPool = new List<string>(allUserIds);

        string firstUser = null;
        while (randomVideos.Count > 0)
        {
            // When one user is left, that user is held in firstUser and paired from a refilled
            // pool. With A, B, C: clip 1 takes A and B, leaving C; clip 2 pairs C with A or B;
            // clip 3 takes the other two, so each player gets two clips.
            if (userPool.Count == 1)
            {
                firstUser = userPool[0];
                userPool.RemoveAt(0);
            }
            if (userPool.Count == 0)
            {
                userPool = new List<string>(allUserIds);
            }

            int randomIndex = Random.Range(0, randomVideos.Count);
            string movie = randomVideos[randomIndex];
            randomVideos.RemoveAt(randomIndex);
            _currentRoundClips.Add(movie);
            
            List<string> movieUserIds = new List<string>();
            if (firstUser != null)
            {
                movieUserIds.Add(firstUser);
                string userId = firstUser;
                // Redraws until the partner differs from firstUser, because the refilled pool
                // contains firstUser again.
                while (userId == firstUser)
                {
                    userId = userPool[Random.Range(0, userPool.Count)];
                }
                userPool.Remove(userId);
                movieUserIds.Add(userId);
                firstUser = null;
            }
            else
            {
                for (int playerIndex = 0; playerIndex < dubsPerPlayer; playerIndex++)
                {
                    string userId = userPool[Random.Range(0, userPool.Count)];
                    userPool.Remove(userId);
                    movieUserIds.Add(userId);
                }
            }

            for (int userIndex = 0; userIndex < movieUserIds.Count; userIndex++)
            {
                allDubCommands.Add(movieUserIds[userIndex] + "|" + movie);
            }
        }


        // Sends to the other clients and then runs the same method locally with the local player
        // as sender, so the master also enters the round.
        photonView.RPC("StartGameRPC", RpcTarget.Others, new object[]
        {
            allDubCommands.ToArray()
        });
        StartGameRPC(allDubCommands.ToArray(), new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, photonView));
    }

    [PunRPC]
    private void StartGameRPC(string[] dubCommands, PhotonMessageInfo info)
    {
        _players = PhotonNetwork.PlayerList;
        _currentRound++;
        SetState(GameState.UsersSubmittingDubs);
        _waitingForPlayersUi.gameObject.SetActive(false);
        _currentCommands = dubCommands.ToCommands();
        string userId = PhotonNetwork.LocalPlayer.UserId;
        // Only commands addressed to the local player's UserId reach the dub UI.
        List<string> localMovies = new List<string>();
        for (int i = 0; i < _currentCommands.Count; i++)
        {
            if (_currentCommands[i].userId == userId)
            {
                localMovies.Add(_currentCommands[i].moviePath);
            }
        }
        
        // Resets the round's dubs and the local finished flag before the dub UI starts.
        _submittedDubs.Clear();
        _submittedAllDubs = false;
        _dubVideoUi.DubMovies(localMovies);
    }

    public void SubmittedAllDubs()
    {
        _submittedAllDubs = true;
    }

    public void SubmitDub(string movie, string dub, byte[] voiceOver)
    {
        // A fresh GUID travels with the dub so all clients can refer to the same dub by id in
        // ShowDubsAndVoteRPC.
        string id = Guid.NewGuid().ToString();
        photonView.RPC("SubmitDubRPC", RpcTarget.Others, new object[]
        {
            id, movie, dub, voiceOver
        });
        SubmitDubRPC(id, movie, dub, voiceOver, new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, photonView));
    }

    [PunRPC]
    private void SubmitDubRPC(string id, string movie, string dub, byte[] voiceOver, PhotonMessageInfo info)
    {
        // The author comes from the RPC sender, which is why local calls pass the local player as
        // sender.
        _submittedDubs.Add(new SubmittedDubOld(id, info.Sender.UserId, movie, dub, voiceOver));
    }

    private void SetupVoteOnNextClip()
    {
        // With no clips left, the round ends on all clients.
        if (_currentRoundClips.Count == 0)
        {
            photonView.RPC("DisplayEndOfRoundScoresRPC", RpcTarget.Others);
            DisplayEndOfRoundScoresRPC(new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, photonView));
            return;
        }
        
        int index = Random.Range(0, _currentRoundClips.Count);
        string nextClip = _currentRoundClips[index];
        // Removing the clip up front means each clip is voted on at most once per round.
        _currentRoundClips.Remove(nextClip);
        List<SubmittedDubOld> clipDubs = new List<SubmittedDubOld>();
        for (int i = 0; i < _submittedDubs.Count; i++)
        {
            if (_submittedDubs[i].movie == nextClip)
            {
                clipDubs.Add(_submittedDubs[i]);
            }
        }

        // A clip with no dubs is skipped by recursing to the next clip. The recursion ends once
        // the clip list is empty.
        if (clipDubs.Count == 0)
        {
            SetupVoteOnNextClip();
            return;
        }
        
        // Only ids cross the network; each client looks the dubs up in its own _submittedDubs.
        string[] ids = new string[clipDubs.Count];
        for (int i = 0; i < clipDubs.Count; i++)
        {
            ids[i] = clipDubs[i].id;
        }

        photonView.RPC("ShowDubsAndVoteRPC", RpcTarget.Others, new object[]
        {
            ids
        });
        ShowDubsAndVoteRPC(ids);
    }

    [PunRPC]
    private void ShowDubsAndVoteRPC(string[] ids)
    {
        List<string> idList = new List<string>(ids);
        
        SetState(GameState.VotingOnDubs);
        _waitingForDubPlayerList.text = "";

        List<SubmittedDubOld> currentClipVotingDubs = new List<SubmittedDubOld>();
        _waitingForVotePlayers.Clear();
        // Starts with every player and then removes the authors of this clip's dubs, so authors do
        // not vote on their own clip.
        for (int i = 0; i < _players.Length; i++)
        {
            _waitingForVotePlayers[_players[i].UserId] = _players[i];
        }

        string movie = null;
        for (int i = 0; i < _submittedDubs.Count; i++)
        {
            if (idList.Contains(_submittedDubs[i].id))
            {
                // movie ends up holding the clip of the last matching dub; all ids sent together
                // belong to one clip.
                movie = _submittedDubs[i].movie;
                if (_submittedDubs[i].encodedVoiceOver != null)
                {
                    // Voice-over dubs get placeholder text numbered by entry order, such as
                    // "<Entry 2 Voice Over>" for the second entry. This overwrites the stored dub
                    // text.
                    _submittedDubs[i].dub = "<Entry " + (currentClipVotingDubs.Count + 1) + " Voice Over>";
                }
                currentClipVotingDubs.Add(_submittedDubs[i]);
                _waitingForVotePlayers.Remove(_submittedDubs[i].userId);
            }
        }
        
        _currentClipVoting.Clear();
        // A separate copy is kept for DisplayVotingResultsRPC to list the results from.
        _currentClipVotingDubs = new List<SubmittedDubOld>(currentClipVotingDubs);
        _voteOnDubsUi.VoteOnDubs(movie, currentClipVotingDubs);
    }

    public void SubmitVote(string votedForUserId)
    {
        photonView.RPC("SubmitVoteRPC", RpcTarget.Others, new object[]
        {
            votedForUserId
        });
        SubmitVoteRPC(votedForUserId, new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, photonView));
    }

    [PunRPC]
    private void SubmitVoteRPC(string votedForUserId, PhotonMessageInfo info)
    {
        // The sender is the voter, and a second vote from the same player overwrites the first.
        _currentClipVoting[info.Sender.UserId] = votedForUserId;
        _waitingForVotePlayers.Remove(info.Sender.UserId);
    }

    private void UpdateVotingOnDubs()
    {

        // While the local player still has to vote, no waiting list is drawn.
        if (_waitingForVotePlayers.ContainsKey(PhotonNetwork.LocalPlayer.UserId))
        {
            return;
        }
        if (_waitingForVotePlayers.Count == 0)
        {
            _waitingForDubPlayerList.text = "";
            if (PhotonNetwork.IsMasterClient)
            {
                // The master sends the results once every expected voter has voted, according to
                // its own copy of the waiting list.
                photonView.RPC("DisplayVotingResultsRPC", RpcTarget.Others);
                DisplayVotingResultsRPC(new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, photonView));
            }
        }
        else
        {
            _waitingForDubPlayerList.text = "Esperando a los jugadores:\n";
            foreach (string userId in _waitingForVotePlayers.Keys)
            {
                _waitingForDubPlayerList.text += (_waitingForVotePlayers[userId].NickName + "\n");
            }
        }
    }

    private string GetNicknameForUserId(string userId)
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i].UserId == userId)
            {
                 return _players[i].NickName;
            }
        }

        // Returned for ids that are not in the round-start snapshot.
        return "<Unknown>";
    }
    [PunRPC]
    private void DisplayVotingResultsRPC(PhotonMessageInfo info)
    {
        SetState(GameState.DisplayVotingResults);
        _waitingForDubPlayerList.text = "Resultados votación:\n";
        // counter holds this clip's votes per author, and _totalScore adds the same votes to the
        // running total. If B and C both vote for A, counter[A] is 2 and A's total rises by 2.
        Dictionary<string,int> counter = new Dictionary<string, int>();
        foreach (string key in _currentClipVoting.Keys)
        {
            string value = _currentClipVoting[key];
            if (!counter.ContainsKey(value))
            {
                counter[value] = 0;
            }

            counter[value]++;
            if (!_totalScore.ContainsKey(value))
            {
                _totalScore[value] = 0;
            }

            _totalScore[value]++;
        }

        for (int i = 0; i < _currentClipVotingDubs.Count; i++)
        {
            SubmittedDubOld dub = _currentClipVotingDubs[i];
            _waitingForDubPlayerList.text += "\n";
            _waitingForDubPlayerList.text += GetNicknameForUserId(dub.userId);
            _waitingForDubPlayerList.text += "\n";
            _waitingForDubPlayerList.text += ("\"" + dub.dub + "\"");
            _waitingForDubPlayerList.text += "\n";
            // Votes are looked up by the author's userId, and an author with no votes shows 0.
            _waitingForDubPlayerList.text += ("Votos: " + (counter.ContainsKey(dub.userId) ? counter[dub.userId] : 0));
            _waitingForDubPlayerList.text += "\n";
        }

        if (PhotonNetwork.IsMasterClient)
        {
            // Only the master schedules the next clip, and it then broadcasts that clip to
            // everyone.
            StartCoroutine(WaitForNextVoting());
        }
        
    }

    IEnumerator WaitForNextVoting()
    {
        yield return Yielders.Get(3);
        SetupVoteOnNextClip();
    }

    [PunRPC]
    private void DisplayEndOfRoundScoresRPC(PhotonMessageInfo info)
    {
        SetState(GameState.DisplayEndOfRoundScores);
        // With TOTAL_ROUNDS at 1, the end of the first round takes this game-over branch.
        if (_currentRound >= TOTAL_ROUNDS)
        {
            _waitingForDubPlayerList.text = "PUNTAJES FIN DE JUEGO:\n";
            // Every client starts EndGame and leaves the room by itself, not only the master.
            StartCoroutine(EndGame());
        }
        else
        {
            _waitingForDubPlayerList.text = "PUNTAJES FIN DE RONDA:\n";
            if (PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(WaitAfterEndOfRoundScores());
            }
        }



        for (int i = 0; i < _players.Length; i++)
        {
            _waitingForDubPlayerList.text += "\n";
            // Uses the round-start player snapshot; players who never received a vote show 0.
            _waitingForDubPlayerList.text += (_players[i].NickName + ": " + (_totalScore.ContainsKey(_players[i].UserId) ? _totalScore[_players[i].UserId] : 0));
            _waitingForDubPlayerList.text += "\n";
        }
    }

    IEnumerator WaitAfterEndOfRoundScores()
    {
        yield return Yielders.Get(3);
        SetupNextRound();
    }

    IEnumerator EndGame()
    {
        yield return Yielders.Get(5);
        // Leaving the room triggers OnLeftRoom, which loads the first scene in the build list.
        PhotonNetwork.LeaveRoom();
    }

    public override void OnLeftRoom()
    {
        SceneManager.LoadScene(0);
    }
}
