/*
 * Creates a new Photon room from the main menu and moves into the game scene. The start button
 * resets the attempt counter and runs CreateGameInternal, which picks a fresh random room name and
 * either creates the room straight away or connects first, leaving OnConnectedToMaster to finish
 * the creation. A failed creation retries with a new name until the limit is reached. Once the
 * room is joined, the master client loads the "LocalPlayGame" scene.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/**
 * Simple script for creating a game, called from main menu.
 */
public class LocalPlayServerMainMenu : MonoBehaviourPunCallbacks
{
    public const string GAME_VERSION = "1";
    [SerializeField]
    private Button _startGameButton = default;
    [SerializeField]
    private TMPro.TMP_Text _errorText = default;
    [SerializeField]
    private GameObject _menu = default;
    [SerializeField]
    private GameObject _loading = default;

    private bool _isConnecting;
    private bool _creatingRoom;
    private string _roomName;
    private int _createGameAttemptCount;

    private void Awake()
    {
        _startGameButton.onClick.AddListener(StartGamePressed);
        _menu.SetActive(true);
        _loading.SetActive(false);
        _errorText.text = "";
        _isConnecting = false;

        // With AutomaticallySyncScene on, clients that join the room follow the master client's
        // LoadLevel call into the same scene.
        PhotonNetwork.GameVersion = GAME_VERSION;
        PhotonNetwork.AutomaticallySyncScene = true;
    }

    private void StartGamePressed()
    {
        _createGameAttemptCount = 0;
        CreateGameInternal();
    }

    private void CreateGameInternal()
    {
        _creatingRoom = true;
        _menu.SetActive(false);
        _loading.SetActive(true);
        _errorText.text = "";
        _roomName = Utils.GetRandomRoomName(4);

        if (PhotonNetwork.IsConnected)
        {
            CreateRoom();
            return;
        }

        // Connecting to Photon because we don't have a connection already
        ConnectToPhoton();
    }

    private void ConnectToPhoton()
    {
        // ConnectUsingSettings returns whether the connection attempt started, and the flag it
        // sets here is what lets OnConnectedToMaster go on to create the room.
        _isConnecting = PhotonNetwork.ConnectUsingSettings();
    }

    private void CreateRoom()
    {
        PhotonNetwork.CreateRoom(_roomName, new RoomOptions { MaxPlayers = 6, PublishUserId = true });
    }

    #region MonoBehaviourPunCallbacks CallBacks

    public override void OnConnectedToMaster()
    {
        if (!_isConnecting)
        {
            // sometimes on connection to master gets called after we create room, don't want to create twice
            return;
        }

        // The flag is cleared before creating, so any later master-connection callback returns
        // early instead of creating a second room.
        _isConnecting = false;
        CreateRoom();
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.LogError("OnCreateRoomFailed " + message);
        // The counter rises before the check, so the first attempt plus twenty retries are made:
        // the twenty-first failure makes the count 21 and stops with the menu shown again.
        _createGameAttemptCount++;

        if (_createGameAttemptCount > 20)
        {
            // TOO MANY TRIES - STOP
            _errorText.text = "Error creating new game, please try again.";
            _menu.SetActive(true);
            _loading.SetActive(false);
            return;
        }

        // Try again with a different random room name
        CreateGameInternal();
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("Joined room " + PhotonNetwork.CurrentRoom.Name);

        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.LoadLevel("LocalPlayGame");
        }
    }
    #endregion
}
