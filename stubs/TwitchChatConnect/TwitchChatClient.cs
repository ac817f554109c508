// Stand-in for the TwitchChatConnect plug-in's chat client (TwitchChatConnect.Client.TwitchChatClient). It is compiled
// into the game's assembly (see Game.csproj) because it builds the plug-in's data classes that ship in
// src/TwitchChatConnect. No IRC: Init "connects" on a later frame when the config is valid and its token belongs to a
// Twitch account of the TwitchApi stand-in; chat lines are injected with Receive(user, message) and raised on the next
// frame; what the bot sends is kept in SentMessages and logged as "[twitch bot] ...".
using System.Collections.Generic;
using TwitchApi;
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;
using TwitchChatConnect.Manager;
using UnityEngine;

namespace TwitchChatConnect.Client
{
	public class TwitchChatClient : MonoBehaviour
	{
		public delegate void OnSuccess();
		public delegate void OnError(string message);
		public delegate void OnChatMessageReceived(TwitchChatMessage chatMessage);
		public delegate void OnChatCommandReceived(TwitchChatCommand chatCommand);

		public OnChatMessageReceived onChatMessageReceived;
		public OnChatCommandReceived onChatCommandReceived;

		/// <summary>Every message the bot sent, in order.</summary>
		public readonly List<string> SentMessages = new List<string>();

		const string CommandPrefix = "!";
		static TwitchChatClient _instance;
		System.Action _pendingInit;
		int _pendingFrame;
		bool _connected;
		readonly Queue<(string user, string message)> _incoming = new Queue<(string, string)>();

		static TwitchChatClient() => TwitchApiStandIn.EnsureRegistered();

		public static TwitchChatClient instance
		{
			get
			{
				if (_instance == null)
				{
					var holder = new GameObject("TwitchChatClient");
					DontDestroyOnLoad(holder);
					_instance = holder.AddComponent<TwitchChatClient>();
				}
				return _instance;
			}
		}

		private void Awake()
		{
			if (_instance == null) _instance = this;
		}

		public void Init(TwitchConnectConfig config, OnSuccess onSuccess, OnError onError)
		{
			Disconnect();
			_pendingFrame = Time.frameCount;
			_pendingInit = () =>
			{
				if (config == null || !config.IsValid())
				{
					onError("TwitchConnectConfig no es valida");
					return;
				}
				string login = config.UserToken.StartsWith("oauth:") ? TwitchApiStandIn.LoginForToken(config.UserToken) : null;
				if (login == null)
				{
					onError("Login autenticacion fallida");
					return;
				}
				_connected = true;
				Debug.Log("[twitch] " + login + " joined #" + config.ChannelName);
				onSuccess();
			};
		}

		public bool IsConnected() => _connected;

		public bool IsAuthenticated() => _connected;

		public void Disconnect()
		{
			_connected = false;
			_pendingInit = null;
			_incoming.Clear();
		}

		public bool SendChatMessage(string message)
		{
			if (!_connected) return false;
			SentMessages.Add(message);
			Debug.Log("[twitch bot] " + message);
			return true;
		}

		/// <summary>Injects a chat line from a viewer; it is raised on the next frame (a command when it starts with "!").
		/// False when the client is not connected to a channel.</summary>
		public bool Receive(string user, string message)
		{
			if (!_connected) return false;
			_incoming.Enqueue((user, message));
			return true;
		}

		private void Update()
		{
			if (_pendingInit != null && _pendingFrame != Time.frameCount)
			{
				var init = _pendingInit;
				_pendingInit = null;
				init();
			}
			while (_connected && _incoming.Count > 0)
			{
				var (name, message) = _incoming.Dequeue();
				TwitchUser user = TwitchUserManager.GetUser(name);
				if (user.Id == null) user.SetData(TwitchApiStandIn.UserId(name), name, false);  // IRC tags user-id, display-name
				if (message.StartsWith(CommandPrefix)) onChatCommandReceived?.Invoke(new TwitchChatCommand(user, message, 0));
				else onChatMessageReceived?.Invoke(new TwitchChatMessage(user, message, 0));
			}
		}
	}
}
