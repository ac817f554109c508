// Stand-in for UnityEngine.CrashReportHandler, UnityEngine.Profiling and UnityEngine.SocialPlatforms (engine):
// crash-report metadata kept in memory; profiler samples ignored; social platform namespace with its scope enum only.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
	public static class CrashReportHandler
	{
		static readonly Dictionary<string, string> _metadata = new Dictionary<string, string>();
		public static void SetUserMetadata(string key, string value) { _metadata[key] = value; }
		public static string GetUserMetadata(string key) => _metadata.TryGetValue(key, out var v) ? v : null;
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserScope { Global, FriendsOnly }
}
