// Stand-in for UnityEngine.CrashReportHandler, UnityEngine.Profiling and UnityEngine.SocialPlatforms (engine):
// crash-report metadata ignored; the profiler and the social platform's scope enum only hold their namespaces.
namespace UnityEngine.CrashReportHandler
{
	public static class CrashReportHandler
	{
		public static void SetUserMetadata(string key, string value) { }
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler { }
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserScope { Global, FriendsOnly }
}
