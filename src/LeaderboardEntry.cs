/*
 * Holds one player's voting result for a round and converts it into an event dictionary.
 */
using System.Collections.Generic;
using System.Linq;

public class LeaderboardEntry
{
    public string userId;
    public PlayerAndColor player;
    public List<PlayerVoteInfo> votes = new List<PlayerVoteInfo>();
    public string dub;
    public List<Achievement> unlockedAchievements = new List<Achievement>();
    public int preRoundScore;
    public int currentRoundScore;
    public int totalScore;
    public int audienceVotes;

    public int GetTotalVotes()
    {
        // Adds player votes and audience votes; a null vote list counts as zero.
        return (votes?.Count ?? 0) + audienceVotes;
    }

    public Dictionary<string, object> ToEventDict()
    {
        Dictionary<string, object> eventDict = new Dictionary<string, object>();
        eventDict.Add("userId", userId);
        eventDict.Add("score", currentRoundScore);
        // Uses the player-vote count when the list exists and falls back to audienceVotes only
        // when the list is null.
        eventDict.Add("numVotes", votes?.Count ?? audienceVotes);
        eventDict.Add("audienceVotes", audienceVotes);
        eventDict.Add("rank0Votes", GetRankVoteCount(0));
        eventDict.Add("rank1Votes", GetRankVoteCount(1));
        eventDict.Add("rank2Votes", GetRankVoteCount(2));
        return eventDict;
    }

    public int GetRankVoteCount(int rank)
    {
        // Counts votes that have a playerId and the given rank. For ranks 0, 0 and 1, rank 0 gives
        // 2 and rank 1 gives 1.
        return votes?.Count(x => x.playerId != null && x.voteRank == rank) ?? 0;
    }
}
