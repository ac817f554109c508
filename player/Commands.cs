// What a user does to the running game, shared by the start program and the tests: press controller actions, click
// button handlers, type into input fields, act as the phones and the Twitch chat, read the texts on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Photon.Realtime;
using TMPro;
using TwitchChatConnect.Client;
using UnityEngine;

public static class Commands
{
	/// A controller action by its RewiredConsts.Action name (or number), down for one frame.
	public static void Press(string action)
	{
		int id = int.TryParse(action, out var n) ? n
			: (int)typeof(RewiredConsts.Action).GetField(action, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)
				.GetValue(null);
		Rewired.ReInput.Press(id);
	}

	/// "Type.Method [argument]": invokes the handler on the live (active) object that has that component.
	/// "ObjectName": clicks the button (or flips the toggle) on that live object.
	public static object Click(string text)
	{
		var parts = text.Split(' ', 2);
		if (!parts[0].Contains('.'))
		{
			var go = Engine.Find(parts[0], false) ?? throw new ArgumentException("no live object " + parts[0]);
			var toggle = go.GetComponent<UnityEngine.UI.Toggle>();
			if (toggle != null)
			{
				toggle.isOn = !toggle.isOn;
				return null;
			}
			(go.GetComponent<UnityEngine.UI.Button>() ?? throw new ArgumentException("no button on " + parts[0])).onClick.Invoke();
			return null;
		}
		int dot = parts[0].LastIndexOf('.');
		string typeName = parts[0].Substring(0, dot), methodName = parts[0].Substring(dot + 1);
		var target = Engine.FindAll<MonoBehaviour>(false).FirstOrDefault(c => c.GetType().Name == typeName)
			?? throw new ArgumentException("no live " + typeName);
		var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
			.First(m => m.Name == methodName && m.GetParameters().Length == (parts.Length > 1 ? 1 : 0));
		var args = parts.Length > 1
			? new[] { Convert.ChangeType(parts[1], method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) }
			: new object[0];
		return method.Invoke(target, args);
	}

	/// "objectName text": types into the input field of the named live object, key by key as a keyboard does.
	public static void Type(string text)
	{
		var parts = text.Split(' ', 2);
		string value = parts.Length > 1 ? parts[1] : "";
		var tmp = Engine.FindAll<TMP_InputField>(false).FirstOrDefault(f => f.gameObject.name == parts[0]);
		if (tmp != null)
		{
			tmp.text = "";
			var append = typeof(TMP_InputField).GetMethod("Append", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(string) });
			append.Invoke(tmp, new object[] { value });
			return;
		}
		var field = Engine.FindAll<UnityEngine.UI.InputField>(false).FirstOrDefault(f => f.gameObject.name == parts[0])
			?? throw new ArgumentException("no input field " + parts[0]);
		field.text = value;
	}

	/// "nick [userId] [properties as a JSON object]": a phone joins the game's room.
	public static RemotePlayer Join(string text)
	{
		var parts = text.Split(' ', 3);
		ExitGames.Client.Photon.Hashtable properties = null;
		if (parts.Length > 2)
		{
			properties = new ExitGames.Client.Photon.Hashtable();
			foreach (var p in JsonDocument.Parse(parts[2]).RootElement.EnumerateObject()) properties[p.Name] = Value(p.Value);
		}
		return PhotonServer.Join(null, parts[0], parts.Length > 1 ? parts[1] : "user-" + parts[0], properties);
	}

	/// "nick ROOM [Scene]": another app instance creates a room (and publishes its scene) for the game to join.
	public static RemotePlayer Host(string text)
	{
		var parts = text.Split(' ');
		var phone = PhotonServer.Join(parts[1], parts[0], "user-" + parts[0], null, true);
		if (parts.Length > 2) PhotonServer.SetRoomProperties(phone, new ExitGames.Client.Photon.Hashtable { { "curScn", parts[2] } });
		return phone;
	}

	public static RemotePlayer Phone(string nick)
		=> PhotonServer.Phones.FirstOrDefault(p => p.Player.NickName == nick || p.UserId == nick)
			?? throw new ArgumentException("no phone " + nick);

	public static void Leave(string nick) => PhotonServer.Leave(Phone(nick));

	/// "nick code content": the phone raises an event with that code and content (JSON text as the phones send it).
	public static void Send(string text)
	{
		var parts = text.Split(' ', 3);
		PhotonServer.SendEvent(Phone(parts[0]), byte.Parse(parts[1]), parts.Length > 2 ? parts[2] : null);
	}

	/// "nick Method [json array]": the phone (another app instance) calls the game's [PunRPC] method. Each JSON value
	/// becomes the type of that method's parameter (a byte[] is written as a base64 string).
	public static void Rpc(string text)
	{
		var parts = text.Split(' ', 3);
		var json = parts.Length > 2 ? JsonDocument.Parse(parts[2]).RootElement.EnumerateArray().ToArray() : new JsonElement[0];
		var types = UnityEngine.Object.FindObjectsOfType<Photon.Pun.PhotonView>().SelectMany(v => v.GetComponents<MonoBehaviour>())
			.SelectMany(b => b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(m => m.Name == parts[1] && m.IsDefined(typeof(Photon.Pun.PunRPC)))
			.Select(m => m.GetParameters().Select(p => p.ParameterType).ToArray())
			.FirstOrDefault(p => p.Length == json.Length || p.Length == json.Length + 1);
		var args = json.Select((e, i) => types == null ? Value(e) : e.Deserialize(types[i])).ToArray();
		PhotonServer.RPC(Phone(parts[0]), parts[1], args);
	}

	static object Value(JsonElement e) => e.ValueKind switch
	{
		JsonValueKind.String => e.GetString(),
		JsonValueKind.Number => e.TryGetInt32(out var i) ? i : (object)e.GetSingle(),
		JsonValueKind.True => true,
		JsonValueKind.False => false,
		JsonValueKind.Array => e.EnumerateArray().Select(Value).ToArray(),
		_ => null,
	};

	/// "user message": a line in the Twitch chat.
	public static void Chat(string text)
	{
		var parts = text.Split(' ', 2);
		TwitchChatClient.instance.Receive(parts[0], parts.Length > 1 ? parts[1] : "");
	}

	/// The texts on screen: active, enabled, not transparent, under no disabled canvas; in hierarchy order.
	public static List<string> VisibleTexts()
	{
		var texts = new List<string>();
		foreach (var g in Engine.FindAll<UnityEngine.UI.Graphic>(false))
		{
			string text = g is TMP_Text t ? t.text : g is UnityEngine.UI.Text u ? u.text : null;
			if (g.enabled && g.color.a > 0 && !string.IsNullOrWhiteSpace(text)
				&& UnderEnabledCanvases(g.transform))
			{
				texts.Add(text);
			}
		}
		return texts;
	}

	static bool UnderEnabledCanvases(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			var canvas = t.GetComponent<Canvas>();
			if (canvas != null && !canvas.enabled) return false;
		}
		return true;
	}
}
