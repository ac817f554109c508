/*
 * Drives the round-results UI with fixed sample data. The coroutine finds RoundResultsUi and calls
 * PrepareVideoPlayer with lastRound, then waits 0.25 seconds. It then runs DisplayResults with the
 * list, roundNumber and lastRound as a nested coroutine, so Test ends only when the display does.
 * lastRound and roundNumber are public fields and can be set in the Inspector.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestRoundResultsScene : MonoBehaviour
{
    public bool lastRound;
    public int roundNumber = 2;
    
    // Use this for initialization
    void Awake()
    {
        StartCoroutine(Test());
    }

    private IEnumerator Test()
    {
        // The same lastRound value goes to PrepareVideoPlayer here and to DisplayResults after the
        // wait.
        FindObjectOfType<RoundResultsUi>().PrepareVideoPlayer(lastRound);
        yield return Yielders.Get(0.25f); 
        yield return StartCoroutine(FindObjectOfType<RoundResultsUi>().DisplayResults(TEST_DATA, roundNumber, lastRound));
    }

    /// <summary>
    /// Static fields are initialized before the instance TEST_DATA list that reads them;
    /// playerColorsOptions needs at least six colors for indices 0 to 5.
    /// </summary>
    private static PlayerAndColor player1 = new PlayerAndColor("", "Charlie", GameDataHelper.playerColorsOptions[0], null);
    private static PlayerAndColor player2 = new PlayerAndColor("", "Alice", GameDataHelper.playerColorsOptions[1], null);
    private static PlayerAndColor player3 = new PlayerAndColor("", "Sarah", GameDataHelper.playerColorsOptions[2], null);
    private static PlayerAndColor player4 = new PlayerAndColor("", "Mike", GameDataHelper.playerColorsOptions[3], null);
    private static PlayerAndColor player5 = new PlayerAndColor("", "Steven", GameDataHelper.playerColorsOptions[4], null);
    private static PlayerAndColor player6 = new PlayerAndColor("", "Jim", GameDataHelper.playerColorsOptions[5], null);
    private static PlayerAndColor audience = new PlayerAndColor("", "+2 Audience", GameDataHelper.audienceColor, null);

    /// <summary>
    /// Entries set preRoundScore and currentRoundScore but no totalScore; the first, for example,
    /// has 1400 before the round and 4000 in it. The vote lists cover three votes, one vote with
    /// three audience votes, null (no votes) and single votes.
    /// </summary>
    private List<LeaderboardEntry> TEST_DATA = new List<LeaderboardEntry>
    {
        new LeaderboardEntry
        {
            // The userId values "1" to "6" only keep the entries distinct.
            userId = "1",
            dub = "Butter your Monkey!",
            player = player1,
            preRoundScore = 1400,
            currentRoundScore = 4000,
            votes = new List<PlayerVoteInfo>
            {
                player2.ToPlayerVoteInfo(),
                player3.ToPlayerVoteInfo(),
                player4.ToPlayerVoteInfo(),
            }
        },
        new LeaderboardEntry
        {
            userId = "2",
            dub = "Get a job, Loser.",
            player = player2,
            preRoundScore = 2500,
            currentRoundScore = 2000,
            audienceVotes = 3,
            votes = new List<PlayerVoteInfo>
            {
                player3.ToPlayerVoteInfo()
            }
        },
        new LeaderboardEntry
        {
            userId = "3",
            dub = "Good luck cookie?",
            player = player3,
            preRoundScore = 2000,
            currentRoundScore = 0,
            votes = null
        },
        new LeaderboardEntry
        {
            userId = "4",
            dub = "Do Not Pass go.",
            player = player4,
            preRoundScore = 1250,
            currentRoundScore = 1000,
            votes = new List<PlayerVoteInfo>
            {
                player5.ToPlayerVoteInfo(),
            }
        },
        new LeaderboardEntry
        {
            userId = "5",
            dub = "Always eat your veggies...",
            player = player5,
            preRoundScore = 500,
            currentRoundScore = 1000,
            votes = new List<PlayerVoteInfo>
            {
                player6.ToPlayerVoteInfo(),
            }
        },
        new LeaderboardEntry
        {
            userId = "6",
            dub = "Scram nerd!",
            player = player6,
            preRoundScore = 1000,
            currentRoundScore = 1000,
            votes = new List<PlayerVoteInfo>
            {
                player4.ToPlayerVoteInfo(),
            }
        }
    };
}
