// Stand-in for the Twitch web API (api.twitch.tv, Helix "users" and "users/follows") and the maker's token bucket
// (token-bucket.example/bot-access-token.txt), answered in process through WebHosts. Accounts are kept by access token:
// the streamer (setting TWITCH_LOGIN, default "teststreamer"; its code TWITCH_TOKEN, default "<login>-code"), the chat
// bot (TWITCH_BOT_LOGIN / TWITCH_BOT_TOKEN, its token served by the bucket) and any viewer given a token by IssueToken.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine.Networking;

namespace TwitchApi
{
	public static class TwitchApiStandIn
	{
		static readonly Dictionary<string, string> loginByToken = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static readonly Regex validLogin = new Regex("^[a-zA-Z0-9_]{1,25}$");
		static bool registered;

		public static readonly string StreamerLogin = Setting("TWITCH_LOGIN", "teststreamer");
		public static readonly string StreamerToken = Setting("TWITCH_TOKEN", StreamerLogin + "-code");
		public static readonly string BotLogin = Setting("TWITCH_BOT_LOGIN", "dubbot");
		public static readonly string BotToken = Setting("TWITCH_BOT_TOKEN", BotLogin + "-token");

		static TwitchApiStandIn()
		{
			loginByToken[StreamerToken] = StreamerLogin;
			loginByToken[BotToken] = BotLogin;
		}

		static string Setting(string name, string fallback) =>
			string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(name)) ? fallback : Environment.GetEnvironmentVariable(name);

		/// <summary>Gives a login a new access token (as Twitch's sign-in would; or the token given) and returns it.</summary>
		public static string IssueToken(string login, string token = null)
		{
			token ??= Guid.NewGuid().ToString("N");
			loginByToken[token] = login;
			return token;
		}

		/// <summary>The login an access token (with or without "oauth:") belongs to, or null when Twitch would refuse it.</summary>
		public static string LoginForToken(string token)
		{
			if (string.IsNullOrWhiteSpace(token)) return null;
			if (token.StartsWith("oauth:")) token = token.Substring(6);
			return loginByToken.TryGetValue(token.Trim(), out var login) ? login : null;
		}

		[ModuleInitializer]
		internal static void OnLoad() => EnsureRegistered();

		public static void EnsureRegistered()
		{
			if (registered) return;
			registered = true;
			WebHosts.Register("api.twitch.tv", Helix);
			WebHosts.Register("token-bucket.example", request =>
				new Uri(request.Url).AbsolutePath == "/bot-access-token.txt" ? Answer(200, BotToken) : Answer(404, "Not Found"));
		}

		static WebResponseData Helix(WebRequestData request)
		{
			var uri = new Uri(request.Url);
			string path = uri.AbsolutePath.TrimEnd('/');
			string auth = Header(request, "Authorization") ?? "";
			string login = auth.StartsWith("Bearer ") ? LoginForToken(auth.Substring(7)) : null;
			if (string.IsNullOrWhiteSpace(Header(request, "Client-Id")) || login == null)
				return Answer(401, "{\"error\":\"Unauthorized\",\"status\":401,\"message\":\"Invalid OAuth token\"}");

			if (path == "/helix/users" && request.Method == "GET")
			{
				var asked = uri.Query.TrimStart('?').Split('&').Where(p => p.StartsWith("login="))
					.Select(p => Uri.UnescapeDataString(p.Substring(6))).ToList();
				if (asked.Count == 0) asked.Add(login);
				var users = asked.Where(l => validLogin.IsMatch(l)).Select(l => new { id = UserId(l), login = l.ToLowerInvariant(), display_name = l });
				return Answer(200, JsonSerializer.Serialize(new { data = users }));
			}
			if (path == "/helix/users/follows" && request.Method == "POST")
			{
				try
				{
					var body = JsonDocument.Parse(request.Body ?? new byte[0]).RootElement;
					if (!string.IsNullOrEmpty(body.GetProperty("to_id").GetString()) && !string.IsNullOrEmpty(body.GetProperty("from_id").GetString()))
						return Answer(204, "");
				}
				catch (Exception) { }
				return Answer(400, "{\"error\":\"Bad Request\",\"status\":400,\"message\":\"Missing to_id or from_id\"}");
			}
			return Answer(404, "{\"error\":\"Not Found\",\"status\":404,\"message\":\"\"}");
		}

		/// <summary>A stable numeric user id for a login (FNV-1a of the lower-cased name).</summary>
		public static string UserId(string login)
		{
			uint h = 2166136261;
			foreach (char c in login.ToLowerInvariant()) h = (h ^ c) * 16777619;
			return (h % 900000000 + 100000000).ToString();
		}

		static string Header(WebRequestData request, string name) =>
			request.Headers?.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

		static WebResponseData Answer(long code, string body) => new WebResponseData
		{
			Code = code, Body = Encoding.UTF8.GetBytes(body),
			Headers = new Dictionary<string, string> { { "Content-Type", body.StartsWith("{") ? "application/json" : "text/plain" } }
		};
	}
}
