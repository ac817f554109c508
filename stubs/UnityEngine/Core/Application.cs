// Stand-in for UnityEngine.Application (engine): paths from settings (GAME_DATA_PATH, STREAMING_ASSETS_PATH,
// PERSISTENT_DATA_PATH), version (GAME_VERSION or "1.0.0"), OpenURL logged and kept, Quit → Engine.QuitRequested.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		static string Setting(string name, string fallback) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }
		internal static string gameDataPath => Setting("GAME_DATA_PATH", AppContext.BaseDirectory);
		public static string streamingAssetsPath => Setting("STREAMING_ASSETS_PATH", Path.Combine(gameDataPath, "StreamingAssets"));
		public static string persistentDataPath => Made(Setting("PERSISTENT_DATA_PATH",
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "partygame")));
		static string Made(string folder) { Directory.CreateDirectory(folder); return folder; }  // it exists, as Unity makes it
		public static string version => Setting("GAME_VERSION", "1.0.0");
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// Unity opens the address in a browser; this only stores and logs it.
		/// </summary>
		public static void OpenURL(string url)
		{
			Engine.LastOpenedURL = url;
			Debug.Log("OpenURL: " + url);
		}
		/// <summary>
		/// Unity closes the player; this only sets a flag.
		/// </summary>
		public static void Quit() => Engine.QuitRequested = true;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			try { logMessageReceived?.Invoke(condition, stackTrace, type); }
			catch (Exception e) { Console.WriteLine("[error] logMessageReceived handler failed: " + e.Message); }
		}
	}
}
