// Stand-in for PUN 2's components and RPC types (Photon.Pun, plug-in): MonoBehaviourPun(Callbacks), PhotonView with
// RPC(), PhotonMessageInfo, [PunRPC], RpcTarget. Callback targets register in OnEnable and leave in OnDisable, as in PUN.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
	[System.AttributeUsage(System.AttributeTargets.Method)]
	public class PunRPC : System.Attribute { }

	public enum RpcTarget { All = 0, Others = 1, MasterClient = 2 }

	public struct PhotonMessageInfo
	{
		public readonly Player Sender;
		public readonly PhotonView photonView;

		public PhotonMessageInfo(Player player, int timestamp, PhotonView view)
		{
			Sender = player; photonView = view;
		}
	}

	public class PhotonView : MonoBehaviour
	{
		static int lastViewId;
		static readonly List<PhotonView> views = new List<PhotonView>();

		public int ViewID { get; set; }

		void Awake()
		{
			if (ViewID == 0) ViewID = ++lastViewId;
			views.Add(this);
		}

		void OnDestroy() => views.Remove(this);

		/// Views not destroyed (the registry drops the others).
		internal static List<PhotonView> Live()
		{
			views.RemoveAll(v => v == null);
			return new List<PhotonView>(views);
		}

		/// All: runs here at once and goes to the others; Others: to the others only; MasterClient: to the master
		/// (here at once when this client is the master). What goes to phones is kept by PhotonServer.
		public void RPC(string methodName, RpcTarget target, params object[] parameters)
			=> PhotonNetwork.RPC(this, methodName, target, parameters);
	}

	public class MonoBehaviourPun : MonoBehaviour
	{
		PhotonView pvCache;

		/// The PhotonView on this object (added when the scene data left it out).
		public PhotonView photonView
		{
			get
			{
				if (pvCache == null) pvCache = GetComponent<PhotonView>();
				if (pvCache == null) pvCache = gameObject.AddComponent<PhotonView>();
				return pvCache;
			}
		}
	}

	public class MonoBehaviourPunCallbacks : MonoBehaviourPun
	{
		public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
		public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

		public virtual void OnConnected() { }
		public virtual void OnConnectedToMaster() { }
		public virtual void OnDisconnected(DisconnectCause cause) { }
		public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnCreateRoomFailed(short returnCode, string message) { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnJoinRoomFailed(short returnCode, string message) { }
		public virtual void OnLeftRoom() { }
		public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
		public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
		public virtual void OnMasterClientSwitched(Player newMasterClient) { }
		public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
		public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
	}
}
