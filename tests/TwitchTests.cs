/*
 * Drives the Twitch integration end to end: a streamer links a channel through the options menus,
 * phones join through PhotonServer with or without Twitch tokens from TwitchApiStandIn, and chat
 * lines vote on clips and dubs. Checks read the messages the chat bot sent, the events
 * PhotonServer sent, and private fields of LocalPlayWebGameManager and GameDataHelper through
 * reflection. A last test starts developer scenes and checks their chat logging and token
 * handling.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using TMPro;
using TwitchApi;
using TwitchChatConnect.Client;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class TwitchTests
{
	/// <summary>
	/// The live list of messages the chat client sent, so it grows while the game runs; BotSaid
	/// matches by prefix.
	/// </summary>
	static List<string> Bot => TwitchChatClient.instance.SentMessages;

	static bool BotSaid(string start) => Bot.Any(m => m.StartsWith(start));

	/// <summary>
	/// Invokes onClick directly by button name; First throws if no such button is found.
	/// </summary>
	static void ClickButton(string name) => Engine.FindAll<UnityEngine.UI.Button>(false).First(b => b.name == name).onClick.Invoke();

	/// A phone signed in with Twitch: its lasting id is "twitch-<user id>", its token is read by the host.
	static RemotePlayer JoinWithTwitch(string login)
		=> PhotonServer.Join(null, "phone", "twitch-" + TwitchApiStandIn.UserId(login),
			new Hashtable { { "twitch_access_token", TwitchApiStandIn.IssueToken(login) } });

	/// The Twitch vote card with this vote label ("vote 2").
	static TwitchVoteCard Card(string label)
		=> Engine.FindAll<TwitchVoteCard>(false).First(c => c.GetComponentsInChildren<TMP_Text>().Any(t => t.text.ToLower() == label));

	/// <summary>
	/// Finds the vote card showing this dub and returns what follows "vote " in its label, e.g.
	/// "vote 3" gives "3", ready to type into chat.
	/// </summary>
	static string LabelOfDub(string dub)
		=> Engine.FindAll<TwitchVoteCard>(false).First(c => c.GetComponentsInChildren<TMP_Text>().Any(t => t.text == dub))
			.GetComponentsInChildren<TMP_Text>().First(t => t.text.StartsWith("vote ")).text.Substring(5);

	/// <summary>
	/// Takes the last event-21 payload with this userId, so a later result for the same player
	/// replaces an earlier one.
	/// </summary>
	static Dictionary<string, object> Result(string userId)
		=> PhotonServer.Sent.Where(r => r.Kind == "event" && r.Code == 21).Select(r => (Dictionary<string, object>)r.Content)
			.Last(d => (string)d["userId"] == userId);

	static void SubmitDubs(params (RemotePlayer phone, string dub)[] dubs)
	{
		// Each phone sends event 2 with its actor number as id and its dub text, in the order
		// given.
		foreach (var (phone, dub) in dubs) PhotonServer.SendEvent(phone, 2, "{\"id\":\"" + phone.ActorNumber + "\",\"dub\":\"" + dub + "\"}");
	}

	[Fact]
	public void StreamerSetsUpTwitchAndTheChatVotes()
	{
		Play.Start();
		Assert.True(Play.Until(StartTests.TitleMenuUp, 30));
		Commands.Click("LocalPlayWebMenu.OpenOptionsPanel");
		Play.Wait(2);
		Commands.Click("OptionsMenu.ShowStreamingMenu");
		Play.Wait(1);
		ClickButton("RequireTwitchLogin");
		ClickButton("TwitchAudienceIntegration");
		Play.Wait(1);
		// A malformed code must leave ErrorText on screen before a real token is tried.
		Commands.Type("AccessCodeInput not-a-code");
		Commands.Click("TwitchIntegrationModal.Authorize");
		Play.Wait(1);
		Assert.Contains(Engine.FindAll<TMP_Text>(false), t => t.name == "ErrorText");
		Commands.Type("AccessCodeInput " + TwitchApiStandIn.IssueToken("OtherStreamer"));
		Commands.Click("TwitchIntegrationModal.Authorize");
		Play.Wait(1);
		Assert.Contains("Canal conectado: OtherStreamer", Play.Texts);
		Commands.Click("TwitchIntegrationModal.SwitchChannel");
		Commands.Type("AccessCodeInput teststreamer-code");
		Commands.Click("TwitchIntegrationModal.Authorize");
		Play.Wait(1);
		Assert.Contains("Canal conectado: teststreamer", Play.Texts);
		// Backs out of the menus, waiting after each press.
		for (int i = 0; i < 3; i++)
		{
			Commands.Press("MenuBack");
			Play.Wait(1.5f);
		}

		Assert.True(Play.Until(StartTests.TitleMenuUp, 5));
		Commands.Click("LocalPlayWebMenu.StartGame");
		// The game is up once the bot has posted its welcome and Photon is in a room.
		Assert.True(Play.Until(() => BotSaid("Bienvenidos") && Photon.Pun.PhotonNetwork.InRoom, 30));
		var ann = Commands.Join("ann");
		var bob = JoinWithTwitch("Bob_TV");
		var cat = JoinWithTwitch("Cat_TV");
		var dan = JoinWithTwitch("Dan_TV");
		Play.Wait(1);
		Assert.Contains(ann.Received, r => r.Kind == "event" && r.Code == 102);  // no Twitch login
		Assert.Equal("Bob_TV", bob.Player.NickName);
		PhotonServer.SendEvent(bob, 11, null);

		// Twitch picks the next clip: three clip cards, the chat votes
		Assert.True(Play.Until(() => BotSaid("Pick the next clip"), 120));
		Play.Wait(1.5f);
		Assert.Contains("Vote 3", Play.Texts);
		// The thumbnail sprite name plus .mp4 is taken as the clip behind card 2; it is compared
		// with _currentClip at the end.
		string picked = Card("vote 2").GetComponentInChildren<UnityEngine.UI.Image>().sprite.name + ".mp4";
		// Two votes for 2, written plainly and as !vote, against one for 1, so clip 2 wins.
		Commands.Chat("viewer1 2");
		Commands.Chat("viewer2 !vote 2");
		Commands.Chat("viewer3 1");
		SubmitDubs((bob, "arr matey"), (cat, "yo ho ho"), (dan, "walk the plank"));

		// the dub vote: the chat counts as the audience, the players' own Twitch accounts don't
		Assert.True(Play.Until(() => BotSaid("It's voting time!"), 120));
		Play.Wait(1.5f);
		string bobs = LabelOfDub("arr matey"), cats = LabelOfDub("yo ho ho");
		Commands.Chat("viewer1 " + bobs);
		Commands.Chat("viewer2 vote " + bobs);
		// This login belongs to a player, so its chat vote is ignored and cat's dub ends with no
		// audience votes.
		Commands.Chat("Cat_TV " + cats);
		Assert.True(Play.Until(() => PhotonServer.Sent.Count(r => r.Code == 21 && r.Kind == "event") == 3, 120));
		Assert.Equal(2, Result(bob.UserId)["audienceVotes"]);
		Assert.Equal(250 / 2, Result(bob.UserId)["score"]);  // as many phone votes, halved
		Assert.Equal(0, Result(cat.UserId)["audienceVotes"]);

		// A second clip prompt means the next round has begun, and by then _currentClip holds the
		// winner of the chat vote.
		Assert.True(Play.Until(() => Bot.Count(m => m.StartsWith("Pick the next clip")) == 2, 120));
		var manager = Play.Find<LocalPlayWebGameManager>();
		Assert.Equal(picked, typeof(LocalPlayWebGameManager).GetField("_currentClip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager));
	}

	[Fact]
	public void ChatVotesCountOncePerViewerForTheNumbersShown()
	{
		// Twitch on and clip choice by chat off, so the round goes straight to dub submission.
		var game = LobbyTests.OpenLobby(s => (s.useTwitchIntegration, s.twitchIntegrationChannel, s.twitchSelectsNextClip) = (true, "teststreamer", false));
		var ann = Commands.Join("Ann");
		var bob = Commands.Join("Bob");
		var cy = JoinWithTwitch("Cy_TV");
		Play.Wait(0.5f);
		PhotonServer.SendEvent(ann, 11, null);
		Assert.True(Play.Until(() => game.GetGameState() == LocalPlayWebGameManager.GameState.UserSubmittingDubs, 120));
		Commands.Chat("early 1");  // not voting yet
		SubmitDubs((ann, "arr matey"), (bob, "yo ho ho"), (cy, "walk the plank"));
		Assert.True(Play.Until(() => BotSaid("It's voting time!"), 120));
		Play.Wait(1.5f);
		string anns = LabelOfDub("arr matey"), bobs = LabelOfDub("yo ho ho");
		var data = typeof(LocalPlayWebGameManager).GetField("_gameDataHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		// The private vote map, read by reflection; its count grows by one for each newly counted
		// viewer.
		var votes = (Dictionary<string, string>)typeof(GameDataHelper).GetField("_currentRoundTwitchVotes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data);
		// In each line N becomes ann's label and M bob's, and counts says whether the map should
		// grow: 4 and 0 lie outside the numbers shown, trailing text, "!N" and "!votes" are
		// rejected, Cy_TV belongs to a player, early's earlier line came before voting opened, and
		// v1's second vote adds no entry.
		var lines = new (string user, string line, bool counts)[]
		{
			("v1", "N", true), ("v2", "vote N", true), ("v3", "VOTE #N", true), ("v4", "vote#N", true), ("v5", "!vote N", true),
			("v6", "!Vote  N", true), ("v7", "4", false), ("v8", "0", false), ("v9", "N please", false), ("v10", "!N", false),
			("v11", "!voteN", true), ("v12", "!votes N", false), ("Cy_TV", "N", false), ("early", "N", true), ("v1", "M", false),
		};
		foreach (var (user, line, counts) in lines)
		{
			int before = votes.Count;
			Commands.Chat(user + " " + line.Replace("N", anns).Replace("M", bobs));
			Engine.Step();
			Assert.True(votes.Count == before + (counts ? 1 : 0), user + ": " + line);
		}
		for (int i = 0; i < 5; i++) Commands.Chat("late" + i + " " + bobs);  // 13 voters: shares of 2500 points
		Assert.True(Play.Until(() => PhotonServer.Sent.Count(r => r.Kind == "event" && r.Code == 21) == 3, 60));
		// v1 switched to bob's dub, so ann keeps 7 of the 8 counted lines and bob has v1 plus the
		// five late viewers, 6.
		Assert.Equal(7, Result(ann.UserId)["audienceVotes"]);
		Assert.Equal(1347, Result(ann.UserId)["score"]);  // ceil(7 / 13 * 2500)
		Assert.Equal(1154, Result(bob.UserId)["score"]);  // ceil(6 / 13 * 2500)
	}

	[Fact]
	public void DeveloperScenesJoinTheChat()
	{
		TwitchApiStandIn.IssueToken("TestUser", "YOUR_OAUTH_TOKEN");  // the token a developer writes into TwitchChatTest
		// This scene connects with the token issued above and logs each chat line as "user: text".
		Play.Start("TwitchChatTest");
		Assert.True(Play.Until(() => TwitchChatClient.instance.IsConnected(), 5));
		Commands.Chat("viewer hello there");
		Play.Wait(0.1f);
		Assert.Contains("Log: viewer: hello there", Play.Log);

		Play.Start("TwitchTokenVerificationTest");
		Assert.True(Play.Until(() => Play.Log.Contains("Log: Connected with S3 token"), 5));
		Assert.Contains("Log: Prefab Token Failed - Login autenticacion fallida", Play.Log);

		// Play.Start returns the save folder; settings saved here take effect on the second start
		// with that folder, which then connects to the channel.
		string folder = Play.Start("TestTwitchDisconnect");
		SaveDataManager.Instance.GetGameSettings().useTwitchIntegration = true;
		SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel = "teststreamer";
		SaveDataManager.Instance.Save();
		Play.Start("TestTwitchDisconnect", folder);
		Assert.True(Play.Until(() => TwitchChatClient.instance.IsConnected(), 5));
		Commands.Type("_input hi chat");
		Commands.Click("TestTwitchDisconnect.OnClick");
		Play.Wait(0.1f);
		// The bot's welcome on connecting and the clicked text must be the only two messages, in
		// that order.
		Assert.Collection(Bot, m => Assert.StartsWith("Bienvenidos", m), m => Assert.Equal("hi chat", m));
		Assert.All(Play.Errors, e => Assert.EndsWith("Login autenticacion fallida", e));  // the stored bot token is renewed
	}
}
