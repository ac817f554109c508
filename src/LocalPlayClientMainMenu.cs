/*
 * Join screen for local play: the player enters a name and a room code, and the menu connects to
 * Photon if needed and then joins that room. Connecting happens asynchronously, so JoinGame only
 * starts the connection and OnConnectedToMaster completes the join. A failed join shows Photon's
 * message and brings the menu back. Tab moves focus through the name field, the room field and the
 * join button.
 */
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LocalPlayClientMainMenu : PunCallbackSingleton<LocalPlayClientMainMenu>
{
    [SerializeField] private TMP_InputField _nameInput;
    [SerializeField] private TMP_InputField _roomInput;
    [SerializeField] private Button _joinGameButton;
    [SerializeField] private TMP_Text _errorText;
    [SerializeField] private GameObject _menu;
    [SerializeField] private GameObject _loading;

    private string _roomName;
    private bool _isConnecting;
    Selectable[] _selectables;
    
    void Awake()
    {
        _selectables = new Selectable[]
        {
            _nameInput,
            _roomInput,
            _joinGameButton
        };
        _loading.SetActive(false);
        _errorText.text = "";
        // Turns every typed character into uppercase, so room codes are always entered in
        // capitals.
        _roomInput.onValidateInput += delegate(string s, int i, char c)
        {
            return char.ToUpper(c);
        };
        // Pre-fills the name saved by SetNickname on an earlier join.
        _nameInput.text = PlayerPrefs.GetString("nickname", "");
        // Photon only matches clients that use the same GameVersion, so this has to equal the
        // server menu's value.
        PhotonNetwork.GameVersion = LocalPlayServerMainMenu.GAME_VERSION;
        // Makes this client follow scene loads made by the room's master client.
        PhotonNetwork.AutomaticallySyncScene = true;
        _joinGameButton.onClick.AddListener(JoinGame);
    }

    void Update()
    {
        CheckForTab();
    }

    //Changes currently focused selectable when user tabs from one object to the next
    private void CheckForTab()
    {
        if (!Input.GetKeyDown(KeyCode.Tab))
        {
            return;
        }

        int currentSelectableIndex = -1;
        for (int i = 0; i < _selectables.Length; i++)
        {
            if (EventSystem.current.currentSelectedGameObject == _selectables[i].gameObject)
            {
                currentSelectableIndex = i;
            }
        }

        // If focus is on none of these three controls, Tab does nothing.
        if (currentSelectableIndex < 0)
        {
            return;
        }

        // Wraps from the join button back to the name field.
        currentSelectableIndex++;
        if (currentSelectableIndex >= _selectables.Length)
        {
            currentSelectableIndex = 0;
        }
        
        _selectables[currentSelectableIndex].Select();
    }

    public void JoinGame()
    {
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
        _errorText.text = "";
        _roomName = _roomInput.text.Trim();
        // With an existing connection, the menu joins at once; otherwise the join waits for
        // OnConnectedToMaster.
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

    private void SetNickname()
    {
        string nickname = _nameInput.text.Trim();
        PhotonNetwork.NickName = nickname;
        PlayerPrefs.SetString("nickname", nickname);
    }

    private void ConnectToPhoton()
    {
        // Records whether the connection attempt started, which OnConnectedToMaster checks before
        // joining.
        _isConnecting = PhotonNetwork.ConnectUsingSettings();
    }

    private void JoinRoom()
    {
        PhotonNetwork.JoinRoom(_roomName);
    }

    public override void OnConnectedToMaster()
    {
        // Ignores connections to the master server that this menu did not start.
        if (!_isConnecting)
        {
            return;
        }

        _isConnecting = false;
        JoinRoom();
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        // Shows Photon's failure message and restores the form so the user can try again.
        _errorText.text = message;
        _menu.SetActive(true);
        _loading.SetActive(false);
    }
}
