// Stand-in for UnityEngine.Networking.UnityWebRequest and its handlers (engine): requests go through the
// in-process transport (WebHosts.cs); completion on a later frame finishes the returned AsyncOperation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		public string url { get; set; }
		public string method { get; set; } = "GET";
		/// <summary>
		/// Never read here: a request is not aborted after timeout seconds as in Unity.
		/// </summary>
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public Result result { get; private set; } = Result.InProgress;
		public string error { get; private set; }
		public long responseCode { get; private set; }
		[Obsolete] public bool isNetworkError => result == Result.ConnectionError;
		[Obsolete] public bool isHttpError => result == Result.ProtocolError;

		readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		WebCall _call;

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{ this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

		public void SetRequestHeader(string name, string value) => _headers[name] = value;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (_call != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
			var op = new UnityWebRequestAsyncOperation();
			var data = new WebRequestData { Method = method, Url = url, Headers = new Dictionary<string, string>(_headers), Body = uploadHandler?.data };
			_call = WebCall.Send(data, () => { Finish(); op.SetDone(); });
			return op;
		}

		void Finish()
		{
			if (_call.Error != null) { result = Result.ConnectionError; error = _call.Error; return; }
			responseCode = _call.Response.Code;
			string failed = downloadHandler?.Receive(_call.Response.Body, url);
			if (responseCode >= 400) { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {WebCall.Reason(responseCode)}"; }
			else if (failed != null) { result = Result.DataProcessingError; error = failed; }
			else result = Result.Success;
		}

		/// <summary>
		/// This only drops the handlers; Unity's Dispose also disposes them.
		/// </summary>
		public void Dispose() { downloadHandler = null; uploadHandler = null; }
	}

	public class DownloadHandler
	{
		public byte[] data { get; private set; }
		/// <summary>
		/// This always decodes as UTF-8; Unity's takes the charset from the response's Content-Type
		/// header and uses UTF-8 only when none is given.
		/// </summary>
		public string text => data == null ? null : Encoding.UTF8.GetString(data);

		// Takes the response body; returns an error message when the data cannot be processed.
		internal virtual string Receive(byte[] body, string url) { data = body; return null; }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	public sealed class DownloadHandlerAudioClip : DownloadHandler
	{
		readonly AudioType _type;
		public AudioClip audioClip { get; private set; }
		public DownloadHandlerAudioClip(string url, AudioType audioType) { _type = audioType; }

		internal override string Receive(byte[] body, string url)
		{
			base.Receive(body, url);
			bool riff = body.Length >= 12 && Encoding.ASCII.GetString(body, 0, 4) == "RIFF";
			// Only WAV data decodes here, or RIFF data when the type is UNKNOWN; Unity's handler
			// also decodes other formats such as OGG and MP3.
			if (_type != AudioType.WAV && !(_type == AudioType.UNKNOWN && riff)) return $"Audio type {_type} can't be decoded here";
			try { audioClip = WavFile.Read(body, Path.GetFileNameWithoutExtension(new Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(url).LocalPath : url)); return null; }
			catch (Exception e) { return "Error decoding audio: " + e.Message; }
		}

		public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
	}

	public class UploadHandler
	{
		public byte[] data { get; protected set; }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
			=> new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null);
	}
}
