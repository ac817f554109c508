// Stand-in for the obsolete UnityEngine.WWW (engine): a request on the same in-process transport as
// UnityWebRequest, started when made; a coroutine yielding it resumes once it is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	[Obsolete("Use UnityWebRequest")]
	public class WWW : CustomYieldInstruction
	{
		readonly WebCall _call;

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			var h = new Dictionary<string, string>();
			if (headers != null) foreach (DictionaryEntry e in headers) h[e.Key.ToString()] = e.Value?.ToString();
			_call = WebCall.Send(new WebRequestData { Method = postData == null ? "GET" : "POST", Url = url, Headers = h, Body = postData }, null);
		}

		public override bool keepWaiting => !_call.Done;
		public byte[] bytes => _call.Response?.Body ?? Array.Empty<byte>();
		public string text => _call.Done ? Encoding.UTF8.GetString(bytes) : "";
		public string error => !_call.Done ? null : _call.Error ?? (_call.Response.Code >= 400 ? $"{_call.Response.Code} {WebCall.Reason(_call.Response.Code)}" : null);
	}
}
