/*
 * Connects to Photon, or reuses an existing connection, then creates a room with a fixed name and
 * sets its custom properties once joined, logging each step to a text field. _isConnecting marks
 * that a room should be created on the next master-server or lobby callback. CreateRoomInternal
 * clears the flag before creating, so only one of those callbacks creates the room. If the client
 * is already in a room, CreateRoom leaves it and sets the flag so the room is created again after
 * the client returns to the master server.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public class PunTest : MonoBehaviourPunCallbacks
{
    [SerializeField] private TMP_Text _text;

    private string _roomName = "SwitchTest";
    private bool _isConnecting;

    void Start()
    {
        if (PhotonNetwork.IsConnected)
        {
            CreateRoom();
        }
        else
        {
            ConnectToPhoton();
        }
    }
    private void Log(string text)
    {
        _text.text += (text + "\n");
    }
    private void ConnectToPhoton()
    {
        Log("Connecting to Photon");
        // ConnectUsingSettings returns whether connecting could start; that result becomes the
        // flag, so if it fails to start no room is created later.
        _isConnecting = PhotonNetwork.ConnectUsingSettings(new AppSettings
        {
            AppIdRealtime = "YOUR_PHOTON_APP_ID",
            AppVersion = WtdConstants.GAME_VERSION,
            FixedRegion = "us"
        });
    }
    private void CreateRoom()
    {
        if (PhotonNetwork.InRoom)
        {
            _isConnecting = true;
            PhotonNetwork.LeaveRoom(true);
            return;
        }

        Log("Creating Room");
        PhotonNetwork.CreateRoom(_roomName, new RoomOptions
        {
            PublishUserId = true,
            MaxPlayers = 10,
        }, null, null);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Log("OnCreateRoomFailed " + message);
    }

    public override void OnJoinedLobby()
    {
        Log("OnJoinedLobby");
        CreateRoomInternal();
    }
    public override void OnConnectedToMaster()
    {
        Log("OnConnectedToMaster");
        CreateRoomInternal();
    }
    private void CreateRoomInternal()
    {
        if (_isConnecting == false)
        {
            return;
        }
        _isConnecting = false;
        CreateRoom();
    }
    public override void OnJoinedRoom()
    {
        Log("Joined room " + PhotonNetwork.CurrentRoom.Name);

        // min_players comes from a constant and client_can_manage from the saved game settings.
        Hashtable properties = new Hashtable
        {
            { "min_players", WtdConstants.MIN_PLAYERS },
            { "client_can_manage", SaveDataManager.Instance.GetGameSettings().allowClientManagement }
        };
        PhotonNetwork.CurrentRoom.SetCustomProperties(properties, null);
    }
}
