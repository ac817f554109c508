/*
 * Plays the LocalPlayWeb game in the pause menu and with a moderator, with fake phones joined
 * through Commands. Phones talk as text lines made of a nick, an event code and a JSON body: code
 * 2 carries a dub, and code 151 carries a moderation event whose inner JSON is escaped into a
 * string. The game's answers are read back from PhotonServer.Sent, and the moderation replies are
 * decoded in send order. The first test pauses, changes an option, kicks a player and quits. The
 * second test lets a moderator approve or reject each dub, and the theory checks the moderator
 * login replies.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Video;
using Xunit;
using State = LocalPlayWebGameManager.GameState;

public class PauseTests
{
	/// The title menu's Start Game, then the phones join the lobby.
	static LocalPlayWebGameManager Lobby(bool moderation, params string[] nicks)
	{
		// The moderation flag is set on the settings through the lambda before the lobby opens, as
		// the Streaming menu would set it.
		var game = LobbyTests.OpenLobby(s => s.moderationEnabled = moderation);  // Options > Streaming > Moderation
		foreach (var nick in nicks) Commands.Join(nick);
		// One second of game time lets the joins be handled before the caller starts the game.
		Play.Wait(1);
		return game;
	}

	static void Pause()
	{
		Commands.Press("Pause");
		// One frame is run so the pause has taken effect before the test reads the clip's time.
		Engine.Step();
	}

	/// <summary>
	/// The dub id is the nick plus "1"; Verdict's id and the vote keys "Ann1" and "Cy1" rely on
	/// this form.
	/// </summary>
	static void Dub(string nick) => Commands.Send(nick + " 2 {\"id\":\"" + nick + "1\",\"dub\":\"line of " + nick + "\"}");

	/// <summary>
	/// Joins with a null room name and marks the player as a moderator through the is_moderator
	/// custom property.
	/// </summary>
	static RemotePlayer Moderator(string nick)
		=> PhotonServer.Join(null, nick, "user-" + nick, new Hashtable { { "is_moderator", true } });

	/// What a moderator's phone sends: a ModerationEvent whose json holds the event object, on code 151.
	static void Moderation(string nick, int type, string inner)
		=> Commands.Send(nick + " 151 {\"eventType\":" + type + ",\"json\":\"" + inner.Replace("\"", "\\\"") + "\"}");

	static string Login(string password, string nick) => "{\"password\":\"" + password + "\",\"playerId\":\"user-" + nick + "\"}";

	/// <summary>
	/// Only code 151 records are decoded, in the order they were sent, so each test can compare the
	/// whole reply sequence.
	/// </summary>
	static ModerationEventType[] Replies() => PhotonServer.Sent.Where(r => r.Code == 151)
		.Select(r => JsonUtility.FromJson<ModerationEvent>((string)r.Content).eventType).ToArray();

	[Fact]
	public void PauseStopsTheGameAndKicksOrQuits()
	{
		var game = Lobby(false, "Ann", "Bob", "Cy", "Dee");
		Commands.Send("Ann 11");  // the phone that manages the game starts it
		Assert.True(Play.Until(() => game.GetGameState() == State.PlayingVideoToDub, 120));
		Play.Wait(1);
		// Single fails unless exactly one video is playing at this point.
		var clip = Engine.FindAll<VideoPlayer>(false).Single(v => v.isPlaying);
		var sounds = Engine.FindAll<AudioSource>(false).Where(a => a.isPlaying).ToList();
		Assert.NotEmpty(sounds);

		Pause();
		double at = clip.time;
		float time = Time.time;
		Play.Wait(3);
		// With timeScale at 0, three seconds of engine time move neither Time.time nor the clip's
		// position.
		Assert.Equal((0f, time, at), (Time.timeScale, Time.time, clip.time));
		Assert.True(clip.isPaused && sounds.All(a => !a.isPlaying) && WaitMusic.Instance.IsPlaying());  // hold music
		Assert.Contains("RESUME|OPTIONS|KICK PLAYER|QUIT", string.Join("|", Play.Texts));

		Commands.Click("LocalPlayWebPauseGame.OpenOptionsMenu");
		Play.Wait(1);
		Commands.Click("OptionsMenu.ShowGameplayMenu");
		Commands.Click("OptionsMenu.ShowStreamingMenu");
		Play.Wait(1);
		// Clicking Gameplay and Streaming while paused leaves the top level as the only sub-menu
		// open.
		Assert.IsType<OptionsMenuTopLevel>(Engine.FindAll<OptionsSubMenu>(false).Single());  // both locked
		Assert.Contains("GAMEPLAY|STREAMING|AUDIO", string.Join("|", Play.Texts));
		StartTests.Press("MenuConfirm");  // Audio, the first one not locked
		Play.Wait(1);
		StartTests.Press("MenuLeft", "MenuBack");  // master volume 10 -> 9, saved; back to the top level
		Play.Wait(1);
		Assert.Equal((9, true), (SaveDataManager.Instance.GetGameSettings().masterVolume, Play.Texts.Contains("AUDIO")));
		Commands.Press("MenuBack");
		Play.Wait(1);
		Commands.Click("LocalPlayWebPauseGame.UnPauseSelected");
		Play.Wait(0.5f);
		Assert.Equal(1f, Time.timeScale);
		// After 0.5 s the clip has moved on by less than 0.6 s from the paused position, so it
		// resumed where it stopped rather than skipping ahead.
		Assert.True(clip.isPlaying && clip.time > at && clip.time < at + 0.6);

		Assert.True(Play.Until(() => game.GetGameState() == State.UserSubmittingDubs, 60));
		Pause();
		Commands.Click("LocalPlayWebPauseGame.OpenKickPlayerMenu");
		Play.Wait(1);
		Assert.Contains("Ann|Bob|Cy|Dee|BACK", string.Join("|", Play.Texts));
		Assert.Contains("Selecciona al jugador que quieras echar del juego.", Play.Texts);
		// Index 1 is the second name in the kick list, the player checked in the confirmation
		// text.
		Commands.Click("KickPlayerPanel.PlayerSelectedToKick 1");
		Play.Wait(1);
		Assert.Contains("Are you sure you want to kick \"Bob\"?", Play.Texts);
		var bob = Commands.Phone("Bob");
		Commands.Click("KickPlayerPanel.AreYouSureYes");
		Commands.Click("LocalPlayWebPauseGame.UnPauseSelected");
		Play.Wait(2);
		// The kicked phone receives code 100 carrying its own user id.
		Assert.Contains(bob.Received, r => r.Code == 100 && PhotonServer.Format(r.Content) == "{id: user-Bob}");
		Assert.True(bob.Kicked);
		var again = Commands.Join("Bob");  // banned: kicked again on the way in
		Play.Wait(2);
		Assert.True(again.Kicked);

		foreach (var nick in new[] { "Ann", "Cy", "Dee" }) Dub(nick);
		Assert.True(Play.Until(() => game.GetGameState() == State.VotingOnDubs, 60));  // goes on without Bob

		Pause();
		Commands.Click("LocalPlayWebPauseGame.QuitSelected");
		Play.Wait(1);
		Assert.Contains("YES", Play.Texts);
		Commands.Click("LocalPlayWebPauseGame.EndGame");
		// Both the Inactive state and the START GAME text must hold within 10 seconds.
		Assert.True(Play.Until(() => game.GetGameState() == State.Inactive && Play.Texts.Contains("START GAME"), 10));
		// Quitting from the pause menu must put the time scale back to 1.
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void ModeratorApprovesOrRejectsEachDubBeforePlayback()
	{
		var game = Lobby(true, "Ann", "Bob", "Cy");
		var settings = SaveDataManager.Instance.GetGameSettings();  // the password is shown in the options
		Moderator("Mo");
		Moderation("Mo", 1, Login(settings.moderationPassword, "Mo"));
		Play.Wait(6);
		// After six seconds there is still only the approval, so a moderator who logged in is not
		// kicked by the login timeout.
		Assert.Equal(new[] { ModerationEventType.ModeratorApproved }, Replies());

		Commands.Send("Ann 11");
		Assert.True(Play.Until(() => game.GetGameState() == State.UserSubmittingDubs, 120));
		foreach (var nick in new[] { "Ann", "Bob", "Cy" }) Dub(nick);
		Play.Wait(3);
		Assert.Contains("Waiting for Moderator", Play.Texts);
		// Builds the code 6 verdict with the same nick-plus-"1" id that Dub uses, so each verdict
		// names one dub.
		string Verdict(string password, string nick, bool rejected)
			=> "{\"password\":\"" + password + "\",\"rejected\":" + (rejected ? "true" : "false") + ",\"playerID\":\"user-" + nick + "\",\"id\":\"" + nick + "1\"}";
		Moderation("Mo", 6, Verdict(settings.moderationPassword, "Ann", false));
		Moderation("Mo", 6, Verdict(settings.moderationPassword, "Bob", true));
		Moderation("Mo", 6, Verdict("wrong", "Cy", false));  // ignored
		Play.Wait(5);
		// With no valid verdict for one dub, the game still waits five seconds later.
		Assert.Equal(State.UserSubmittingDubs, game.GetGameState());
		Moderation("Mo", 6, Verdict(settings.moderationPassword, "Cy", false));
		Assert.True(Play.Until(() => game.GetGameState() == State.PlayingBackSubmittedDubs, 5));
		Play.Wait(2);
		Assert.DoesNotContain(Play.Texts, t => t.All(char.IsDigit));  // no countdown left from the wait for the moderator
		Assert.True(Play.Until(() => game.GetGameState() == State.VotingOnDubs, 60));
		var vote = PhotonServer.Sent.Last(r => r.Code == (byte)LocalPlayWebGameManager.LocalPlayEventType.VoteTime);
		// The keys are sorted because dictionary order is not fixed; the rejected dub is missing
		// from the vote.
		Assert.Equal(new[] { "Ann1", "Cy1" }, ((System.Collections.IDictionary)vote.Content).Keys.Cast<string>().OrderBy(k => k));
	}

	[Theory]
	[InlineData(true, "right", "right", new[] { ModerationEventType.ModeratorApproved, ModerationEventType.AlreadyHasModerator })]
	[InlineData(true, "wrong", "right", new[] { ModerationEventType.ModeratorKicked, ModerationEventType.ModeratorApproved, ModerationEventType.ModeratorKicked })]
	[InlineData(false, null, null, new[] { ModerationEventType.NotEnabled, ModerationEventType.NotEnabled })]
	public void OneModeratorWithThePassword(bool enabled, string first, string second, ModerationEventType[] replies)
	{
		Lobby(enabled, "Ann", "Bob", "Cy");
		var settings = SaveDataManager.Instance.GetGameSettings();
		foreach (var (nick, password) in new[] { ("Mo", first), ("Max", second) })
		{
			Moderator(nick);
			// The short waits keep the join, the login and the next join in separate frames.
			Play.Wait(0.1f);
			if (password != null) Moderation(nick, 1, Login(password == "right" ? settings.moderationPassword : password, nick));
			Play.Wait(0.1f);
		}
		Play.Wait(6);  // no login within 5 seconds: kicked
		Assert.Equal(replies, Replies());
	}
}
