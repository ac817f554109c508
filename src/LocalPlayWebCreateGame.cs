using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LocalPlayWebCreateGame : MonoBehaviourPunCallbacks
{
	private void Start()
	{
		RoomCodeLabel.Reset();
		
		PhotonNetwork.LocalPlayer.SetIsLocalPlayServer();
		
		FilmGrainBgVideo.Instance.TurnOn();
		
		StartGame();
	}

	public void StartGame()
	{
		if (_creatingRoom)
		{
			return; // We are in the process of creating a room already
		}

		WaitMusic.Instance.Play();
		
		_createGameAttemptCount = 0;
		_creatingRoom = true;
		CreateGameInternal();
	}

	private void CreateGameInternal()
	{
		_roomName = Utils.GetRandomRoomName(4);
		if (PhotonNetwork.IsConnected)
		{
			CreateRoom(); // Already connected, so we can make the room off the callback
		}
		else
		{
			ConnectToPhoton(); // Not connected, so must connect to get the callback
		}
	}

	// Callbacks: See https://doc-api.photonengine.com/en/pun/current/namespace_photon_1_1_pun.html
	private void ConnectToPhoton()
	{
		_isConnecting =
			PhotonNetwork.ConnectUsingSettings(new AppSettings
			{
				AppIdRealtime = "YOUR_PHOTON_APP_ID",
				AppVersion = WtdConstants.GAME_VERSION,
				FixedRegion = "us"
			});
	}

	private void CreateRoom()
	{
		// If we are already in a room, we need to leave, then make the new room in the OnLeftRoom callback
		if (PhotonNetwork.InRoom)
		{
			PhotonNetwork.LeaveRoom();
		}
		else
		{
			byte maxPlayers = 7;
			if (SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers())
			{
				maxPlayers += WtdConstants.MAX_AUDIENCE;
			}
			PhotonNetwork.CreateRoom(_roomName, new RoomOptions {PublishUserId = true, MaxPlayers = maxPlayers});
		}
	}

	public override void OnCreateRoomFailed(short returnCode, string message)
	{
		Debug.LogError("OnCreateRoomFailed " + message);
		_createGameAttemptCount++;

		if (_createGameAttemptCount > WtdConstants.MAX_CREATE_ROOM_ATTEMPTS)
		{
			Debug.Log("Error creating new game, please try again.");
			SceneManager.LoadScene("LocalPlayWebMenu");
		}
		else
		{
			CreateGameInternal();
		}
	}

	public override void OnJoinedLobby()
	{
		CreateRoomInternal();
	}

	public override void OnConnectedToMaster()
	{
		CreateRoomInternal();
	}

	/// <summary>
	///	Only can attempt to create new room after on connection to avoid rooms already existing
	/// </summary>
	private void CreateRoomInternal()
	{
		if (!_isConnecting)
		{
			return;
		}

		_isConnecting = false;
		CreateRoom();
	}

	public override void OnJoinedRoom()
	{
		Debug.Log("Joined room " + PhotonNetwork.CurrentRoom.Name);
		
		// set as local play room
		ExitGames.Client.Photon.Hashtable  props = new ExitGames.Client.Photon.Hashtable();
		props.Add("min_players", WtdConstants.MIN_PLAYERS);
		props.Add("client_can_manage", SaveDataManager.Instance.GetGameSettings().allowClientManagement);
		PhotonNetwork.CurrentRoom.SetCustomProperties(props);

		SceneManager.LoadScene("LocalPlayWebGame");
	}

	#region PrivateVariables

	private bool _creatingRoom;

	private bool _isConnecting;
	private string _roomName;

	private int _createGameAttemptCount;

	#endregion
}
