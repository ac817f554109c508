// Stand-in for the Photon cloud server (no plug-in counterpart): an in-process server holding the rooms. The phones
// are remote players on it, driven from outside the game (the player's typed commands, tests): they join, leave, set
// properties, send events and call RPCs; what the game sends them (events, RPCs, property changes, kicks) is kept in
// Sent and in each phone's Received, and raised through OnSent. The game's callbacks come on the following frames.
//
//   PhotonServer.Reset();                                         // no rooms, client disconnected, log cleared
//   var phone = PhotonServer.Join(null, "Ann", "user-1");         // into the game's current room
//   PhotonServer.SendEvent(phone, 1, "{\"id\":\"a\",\"dub\":\"hi\"}"); // the game's OnEvent, Sender = phone.ActorNumber
//   PhotonServer.OnSent += r => Console.WriteLine(r);             // "12.30s event 7 to Others [2,3]: {...}"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
	/// One thing the game sent to phones. Kind: "event" (Code), "rpc" (Method), "room props", "player props"
	/// (Method = "#actor"), "close" (the phone was kicked), "left" (the game's client left the room).
	public class SentRecord
	{
		public float Time;
		public string Kind;
		public byte Code;
		public string Method;
		public string Receivers;
		public int[] Targets;
		public object Content;

		public override string ToString()
			=> Time.ToString("0.00", CultureInfo.InvariantCulture) + "s " + Kind + (Kind == "event" ? " " + Code : "")
				+ (Method != null ? " " + Method : "") + " to " + Receivers + " [" + string.Join(",", Targets) + "]: "
				+ PhotonServer.Format(Content);
	}

	/// A phone: a remote player in a room of the stand-in server.
	public class RemotePlayer
	{
		public Player Player { get; internal set; }
		public int ActorNumber => Player.ActorNumber;
		public string UserId { get; internal set; }
		/// The room it is in; null once it left or was kicked.
		public Room Room { get; internal set; }
		public bool Kicked { get; internal set; }
		public readonly List<SentRecord> Received = new List<SentRecord>();

		public override string ToString() => Player.ToString();
	}

	public static class PhotonServer
	{
		static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		static readonly List<RemotePlayer> phones = new List<RemotePlayer>();

		public static IReadOnlyDictionary<string, Room> Rooms => rooms;
		/// The phones now in a room.
		public static IReadOnlyList<RemotePlayer> Phones => phones;
		public static readonly List<SentRecord> Sent = new List<SentRecord>();
		public static event Action<SentRecord> OnSent;

		/// No rooms, no phones, an empty log, the game's client disconnected with a fresh LocalPlayer.
		public static void Reset()
		{
			rooms.Clear(); phones.Clear(); Sent.Clear();
			PhotonNetwork.ResetClient();
		}

		/// A phone joins roomName (null: the game's current room); create makes the room if missing, with the phone
		/// as master. Throws when the room doesn't exist, is closed or full. The game gets OnPlayerEnteredRoom.
		public static RemotePlayer Join(string roomName, string nickname, string userId, Hashtable properties = null, bool create = false)
		{
			roomName = roomName ?? PhotonNetwork.CurrentRoom?.Name ?? throw new InvalidOperationException("The game is in no room");
			var player = new Player(0, nickname, null, false);
			if (properties != null) Merge(player.CustomProperties, properties);
			short code = Enter(player, roomName, new RoomOptions { PublishUserId = true }, create, true, out var room);
			if (code != 0) throw new InvalidOperationException($"{Message(code)} ({code})");
			if (room.PublishUserId) player.UserId = userId;
			var phone = new RemotePlayer { Player = player, UserId = userId, Room = room };
			phones.Add(phone);
			if (GameIn(room)) PhotonNetwork.Later(() => PhotonNetwork.Each<MonoBehaviourPunCallbacks>(c => c.OnPlayerEnteredRoom(player)));
			return phone;
		}

		/// The phone leaves its room: the game gets OnPlayerLeftRoom (and OnMasterClientSwitched if it was master).
		public static void Leave(RemotePlayer phone) => Remove(phone.Player);

		/// The phone raises an event to the game: its IOnEventCallback.OnEvent with Sender = the phone's actor number.
		public static void SendEvent(RemotePlayer phone, byte code, object content)
		{
			var room = InRoom(phone);
			if (GameIn(room)) PhotonNetwork.Later(() => PhotonNetwork.DeliverEvent(room, code, content, phone.ActorNumber));
		}

		public static void SetRoomProperties(RemotePlayer phone, Hashtable properties)
		{
			var room = InRoom(phone);
			Merge(room.CustomProperties, properties);
			if (GameIn(room)) PhotonNetwork.Later(() => PhotonNetwork.Each<MonoBehaviourPunCallbacks>(c => c.OnRoomPropertiesUpdate(properties)));
		}

		/// The phone calls a [PunRPC] method of the game by name (on every PhotonView that has it; PhotonMessageInfo
		/// gets Sender = the phone).
		public static void RPC(RemotePlayer phone, string methodName, params object[] args)
		{
			var room = InRoom(phone);
			if (GameIn(room)) PhotonNetwork.Later(() =>
			{
				bool done = false;
				foreach (var view in PhotonView.Live()) done |= PhotonNetwork.ExecuteRpc(view, methodName, args, phone.Player);
				if (!done) UnityEngine.Debug.LogError($"No PhotonView has a (compatible) [PunRPC] method \"{methodName}\"");
			});
		}

		/// Readable text of event content: JSON strings as they are, dictionaries as {k: v}, arrays as [a, b].
		public static string Format(object content)
		{
			switch (content)
			{
				case null: return "null";
				case string s: return s;
				case bool b: return b ? "true" : "false";
				case byte[] bytes: return $"byte[{bytes.Length}]";
				case System.Collections.IDictionary d: return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => Format(k) + ": " + Format(d[k]))) + "}";
				case System.Collections.IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
				default: return Convert.ToString(content, CultureInfo.InvariantCulture);
			}
		}

		// ---- used by the game's client (PhotonNetwork) ----
		static bool GameIn(Room room) => room != null && PhotonNetwork.CurrentRoom == room;

		static Room InRoom(RemotePlayer phone) => phone.Room ?? throw new InvalidOperationException(phone + " is in no room");

		internal static short Enter(Player player, string name, RoomOptions options, bool create, bool join, out Room room)
		{
			if (!rooms.TryGetValue(name, out room))
			{
				if (!create) return ErrorCode.GameDoesNotExist;
				rooms[name] = room = new Room(name, options ?? new RoomOptions());
			}
			else if (!join) { room = null; return ErrorCode.GameIdAlreadyExists; }
			else if (!room.IsOpen) { room = null; return ErrorCode.GameClosed; }
			else if (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers) { room = null; return ErrorCode.GameFull; }
			player.ActorNumber = room.nextActor++;
			player.room = room;
			room.Players[player.ActorNumber] = player;
			if (!room.Players.ContainsKey(room.MasterClientId)) room.MasterClientId = player.ActorNumber;
			return 0;
		}

		internal static string Message(short code) => code switch
		{
			ErrorCode.GameDoesNotExist => "Game does not exist",
			ErrorCode.GameIdAlreadyExists => "A game with the specified id already exist.",
			ErrorCode.GameClosed => "Game closed",
			ErrorCode.GameFull => "Game full",
			_ => "Error " + code
		};

		/// A player leaves its room (a phone leaving or kicked, or the game's client); the master passes to the lowest
		/// actor number left; an empty room goes.
		internal static void Remove(Player player)
		{
			var room = player.room;
			if (room == null) return;
			room.Players.Remove(player.ActorNumber);
			player.room = null;
			var phone = phones.Find(p => p.Player == player);
			if (phone != null) { phone.Room = null; phones.Remove(phone); }
			Player master = null;
			if (room.MasterClientId == player.ActorNumber)
			{
				master = room.Players.Values.OrderBy(p => p.ActorNumber).FirstOrDefault();
				room.MasterClientId = master?.ActorNumber ?? 0;
			}
			if (room.PlayerCount == 0) rooms.Remove(room.Name);
			if (player.IsLocal) Record("left", 0, null, null, "Others", room.Players.Values);
			else if (GameIn(room)) PhotonNetwork.Later(() =>
			{
				PhotonNetwork.Each<MonoBehaviourPunCallbacks>(c => c.OnPlayerLeftRoom(player));
				if (master != null) PhotonNetwork.Each<MonoBehaviourPunCallbacks>(c => c.OnMasterClientSwitched(master));
			});
		}

		/// Keeps what the game sent to the phones among the recipients (nothing when none is a phone).
		internal static void Record(string kind, byte code, string method, object content, string receivers, IEnumerable<Player> to)
		{
			var targets = to.Where(p => !p.IsLocal).OrderBy(p => p.ActorNumber).ToList();
			if (targets.Count == 0) return;
			var record = new SentRecord
			{
				Time = UnityEngine.Time.realtimeSinceStartup, Kind = kind, Code = code, Method = method,
				Receivers = receivers, Targets = targets.Select(p => p.ActorNumber).ToArray(), Content = content
			};
			Sent.Add(record);
			foreach (var p in targets) phones.Find(x => x.Player == p)?.Received.Add(record);
			OnSent?.Invoke(record);
		}

		internal static void Kick(Player player)
		{
			var phone = phones.Find(p => p.Player == player);
			if (phone != null) phone.Kicked = true;
			Record("close", 0, null, null, "#" + player.ActorNumber, new[] { player });
			Remove(player);
		}

		/// Photon's property update: a null value removes the key.
		internal static void Merge(Hashtable target, Hashtable changes)
		{
			foreach (var kv in changes)
				if (kv.Value == null) target.Remove(kv.Key);
				else target[kv.Key] = kv.Value;
		}

		/// Players of the room that an event/RPC with these receivers reaches.
		internal static List<Player> Select(Room room, Player sender, ReceiverGroup group, int[] targetActors)
		{
			if (targetActors != null) return room.Players.Values.Where(p => targetActors.Contains(p.ActorNumber)).ToList();
			switch (group)
			{
				case ReceiverGroup.All: return room.Players.Values.ToList();
				case ReceiverGroup.MasterClient: return room.Players.Values.Where(p => p.ActorNumber == room.MasterClientId).ToList();
				default: return room.Players.Values.Where(p => p != sender).ToList();
			}
		}
	}
}
