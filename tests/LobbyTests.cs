/*
 * Opens the host's lobby and checks how phones join, are named, seated and kicked, and how they
 * start or cancel the game. OpenLobby is shared with GameTests: it starts from the title menu,
 * applies the test's settings to the saved game settings, and presses through to Start Game until
 * a Photon room is joined. Sent filters the recorded outgoing traffic to events of one type, so
 * tests can count them. Settings changed in the middle of a test take effect for the phones that
 * join after the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;
using GameState = LocalPlayWebGameManager.GameState;

public class LobbyTests
{
	/// A fresh start up to the title menu, the settings the test wants, then the host's Start Game opens the lobby.
	internal static LocalPlayWebGameManager OpenLobby(Action<SaveDataGameSettings> settings = null)
	{
		Play.Start();
		Assert.True(Play.Until(() => Play.Find<LocalPlayWebMenu>() != null, 15));
		settings?.Invoke(SaveDataManager.Instance.GetGameSettings());
		Play.Wait(1);
		// Presses confirm once a second, up to 30 times, until the game leaves Inactive. The first
		// press may only dismiss a What's New panel.
		for (int i = 0; i < 30 && LocalPlayWebGameManager.Instance.GetGameState() == GameState.Inactive; i++)
		{
			Commands.Press("MenuConfirm");  // once the menu takes input (What's New first, on a new save)
			Play.Wait(1);
		}
		Assert.True(Play.Until(() => PhotonNetwork.InRoom, 5));
		Play.Wait(0.5f);
		return LocalPlayWebGameManager.Instance;
	}

	internal static List<SentRecord> Sent(EventType type)
		=> PhotonServer.Sent.Where(r => r.Kind == "event" && r.Code == (byte)type).ToList();

	[Fact]
	public void PhonesJoinAndTheGameStarts()
	{
		// With hideRoomCode set, the room code shows as "????" until it is toggled.
		var game = OpenLobby(s => s.hideRoomCode = true);
		var room = PhotonNetwork.CurrentRoom;
		Assert.Matches("^[A-Z]{4}$", room.Name);
		Assert.Equal(3, room.CustomProperties["min_players"]);
		Assert.Equal(150, room.CustomProperties["max_dub_length"]);
		Assert.Contains("????", Play.Texts);
		Commands.Press("ToggleHideRoomCode");
		Play.Wait(0.1f);
		Assert.Contains(room.Name, Play.Texts);

		foreach (var nick in new[] { "Ann", "Bob", "Cy" }) Commands.Join(nick);
		Play.Wait(0.5f);
		Assert.Contains("Ann\nBob\nCy\n", Play.Texts);
		// Invokes the button's click handlers directly instead of clicking through the UI.
		Engine.Find("StartGameButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Wait(1);
		Assert.Single(Sent(EventType.ServerTriggeredStartGame));
		Assert.Contains("Iniciando el juego", Play.Texts);
		Commands.Send("Bob 12");  // a phone cancels
		Play.Wait(0.5f);
		Assert.Single(Sent(EventType.ServerCancelledStartGame));
		Assert.DoesNotContain("Iniciando el juego", Play.Texts);
		Commands.Send("Cy 11");  // a phone starts it again
		Assert.True(Play.Until(() => game.GetGameState() == GameState.PlayingIntro, 6));
		Play.Wait(0.1f);
		// The room property lists the players' user ids in join order once the intro plays.
		Assert.Equal(new[] { "user-Ann", "user-Bob", "user-Cy" }, (string[])room.CustomProperties["player_ids"]);
		Assert.Single(Sent(EventType.PlayingInstructions));
		Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void NamesSeatsAndKicks()
	{
		var game = OpenLobby(s => { s.profanityFilterType = ProfanityFilterType.Moderate; s.allowAudience = false; });
		Commands.Click("LocalPlayWebWaitForPlayersToJoinProjectorUi.BeginStartGameCountdown");  // nobody to play yet
		Play.Wait(0.5f);
		Assert.Empty(Sent(EventType.ServerTriggeredStartGame));
		Commands.Join("Ann");
		// The second word sets the user id, so a second "Ann" joins and is shown as "Ann 1".
		Commands.Join("Ann user-ann2");
		// Under Moderate filtering a profane nickname is replaced, both on screen and in the
		// player's NickName.
		Commands.Join("Shithead");
		Play.Wait(0.5f);
		Assert.Contains("Ann\nAnn 1\nPOTTY MOUTH\n", Play.Texts);
		Assert.Equal("POTTY MOUTH", Commands.Phone("user-Shithead").Player.NickName);
		Commands.Send("Ann 11");
		Play.Wait(0.5f);
		Assert.Single(Sent(EventType.ServerTriggeredStartGame));
		// Dropping to two players cancels the running countdown.
		Commands.Leave("user-ann2");  // below three the countdown stops
		Play.Wait(0.5f);
		Assert.Single(Sent(EventType.ServerCancelledStartGame));

		foreach (var nick in new[] { "Bartholomew", "Dee", "Eve", "Fay" }) Commands.Join(nick);
		var seventh = Commands.Join("Gus");  // six players: no audience when it is off
		Play.Wait(0.5f);
		Assert.Contains(seventh.Received, r => r.Code == (byte)EventType.AudienceNotEnabledKickUser);
		PhotonServer.Leave(seventh);  // a kicked phone leaves
		var gameSettings = SaveDataManager.Instance.GetGameSettings();
		gameSettings.useTwitchIntegration = true;
		gameSettings.twitchIntegrationChannel = "streamer";
		var eighth = Commands.Join("Hal");
		Play.Wait(0.5f);
		Assert.Contains(eighth.Received, r => r.Code == (byte)EventType.KickAudienceTwitchIntegrationEnabled);
		PhotonServer.Leave(eighth);
		gameSettings.useTwitchIntegration = false;
		gameSettings.allowAudience = true;
		Commands.Join("Ivy");
		Play.Wait(0.5f);
		Assert.Contains("Ann\nPOTTY MOUT\nBartholome\nDee\nEve\nFay\n1 Audience Member", Play.Texts);  // names are cut to 10
		Commands.Leave("Dee");  // the first of the audience takes the free seat
		Play.Wait(0.5f);
		Assert.Contains("Ann\nPOTTY MOUT\nBartholome\nEve\nFay\nIvy\n", Play.Texts);
		gameSettings.requireTwitchLogin = true;
		// With Twitch login required, a phone that joins without one is kicked, and the game stays
		// in the joining state.
		var noLogin = Commands.Join("Jo");
		Play.Wait(0.5f);
		Assert.Contains(noLogin.Received, r => r.Code == (byte)EventType.KickPlayerInvalidTwitchLogin);
		Assert.Equal(GameState.WaitingForPlayersToJoin, game.GetGameState());
	}
}
