/*
 * Plays whole games from the host side with simulated phones, and checks scoring, dub merging,
 * filtering and clip choice directly on GameDataHelper. The full-game tests open the lobby through
 * LobbyTests.OpenLobby, join phones and send them numbered messages, then wait on the game's
 * state. Photon events the game sent are read back with LobbyTests.Sent. The scoring tests skip
 * the scenes: Players builds a GameDataHelper from joined phones, and Round plays one round on it
 * in the order dubs, votes, scores, next round.
 */
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice.Model.Enum;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Video;
using Xunit;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;
using GameState = LocalPlayWebGameManager.GameState;

public class GameTests
{
	/// <summary>
	/// True when any active AudioSource is playing that exact clip; the test uses it to catch a
	/// sound effect.
	/// </summary>
	static bool Playing(AudioClip clip) => Engine.FindAll<AudioSource>(false).Any(s => s.isPlaying && s.clip == clip);

	[Fact]
	public void ThreePhonesPlayAWholeGame()
	{
		// Three rounds, a repeated clip and a pause between dubs make the loop below pass the
		// countdown twice per round.
		var game = LobbyTests.OpenLobby(s =>
		{
			s.numberOfRounds = 3;
			s.profanityFilterType = ProfanityFilterType.Moderate;
			s.repeatClip = true;
			s.delayBetweenDubs = true;
		});
		foreach (var nick in new[] { "Ann", "Bob", "Cy" }) Commands.Join(nick);
		// Message code 11 from a phone starts the game; code 12, used later, cancels the
		// countdown.
		Commands.Send("Ann 11");
		Assert.True(Play.Until(() => game.GetGameState() == GameState.PlayingIntro, 6));
		Play.Wait(1);
		for (int i = 0; i < 4; i++) { Commands.Press("Skip"); Engine.Step(); }  // the host holds Skip
		Assert.True(Play.Until(() => game.GetGameState() == GameState.PlayingVideoToDub, 8));
		Commands.Join("Dee");  // joins the audience
		var staticNoise = Play.Find<LocalPlayVideoToDub>().GetStaticAudioSource();
		var countdown = TwoSecondCountdownAnimation.INSTANCE.GetComponentInChildren<UnityEngine.UI.Image>(true);
		var kazoo = AudioManager.Instance.GetReplacements().First(r => r.toFind == "kazoo").clips[0];
		var clips = new List<string>();
		for (int round = 1; round <= 3; round++)
		{
			// Each round begins with static over the clip's missing dub line.
			Assert.True(Play.Until(() => staticNoise.isPlaying && Play.Texts.Any(t => t.EndsWith("[Missing Audio]")), 30));
			Assert.True(Play.Until(() => countdown.enabled, 10));  // the clip repeats after a countdown
			Assert.True(Play.Until(() => game.GetGameState() == GameState.UserSubmittingDubs, 30));
			// The newest entry in the recently used list is this round's clip, and it must not
			// repeat an earlier round's clip.
			string clip = SaveDataManager.Instance.GetSaveData().recentlyUsedClips.Last();
			Assert.DoesNotContain(clip, clips);
			clips.Add(clip);
			Assert.Equal(round, LobbyTests.Sent(EventType.EnterDubTime).Count);
			// Code 2 submits a dub as JSON with an id and text. The ids a1, b1 and so on are
			// looked up in the vote data later.
			Commands.Send("Ann 2 {\"id\":\"a" + round + "\",\"dub\":\"I love (dog) shit\"}");
			Commands.Send("Bob 2 {\"id\":\"b" + round + "\",\"dub\":\"Hello (kazoo)\"}");
			Play.Wait(0.5f);
			// Cy is now the only player still awaited.
			Assert.Equal(new[] { "user-Cy" }, game.GetWaitingOnPlayerIds());
			var seats = Play.Find<TheaterTransitionAnimator>().GetComponentsInChildren<TMPro.TMP_Text>();
			// A seat turns white once its player has submitted.
			Assert.Equal(Color.white, seats.First(t => t.text == "Ann").color);
			Assert.NotEqual(Color.white, seats.First(t => t.text == "Cy").color);
			if (round < 3) Commands.Send("Cy 2 {\"id\":\"c" + round + "\",\"dub\":\"HELLO (KAZOO) \"}");  // in the last round the timer ends it

			bool sfx = false, pause = false;  // the custom sound effect, a pause between the dubs
			// Each flag is latched with |= because the sound effect and the countdown may occur on
			// different checks. The non-short-circuit & evaluates both latches on every check.
			Assert.True(Play.Until(() => (sfx |= Playing(kazoo)) & (pause |= countdown.enabled), 90));
			// The clip's file name carries "-m-" for a male line. The spoken dub must use the
			// matching voice and have the sound effect cut out of its text.
			string gender = clip.Contains("-m-") ? "MALE" : "FEMALE";
			Assert.Contains(Play.Log, l => l.Contains("\"text\":\"Hello \"") && l.Contains("\"ssmlGender\":\"" + gender + "\""));
			Assert.True(Play.Until(() => game.GetGameState() == GameState.VotingOnDubs, 60));
			var dubs = (Dictionary<string, Dictionary<string, object>>)LobbyTests.Sent(EventType.VoteTime).Last().Content;
			Assert.Equal(2, dubs.Count);
			// Under Moderate filtering, "(dog)" becomes the named effect and "shit" becomes five
			// symbols.
			Assert.Matches(@"^I love \(Dog Barking\) [@#$%&]{5}$", (string)dubs["a" + round]["dub"]);
			Assert.Equal("Hello (Kazoo)", dubs["b" + round]["dub"]);
			// In rounds 1 and 2, Cy's "HELLO (KAZOO) " merges into Bob's dub. In round 3 Cy sends
			// nothing, so Bob stands alone.
			Assert.Equal(round < 3 ? new[] { "user-Bob", "user-Cy" } : new[] { "user-Bob" }, (string[])dubs["b" + round]["playerIDs"]);
			// Ann and the audience member Dee vote for Bob's dub; Bob and Cy vote for Ann's.
			foreach (var voter in new[] { "Ann", "Dee" }) Commands.Send(voter + " 5 {\"dubID\":\"b" + round + "\"}");
			foreach (var voter in new[] { "Bob", "Cy" }) Commands.Send(voter + " 5 {\"dubID\":\"a" + round + "\"}");
			Assert.True(Play.Until(() => game.GetGameState() == GameState.DisplayingVotingResults, 5));
			Assert.True(Play.Until(() => Play.Texts.Contains("Resultados ronda " + round), 3));
			Assert.True(Play.Until(() => LobbyTests.Sent(EventType.DisplayingIndividualRoundScore).Count == 3 * round, 30));
			Assert.True(Play.Until(() => Play.Texts.Contains("+1 Audience"), 10));  // Dee's vote on Bob's card
			// Skips the three score events of each earlier round, so only this round's scores are
			// read, keyed by user id.
			var scores = LobbyTests.Sent(EventType.DisplayingIndividualRoundScore).Skip(3 * (round - 1))
				.Select(r => (Dictionary<string, object>)r.Content).ToDictionary(d => (string)d["userId"], d => (int)d["score"]);
			// Two player votes give 250 per round. With progressive scoring this is multiplied by
			// the round number: 250, 500, 750.
			Assert.Equal(250 * round, scores["user-Ann"]);  // two votes, progressive
			// One player vote gives 100, and Dee's audience vote adds half of that, so 150 times
			// the round number.
			Assert.Equal((100 + 100 / 2) * round, scores["user-Bob"]);  // a vote and the audience's half
		}
		Assert.True(Play.Until(() => LobbyTests.Sent(EventType.GameOverWinner).Count == 1, 30));
		Assert.Equal("user-Ann", LobbyTests.Sent(EventType.GameOverWinner)[0].Content);
		Assert.True(Play.Until(() => Play.Texts.Contains("Ann!"), 5));
		var winnerCard = Engine.Find("WinnerNameText").GetComponent<TMPro.TMP_Text>();
		Assert.True(Play.Until(() => winnerCard.text == "Cy", 30));  // the loser
		Assert.True(Play.Until(() => Engine.FindAll<VideoPlayer>(false).Any(v => v.isPlaying && v.url.Contains("TheEndClips")), 30));
		Assert.True(Play.Until(() => Play.Texts.Contains("Ann\nBob\nCy\n") && Play.Texts.Any(t => t.StartsWith("Gana\n") && t.EndsWith("Pierde\n")), 30));
		Assert.True(Play.Until(() => game.GetGameState() == GameState.WaitingForNextGame, 30));
		Assert.Single(LobbyTests.Sent(EventType.ReadyForNextGameEvent));
		// Achievements expected from this game: a first dub, an inline sound effect, a shared
		// response, and a win in every round.
		foreach (var achievement in new[] { Achievement.SUBMIT_FIRST_DUB, Achievement.INLINE_SFX, Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE, Achievement.WIN_EVERY_ROUND })
			Assert.True(AchievementManager.IsAchievementUnlocked(achievement), achievement.ToString());

		Play.Wait(1);
		Commands.Press("MenuConfirm");  // the host picks the first option: same players
		Play.Wait(1.5f);
		// The "2" on screen is the next-game countdown running.
		Assert.Contains("2", Play.Texts);
		Assert.Contains("CANCEL", Play.Texts);  // the host's button that cancels the countdown
		Commands.Press("MenuConfirm");
		Play.Wait(0.5f);
		Assert.Contains("SAME PLAYERS", Play.Texts);
		// After a cancel the same press starts the countdown again, which the second "2" confirms.
		Commands.Press("MenuConfirm");  // the same press starts it again
		Play.Wait(1.5f);
		Assert.Contains("2", Play.Texts);
		Commands.Send("Bob 12");  // a phone cancels the countdown
		Play.Wait(0.5f);
		Assert.Contains("SAME PLAYERS", Play.Texts);
		Assert.DoesNotContain("1", Play.Texts);
		string oldRoom = PhotonNetwork.CurrentRoom.Name;
		// Choosing new players must move the host to a room with a new name, back in the joining
		// state.
		Commands.Click("LocalPlayWebNextGameUi.StartGameNewPlayers");
		Assert.True(Play.Until(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name != oldRoom
			&& game.GetGameState() == GameState.WaitingForPlayersToJoin, 10));
		Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void TheNextGamePanelQuitsToTheTitleMenu()
	{
		var game = LobbyTests.OpenLobby(s => s.numberOfRounds = 1);
		foreach (var nick in new[] { "Ann", "Bob", "Cy" }) Commands.Join(nick);
		Commands.Send("Ann 11");
		Assert.True(Play.Until(() => game.GetGameState() == GameState.UserSubmittingDubs, 60));
		// All three send the same text, so they merge into one dub.
		foreach (var nick in new[] { "Ann", "Bob", "Cy" }) Commands.Send(nick + " 2 {\"id\":\"" + nick + "\",\"dub\":\"line\"}");
		Assert.True(Play.Until(() => game.GetGameState() == GameState.WaitingForNextGame, 300));  // one dub: no vote
		Play.Wait(1);
		Commands.Click("LocalPlayWebNextGameUi.Quit");
		Play.Wait(1);  // the panel is down
		// The panel has already closed after Quit, so this click must not send a second
		// DisconnectGameOver.
		Commands.Click("LocalPlayWebNextGameUi.StartGameNewPlayers");
		Play.Wait(0.1f);
		Assert.Single(LobbyTests.Sent(EventType.DisconnectGameOver));
		Assert.True(Play.Until(StartTests.TitleMenuUp, 30));
	}

	/// Phones in the lobby: the first ones players, the rest audience, handed to a new game's data.
	static GameDataHelper Players(int players, int audience = 0, System.Action<SaveDataGameSettings> settings = null)
	{
		// Phones are named P0, P1 and so on; the first players become players and the rest the
		// audience, with an empty sound map.
		LobbyTests.OpenLobby(settings);
		var phones = Enumerable.Range(0, players + audience).Select(i => Commands.Join("P" + i).Player).ToList();
		var data = new GameDataHelper();
		data.SetPlayers(phones.Take(players).ToList(), phones.Skip(players).ToList(), new Dictionary<string, AudioClip>());
		// Calling NextRoundIsGameComplete and then InitWaitingForDubs opens the first round; Round
		// repeats this pair at its end to open the next.
		data.NextRoundIsGameComplete();
		data.InitWaitingForDubs();
		return data;
	}

	/// A round where each player dubs a line of its own, then the votes ("voter", "dub,dub"), then its scores.
	static Dictionary<string, LeaderboardEntry> Round(GameDataHelper data, params (int voter, string dubs)[] votes)
	{
		// Each dub's id is its author's user id, so a vote's dubs string lists user ids. A voter
		// index i becomes "user-P" + i.
		foreach (var id in data.GetPlayerUserIds()) data.DubSubmitted(id, "line of " + id, id, Gender.MALE);
		data.InitWaitingForVotes();
		foreach (var (voter, dubs) in votes) data.VoteSubmitted(dubs, "user-P" + voter);
		var scores = data.GetRoundScores().ToDictionary(e => e.userId);
		data.NextRoundIsGameComplete();
		data.InitWaitingForDubs();
		return scores;
	}

	[Fact]
	public void ScoresFollowTheTableProgressivelyWithAudienceAtHalf()
	{
		var data = Players(4, 1);
		// P1 gets three player votes (from P0, P2 and P3). P2 gets one player vote from P1 and one
		// audience vote from P4, the only audience phone.
		var votes = new[] { (0, "user-P1"), (2, "user-P1"), (3, "user-P1"), (1, "user-P2"), (4, "user-P2") };
		var first = Round(data, votes);
		Assert.Equal(450, first["user-P1"].currentRoundScore);
		Assert.Equal(100 + 100 / 2, first["user-P2"].currentRoundScore);
		Assert.Equal(1, first["user-P2"].audienceVotes);
		Assert.Equal(0, first["user-P0"].currentRoundScore);
		var second = Round(data, votes);
		// Round two doubles P1's 450, and the total adds both rounds: 450 + 900.
		Assert.Equal(2 * 450, second["user-P1"].currentRoundScore);
		Assert.Equal(450 + 900, second["user-P1"].totalScore);
		SaveDataManager.Instance.GetGameSettings().progressiveScoring = false;
		// With progressive scoring off, the third round pays the flat 450 again.
		Assert.Equal(450, Round(data, votes)["user-P1"].currentRoundScore);
	}

	[Fact]
	public void RankedVotesGiveGoldSilverAndBronze()
	{
		var data = Players(5, 0, s => s.allowRankedVoting = true);
		// With five players, ranked voting allows three choices.
		Assert.Equal(3, data.GetAllowedVoteCount());
		// P0 ranks P1, P2, P3 and P4 for 100, 50 and 25, with nothing for the fourth. P1's single
		// vote for P2 is worth a full 100.
		var scores = Round(data, (0, "user-P1,user-P2,user-P3,user-P4"), (1, "user-P2"));
		Assert.Equal(100, scores["user-P1"].currentRoundScore);
		Assert.Equal(100 + 50, scores["user-P2"].currentRoundScore);
		Assert.Equal(25, scores["user-P3"].currentRoundScore);
		Assert.Equal(0, scores["user-P4"].currentRoundScore);  // past the allowed count
		Assert.Equal(WtdConstants.goldColor, scores["user-P1"].votes[0].color);
		Assert.Equal(WtdConstants.silverColor, scores["user-P2"].votes.Single(v => v.playerId == "user-P0").color);
		Assert.Equal(WtdConstants.bronzeColor, scores["user-P3"].votes[0].color);
	}

	[Fact]
	public void DubsAreCappedAndMergedAndALoneDubsAuthorsSitOutTheVote()
	{
		var data = Players(3);
		// A 300-character dub is cut so that its length becomes 150 + MAX_SFX_REPLACEMENT_LENGTH +
		// 2.
		data.DubSubmitted("d0", new string('a', 300), "user-P0", Gender.FEMALE);
		// These two differ only in case, the curly apostrophe and spacing. They merge under d1,
		// which lists both authors, and d2 is dropped.
		data.DubSubmitted("d1", "It’s  A LINE ", "user-P1", Gender.FEMALE);
		data.DubSubmitted("d2", "it's  a line", "user-P2", Gender.FEMALE);
		var dubs = data.GetVotingDubs();
		Assert.Equal(150 + AudioManager.MAX_SFX_REPLACEMENT_LENGTH + 2, ((string)dubs["d0"]["dub"]).Length);
		Assert.Equal(new[] { "user-P1", "user-P2" }, (string[])dubs["d1"]["playerIDs"]);
		Assert.False(dubs.ContainsKey("d2"));

		data.NextRoundIsGameComplete();
		data.InitWaitingForDubs();
		// "same" and "Same" merge into one dub by P0 and P1. Voting still opens, but only P2 is
		// awaited, since authors do not vote when theirs is the only dub.
		data.DubSubmitted("e0", "same", "user-P0", Gender.FEMALE);
		data.DubSubmitted("e1", "Same", "user-P1", Gender.FEMALE);
		Assert.NotNull(data.InitWaitingForVotes());
		Assert.Equal(new[] { "user-P2" }, data.GetWaitingInputForPlayerIds());
		data.NextRoundIsGameComplete();
		data.InitWaitingForDubs();
		// When all three send the same line there is a single dub, so InitWaitingForVotes gives
		// null.
		foreach (var id in data.GetPlayerUserIds()) data.DubSubmitted(id, "same", id, Gender.FEMALE);
		Assert.Null(data.InitWaitingForVotes());  // nothing to vote on
	}

	[Theory]
	[InlineData(ProfanityFilterType.None, "^damn that shit$", "damn that shit")]
	[InlineData(ProfanityFilterType.Moderate, "^damn that [@#$%&]{5}$", "damn that (censored)")]
	[InlineData(ProfanityFilterType.Strict, "^[@#$%&]{5} that [@#$%&]{5}$", "(censored) that (censored)")]
	public void TheFilterLevelDecidesWhatIsCensored(ProfanityFilterType level, string shown, string spoken)
	{
		var data = Players(3, 0, s => s.profanityFilterType = level);
		data.DubSubmitted("d0", "damn that shit", "user-P0", Gender.MALE);
		var dub = data.GetApprovedDeduplicatedCurrentRoundDubs().Single();
		// The shown text masks words with symbols; the spoken text says "(censored)" instead.
		Assert.Matches(shown, dub.displayText);
		Assert.Equal(spoken, dub.dubText);
	}

	[Fact]
	public void ANewGamePassesOverTheRecentlyUsedClips()
	{
		Play.Start();
		Assert.True(Play.Until(() => Play.Find<LocalPlayWebMenu>() != null, 15));
		var finder = new VideoClipFinder();
		var picked = new List<string>();
		// Eight picks, each marked recently used right after it is picked.
		for (int i = 0; i < 8; i++)
		{
			picked.Add(finder.GetClip());
			finder.SetClipRecentlyUsed(picked[i]);
		}
		var save = SaveDataManager.Instance.GetSaveData();
		// The recently used list keeps only the last four picks, and cycling is flagged.
		Assert.Equal(picked.Skip(4), save.recentlyUsedClips);
		Assert.True(save.hasCycledClips);
		// A new finder picks one of the first four clips, which have dropped out of the recently
		// used list.
		Assert.Contains(new VideoClipFinder().GetClip(), picked.Take(4));
	}
}
