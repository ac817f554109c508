// Stand-in for Photon.Pun.PhotonNetwork (PUN 2, plug-in): the game's client of the in-process server (PhotonServer).
// Operations are answered on the following frames through a hidden DontDestroyOnLoad object's Update, like the real
// client's service loop: connect -> OnConnected, OnConnectedToMaster; CreateRoom/JoinRoom -> OnCreatedRoom,
// OnJoinedRoom or the failure callbacks; events, property changes and phones' comings and goings likewise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
	public static class PhotonNetwork
	{
		public static string GameVersion { get; set; }
		public static bool AutomaticallySyncScene { get; set; }
		public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
		public static Player LocalPlayer { get; private set; } = new Player(-1, "", null, true);
		public static Room CurrentRoom { get; private set; }

		public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
		public static bool IsConnected => NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected;
		public static bool InRoom => NetworkClientState == ClientState.Joined;
		public static bool IsMasterClient => InRoom && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
		public static Player[] PlayerList => CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();

		// ---- connection ----
		public static bool ConnectUsingSettings() => Connect();
		/// <summary>
		/// The AppSettings argument is ignored, so no app id, region or server address is read,
		/// unlike PUN, which connects with those settings.
		/// </summary>
		public static bool ConnectUsingSettings(AppSettings appSettings) => Connect();

		static bool Connect()
		{
			if (IsConnected)
			{
				Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + NetworkClientState);
				return false;
			}
			NetworkClientState = ClientState.ConnectingToMasterServer;
			Later(() => { if (NetworkClientState == ClientState.ConnectingToMasterServer) Each<MonoBehaviourPunCallbacks>(c => c.OnConnected()); });
			Later(ReachMaster, 3);
			return true;
		}

		static void ReachMaster()
		{
			if (NetworkClientState != ClientState.ConnectingToMasterServer) return;
			if (LocalPlayer.UserId == null) LocalPlayer.UserId = Guid.NewGuid().ToString();
			NetworkClientState = ClientState.ConnectedToMasterServer;
			Each<MonoBehaviourPunCallbacks>(c => c.OnConnectedToMaster());
		}

		public static void Disconnect()
		{
			if (!IsConnected) return;
			NetworkClientState = ClientState.Disconnecting;
			Later(() => Drop(DisconnectCause.DisconnectByClientLogic));
		}

		internal static void Drop(DisconnectCause cause)
		{
			if (!IsConnected) return;
			bool wasInRoom = CurrentRoom != null;
			if (wasInRoom) ExitRoom();
			NetworkClientState = ClientState.Disconnected;
			if (wasInRoom) Each<MonoBehaviourPunCallbacks>(c => c.OnLeftRoom());
			Each<MonoBehaviourPunCallbacks>(c => c.OnDisconnected(cause));
		}

		// ---- matchmaking ----
		public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
			=> Matchmake("CreateRoom", roomName ?? Guid.NewGuid().ToString(), roomOptions, true, false);

		/// <summary>
		/// expectedUsers is ignored, so no slots are reserved for those users as PUN does;
		/// CreateRoom and JoinOrCreateRoom likewise ignore typedLobby and expectedUsers.
		/// </summary>
		public static bool JoinRoom(string roomName, string[] expectedUsers = null)
			=> Matchmake("JoinRoom", roomName, null, false, true);

		public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
			=> Matchmake("JoinOrCreateRoom", roomName, roomOptions, true, true);

		static bool Matchmake(string op, string roomName, RoomOptions options, bool create, bool join)
		{
			if (NetworkClientState != ClientState.ConnectedToMasterServer)
			{
				Debug.LogError(op + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnConnectedToMaster. State: " + NetworkClientState);
				return false;
			}
			NetworkClientState = ClientState.Joining;
			Later(() =>
			{
				if (NetworkClientState != ClientState.Joining) return;
				bool existed = PhotonServer.Rooms.ContainsKey(roomName);
				short code = PhotonServer.Enter(LocalPlayer, roomName, options, create, join, out var room);
				if (code != 0)
				{
					NetworkClientState = ClientState.ConnectedToMasterServer;
					string message = PhotonServer.Message(code);
					if (join) Each<MonoBehaviourPunCallbacks>(c => c.OnJoinRoomFailed(code, message));
					else Each<MonoBehaviourPunCallbacks>(c => c.OnCreateRoomFailed(code, message));
					return;
				}
				CurrentRoom = room;
				NetworkClientState = ClientState.Joined;
				if (!existed) Each<MonoBehaviourPunCallbacks>(c => c.OnCreatedRoom());
				Each<MonoBehaviourPunCallbacks>(c => c.OnJoinedRoom());
				// A client that syncs scenes loads the room's scene as its master published it (PUN's LoadLevelIfSynced).
				if (AutomaticallySyncScene && !IsMasterClient && room.CustomProperties["curScn"] is string scene) SceneManager.LoadScene(scene);
			});
			return true;
		}

		/// Leaves the room: OnLeftRoom, then (back on the master server) OnConnectedToMaster.
		public static bool LeaveRoom(bool becomeInactive = true)
		{
			// becomeInactive is ignored, and the player is removed from the room, whereas PUN
			// keeps it as an inactive player when the room's PlayerTtl allows.
			if (!InRoom)
			{
				Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: not in a room. State: " + NetworkClientState);
				return false;
			}
			NetworkClientState = ClientState.Leaving;
			Later(() =>
			{
				if (NetworkClientState != ClientState.Leaving) return;
				ExitRoom();
				NetworkClientState = ClientState.ConnectingToMasterServer;
				Each<MonoBehaviourPunCallbacks>(c => c.OnLeftRoom());
				Later(ReachMaster, 2);
			});
			return true;
		}

		static void ExitRoom()
		{
			PhotonServer.Remove(LocalPlayer);
			CurrentRoom = null;
			LocalPlayer.ActorNumber = -1;
		}

		/// Loads the scene (the engine's SceneManager); as master with AutomaticallySyncScene, also publishes it in the
		/// room property "curScn" for the clients to follow.
		public static void LoadLevel(string levelName)
		{
			if (AutomaticallySyncScene && IsMasterClient) SetProperties(CurrentRoom, null, new Hashtable { { "curScn", levelName } }, null);
			SceneManager.LoadScene(levelName);
		}

		// ---- in room ----
		public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
		{
			if (!InRoom)
			{
				Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room");
				return false;
			}
			// Only Receivers and TargetActors are used. sendOptions and the options' caching and
			// interest group are ignored, so nothing is cached for later joiners as PUN's event
			// cache would do.
			var options = raiseEventOptions ?? new RaiseEventOptions();
			var room = CurrentRoom;
			var to = PhotonServer.Select(room, LocalPlayer, options.Receivers, options.TargetActors);
			string receivers = options.TargetActors != null ? "actors " + string.Join(",", options.TargetActors) : options.Receivers.ToString();
			PhotonServer.Record("event", eventCode, null, eventContent, receivers, to);
			if (to.Contains(LocalPlayer)) Later(() => DeliverEvent(room, eventCode, eventContent, LocalPlayer.ActorNumber));
			return true;
		}

		internal static void DeliverEvent(Room room, byte code, object content, int sender)
		{
			if (CurrentRoom != room) return;
			var data = new EventData { Code = code, CustomData = content, Sender = sender };
			Each<IOnEventCallback>(c => c.OnEvent(data));
		}

		/// Only the master client may kick: the phone is disconnected and removed (OnPlayerLeftRoom follows).
		public static bool CloseConnection(Player kickPlayer)
		{
			if (!IsMasterClient)
			{
				Debug.LogError("CloseConnection: Only the master client can kick another player.");
				return false;
			}
			if (kickPlayer == null || kickPlayer.IsLocal || !CurrentRoom.Players.ContainsValue(kickPlayer))
			{
				Debug.LogError("CloseConnection: No such player connected!");
				return false;
			}
			PhotonServer.Kick(kickPlayer);
			return true;
		}

		/// Room or player properties (player == null: the room's). Outside a room a player's own values change at once.
		internal static bool SetProperties(Room room, Player player, Hashtable properties, Hashtable expected)
		{
			if (properties == null || properties.Count == 0) return false;
			if (room == null && player != null)
			{
				PhotonServer.Merge(player.CustomProperties, properties);
				return true;
			}
			if (!InRoom || room != CurrentRoom)
			{
				Debug.LogWarning("SetCustomProperties failed: the client is not in that room.");
				return false;
			}
			var changes = new Hashtable();
			foreach (var kv in properties) changes[kv.Key] = kv.Value;
			var target = player == null ? room.CustomProperties : player.CustomProperties;
			Later(() =>
			{
				if (expected != null && expected.Any(kv => !Equals(target[kv.Key], kv.Value))) return;
				PhotonServer.Merge(target, changes);
				PhotonServer.Record(player == null ? "room props" : "player props", 0, player == null ? null : "#" + player.ActorNumber,
					changes, "All", room.Players.Values);
				if (CurrentRoom != room) return;
				if (player == null) Each<MonoBehaviourPunCallbacks>(c => c.OnRoomPropertiesUpdate(changes));
				else Each<MonoBehaviourPunCallbacks>(c => c.OnPlayerPropertiesUpdate(player, changes));
			});
			return true;
		}

		// ---- RPCs ----
		internal static void RPC(PhotonView view, string methodName, RpcTarget target, object[] parameters)
		{
			if (!InRoom)
			{
				Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
				return;
			}
			// Any target other than All and Others reaches only the master client here, and
			// nothing is buffered. That includes PUN's AllBuffered, OthersBuffered and the
			// ViaServer variants, which PUN delivers to all or the other players.
			var group = target == RpcTarget.All ? ReceiverGroup.All : target == RpcTarget.Others ? ReceiverGroup.Others : ReceiverGroup.MasterClient;
			var to = PhotonServer.Select(CurrentRoom, LocalPlayer, group, null);
			PhotonServer.Record("rpc", 0, methodName, parameters, target.ToString(), to);
			if (to.Contains(LocalPlayer) && !ExecuteRpc(view, methodName, parameters, LocalPlayer))
				Debug.LogError($"PhotonView with ID {view.ViewID} has no (compatible) method \"{methodName}\" marked with the [PunRPC] property!");
		}

		/// Calls the [PunRPC] method of that name on each component of the view's object whose parameters fit the
		/// arguments (plus an optional trailing PhotonMessageInfo). False when none fits.
		internal static bool ExecuteRpc(PhotonView view, string methodName, object[] args, Player sender)
		{
			args = args ?? new object[0];
			bool done = false;
			foreach (var behaviour in view.GetComponents<MonoBehaviour>())
			{
				var method = FindRpc(behaviour.GetType(), methodName, args);
				if (method == null) continue;
				var call = args;
				// The message info's timestamp is this process's realtimeSinceStartup in
				// milliseconds, not the server timestamp PUN puts in PhotonMessageInfo.
				if (method.GetParameters().Length > args.Length)
					call = args.Append(new PhotonMessageInfo(sender, (int)(UnityEngine.Time.realtimeSinceStartup * 1000), view)).ToArray();
				done = true;
				try { method.Invoke(behaviour, call); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
			return done;
		}

		static MethodInfo FindRpc(Type type, string name, object[] args)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(flags))
				{
					if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
					var ps = m.GetParameters();
					int n = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? args.Length : ps.Length;
					if (n != args.Length) continue;
					bool fits = true;
					for (int i = 0; i < n; i++)
						fits &= args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
					if (fits) return m;
				}
			return null;
		}

		// ---- callbacks and the service loop ----
		static readonly List<object> targets = new List<object>();
		static readonly List<(int due, Action action)> queue = new List<(int, Action)>();
		static int frame;
		static PhotonHandler handler;

		public static void AddCallbackTarget(object target)
		{
			if (!targets.Contains(target)) targets.Add(target);
		}

		public static void RemoveCallbackTarget(object target) => targets.Remove(target);

		internal static void Each<T>(Action<T> call) where T : class
		{
			targets.RemoveAll(t => t is Object o && o == null);
			foreach (var target in targets.ToArray())
			{
				if (!(target is T t) || !targets.Contains(target) || (target is Object o && o == null)) continue;
				try { call(t); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		/// Runs the action on a later frame (from the hidden handler's Update), never inside the caller.
		internal static void Later(Action action, int frames = 1)
		{
			queue.Add((frame + frames, action));
			if (handler != null) return;
			var go = new GameObject("PhotonMono");
			handler = go.AddComponent<PhotonHandler>();
			Object.DontDestroyOnLoad(go);
		}

		internal static void Service()
		{
			frame++;
			var due = queue.Where(q => q.due <= frame).ToList();
			queue.RemoveAll(q => q.due <= frame);
			foreach (var q in due)
			{
				try { q.action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal static void ResetClient()
		{
			queue.Clear();
			targets.RemoveAll(t => t is Object o && o == null);
			PhotonView.Live();
			NetworkClientState = ClientState.PeerCreated;
			CurrentRoom = null;
			LocalPlayer = new Player(-1, "", null, true);
			GameVersion = null;
			AutomaticallySyncScene = false;
		}
	}

	internal class PhotonHandler : MonoBehaviour
	{
		void Update() => PhotonNetwork.Service();
	}
}
