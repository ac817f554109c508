// Stand-in for Steamworks.NET (and its sample SteamManager): always initialized, the local user id comes from the
// setting STEAM_USER_ID, the app id from STEAM_APP_ID (default 480); stats and achievements are kept per user in
// <persistent data path>/steam_stats_<user id>.txt ("NAME=value" per stat, "NAME" per achievement), read when the game
// requests its stats and written when it stores them. Callbacks are queued and delivered by SteamManager's Update (one
// frame later), as SteamAPI.RunCallbacks does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public override string ToString() => m_SteamID.ToString();
	}

	public struct CGameID
	{
		public ulong m_GameID;
		public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
		public static explicit operator ulong(CGameID id) => id.m_GameID;
	}

	public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
		public CSteamID m_steamIDUser;
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		static readonly List<Callback<T>> registered = new List<Callback<T>>();
		readonly DispatchDelegate handler;

		Callback(DispatchDelegate handler) { this.handler = handler; }

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T>(func);
			registered.Add(callback);
			return callback;
		}

		internal static void Dispatch(T param)
		{
			foreach (var callback in registered.ToArray())
			{
				// A handler on a destroyed component is dropped, as the registration would have died with it.
				if (callback.handler.Target is UnityEngine.Object owner && owner == null) registered.Remove(callback);
				else callback.handler(param);
			}
		}
	}

	internal static class SteamAPI
	{
		static readonly Queue<(int frame, Action deliver)> pending = new Queue<(int, Action)>();
		internal static void Post(Action deliver) => pending.Enqueue((Time.frameCount, deliver));
		internal static void RunCallbacks()
		{
			while (pending.Count > 0 && pending.Peek().frame != Time.frameCount) pending.Dequeue().deliver();
		}

		internal static ulong Setting(string name, ulong fallback) =>
			ulong.TryParse(Environment.GetEnvironmentVariable(name), out var v) ? v : fallback;
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() => new AppId_t((uint)SteamAPI.Setting("STEAM_APP_ID", 480));
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => new CSteamID(SteamAPI.Setting("STEAM_USER_ID", 76561190000000001UL));
	}

	public static class SteamUserStats
	{
		static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
		static readonly HashSet<string> achieved = new HashSet<string>();

		static string FilePath => Path.Combine(Application.persistentDataPath, "steam_stats_" + SteamUser.GetSteamID() + ".txt");

		public static bool RequestCurrentStats()
		{
			stats.Clear();
			achieved.Clear();
			foreach (var line in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0])
			{
				var parts = line.Split('=');
				if (parts.Length > 1) stats[parts[0]] = int.Parse(parts[1]);
				else achieved.Add(line);
			}
			var result = new UserStatsReceived_t
			{
				m_nGameID = (ulong)new CGameID(SteamUtils.GetAppID()), m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID()
			};
			SteamAPI.Post(() => Callback<UserStatsReceived_t>.Dispatch(result));
			SteamManager.Ensure();
			return true;
		}

		// The app's stat and achievement names are not known here: every name exists, stats start at 0, achievements locked.
		public static bool GetStat(string name, out int data) { stats.TryGetValue(name, out data); return true; }
		public static bool SetStat(string name, int data) { stats[name] = data; return true; }
		public static bool GetAchievement(string name, out bool achievedNow) { achievedNow = achieved.Contains(name); return true; }
		public static bool SetAchievement(string name)
		{
			if (achieved.Add(name)) Debug.Log("[steam] achievement unlocked: " + name);
			return true;
		}
		public static bool StoreStats()
		{
			File.WriteAllLines(FilePath, stats.Select(s => s.Key + "=" + s.Value).Concat(achieved));
			return true;
		}
	}
}

/// <summary>Steamworks.NET's sample manager: made on first use, survives scene loads and runs the callbacks.</summary>
public class SteamManager : MonoBehaviour
{
	static SteamManager s_instance;

	public static bool Initialized => Ensure() != null;

	internal static SteamManager Ensure()
	{
		if (s_instance == null)
		{
			var go = new GameObject("SteamManager");
			DontDestroyOnLoad(go);
			s_instance = go.AddComponent<SteamManager>();
		}
		return s_instance;
	}

	private void Update() => Steamworks.SteamAPI.RunCallbacks();
}
