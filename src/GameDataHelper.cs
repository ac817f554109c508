/*
 * Holds the host-side state of one local-play game: the roster of players and audience, each
 * round's dub submissions and votes, running scores, moderation, Twitch chat votes and achievement
 * checks. SetPlayers, or StartingNewGameSamePlayers for a rematch, sets the roster and zeroes
 * scores, and NextRoundIsGameComplete advances the round counter. Each round InitWaitingForDubs
 * clears round state and DubSubmitted collects dubs while moderation events flag rejections.
 * InitWaitingForVotes then groups identical dubs into vote options, and VoteSubmitted or
 * TwitchChatVoteSubmitted record ballots. GetRoundScores turns the ballots into points added to
 * the running totals, and GetEndOfGameScores ranks the totals and unlocks end-of-game
 * achievements.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using ArabicSupport.Other;
using Photon.Pun;
using UnityEngine;
using Photon.Realtime;
using TwitchChatConnect.Data;

public class GameDataHelper {
	/// <summary>
	/// SetPlayers shuffles this static array and gives player i the color at index i, so it
	/// supplies colors for up to six players and the order carries over between instances.
	/// </summary>
	public static Color[] playerColorsOptions = new Color[]{
		new Color(4f/255f, 139f/255f, 168f/255f),
		new Color(4f/255f, 167f/255f, 119f/255f),
		new Color(228f/255f, 87f/255f, 46f/255f),
		new Color(124f/255f, 180f/255f, 184f/255f),
		new Color(239f/255f, 121f/255f, 138f/255f),
		new Color(125f/255f, 133f/255f, 112f/255f)
	};

	//dark
	public static Color audienceColor = new Color(45f / 255f, 48f / 255f, 71f / 255f);
	/// <summary>
	/// Fallback returned when a player id has no color entry: empty id and name, the audience color
	/// and no audio clip.
	/// </summary>
	private static PlayerAndColor defaultPlayerAndColor = new PlayerAndColor("", "", audienceColor, null);

	/// <summary>
	/// Starts at 0 and is raised only by NextRoundIsGameComplete, so round 1 begins after its first
	/// call. It is also the key for _roundWinners and the multiplier in progressive scoring.
	/// </summary>
	private int _roundCount;

	/// <summary>
	/// Running total per player id. ResetGameScores seeds every player with 0, which GetRoundScores
	/// relies on when it adds to an entry with the indexer.
	/// </summary>
	private Dictionary<string, int> _gameScore = new Dictionary<string, int>();
	/// <summary>
	/// Voter id to a comma-separated list of dub ids, in the voter's ranked order.
	/// </summary>
	private Dictionary<string, string> _currentRoundVotes = new Dictionary<string, string>();
	/// <summary>
	/// Twitch user id to the dub id resolved from the number they typed; a later vote from the same
	/// user replaces the earlier one.
	/// </summary>
	private Dictionary<string, string> _currentRoundTwitchVotes = new Dictionary<string, string>();

	/// <summary>
	/// Round number to the ids tied for that round's top score; the set is empty when nobody
	/// scored.
	/// </summary>
	private Dictionary<int, HashSet<string>> _roundWinners = new Dictionary<int, HashSet<string>>();
	/// <summary>
	/// Keys of the form "playerId||lowercased trimmed dub" for every round-winning response, used
	/// to spot a player winning again with the same text.
	/// </summary>
	private HashSet<string> _roundWinningPlayerDubs = new HashSet<string>();

	/// <summary>
	/// Static, so the win streak carries across games and instances.
	/// </summary>
	private static string _lastWinnerId = null;
	private static int _lastWinnerWinCount = 0;


	/// <summary>
	/// Latest submission per player, published as a room property for the moderator.
	/// </summary>
	private Dictionary<string, LocalPlayWebGameManager.LocalPlayDubSubmission> _submissionForModeration = new Dictionary<string, LocalPlayWebGameManager.LocalPlayDubSubmission>();

	/// <summary>
	/// Keyed by player id. Before deduplication each player maps to their own dub; afterwards every
	/// player who typed the same text maps to one shared object.
	/// </summary>
	private Dictionary<string, SubmittedDub> _currentRoundDubs = new Dictionary<string, SubmittedDub>();
	/// <summary>
	/// Keys are "1", "2", ... and are assigned only to approved dubs during deduplication, so the
	/// map is empty until then.
	/// </summary>
	private Dictionary<string, SubmittedDub> _currentRoundDubsTwitchLookup = new Dictionary<string, SubmittedDub>();	// lookup for twitch vote ids in submitted dubs
	/// <summary>
	/// Ids still expected to submit or vote. Each phase replaces it with a new list rather than
	/// refilling it.
	/// </summary>
	private List<string> _waitingForInputPlayerIds = new List<string>();
	/// <summary>
	/// Filled by DubSubmitted and emptied by moderation approval events.
	/// </summary>
	private List<string> _waitingModerationPlayerIds = new List<string>(); // moderation has to happen even if you can't vote
	/// <summary>
	/// Submission ids the moderator rejected; read when dubs are deduplicated.
	/// </summary>
	private List<string> _moderatorRejectedSubmissionIds = new List<string>();
	/// <summary>
	/// Twitch user id to the clip chosen for the next round.
	/// </summary>
	private Dictionary<string, string> _currentRoundTwitchNextClipVotes = new Dictionary<string, string>();
	private List<string> _twitchVoteNextRoundClipOptions = new List<string>();

	/// <summary>
	/// Lazy caches: an empty list means "not computed yet", and InitWaitingForDubs clears both at
	/// the start of each round.
	/// </summary>
	private List<SubmittedDub> _deduplicatedDubList = new List<SubmittedDub>();
	private List<SubmittedDub> _modApprovedDeduplicatedDubList = new List<SubmittedDub>();

	private List<string> _playerUserIds = new List<string>();
	private List<PlayerAndColor> _players = new List<PlayerAndColor>();
	private List<string> _audienceUserIds = new List<string>();
	private Dictionary<string, string> _playerNicknameLookup = new Dictionary<string, string>();
	private Dictionary<string, PlayerAndColor> _playerColorLookup = new Dictionary<string, PlayerAndColor>();

	/// <summary>
	/// Starts at 1 and counts consecutive games with the same roster.
	/// </summary>
	private int _samePlayersGameCount = 1;
	private HashSet<string> _lifetimeAudienceIds = new HashSet<string>();

	/// <summary>
	/// Filled by KickPlayer and consulted when a player rejoins.
	/// </summary>
	private List<string> _banedPlayerIds = new List<string>();
	private List<string> _kickedAudienceIds = new List<string>();

	/// <summary>
	/// Ids that were last before the current round's points were added.
	/// </summary>
	private List<string> _lastPlaceUserIds = new List<string>();

	/// <summary>
	/// True only during voting, so audience members who join mid-vote are added to the waiting
	/// list.
	/// </summary>
	private bool _waitOnNewAudience;
	private bool _skipScoreAndVoting;

	/// <summary>
	/// At most one moderator is held at a time.
	/// </summary>
	private Player _moderator;

	/// <summary>
	/// Lowercase strings searched for inside dubs by CheckUsedDevName.
	/// </summary>
	private string[] DEV_NAMES = new string[]{
		"nils",
		"olga",
		"tamsin",
	};

	public int GetRoundCount()
	{
		return _roundCount;
	}

	public bool IsFirstRound()
	{
		return _roundCount == 1;
	}

	public bool IsLastRound()
	{
		// Uses >= so any count past the configured number of rounds also counts as last.
		return _roundCount >= SaveDataManager.Instance.GetGameSettings().numberOfRounds;
	}

	public bool NextRoundIsGameComplete()
	{
		// Increments before comparing: with numberOfRounds = 3, successive calls leave the count
		// at 1, 2, 3 and return false, and the fourth call returns true.
		_roundCount++;
		return _roundCount > SaveDataManager.Instance.GetGameSettings().numberOfRounds;
	}

	public void StartingNewGameSamePlayers()
	{
		// Scores are rebuilt from the current player list, so kicked players are dropped from the
		// totals.
		ResetGameScores();

		_roundWinners.Clear();
		_roundWinningPlayerDubs.Clear();

		// Reset to 0 so the next NextRoundIsGameComplete call starts round 1.
		_roundCount = 0;
		_samePlayersGameCount++;

		_kickedAudienceIds.Clear();

		// The lifetime audience count restarts from whoever is watching now.
		_lifetimeAudienceIds.Clear();
		for (int i = 0; i < _audienceUserIds.Count; i++)
		{
			_lifetimeAudienceIds.Add(_audienceUserIds[i]);
		}

		GameBehaviorLogger.Instance.GameStarted(_playerUserIds.Count, _audienceUserIds.Count, true);
	}

	public bool IsSamePlayers()
	{
		return _samePlayersGameCount > 1;
	}

	private void ResetGameScores()
	{
		_gameScore.Clear();
		foreach (string playerID in _playerUserIds)
		{
			_gameScore[playerID] = 0;
		}
	}

	public List<PlayerAndColor> GetPlayers()
	{
		return _players;
	}

	public List<string> GetWaitingInputForPlayerIds()
	{
		return _waitingForInputPlayerIds;
	}

	public void CheckWaitingAudienceToKick(List<string> usersToCheck)
	{
		if (usersToCheck == null || usersToCheck.Count == 0 || !SaveDataManager.Instance.GetGameSettings().kickInactiveAudienceMembers)
		{
			return;
		}

		// Only ids that are both suggested and still waiting for input are kicked; anyone who
		// already voted is ignored.
		List<string> verifiedUsersToKick = _waitingForInputPlayerIds.Where(usersToCheck.Contains).ToList();
		if (verifiedUsersToKick.Count == 0)
		{
			return;
		}

		// Recorded so CheckAddAudienceMember kicks the same ids again if they rejoin; cleared by
		// StartingNewGameSamePlayers.
		_kickedAudienceIds.AddRange(verifiedUsersToKick);

		PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseKickNonVotingAudienceMember(verifiedUsersToKick);
	}

	public void SetPlayers(List<Player> players, List<Player> audience, Dictionary<string, AudioClip> audioClips)
	{
		GameBehaviorLogger.Instance.GameStarted(players.Count, audience.Count, false);

		// The nickname and color lookups are not cleared, only overwritten for the ids in the new
		// roster.
		_playerUserIds.Clear();
		_audienceUserIds.Clear();
		_lifetimeAudienceIds.Clear();

		_players.Clear();

		playerColorsOptions.Shuffle();

		for (int i = 0; i < players.Count; i++)
		{
			Player player = players[i];
			string playerId = player.GetInternalPlayerID();
			_playerUserIds.Add(playerId);

			_playerNicknameLookup[playerId] = player.NickName;

			AudioClip audioClip = null;
			// TryGetValue leaves audioClip null for players without a recorded clip.
			audioClips.TryGetValue(playerId, out audioClip);

			PlayerAndColor playerAndColor = new PlayerAndColor(playerId, player.NickName, playerColorsOptions[i], audioClip);
			_playerColorLookup[playerId] = playerAndColor;
			_players.Add(playerAndColor);
		}

		// no score mode -- if we have too few players and game mode on
		_skipScoreAndVoting = _playerUserIds.Count < WtdConstants.MIN_PLAYERS && WtdConstants.ALLOW_NO_SCORE_MODE;

		for (int i = 0; i < audience.Count; i++)
		{
			string audienceId = audience[i].GetInternalPlayerID();
			_audienceUserIds.Add(audienceId);
			_lifetimeAudienceIds.Add(audienceId);
		}

		// Scores are reset after the new ids are collected, so each new player starts at 0.
		ResetGameScores();

		UpdateWebsiteLabel();
	}

	public bool SkipScoreAndVoting()
	{
		return _skipScoreAndVoting;
	}

	private void UpdateWebsiteLabel()
	{
		// The join label is shown only when scoring is on, audience play is allowed and the
		// audience is below MAX_AUDIENCE.
		Singleton<HeaderRoomInfo>.Instance.UpdateWebsiteLabel(!SkipScoreAndVoting() && SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers() && _audienceUserIds.Count < WtdConstants.MAX_AUDIENCE);
	}

	private void CheckMaxAudience()
	{
		if (!SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers())
		{
			return;
		}

		// Equality test: the achievement fires only when the audience is exactly at the cap.
		if (_audienceUserIds.Count == WtdConstants.MAX_AUDIENCE) {
			AchievementManager.UnlockAchievement(Achievement.MAX_AUDIENCE);
		}
	}

	private void CheckMaxPlayers() {
		if (_playerUserIds.Count == WtdConstants.MAX_LOCAL_PLAYERS) {
			AchievementManager.UnlockAchievement(Achievement.MAX_PLAYERS);
		}
	}

	public void InitWaitingForDubs()
	{
		// Clearing the caches forces the next lookup to deduplicate the new round's submissions.
		_deduplicatedDubList.Clear();
		_modApprovedDeduplicatedDubList.Clear();

		_waitOnNewAudience = false;
		_currentRoundDubs.Clear();
		_currentRoundDubsTwitchLookup.Clear();

		// Copied so removing ids as dubs arrive does not change _playerUserIds.
		_waitingForInputPlayerIds = new List<string>(_playerUserIds);
		_waitingModerationPlayerIds.Clear();
		_moderatorRejectedSubmissionIds.Clear();
		_submissionForModeration.Clear();

		// Publishes the now empty submission list, so the moderator no longer sees last round's
		// dubs.
		StoreCurrentSubmissions();
	}

	public Dictionary<string, Dictionary<string, object>> InitWaitingForVotes()
	{
		_waitOnNewAudience = true;
		_currentRoundVotes.Clear();
		_currentRoundTwitchVotes.Clear();

		// Both players and audience are expected to vote.
		_waitingForInputPlayerIds = new List<string>(_playerUserIds);
		_waitingForInputPlayerIds.AddRange(_audienceUserIds);

		// if there are no dub options to vote on, there is no voting (happens if EVERYONE skips)
		List<SubmittedDub> dubs = GetApprovedDeduplicatedCurrentRoundDubs();
		// Traced: 0 approved dubs returns null; 1 dub submitted by all 3 players returns null; 1
		// dub from 2 of 3 players drops those 2 from the waiting list, so only the third player
		// and the audience vote.
		if (dubs.Count <= 1)
		{
			// special case of only 1 dub, submitted by every player - nothing to vote on
			if (dubs.Count == 0 || dubs[0].playerIDs.Count == _playerUserIds.Count)
			{
				// A null result tells the caller there is no voting phase this round.
				return null;
			}
			else
			{
				// special case of only 1 dub and at least one other player voted too
				foreach (string submitterId in dubs[0].playerIDs)
				{
					_waitingForInputPlayerIds.Remove(submitterId);
				}
			}
		}

		// send these through to the host so the host can vote
		return GetVotingDubs();
	}

	/// <summary>
	/// Keyed by dub id, built from the approved, deduplicated dubs.
	/// </summary>
	public Dictionary<string, Dictionary<string, object>> GetVotingDubs()
	{
		// send these through to the host so the host can vote
		Dictionary<string, Dictionary<string, object>> data = new Dictionary<string, Dictionary<string, object>>();
		foreach (SubmittedDub dub in GetApprovedDeduplicatedCurrentRoundDubs())
		{
			data[dub.id] = dub.ToEventData();
		}

		return data;
	}

	public bool IsWaitingForAPlayer()
	{
		return _waitingForInputPlayerIds.Count > 0;
	}

	public bool IsWaitingForAllPlayers()
	{
		// Compares counts only, not which ids are present.
		return _waitingForInputPlayerIds.Count == _playerUserIds.Count;
	}

	public List<string> GetPlayerUserIds()
	{
		return _playerUserIds;
	}

	public List<PlayerAndColor> GetActivePlayers()
	{
		// Active players only; those still owing input sort first (true ranks above false in a
		// descending order), then by name.
		return _players.Where(x => x.isActive).OrderByDescending(x => _waitingForInputPlayerIds.Contains(x.playerId)).ThenBy(x => x.name).ToList();
	}

	/// <summary>
	/// Groups submissions by lowercased displayText: the first dub seen with a text is kept and
	/// later ones only hand over their player ids, so their own dub ids drop out of the round.
	/// </summary>
	private void DeduplicateCurrentRoundDubs()
	{
		List<SubmittedDub> dubs = _currentRoundDubs.Values.ToList();
		Dictionary<string, SubmittedDub> deduplicatedDubs = new Dictionary<string, SubmittedDub>();
		for (int i = 0; i < dubs.Count; i++)
		{
			SubmittedDub dub = dubs[i];

			if (_moderatorRejectedSubmissionIds.Contains(dub.id))
			{
				dub.moderatorRejected = true;
			}

			string lowerCaseDubText = dub.displayText.ToLower();
			if (deduplicatedDubs.ContainsKey(lowerCaseDubText))
			{
				deduplicatedDubs[lowerCaseDubText].AddPlayers(dub.playerIDs);
			}
			else
			{
				deduplicatedDubs[lowerCaseDubText] = dub;
			}
		}

		_deduplicatedDubList = deduplicatedDubs.Values.ToList();
		// Shuffled so the order of options does not reveal who submitted first.
		_deduplicatedDubList.Shuffle();

		// Rebuilt so every player id points at its group's shared dub object.
		_currentRoundDubs.Clear();
		_currentRoundDubsTwitchLookup.Clear();
		// Numbering follows the shuffled order and skips rejected dubs: four groups with the
		// second rejected get "1", none, "2", "3".
		int twitchVoteId = 1;
		foreach (SubmittedDub dub in _deduplicatedDubList)
		{
			if (!dub.moderatorRejected)
			{
				dub.twitchVoteId = twitchVoteId.ToString();
				_currentRoundDubsTwitchLookup[dub.twitchVoteId] = dub;
				twitchVoteId++;
			}

			foreach (string playerID in dub.playerIDs)
			{
				_currentRoundDubs[playerID] = dub;
			}
		}
	}

	public List<SubmittedDub> GetDeduplicatedCurrentRoundDubs()
	{
		// With no submissions the list stays empty and is recomputed on every call.
		if (_deduplicatedDubList.Count == 0)
		{
			DeduplicateCurrentRoundDubs();
		}

		return _deduplicatedDubList;
	}

	public List<SubmittedDub> GetApprovedDeduplicatedCurrentRoundDubs()
	{
		if (_modApprovedDeduplicatedDubList.Count == 0)
		{
			// A filtered copy, so rejected dubs stay in _deduplicatedDubList for scoring and
			// display.
			_modApprovedDeduplicatedDubList = GetDeduplicatedCurrentRoundDubs().Where(x => !x.moderatorRejected).ToList();
		}

		return _modApprovedDeduplicatedDubList;
	}

	#region Twitch Voting
	public string GetTwitchVoteNumbersDisplay()
	{
		List<SubmittedDub> dubs = GetApprovedDeduplicatedCurrentRoundDubs();
		return GetTwitchSelectionNumberDisplay(dubs.Count);
	}

	public string GetTwitchSelectionNumberDisplay(int count)
	{
		// Counts 2 to 5 get an exact phrase; every other count, including 0, 1 or above 6, gets
		// the six-option text.
		return count switch
		{
			2 => "1 or 2",
			3 => "1, 2, or 3",
			4 => "1, 2, 3, or 4",
			5 => "1, 2, 3, 4, or 5",
			_ => "1, 2, 3, 4, 5, or 6"
		};
	}
	#endregion

	public List<LeaderboardEntry> GetRoundScores()
	{
		// Must run before any points are added so it records standings from before this round.
		StoreLowestScorePlayers();

		Dictionary<string, int> dubVoteCount = new Dictionary<string, int>();
		Dictionary<string, int> dubAudienceVoteCount = new Dictionary<string, int>();
		Dictionary<string, int> dubTwitchAudienceVoteCount = new Dictionary<string, int>();
		Dictionary<string, List<PlayerVoteInfo>> dubVotePlayers = new Dictionary<string, List<PlayerVoteInfo>>();
		Dictionary<string, LeaderboardEntry> playerScores = new Dictionary<string, LeaderboardEntry>();
		// One entry per player; players who skipped get a null dub text.
		foreach (string playerId in _playerUserIds)
		{
			SubmittedDub dub = _currentRoundDubs.Get(playerId);
			string dubText = dub?.displayText;
			if (dub != null && dub.moderatorRejected)
			{
				dubText = "[Blocked by Moderator]";
			}

			PlayerAndColor colorInfo = _playerColorLookup.Get(playerId, defaultPlayerAndColor);
			LeaderboardEntry entry = new LeaderboardEntry
			{
				userId = playerId,
				player = colorInfo,
				dub = dubText,
				preRoundScore = _gameScore.Get(playerId, 0)
			};
			playerScores[playerId] = entry;
		}

		// Every group, rejected ones included, starts at zero so later lookups by dub id succeed.
		foreach (SubmittedDub dub in _deduplicatedDubList)
		{
			dubVoteCount[dub.id] = 0;
			dubAudienceVoteCount[dub.id] = 0;
			dubTwitchAudienceVoteCount[dub.id] = 0;
			dubVotePlayers[dub.id] = new List<PlayerVoteInfo>();
		}

		// start with twitch audience votes, lookups
		string twitchVote;
		foreach (string voterId in _currentRoundTwitchVotes.Keys)
		{
			twitchVote = _currentRoundTwitchVotes[voterId];
			if (!dubTwitchAudienceVoteCount.ContainsKey(twitchVote))
			{
				dubTwitchAudienceVoteCount[twitchVote] = 0;
			}
			dubTwitchAudienceVoteCount[twitchVote]++;
		}

		int numAllowedVotes = GetAllowedVoteCount();
		// A voter missing from the color lookup is treated as audience.
		foreach (string voter in _currentRoundVotes.Keys)
		{
			PlayerAndColor incomingVoter = _playerColorLookup.Get(voter);
			// Only the first numAllowedVotes ids of the ranked list are read.
			string[] voteIds = _currentRoundVotes[voter].Split(',');

			for (int i = 0; i < voteIds.Length && i < numAllowedVotes; i++)
			{
				string voteTarget = voteIds[i];

				// ignore votes for dubs that are not part of this round
				if (!dubVotePlayers.ContainsKey(voteTarget))
				{
					// An audience member whose first id is not in this round has their ballot
					// dropped by the break.
					if (incomingVoter == null)
					{
						break;
					}
					continue;
				}

				// audience voters only count toward the audience total
				if (incomingVoter == null)
				{
					// Audience ballots count once, for their first id only, regardless of ranking.
					dubAudienceVoteCount[voteTarget]++;
					break;
				}

				PlayerVoteInfo voterInfo = incomingVoter.ToPlayerVoteInfo();
				// The rank is the position in the ballot: 0 for the first choice.
				voterInfo.voteRank = i;
				// Medal colors are set only when ranked voting gives more than one vote.
				if (numAllowedVotes > 1)
				{
					switch (i)
					{
						case 0:
							voterInfo.color = WtdConstants.goldColor;
							break;
						case 1:
							voterInfo.color = WtdConstants.silverColor;
							break;
						default:
							voterInfo.color = WtdConstants.bronzeColor;
							break;
					}
				}

				dubVotePlayers[voteTarget].Add(voterInfo);
			}
		}

		int totalTwitchVotes = _currentRoundTwitchVotes.Count;

		// compute score box after lookups all computed
		foreach (SubmittedDub dub in _deduplicatedDubList)
		{
			int dubScore = 0;
			// A sorted copy taken before the audience entry is added below, so it holds player
			// votes only.
			List<PlayerVoteInfo> votes = dubVotePlayers[dub.id].OrderBy(v => v.voteRank).ToList();

			int playerAudienceVotes = dubAudienceVoteCount.Get(dub.id);

			// Each rank is scored from the table and scaled: 3 first-choice votes (450) plus 1
			// second-choice vote (100 × 0.5 = 50) give 500. Convert.ToInt32 rounds halves to even,
			// so 2 third-choice votes (250 × 0.25 = 62.5) give 62.
			for (int i = 0; i < numAllowedVotes; i++)
			{
				double voteMultiplier;
				switch (i)
				{
					case 0:
						voteMultiplier = 1;
						break;
					case 1:
						voteMultiplier = 0.5;
						break;
					default:
						voteMultiplier = 0.25;
						break;
				}

				int votesForRank = votes.Count(v => v.voteRank == i);
				double voteScore = GetScoreForVotes(votesForRank) * voteMultiplier;
				dubScore += Convert.ToInt32(voteScore);
			}

			// don't add fractional twitch votes, compute ahead of time
			if (totalTwitchVotes > 0)
			{
				// When any Twitch vote exists, Twitch counts replace in-room audience votes
				// entirely, including the audience count shown.
				int twitchKeyVotes = dubTwitchAudienceVoteCount.Get(dub.id);
				dubScore += GetScoresForTwitchAudienceVotes(twitchKeyVotes, totalTwitchVotes);
				playerAudienceVotes = twitchKeyVotes;
			}
			else
			{
				// In-room audience votes score half the table: 3 votes give 450 / 2 = 225.
				dubScore += GetScoreForVotes(playerAudienceVotes) / 2;
			}

			if (SaveDataManager.Instance.GetGameSettings().progressiveScoring)
			{
				// Progressive scoring multiplies by the round number: 500 points in round 3
				// becomes 1500.
				dubScore *= _roundCount;
			}

			// set entry for player or all players -- add audience votes to votes pile
			List<PlayerVoteInfo> playerVotes = dubVotePlayers[dub.id];

			// A display-only entry with rank 0, so it sorts with the first choices.
			if (playerAudienceVotes > 0)
			{
				playerVotes.Add(new PlayerVoteInfo
				{
					name = "+" + playerAudienceVotes + " Audience",
					color = audienceColor,
					voteRank = 0
				});
			}

			// Every submitter of a shared dub receives the full score.
			foreach (string playerId in dub.playerIDs)
			{
				if (playerScores.ContainsKey(playerId))
				{
					LeaderboardEntry entry = playerScores[playerId];

					if (votes.Count + playerAudienceVotes == 0)
					{
						entry.unlockedAchievements.Add(Achievement.NO_VOTES);
					}

					if (dub.playerIDs.Count > 1)
					{
						entry.unlockedAchievements.Add(Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE);
					}

					entry.currentRoundScore = dubScore;
					// Relies on ResetGameScores having seeded this id; the indexer reads the key
					// before adding.
					_gameScore[playerId] += dubScore;
					entry.totalScore = _gameScore[playerId];

					entry.audienceVotes = playerAudienceVotes;
					entry.votes = playerVotes;
				}
			}
		}

		List<LeaderboardEntry> entries = playerScores.Values.ToList();
		// Shuffled so ties and the display order do not follow submission order.
		entries.Shuffle();

		CheckEndOfRoundAchievements(entries);

		return entries;
	}

	private void StoreLowestScorePlayers()
	{
		// Round 1 leaves the list from the previous call unchanged.
		if (_roundCount == 1)
		{
			return;
		}

		_lastPlaceUserIds.Clear();

		// Every id tied for the lowest total is recorded; First needs at least one scored player.
		int lowestScore = _gameScore.Values.OrderBy(x => x).First();
		foreach (string id in _gameScore.Keys)
		{
			if (_gameScore[id] == lowestScore)
			{
				_lastPlaceUserIds.Add(id);
			}
		}
	}

	/// <summary>
	/// Points rise faster with each extra vote; 11 or more votes cap at 4000.
	/// </summary>
	private int GetScoreForVotes(int votes)
	{
		switch (votes)
		{
			case 0:
				return 0;
			case 1:
				return 100;
			case 2:
				return 250;
			case 3:
				return 450;
			case 4:
				return 700;
			case 5:
				return 1000;
			case 6:
				return 1350;
			case 7:
				return 1750;
			case 8:
				return 2300;
			case 9:
				return 2800;
			case 10:
				return 3350;
			case 11:
				return 4000;
			default:
				// in case we have more than 11
				return 4000;
		}
	}

	private int GetScoresForTwitchAudienceVotes(int votes, int totalVotes)
	{
		// Above 11 total Twitch votes the score is a rounded-up share of 2500: 5 of 20 votes give
		// 625. Otherwise it is half the table: 3 votes give 225.
		if (totalVotes > 11)
		{
			return Mathf.CeilToInt(votes / (float)totalVotes * 2500f);
		}
		else
		{
			return GetScoreForVotes(votes) / 2;
		}
	}

	private void CheckEndOfRoundAchievements(List<LeaderboardEntry> entries)
	{
		if (entries.Count == 0)
		{
			return;
		}

		// Sorts a local copy, so the caller's shuffled list keeps its order; among tied scores the
		// first in shuffled order is treated as winner.
		entries = entries.OrderByDescending(x => x.currentRoundScore).ToList();

		LeaderboardEntry winner = entries[0];
		// Removes the winner's own ballot from the round votes, so the counts below exclude them.
		if (_currentRoundVotes.ContainsKey(winner.userId)) {
			_currentRoundVotes.Remove(winner.userId);
		}

		// Everyone except the winner could vote for them: 3 players and 2 audience give 4.
		int maxVoterCount = _audienceUserIds.Count + _playerUserIds.Count - 1;
		int winnerVoteCount = winner.GetRankVoteCount(0) + winner.audienceVotes;

		if (_currentRoundVotes.Count >= maxVoterCount && winnerVoteCount >= maxVoterCount)
		{
			winner.unlockedAchievements.Add(Achievement.ALL_VOTES);
		}

		// Created even when nobody scores, so a pointless round still counts in CheckWonAllRounds
		// with an empty set.
		_roundWinners[_roundCount] = new HashSet<string>();

		// nobody wins a round without points
		if (winner.currentRoundScore > 0)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				LeaderboardEntry entry = entries[i];
				// Everyone tied for the top score wins; entries with a null dub are skipped.
				if (entry.currentRoundScore >= winner.currentRoundScore && entry.dub != null)
				{
					if (entry.dub.Trim().Length >= 90)
					{
						entry.unlockedAchievements.Add(Achievement.WIN_ROUND_LONG_RESPONSE);
					}

					if (!entry.dub.Trim().Contains(" "))
					{
						entry.unlockedAchievements.Add(Achievement.ONE_WORD_WINNER);
					}

					_roundWinners[_roundCount].Add(entry.userId);
					// In a tie, every winner after the first gets the tie achievement.
					if (_roundWinners[_roundCount].Count > 1)
					{
						entry.unlockedAchievements.Add(Achievement.WIN_ROUND_TIE);
					}

					// Lowercased and trimmed so case or surrounding spaces still match an earlier
					// win.
					string playerDubTracker = entry.player.playerId + "||" + entry.dub.ToLower().Trim();
					if (_roundWinningPlayerDubs.Contains(playerDubTracker))
					{
						entry.unlockedAchievements.Add(Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE);
					}
					else
					{
						_roundWinningPlayerDubs.Add(playerDubTracker);
					}
				}
			}
		}

		CheckUsedDevName(entries);
		CheckAlliteration(entries);
	}

	private void CheckUsedDevName(List<LeaderboardEntry> entries)
	{
		// Skipped once the achievement is unlocked.
		if (AchievementManager.IsAchievementUnlocked(Achievement.USE_DEVS_NAME))
		{
			return;
		}

		for (int i = 0; i < entries.Count; i++)
		{
			string dub = entries[i].dub;
			if (string.IsNullOrWhiteSpace(dub))
			{
				continue;
			}

			dub = dub.ToLower();
			for (int j = 0; j < DEV_NAMES.Length; j++)
			{
				if (dub.Contains(DEV_NAMES[j]))
				{
					entries[i].unlockedAchievements.Add(Achievement.USE_DEVS_NAME);

					// Returns at the first match, so at most one entry receives it per round.
					return;
				}
			}
		}
	}

	private void CheckAlliteration(List<LeaderboardEntry> entries)
	{
		if (AchievementManager.IsAchievementUnlocked(Achievement.EVERY_WORD_STARTS_SAME_LETTER))
		{
			return;
		}

		for (int i = 0; i < entries.Count; i++)
		{
			string dub = entries[i].dub;
			if (string.IsNullOrWhiteSpace(dub))
			{
				continue;
			}

			dub = dub.ToLower();
			// Split on single spaces; empty words from repeated spaces are skipped below.
			string[] words = dub.Split(' ');
			if (words.Length == 1)
			{
				continue;
			}

			bool isAlliterationMatch = true;
			// Every later word must start with this same first character.
			string firstLetter = words[0].Substring(0, 1);
			for (int j = 1; j < words.Length; j++)
			{
				if (words[j].Length == 0)
				{
					continue;
				}

				string nextLetter = words[j].Substring(0, 1);
				if (string.IsNullOrWhiteSpace(nextLetter))
				{
					continue;
				}

				if (nextLetter != firstLetter)
				{
					isAlliterationMatch = false;
					break;
				}
			}

			if (isAlliterationMatch)
			{
				entries[i].unlockedAchievements.Add(Achievement.EVERY_WORD_STARTS_SAME_LETTER);
			}
		}
	}

	#region End of Game
	/// <summary>
	/// Builds an end-of-game entry with a score of 0 when the id has none.
	/// </summary>
	private LeaderboardEntry GetEndOfGameLeaderboardEntry(string userId)
	{
		int score = _gameScore.ContainsKey(userId) ? _gameScore[userId] : 0;
		string nickname = _playerNicknameLookup[userId];

		return new LeaderboardEntry
		{
			totalScore = score,
			userId = userId,
			player = _playerColorLookup.Get(userId, defaultPlayerAndColor)
		};
	}

	public List<LeaderboardEntry> GetEndOfGameScores()
	{
		List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

		foreach (string userId in _playerUserIds)
		{
			int score = _gameScore.ContainsKey(userId) ? _gameScore[userId] : 0;
			string nickname = _playerNicknameLookup[userId];

			LeaderboardEntry entry = new LeaderboardEntry
			{
				totalScore = score,
				userId = userId,
				player = _playerColorLookup.Get(userId, defaultPlayerAndColor)
			};

			entries.Add(entry);
		}

		// Highest total first; entries[0] is treated as the game winner.
		entries = entries.OrderByDescending(x => x.totalScore).ToList();

		// Unlocks when any player finished on 0, unless scoring was off.
		if (entries.Exists(x => x.totalScore == 0) && !SkipScoreAndVoting())
		{
			AchievementManager.UnlockAchievement(Achievement.NO_VOTES_ALL_GAME);
		}

		CheckEndOfGameAchievements(entries[0]);

		GameBehaviorLogger.Instance.EndOfGame();

		return entries;
	}

	private void CheckEndOfGameAchievements(LeaderboardEntry winner)
	{
		// Records the completed game before any achievement checks.
		SaveDataManager.Instance.CompletedGame();
		CheckSamePlayersAchievements();

		if (!SkipScoreAndVoting())
		{
			CheckWonAllRounds();
			CheckWinnerDoubledSecondPlace();
			CheckWinStreak(winner);
			CheckMaxAudience();
			CheckMaxPlayers();
		}

		if (SaveDataManager.Instance.GetGameSettings().numberOfRounds == WtdConstants.MAX_ROUNDS)
		{
			AchievementManager.UnlockAchievement(Achievement.MAX_ROUNDS);
		}

		// Unlocks when the winner had been last before the final scored round.
		if (winner.totalScore > 0 && _lastPlaceUserIds.Contains(winner.userId))
		{
			AchievementManager.UnlockAchievement(Achievement.WORST_TO_FIRST);
		}
	}

	private void CheckWinnerDoubledSecondPlace()
	{
		// Needs at least two scores to compare first and second place.
		if (_gameScore.Count == 1)
		{
			return;
		}

		List<int> sortedScores = _gameScore.Values.OrderByDescending(x => x).ToList();
		if (sortedScores[0] <= 0)
		{
			return;
		}

		// Top score at least twice second place: 1000 vs 500 qualifies, as does any positive top
		// score over a second place of 0.
		if (sortedScores[0] >= sortedScores[1] * 2)
		{
			AchievementManager.UnlockAchievement(Achievement.WIN_GAME_BY_2X);
		}
	}

	private void CheckWinStreak(LeaderboardEntry winner)
	{
		if (winner.totalScore <= 0)
		{
			return;
		}

		string winnerId = winner.userId;
		// A different winner restarts the streak at 1; the same id winning a third game in a row
		// unlocks the achievement.
		if (_lastWinnerId == null || _lastWinnerId != winnerId)
		{
			_lastWinnerId = winnerId;
			_lastWinnerWinCount = 1;
		}
		else
		{
			_lastWinnerWinCount++;

			if (_lastWinnerWinCount >= 3)
			{
				AchievementManager.UnlockAchievement(Achievement.WIN_3_GAMES_IN_ROW);
			}
		}
	}

	private void CheckSamePlayersAchievements()
	{
		// Solo games never earn roster achievements.
		if (_playerUserIds.Count == 1)
		{
			return;
		}

		if (_samePlayersGameCount >= 2)
		{
			AchievementManager.UnlockAchievement(Achievement.SAME_PLAYERS_2_GAMES);
		}

		if (_samePlayersGameCount >= 5)
		{
			AchievementManager.UnlockAchievement(Achievement.SAME_PLAYERS_5_GAMES);
		}

		if (_samePlayersGameCount >= 10)
		{
			AchievementManager.UnlockAchievement(Achievement.SAME_PLAYERS_10_GAMES);
		}
	}

	private void CheckWonAllRounds()
	{
		if (SkipScoreAndVoting())
		{
			return;
		}

		foreach (string playerId in _playerUserIds)
		{
			bool wonAllRounds = true;
			// A round nobody won holds an empty set, so it blocks this achievement for everyone.
			foreach (int roundId in _roundWinners.Keys)
			{
				if (!_roundWinners[roundId].Contains(playerId))
				{
					wonAllRounds = false;
					break;
				}
			}

			if (wonAllRounds)
			{
				AchievementManager.UnlockAchievement(Achievement.WIN_EVERY_ROUND);
				return;
			}
		}
	}
	#endregion

	#region Dub Submission
	public void DubSubmitted(string id, string dub, string playerID, Crosstales.RTVoice.Model.Enum.Gender? gender, string languageCode = null)
	{
		// prevent players from trying to submit more than they're allowed to
		int sfxAndDubMaxLength = WtdConstants.MAX_DUB_LENGTH_CHARACTERS + AudioManager.MAX_SFX_REPLACEMENT_LENGTH + 2;
		if (dub.Length > sfxAndDubMaxLength)
		{
			dub = dub.Substring(0, sfxAndDubMaxLength);
		}
		dub = Utils.SanitizeDubInput(dub);

		_waitingForInputPlayerIds.Remove(playerID);
		_waitingModerationPlayerIds.Add(playerID);
		// A resubmission from the same player overwrites their earlier dub.
		_currentRoundDubs[playerID] = new SubmittedDub(id, playerID, dub, gender, languageCode);

		AchievementManager.UnlockAchievement(Achievement.SUBMIT_FIRST_DUB);

		// Keyed by player, so a resubmission replaces the entry the moderator sees.
		_submissionForModeration[playerID] = new LocalPlayWebGameManager.LocalPlayDubSubmission
		{
			id = id,
			dub = dub,
			playerID = playerID,
			languageCode = languageCode
		};

		StoreCurrentSubmissions();
	}

	public void VoteSubmitted(string votedForDubId, string votingPlayerID)
	{
		if (_audienceUserIds.Contains(votingPlayerID))
		{
			AudioManager.Instance.PlayAudienceActivitySfx();
		}

		// The raw comma-separated ballot is stored; GetRoundScores splits and validates it.
		_currentRoundVotes[votingPlayerID] = votedForDubId;
		_waitingForInputPlayerIds.Remove(votingPlayerID);
	}

	public void TwitchChatVoteSubmitted(TwitchUser user, string voteForId)
	{
		// A Twitch user who is also a player cannot add a chat vote.
		if (_playerUserIds.Contains("twitch-" + user.Id))
		{
			return;
		}

		if (string.IsNullOrWhiteSpace(voteForId))
		{
			return;
		}
		voteForId = voteForId.Trim();

		// Only numbers assigned during deduplication are accepted.
		if (!_currentRoundDubsTwitchLookup.ContainsKey(voteForId))
		{
			return;
		}

		_currentRoundTwitchVotes[user.Id] = _currentRoundDubsTwitchLookup[voteForId].id;
	}
	#endregion

	public string GetPlayerNickname(string playerID)
	{
		return playerID == null || !_playerNicknameLookup.ContainsKey(playerID) ? null : _playerNicknameLookup[playerID];
	}

	public void CheckAddAudienceMember(Player newPlayer)
	{
		string playerId = newPlayer.GetInternalPlayerID();

		// Every branch for non-players returns; players skip to the duplicate-join check below.
		if (!_playerUserIds.Contains(playerId))
		{
			SaveDataGameSettings gameSettings = SaveDataManager.Instance.GetGameSettings();

			if (gameSettings.ShouldAllowAudiencePlayers() && !SkipScoreAndVoting())
			{
				// Checked in order: full audience, previously kicked, then already joined.
				if (_audienceUserIds.Count >= WtdConstants.MAX_AUDIENCE)
				{
					// there is already a max audience, kick this player
					LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.AudienceFullKickUser, playerId);
					return;
				}

				if (_kickedAudienceIds.Contains(playerId))
				{
					PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseKickNonVotingAudienceMember(playerId);
					return;
				}

				if (_audienceUserIds.Contains(playerId))
				{
					LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.AlreadyJoinedFromBrowserKickPlayer, newPlayer.ActorNumber);
					return;
				}

				_audienceUserIds.Add(playerId);
				_lifetimeAudienceIds.Add(playerId);

				// Joiners during voting are expected to vote before the round can end.
				if (_waitOnNewAudience)
				{
					_waitingForInputPlayerIds.Add(playerId);
				}

				GameBehaviorLogger.Instance.AudienceCountChanged(_audienceUserIds.Count, _lifetimeAudienceIds.Count);
				UpdateWebsiteLabel();

				return;
			}

			// When audience play is off, a configured Twitch integration gives a different kick
			// reason.
			if (!SkipScoreAndVoting() && gameSettings.TwitchIntegrationSetup())
			{
				PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseKickAudienceTwitchIntegrationEnabled(newPlayer);
				return;
			}

			PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseAudienceNotEnabledKickUser(newPlayer);
		}

		// see if this is a play once website that's already been joined
		foreach (int playerKey in PhotonNetwork.CurrentRoom.Players.Keys)
		{
			Player existingPlayer = PhotonNetwork.CurrentRoom.Players[playerKey];

			// Another connection with the same internal id means the newcomer is a second join, so
			// it is kicked.
			if (existingPlayer.ActorNumber != newPlayer.ActorNumber && existingPlayer.GetInternalPlayerID() == playerId)
			{
				LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.AlreadyJoinedFromBrowserKickPlayer, newPlayer.ActorNumber, newPlayer.GetTargetedEventOptions());
				break;
			}
		}
	}

	public void CheckRemoveAudienceMember(Player player)
	{
		string playerId = player.GetInternalPlayerID();

		// Lifetime audience ids are kept after a member leaves.
		if (_audienceUserIds.Contains(playerId))
		{
			_audienceUserIds.Remove(playerId);
			_waitingForInputPlayerIds.Remove(playerId);

			UpdateWebsiteLabel();
		}
	}

	public bool KickPlayer(string playerId)
	{
		if (!_playerUserIds.Contains(playerId))
		{
			return false;
		}

		// The id leaves the roster and waiting list, but its score entry and PlayerAndColor
		// remain, marked inactive.
		_playerUserIds.Remove(playerId);
		_waitingForInputPlayerIds.Remove(playerId);
		BanPlayer(playerId);

		if (_playerColorLookup.ContainsKey(playerId))
		{
			_playerColorLookup[playerId].isActive = false;
		}

		// Dropping the dub mapping keeps the kicked player out of round scoring.
		if (_currentRoundDubs.ContainsKey(playerId))
		{
			_currentRoundDubs.Remove(playerId);
		}


		return true;
	}

	public void BanPlayer(string playerId)
	{
		if (!_banedPlayerIds.Contains(playerId)) {
			_banedPlayerIds.Add(playerId);
		}
	}

	public List<string> GetBannedPlayers() {
		return _banedPlayerIds;
	}

	public bool CheckNewPlayerWasPreviouslyKicked(string playerId)
	{
		if (!_banedPlayerIds.Contains(playerId))
		{
			return false;
		}

		// KickPlayer only acts if the id is currently in the player list.
		KickPlayer(playerId);
		return true;
	}

	public List<string> GetAudienceUserIds()
	{
		// Returns a copy, unlike the other getters, which hand out the live lists.
		return new List<string>(_audienceUserIds);
	}

	#region Twitch Voting For New Clip
	public bool TwitchVoteForClipEnabled()
	{
		SaveDataGameSettings gameSettings = SaveDataManager.Instance.GetGameSettings();

		if (!gameSettings.twitchSelectsNextClip)
		{
			return false;
		}

		return gameSettings.TwitchIntegrationSetup();
	}
	#endregion

	public int GetAllowedVoteCount()
	{
		if (SaveDataManager.Instance.GetGameSettings().allowRankedVoting)
		{
			// Ranked voting gives 2 votes with 4 players and 3 with 5 or more; otherwise 1.
			// Inactive players still count.
			if (_players.Count == 4)
			{
				return 2;
			}
			if (_players.Count >= 5)
			{
				return 3;
			}
		}

		return 1;
	}

	#region Twitch Voting For Next Clip
	public List<string> GetTwitchVoteVideoClips()
	{
		_twitchVoteNextRoundClipOptions = PunCallbackSingleton<LocalPlayWebGameManager>.Instance
			.GetVideoClipFinder()
			.GetClipsForTwitchVote();

		// Clears last round's clip votes whenever new options are fetched.
		_currentRoundTwitchNextClipVotes.Clear();
		return _twitchVoteNextRoundClipOptions;
	}

	public void TwitchChatNextClipVoteSubmitted(TwitchUser user, string voteForId)
	{
		if (!CanTwitchSelectNextClip())
		{
			return;
		}

		if (string.IsNullOrWhiteSpace(voteForId))
		{
			return;
		}
		voteForId = voteForId.Trim();

		try
		{
			// Chat numbers are 1-based. int.Parse throws on non-numeric text, and the empty catch
			// ignores it.
			int voteForIndex = int.Parse(voteForId) - 1;
			if (voteForIndex < 0 || voteForIndex >= _twitchVoteNextRoundClipOptions.Count)
			{
				return;
			}

			// Keyed by user id, so a user's last valid vote counts.
			_currentRoundTwitchNextClipVotes[user.Id] = _twitchVoteNextRoundClipOptions[voteForIndex];
		}
		catch (Exception) { }
	}

	public bool CanTwitchSelectNextClip()
	{
		if (!SaveDataManager.Instance.GetGameSettings().TwitchVoteForClipEnabled())
		{
			return false;
		}

		// There is no next clip to choose after the last round.
		if (IsLastRound())
		{
			return false;
		}

		return PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetVideoClipFinder().HasTwitchVoteClips();
	}

	public void TwitchChatNextClipVotingComplete()
	{
		if (!CanTwitchSelectNextClip())
		{
			return;
		}

		Dictionary<string, int> totalVotes = new Dictionary<string, int>();
		foreach (string voterId in _currentRoundTwitchNextClipVotes.Keys)
		{
			string voteId = _currentRoundTwitchNextClipVotes[voterId];
			totalVotes[voteId] = totalVotes.GetOrElse(voteId, 0) + 1;
		}

		// Picks the clip with the most votes, breaking ties with a random key; with no options it
		// yields null.
		string selectedClip = _twitchVoteNextRoundClipOptions
			.OrderByDescending(x => totalVotes.GetOrElse(x, 0))
			.ThenBy(x => UnityEngine.Random.Range(0, 100))
			.FirstOrDefault();

		PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetVideoClipFinder()
			.QueueNextClip(selectedClip);
	}
	#endregion

	public void CheckAddModerator(Player player)
	{
		// A different id is refused while a moderator is set; the same id rejoining is approved
		// again.
		if (_moderator != null && _moderator.GetInternalPlayerID() != player.GetInternalPlayerID())
		{
			ModerationPlayerEvent data = new ModerationPlayerEvent
			{
				playerId = player.GetInternalPlayerID()
			};

			new ModerationEvent(ModerationEventType.AlreadyHasModerator, data).RaiseEvent();

			return;
		}

		_moderator = player;

		ModerationPlayerEvent dataForApproval = new ModerationPlayerEvent
		{
			playerId = player.GetInternalPlayerID()
		};

		new ModerationEvent(ModerationEventType.ModeratorApproved, dataForApproval).RaiseEvent();
	}

	public void CheckRemoveModerator(Player player)
	{
		if (IsModerator(player))
		{
			_moderator = null;
		}
	}

	private bool IsModerator(Player player)
	{
		return _moderator != null && _moderator.GetInternalPlayerID() == player.GetInternalPlayerID();
	}

	public bool IsBeingModerated()
	{
		return HasModerator();
	}

	public bool HasModerator()
	{
		return _moderator != null;
	}

	public bool WaitingForModeration()
	{
		return IsBeingModerated() && _waitingModerationPlayerIds.Count > 0;
	}

	public void HandleModerationApprovalEvent(ModerationApprovalEvent approvalEvent)
	{
		// A rejected dub is flagged but still counts as moderated for that player.
		if (approvalEvent.rejected)
		{
			_moderatorRejectedSubmissionIds.Add(approvalEvent.id);
		}

		_waitingModerationPlayerIds.Remove(approvalEvent.playerID);
	}

	private void StoreCurrentSubmissions()
	{
		if (SaveDataManager.Instance.GetGameSettings().AllowModerator())
		{
			// Published as JSON under "current_submissions" only when a moderator is allowed.
			PunCallbackSingleton<LocalPlayWebGameManager>.Instance.SetRoomProperty("current_submissions", JsonHelper.ToJson(_submissionForModeration.Values.ToArray()));
		}
	}
}
