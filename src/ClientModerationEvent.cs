/*
 * Serializable payloads for moderation messages sent over Photon. ModerationEvent pairs an event
 * type with the JSON of an inner payload. RaiseEvent serializes the whole wrapper to JSON again
 * and sends it under the client moderation code, so a receiver reads eventType first and then
 * calls GetEventObject with the matching payload type. Payloads deriving from
 * ClientModerationEvent carry a password that is checked against the saved game settings.
 */
using System;
using UnityEngine;

[Serializable]
public class ClientModerationEvent
{
	public string password;

	public bool IsPasswordValid()
	{
		return password == SaveDataManager.Instance.GetGameSettings().moderationPassword;
	}
}

[Serializable]
public class VerifyModerationPasswordEvent : ClientModerationEvent
{
	public string playerId;
}

[Serializable]
public class ModerationPlayerEvent
{
	public string playerId;
}

[Serializable]
public class ModerationApprovalEvent : ClientModerationEvent
{
	public bool rejected;
	public string playerID;
	public string id;
}

[Serializable]
public class ModerationEvent
{
	public ModerationEventType eventType;
	public string json;

	public ModerationEvent(ModerationEventType eventType, object eventObject = null)
	{
		this.eventType = eventType;
		// A null payload leaves json null, so a type sent without a payload carries only
		// eventType.
		this.json = eventObject == null ? null : JsonUtility.ToJson(eventObject);
	}

	public T GetEventObject<T>() {
		return JsonUtility.FromJson<T>(json);
	}

	public void RaiseEvent(Photon.Realtime.RaiseEventOptions raiseEventOptions = null, ExitGames.Client.Photon.SendOptions? sendOptions = null)
	{
		var raiseOptions = raiseEventOptions != null ? raiseEventOptions : LocalPlayWebGameManager.DEFAULT_EVENT_OPTIONS;
		var sendOpts = sendOptions.HasValue ? sendOptions.Value : ExitGames.Client.Photon.SendOptions.SendReliable;
		Photon.Pun.PhotonNetwork.RaiseEvent((byte)GameEventRaiser.ClientCodes.CLIENT_MODERATION, JsonUtility.ToJson(this), raiseOptions, sendOpts);
	}
}
