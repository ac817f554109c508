// Stand-in for the engine's web transport (engine, behind UnityWebRequest and WWW): a request runs when sent and
// completes on a later frame. Hosts registered here are answered in process by their service stand-in; file://
// URLs and plain paths read local files; any other host gets real HTTP with a short timeout (none is reachable
// here, so it ends as a connection error, as Unity reports it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class WebRequestData { public string Method; public string Url; public Dictionary<string, string> Headers; public byte[] Body; }
	public class WebResponseData { public long Code; public byte[] Body; public Dictionary<string, string> Headers; }

	public static class WebHosts
	{
		static readonly Dictionary<string, Func<WebRequestData, WebResponseData>> _hosts =
			new Dictionary<string, Func<WebRequestData, WebResponseData>>(StringComparer.OrdinalIgnoreCase);

		public static void Register(string host, Func<WebRequestData, WebResponseData> handler) { lock (_hosts) _hosts[host] = handler; }

		internal static Func<WebRequestData, WebResponseData> Find(string host) { lock (_hosts) return _hosts.TryGetValue(host, out var h) ? h : null; }
	}

	// One request in flight: the common core of UnityWebRequest and WWW.
	internal sealed class WebCall
	{
		/// <summary>
		/// Unity's UnityWebRequest has no timeout by default (its timeout is 0). Here every real
		/// HTTP request gives up after 5 seconds, and Tick reports that as "Request timeout".
		/// </summary>
		static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		static readonly List<WebCall> _pending = new List<WebCall>();
		static WebRequestPump _pump;

		public bool Done;
		public string Error;          // set when the host could not be reached (no response)
		public WebResponseData Response;
		int _sentFrame;
		Task<WebResponseData> _task;
		Action _onDone;

		public static WebCall Send(WebRequestData request, Action onDone)
		{
			var call = new WebCall { _sentFrame = Time.frameCount, _onDone = onDone };
			call.Run(request);
			_pending.Add(call);
			if (_pump == null)
			{
				var go = new GameObject("[WebRequests]");
				Object.DontDestroyOnLoad(go);
				_pump = go.AddComponent<WebRequestPump>();
			}
			return call;
		}

		void Run(WebRequestData req)
		{
			string url = req.Url ?? "";
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) || Path.IsPathRooted(url))
			{
				string path = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
				if (File.Exists(path)) Response = new WebResponseData { Code = 200, Body = File.ReadAllBytes(path), Headers = new Dictionary<string, string>() };
				else Error = "Cannot connect to destination host";
				return;
			}
			if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) { Error = "Malformed URL"; return; }
			var handler = WebHosts.Find(uri.Host);
			if (handler != null)
			{
				// A registered host's handler runs at once, inside Send, on the caller's thread,
				// while Unity's transport runs requests in the background. Its side effects
				// therefore happen before Send returns, though Done still waits for a later frame.
				try { Response = handler(req) ?? new WebResponseData { Code = 500 }; }
				catch (Exception e) { Debug.LogException(e); Response = new WebResponseData { Code = 500, Body = System.Text.Encoding.UTF8.GetBytes(e.Message) }; }
				Response.Body ??= Array.Empty<byte>();
				Response.Headers ??= new Dictionary<string, string>();
				return;
			}
			_task = Http(req, uri);
		}

		static async Task<WebResponseData> Http(WebRequestData req, Uri uri)
		{
			using var msg = new HttpRequestMessage(new HttpMethod(req.Method ?? "GET"), uri);
			if (req.Body != null && req.Body.Length > 0) msg.Content = new ByteArrayContent(req.Body);
			foreach (var h in req.Headers ?? new Dictionary<string, string>())
				if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
			using var resp = await _http.SendAsync(msg).ConfigureAwait(false);
			var headers = resp.Headers.Concat(resp.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
			return new WebResponseData { Code = (long)resp.StatusCode, Body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false), Headers = headers };
		}

		internal static void Tick()
		{
			foreach (var call in _pending.Where(c => c._sentFrame != Time.frameCount).ToList())
			{
				_pending.Remove(call);
				if (call._task != null)
				{
					// Unity never stalls a frame on a request. This call waits on the HTTP task on
					// the main thread instead, so Update blocks until the server answers or the
					// 5-second timeout ends.
					try { call.Response = call._task.GetAwaiter().GetResult(); }
					catch (Exception e)
					{
						call.Error = e.InnerException is SocketException se && (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.TryAgain)
							? "Cannot resolve destination host" : e is TaskCanceledException ? "Request timeout" : e.Message;
					}
				}
				call.Done = true;
				try { call._onDone?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
			}
		}

		public static string Reason(long code)
		{
			string n = Enum.IsDefined(typeof(System.Net.HttpStatusCode), (int)code) ? ((System.Net.HttpStatusCode)code).ToString() : "";
			return System.Text.RegularExpressions.Regex.Replace(n, "(?<=[a-z])(?=[A-Z])", " ");
		}
	}

	internal sealed class WebRequestPump : MonoBehaviour
	{
		void Update() => WebCall.Tick();
	}
}
