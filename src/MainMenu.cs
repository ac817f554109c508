using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

public class MainMenu : MonoBehaviourPunCallbacks
{
    private const string _gameVersion = "1.0";
    private const string LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; // randomly generate room from these letters

    [SerializeField] private TMP_InputField _nameInput;

    [SerializeField] private TMP_InputField _roomInput;

    [SerializeField] private Button _joinGameButton;

    [SerializeField] private Button _startGameButton;
    [SerializeField] private TMP_Text _errorText;


    [SerializeField] private GameObject _menu;
    [SerializeField] private GameObject _loading;

    private bool _isConnecting; // indicate if we are trying to connect so that we can connect again on disconnect.
    private bool _creatingRoom; // used to detect when in process of creating a new room
    private string _roomName; // name of the room we are joining or creating
    private int _createGameAttemptCount; // used to track how many create game attempts we have made
    private Selectable[] _selectables;

    #region UNITY_METHODS

    private void Awake()
    {
        // put into list so that we can support tabbing (below)
        _selectables = new Selectable[]{_nameInput, _roomInput, _joinGameButton, _startGameButton};
        PlayerPrefs.SetInt("UnitySelectMonitor", 1); // sets virtual monitor a 2
        Screen.SetResolution(1920, 1080, false); // set resolution to 1920x1080
        _menu.SetActive(true);
        _loading.SetActive(false);
        _errorText.text = "";
        _roomInput.onValidateInput += delegate(string s, int i, char c) { return char.ToUpper(c); };
        _nameInput.text = PlayerPrefs.GetString("nickname", "");
        PhotonNetwork.GameVersion = _gameVersion; // to connect to master server
        PhotonNetwork.AutomaticallySyncScene = true;
    }

    private void Start()
    {
        _nameInput.Select();
    }

    private void Update()
    {
        CheckForTab();
    }

    private void CheckForTab()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            int indexFound = -1;
            for (int i = 0; i < _selectables.Length; i++)
            {
                if (EventSystem.current.currentSelectedGameObject == _selectables[i].gameObject)
                    indexFound = i;
            }

            if (indexFound < 0) // this shouldn't happen
                return;
            indexFound++;
            if (indexFound >= _selectables.Length)
                indexFound = 0;
            _selectables[indexFound].Select();
        }
    }

    #endregion

    #region UI_CALLBACKS

    public void JoinGame()
    {
        _creatingRoom = false;
        if (string.IsNullOrWhiteSpace(_nameInput.text))
        {
            _errorText.text = "Please enter a name.";
            return;
        }
        
        if (string.IsNullOrWhiteSpace(_roomInput.text))
        {
            _errorText.text = "Please enter a room.";
            return;
        }

        SetNickname();
        _errorText.text = ""; // remove any error messages
        _roomName = _roomInput.text.Trim();
        if (PhotonNetwork.IsConnected)
        {
            JoinRoom();
        }
        else
        {
            ConnectToPhoton();
        }

        _menu.SetActive(false);
        _loading.SetActive(true);
    }

    public void CreateGame()
    {
        if (string.IsNullOrWhiteSpace(_nameInput.text))
        {
            _errorText.text = "Please enter a name.";
            return;
        }

        SetNickname();
        _createGameAttemptCount = 0;
        CreateGameInternal();
    }

    private void SetNickname()
    {
        string name = _nameInput.text.Trim();
        PhotonNetwork.NickName = name;
        PlayerPrefs.SetString("nickname", name);
    }

    private void CreateGameInternal()
    {
        _creatingRoom = true;
        _menu.SetActive(false);
        _loading.SetActive(true);
        _errorText.text = "";
        _roomName = "";
        for (int i = 0; i < 4; i++)
        {
            _roomName += LETTERS[Random.Range(0, LETTERS.Length)];
        }
        if (PhotonNetwork.IsConnected)
        {
            CreateRoom();
        }
        else
        {
            ConnectToPhoton();
        }
    }

    #endregion
    
    #region PHOTON_METHODS

    private void ConnectToPhoton()
    {
        _isConnecting = PhotonNetwork.ConnectUsingSettings(); // now on to OnConnectedToMaster
    }

    private void CreateRoom()
    {
        RoomOptions roomOptions = new RoomOptions {PublishUserId = true};
        PhotonNetwork.CreateRoom(_roomName, roomOptions); // OnCreatedRoom, OnJoinedRoom, or OnCreateRoomFailed
    }

    private void JoinRoom()
    {
        PhotonNetwork.JoinRoom(_roomName); // OnJoinedRoom or OnJoinRoomFailed
    }

    #endregion

    #region PUN CALLBACKS

    public override void OnConnectedToMaster()
    {
        // called when client connects to server (either from PhotonNetwork.ConnectUsingSettings or on disconnect if we attempt reconnect)
        if (_isConnecting)
        {
            _isConnecting = false;
            if (_creatingRoom)
                CreateRoom();
            else
                JoinRoom();
        }
    }

    public override void OnJoinedRoom()
    {
        // called when entering a room (by creating or joining it)
        Debug.Log("Joined room " + PhotonNetwork.CurrentRoom.Name);
        if (PhotonNetwork.IsMasterClient)
        {
            // not needed, but to make sure all clients are on the same scene
            PhotonNetwork.LoadLevel("Game");
        }
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        _menu.SetActive(true);
        _loading.SetActive(false);
        Debug.LogError("OnJoinRoomFailed " + message);
        _errorText.text = "Unable to join room " + _roomName;
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.LogError("OnCreateRoomFailed " + message);
        _createGameAttemptCount++;
        if (_createGameAttemptCount > 3) // guard against infinite loop so create up to 4 room codes before failing
        {
            _errorText.text = "Error creating new game, please try again.";
            _menu.SetActive(true);
            _loading.SetActive(false);
        }
        else
        {
            CreateGameInternal();
        }
    }

    #endregion
}
