/*
 * Starts the other scenes by name with Play.Start and plays them through with fake phones and fake
 * masters from PhotonServer. Each test drives the host through Commands clicks and typing, or
 * sends RPCs as a remote player. It then checks three things: the records in PhotonServer.Sent
 * (RPCs, room property changes and events), the visible texts, and spoken lines found in Play.Log.
 * Sent records keep their send order, so the n-th call of a method is picked by position.
 * Play.Errors must stay empty at the end of most tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

/// The other programs started by scene name: remote mode (J18), the LocalPlay app (J19), the older web lobby (J20).
public class ProgramsTests
{
	static List<SentRecord> Rpcs(string method) => PhotonServer.Sent.Where(r => r.Kind == "rpc" && r.Method == method).ToList();

	static object[] Args(SentRecord r) => (object[])r.Content;

	static bool Spoken(string text) => Play.Log.Any(l => l.Contains("\"text\":\"" + text + "\""));

	/// Remote mode: the host creates a room, the phones join, the host starts the game.
	static RemotePlayer[] StartRemoteGame(params string[] nicks)
	{
		Play.Start("Launcher");
		Commands.Click("Launcher.StartRemoteGame");
		Assert.True(Play.Until(() => Play.Find<MainMenu>() != null, 5));
		Commands.Type("NameInput Host");
		Commands.Click("MainMenu.CreateGame");
		Assert.True(Play.Until(() => GameManager.INSTANCE != null, 5));
		// Phones join in the given order, and the player list is checked in that order: for two
		// phones it must read "Players:\nHost\nAnn\nBob\n".
		var phones = nicks.Select(Commands.Join).ToArray();
		Play.Wait(0.5f);
		Assert.Contains("Players:\nHost\n" + string.Concat(nicks.Select(n => n + "\n")), Play.Texts);
		Commands.Click("WaitingForPlayersUi.StartGame");
		// The start counts as done once StartGameRPC has been sent, within two seconds.
		Assert.True(Play.Until(() => Rpcs("StartGameRPC").Count > 0, 2));
		return phones;
	}

	[Fact]
	public void RemoteGame_LobbyDubsVotesAndScores()
	{
		var phones = StartRemoteGame("Ann", "Bob");

		// Each player dubs the two clips the master gave it; the host types, the other instances call the RPC.
		string host = PhotonNetwork.LocalPlayer.UserId;
		var author = new Dictionary<string, string>();  // dub id -> user id
		// StartGameRPC's first argument is an array of "userId|clip" strings; three players with
		// two clips each give the six entries.
		var commands = ((string[])Args(Rpcs("StartGameRPC")[0])[0]).Select(c => c.Split('|')).ToList();
		Assert.Equal(6, commands.Count);
		foreach (var command in commands.Where(c => c[0] == host))
		{
			Commands.Type("DubInput Host on " + command[1]);
			Play.Wait(0.1f);
			Commands.Click("SubmitButton");
		}
		// The host's dub ids are only known from its SubmitDubRPC calls, so they are recorded
		// after it has typed.
		foreach (var sent in Rpcs("SubmitDubRPC")) author[(string)Args(sent)[0]] = host;
		foreach (var phone in phones)
		{
			foreach (var command in commands.Where(c => c[0] == phone.UserId))
			{
				// The id is the user id plus the current count of dubs, so ids stay unique; after
				// the host's two dubs the first phone's dubs become "user-Ann2" and "user-Ann3".
				string id = phone.UserId + author.Count;
				author[id] = phone.UserId;
				PhotonServer.RPC(phone, "SubmitDubRPC", id, command[1], phone.Player.NickName + " line", null);
			}
		}

		// One clip after another: the player who wrote neither dub votes for the first.
		var votes = new Dictionary<string, int> { { host, 0 }, { "user-Ann", 0 }, { "user-Bob", 0 } };
		for (int clip = 1; clip <= 3; clip++)
		{
			Assert.True(Play.Until(() => Rpcs("ShowDubsAndVoteRPC").Count == clip, 10));
			var ids = (string[])Args(Rpcs("ShowDubsAndVoteRPC")[clip - 1])[0];
			Assert.Equal(2, ids.Length);
			// With three players and two dubs per clip, exactly one player wrote neither dub, and
			// Single fails otherwise; the vote goes to the author of the first id.
			string voter = votes.Keys.Single(u => ids.All(id => author[id] != u)), choice = author[ids[0]];
			if (voter == host)
			{
				Assert.True(Play.Until(() => Engine.Find("Button1", false) != null, 30));  // after both dubs played
				Commands.Click("Button1");
			}
			else
			{
				PhotonServer.RPC(phones.Single(p => p.UserId == voter), "SubmitVoteRPC", choice);
			}
			// The tally gives the expected end scores.
			votes[choice]++;
			Assert.True(Play.Until(() => Rpcs("DisplayVotingResultsRPC").Count == clip, 5));
		}
		Assert.True(Play.Until(() => Play.Texts.Any(t => t.StartsWith("PUNTAJES FIN DE JUEGO")), 10));
		Assert.Contains($"PUNTAJES FIN DE JUEGO:\n\nHost: {votes[host]}\n\nAnn: {votes["user-Ann"]}\n\nBob: {votes["user-Bob"]}\n", Play.Texts);
		Play.Wait(0.1f);  // the master ran each step once: one state change each
		var states = PhotonServer.Sent.Where(r => r.Kind == "room props" && ((Hashtable)r.Content).ContainsKey("state"));
		// One value at the start, a pair per clip for the three clips, then a final value; a step
		// run twice by the master would add a value.
		Assert.Equal(new byte[] { 1, 2, 3, 2, 3, 2, 3, 4 }, states.Select(r => (byte)((Hashtable)r.Content)["state"]));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void RemoteGame_FivePlayersDubTwoClipsEach()
	{
		StartRemoteGame("Ann", "Bob", "Cid", "Dee");
		var users = ((string[])Args(Rpcs("StartGameRPC")[0])[0]).Select(c => c.Split('|')[0]);
		// Four phones plus the host make five users, and GroupBy yields two commands for each one.
		Assert.Equal(new[] { 2, 2, 2, 2, 2 }, users.GroupBy(u => u).Select(g => g.Count()));
	}

	[Fact]
	public void RemoteGame_JoinsARoomByItsName()
	{
		Play.Start("MainMenu");
		// A fake master creates room ABCD and sets curScn, the scene a joining player is expected
		// to load.
		var master = PhotonServer.Join("ABCD", "Mia", "user-mia", create: true);
		PhotonServer.SetRoomProperties(master, new Hashtable { { "curScn", "Game" } });
		Commands.Type("NameInput Zed");
		Commands.Type("RoomInput wxyz");
		Commands.Click("MainMenu.JoinGame");
		// The name typed in lower case appears upper-cased in the error.
		Assert.True(Play.Until(() => Play.Texts.Contains("Unable to join room WXYZ"), 5));
		Commands.Type("RoomInput abcd");
		Commands.Click("MainMenu.JoinGame");
		Assert.True(Play.Until(() => GameManager.INSTANCE != null, 5));  // the room's scene, as its master loaded it
		PhotonServer.Join("ABCD", "Ned", "user-ned");
		Play.Wait(0.5f);
		Assert.Contains("Players:\nMia\nZed\nNed\n", Play.Texts);
		Assert.Contains("Esperando que el anfitrion inicie el juego", Play.Texts);
		// A player who is not the master gets no start button.
		Assert.Null(Engine.Find("_startGameButton", false));
		string me = PhotonNetwork.LocalPlayer.UserId;
		// Commands.Rpc takes the sender's nick, the method name and the arguments as a JSON array.
		Commands.Rpc($"Mia StartGameRPC [[\"{me}|CowboyChef_0_33_05-m-1.00-3.5.mp4\",\"user-mia|CowboyChef_0_33_05-m-1.00-3.5.mp4\"]]");
		Commands.Rpc("Mia SubmitDubRPC [\"m1\",\"CowboyChef_0_33_05-m-1.00-3.5.mp4\",\"Mia line\",null]");  // the master's side, as typed
		Commands.Rpc("Mia ShowDubsAndVoteRPC [[\"m1\"]]");
		Assert.True(Play.Until(() => Engine.Find("Button2", false) != null, 30));  // after the one dub played
		Commands.Click("Button2");  // labelled <None>: no vote
		Assert.Empty(Rpcs("SubmitVoteRPC"));
		Commands.Click("Button1");
		// Button1 votes for the single dub, so the vote names its author.
		Assert.Equal(new object[] { "user-mia" }, Args(Rpcs("SubmitVoteRPC").Single()));
		Commands.Rpc("Mia DisplayVotingResultsRPC");
		Commands.Rpc("Mia DisplayEndOfRoundScoresRPC");
		// The one vote gives Mia 1, and the others stay at 0.
		Assert.True(Play.Until(() => Play.Texts.Contains("PUNTAJES FIN DE JUEGO:\n\nMia: 1\n\nZed: 0\n\nNed: 0\n"), 2));
	}

	[Fact]
	public void LocalPlayApp_RoundsVotesScoresAndTheEnd()
	{
		Play.Start("Launcher");
		Commands.Click("Launcher.StartLocalGame");
		Assert.True(Play.Until(() => Play.Find<LocalPlayServerMainMenu>() != null, 5));
		Commands.Click("StartGameButton");
		Assert.True(Play.Until(() => LocalPlayGameManager.Instance != null, 5));
		var phones = new[] { Commands.Join("Ann"), Commands.Join("Bob"), Commands.Join("Cid") };
		Play.Wait(0.5f);
		Assert.Contains("Players:\nAnn\nBob\nCid\n", Play.Texts);
		Commands.Click("LocalPlayWaitForPlayersToJoinUi.StartGame");
		var clips = new List<string>();
		for (int round = 1; round <= 3; round++)
		{
			Assert.True(Play.Until(() => Rpcs("StartNextRoundRpc").Count == round, 15));
			PhotonServer.RPC(phones[2], "DubSubmittedRpc", "too early");  // ignored: not dubbing yet
			Assert.True(Play.Until(() => Rpcs("EnterYourDub").Count == round, 30));
			// Reads the private `_currentClip` field, used below to check that no clip repeats.
			clips.Add(DeveloperScenesTests.Field<string>(LocalPlayGameManager.Instance, "_currentClip"));
			Assert.True(Spoken("Ronda " + round));
			if (round == 3)  // the last clip without subtitles: its dubs play on the plain path
			{
				// An empty subtitle file is written into a copy of StreamingAssets for the third
				// clip only; the copy stays in use until the variable is unset after the loop.
				File.WriteAllText(Path.Combine(Play.UseStreamingAssetsCopy(), "Subtitles", clips[2].Replace(".mp4", ".srt")), "");
			}
			// Only two of the three phones dub, so the third player's dub times out.
			foreach (var phone in phones.Take(2)) PhotonServer.RPC(phone, "DubSubmittedRpc", phone.Player.NickName + " dub " + round);
			Assert.True(Play.Until(() => Rpcs("SetupVotingRpc").Count == round, 60));  // after the playback (Cid's dub timed out)
			Assert.Equal(new[] { "user-Ann", "user-Bob" }, (string[])Args(Rpcs("SetupVotingRpc")[round - 1])[0]);
			Assert.True(Spoken("Ann dub " + round) && Spoken("Bob dub " + round));
			PhotonServer.RPC(phones[0], "SubmitVoteRpc", "user-Bob");
			PhotonServer.RPC(phones[0], "SubmitVoteRpc", "user-Bob");  // a second vote: ignored
			PhotonServer.RPC(phones[1], "SubmitVoteRpc", "user-Cid");  // no dub from Cid: ignored
			PhotonServer.RPC(phones[1], "SubmitVoteRpc", "user-Ann");
			// Two valid votes for Bob and one for Ann are left, which gives the counts in the
			// round result below.
			PhotonServer.RPC(phones[2], "SubmitVoteRpc", "user-Bob");
			Assert.True(Play.Until(() => Rpcs("ShowRoundScoresRpc").Count == round, 5));
			Play.Wait(0.1f);
			Assert.Contains($"Resultados Ronda {round}\n\nBob\n\"Bob dub {round}\"\nTotal de votos: 2\n\nAnn\n\"Ann dub {round}\"\nTotal de votos: 1\n\n"
				+ "Cid\nNada entregado\nTotal de votos: 0\n\n", Play.Texts);
		}
		// Unset so later tests read the real StreamingAssets again.
		System.Environment.SetEnvironmentVariable("STREAMING_ASSETS_PATH", null);
		Assert.Equal(3, clips.Distinct().Count());  // no clip twice in one game
		Assert.True(Play.Until(() => Play.Texts.Any(t => t.StartsWith("Resultados finales")), 15));
		// Per-round votes of 2, 1 and 0 over three rounds add up to the totals 6, 3 and 0.
		Assert.Contains("Resultados finales\n\n\nBob\nPuntaje Total: 6\n\n\nAnn\nPuntaje Total: 3\n\n\nCid\nPuntaje Total: 0\n\n", Play.Texts);
		Assert.True(Play.Until(() => PhotonServer.Sent.Any(r => r.Kind == "event" && r.Code == 152), 15));  // The End names the winner
		// The content of event 152 is the winner's user id.
		Assert.Equal("user-Bob", PhotonServer.Sent.Last(r => r.Code == 152).Content);
		Assert.Contains("The Winner\nRunner Up\nThe Loser\n", Play.Texts);
		Assert.True(Spoken("Felicitaciones Bob¡! Eres el ganador"));
		Assert.True(Play.Until(() => Play.Find<LocalPlayServerMainMenu>() != null, 30));  // back to the host's menu
		// The game-over disconnect is sent exactly once.
		Assert.Single(Rpcs("DisconnectGameOverRpc"));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void LocalPlayApp_ClientJoinsByCodeDubsAndVotes()
	{
		Play.Start("LocalPlayClientMenu");
		var server = PhotonServer.Join("QRST", "Server", "user-server", create: true);
		PhotonServer.SetRoomProperties(server, new Hashtable { { "curScn", "LocalPlayGame" } });
		PhotonServer.Join("QRST", "Ann", "user-ann");
		Commands.Type("NameInput Zed");
		Commands.Type("RoomInput nope");
		Commands.Click("LocalPlayClientMainMenu.JoinGame");
		// A code with no room behind it shows this message, and the client stays in the menu.
		Assert.True(Play.Until(() => Play.Texts.Contains("Game does not exist"), 5));
		Commands.Type("RoomInput qrst");
		Commands.Click("LocalPlayClientMainMenu.JoinGame");
		Assert.True(Play.Until(() => LocalPlayGameManager.Instance != null, 5));
		Play.Wait(0.2f);
		Assert.Contains("Waiting for host to start game", Play.Texts);
		PhotonServer.RPC(server, "StartNextRoundRpc");
		PhotonServer.RPC(server, "EnterYourDub");
		Play.Wait(0.2f);
		Commands.Type("_dubInput My line");
		Play.Wait(0.1f);
		Commands.Click("_submitButton");
		// DubSubmittedRpc carries the typed line as its only argument.
		Assert.Equal(new object[] { "My line" }, Args(Rpcs("DubSubmittedRpc").Single()));
		string me = PhotonNetwork.LocalPlayer.UserId;
		// SetupVotingRpc sends two parallel arrays: user ids and their lines, in the same order.
		Commands.Rpc($"Server SetupVotingRpc [[\"{me}\",\"user-ann\"],[\"My line\",\"Ann's line\"]]");
		Play.Wait(0.2f);
		Assert.Contains("Ann's line", Play.Texts);
		Assert.Contains("Voting Time!", Play.Texts);
		Assert.DoesNotContain("My line", Play.Texts);  // no vote for one's own dub
		// Button 0 is the first dub shown; with the client's own dub left out, that is the other
		// player's, so the vote names user-ann.
		Commands.Click("LocalPlayVoteOnDubs.ButtonClicked 0");
		Assert.Equal(new object[] { "user-ann" }, Args(Rpcs("SubmitVoteRpc").Single()));
		PhotonServer.RPC(server, "DisconnectGameOverRpc");
		Assert.True(Play.Until(() => Play.Find<LocalPlayClientMainMenu>() != null, 5));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void OlderWebLobby_WelcomesPlayersAndCountsDown()
	{
		Play.Start("LocalPlayWebMenu");
		Assert.True(Play.Until(() => Play.Find<LocalPlayWebWaitForPlayersToJoinUi>() != null, 5));
		// The room is created with a name of four capital letters.
		Assert.Matches("^[A-Z]{4}$", PhotonNetwork.CurrentRoom.Name);
		Play.Wait(0.1f);
		// min_players is checked after a short wait.
		Assert.Equal(3, PhotonNetwork.CurrentRoom.CustomProperties["min_players"]);
		SaveDataManager.Instance.GetGameSettings().allowClientManagement = false;  // the host starts the game
		foreach (var nick in new[] { "Ann", "Bob", "Cid" }) Commands.Join(nick);
		// Any of the greeting forms counts, as long as it is followed by the last player's nick.
		Assert.True(Play.Until(() => new[] { "Welcome", "Hello", "How's it going" }.Any(w => Spoken(w + " Cid")), 20));
		Assert.Contains("Ann\nBob\nCid\n", Play.Texts);
		Assert.NotNull(Engine.Find("_startGameButton", false));  // four in the room
		// The join string gives a nick and a separate user id; the repeated nick is listed as "Ann
		// 1".
		Commands.Join("Ann user-ann2");  // a second Ann is renamed and listed
		Assert.True(Play.Until(() => Play.Texts.Contains("Ann\nBob\nCid\nAnn 1\n"), 5));
		var lobby = Play.Find<LocalPlayWebWaitForPlayersToJoinUi>();
		lobby.SetActive(false);
		// Hiding and showing the lobby rebuilds the list, and no error may be logged by it.
		lobby.SetActive(true);  // shown again: the list starts over
		Assert.Empty(Play.Errors);
		Commands.Click("LocalPlayWebWaitForPlayersToJoinUi.BeginStartGameCountdown");
		Assert.True(Play.Until(() => Spoken("Starting the game in"), 5));
		Assert.Contains("Starting the Game", Play.Texts);
		// The countdown speaks 3, 2 and 1, and the screen reaches 0.
		Assert.True(Play.Until(() => Spoken("1") && Play.Texts.Contains("0"), 10));
		Assert.True(Spoken("3") && Spoken("2"));
		Play.Wait(1.5f);  // the countdown ends
		Assert.Empty(Play.Errors);
	}
}
