// Stand-in for ExitGames.Client.Photon (Photon's client library, plug-in): the Hashtable used for properties and
// event content, SendOptions, EventData as the game's IOnEventCallback gets it, ConnectionProtocol.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// Photon's Hashtable: a Dictionary<object, object> where a missing key reads as null.
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }
		public Hashtable(int capacity) : base(capacity) { }

		public new object this[object key]
		{
			get { TryGetValue(key, out var value); return value; }
			set { base[key] = value; }
		}

		public override string ToString() => global::Photon.Realtime.PhotonServer.Format(this);
	}

	public struct SendOptions
	{
		public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
		public bool Reliability;
	}

	/// An event as the receiving client sees it: its code, content and the sender's actor number.
	public class EventData
	{
		public byte Code;
		public object CustomData { get; set; }
		public int Sender { get; set; }

		public override string ToString() => $"Event {Code} from #{Sender}: {(global::Photon.Realtime.PhotonServer.Format(CustomData))}";
	}

	public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1 }
}
