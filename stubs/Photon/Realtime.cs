// Stand-in for Photon.Realtime (Photon's load-balancing client, plug-in): rooms, players and their custom
// properties, room/event options and the enums the game reads. The Room and Player objects are the ones the
// in-process server (PhotonServer) keeps; property changes go through PhotonNetwork like a server round trip.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
	public class Player
	{
		internal Room room;

		internal Player(int actorNumber, string nickName, string userId, bool isLocal)
		{
			ActorNumber = actorNumber; NickName = nickName; UserId = userId; IsLocal = isLocal;
		}

		public int ActorNumber { get; internal set; }
		public string NickName { get; set; }
		public string UserId { get; internal set; }
		public bool IsLocal { get; }
		public bool IsMasterClient => room != null && room.MasterClientId == ActorNumber;
		public Hashtable CustomProperties { get; } = new Hashtable();

		/// Outside a room the local values change at once; in a room the change reaches everybody a moment later
		/// (OnPlayerPropertiesUpdate). A non-null expectedValues must match the current values, or nothing changes.
		public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
			=> PhotonNetwork.SetProperties(room, this, propertiesToSet, expectedValues);

		public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
	}

	public class Room
	{
		internal int nextActor = 1;

		internal Room(string name, RoomOptions options)
		{
			Name = name; MaxPlayers = options.MaxPlayers; IsOpen = options.IsOpen; IsVisible = options.IsVisible;
			PublishUserId = options.PublishUserId;
		}

		public string Name { get; }
		public int MaxPlayers { get; set; }
		public bool IsOpen { get; set; }
		public bool IsVisible { get; set; }
		public bool PublishUserId { get; }
		public int MasterClientId { get; internal set; }
		public Hashtable CustomProperties { get; } = new Hashtable();
		public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
		public int PlayerCount => Players.Count;

		/// The change reaches everybody (this client too) a moment later: OnRoomPropertiesUpdate.
		public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
			=> PhotonNetwork.SetProperties(this, null, propertiesToSet, expectedProperties);

		public override string ToString()
			=> $"Room '{Name}' {PlayerCount}/{MaxPlayers} players [{string.Join(", ", Players.Values.OrderBy(p => p.ActorNumber))}] props {CustomProperties}";
	}

	public class RoomOptions
	{
		public int MaxPlayers;
		public bool IsVisible = true;
		public bool IsOpen = true;
		public bool PublishUserId;
	}

	public class TypedLobby { }

	public class AppSettings
	{
		public string AppIdRealtime;
		public string AppVersion;
		public string FixedRegion;
		public ConnectionProtocol Protocol;
	}

	public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

	public class RaiseEventOptions
	{
		public ReceiverGroup Receivers;
		/// When set, the event goes to these actors only (Receivers is not used).
		public int[] TargetActors;
	}

	public interface IOnEventCallback
	{
		void OnEvent(EventData photonEvent);
	}

	public enum DisconnectCause { None, ServerTimeout, ClientTimeout, DisconnectByServerLogic, DisconnectByClientLogic }

	public enum ClientState
	{
		PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, Joining, Joined, Leaving, Disconnecting, Disconnected
	}

	public static class ErrorCode
	{
		public const short GameIdAlreadyExists = 32766;
		public const short GameFull = 32765;
		public const short GameClosed = 32764;
		public const short GameDoesNotExist = 32758;
	}
}
