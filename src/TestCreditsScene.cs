/*
 * Shows the credits UI with fixed sample leaderboard data. A coroutine waits one frame and then
 * three seconds, finds the CreditsUi in the scene and calls DisplayCredits with the list, 0.3f and
 * true. The static players each take a name and a color from GameDataHelper's palette. The entries
 * cover three votes, one vote with one audience vote, a null vote list, a ten-character name and a
 * total score of zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestCreditsScene : MonoBehaviour
{
    private void Awake()
    {
        StartCoroutine(Test());
    }

    private IEnumerator Test()
    {
        // Waiting a frame lets the scene's other objects run their own start-up before CreditsUi
        // is looked up.
        yield return null;
        yield return Yielders.Get(3f);
        FindObjectOfType<CreditsUi>().DisplayCredits(TEST_DATA, 0.3f, true);
    }

    /// <summary>
    /// Static fields are initialized before the instance TEST_DATA list that reads them;
    /// playerColorsOptions must hold at least six colors for indices 0 to 5.
    /// </summary>
    private static PlayerAndColor player1 = new PlayerAndColor("", "Alex", GameDataHelper.playerColorsOptions[0], null);
    private static PlayerAndColor player2 = new PlayerAndColor("", "Bailey", GameDataHelper.playerColorsOptions[1], null);
    private static PlayerAndColor player3 = new PlayerAndColor("", "Casey", GameDataHelper.playerColorsOptions[2], null);
    private static PlayerAndColor player5 = new PlayerAndColor("", "ZZZZZZZZZZ", GameDataHelper.playerColorsOptions[3], null);
    private static PlayerAndColor player6 = new PlayerAndColor("", "Player 6", GameDataHelper.playerColorsOptions[4], null);
    private static PlayerAndColor player4 = new PlayerAndColor("", "Player 4", GameDataHelper.playerColorsOptions[5], null);
    private static PlayerAndColor audience = new PlayerAndColor("", "+2 Audience", GameDataHelper.audienceColor, null);

    /// <summary>
    /// Entries are listed by totalScore from highest to lowest, 10000 down to 0, and each votes
    /// list is built with ToPlayerVoteInfo from the static players.
    /// </summary>
    private List<LeaderboardEntry> TEST_DATA = new List<LeaderboardEntry>
    {
        new LeaderboardEntry
        {
            // The userId values "1" to "6" only keep the entries distinct.
            userId = "1",
            dub = "The Best",
            player = player2,
            preRoundScore = 0,
            currentRoundScore = 4000,
            totalScore = 10000,
            votes = new List<PlayerVoteInfo>
            {
                player1.ToPlayerVoteInfo(),
                player2.ToPlayerVoteInfo(),
                player3.ToPlayerVoteInfo()
            }
        },
        new LeaderboardEntry
        {
            userId = "2",
            dub = "Meh",
            player = player1,
            preRoundScore = 1000,
            currentRoundScore = 2000,
            totalScore = 8500,
            audienceVotes = 1,
            votes = new List<PlayerVoteInfo>
            {
                player1.ToPlayerVoteInfo(),
            }
        },
        new LeaderboardEntry
        {
            userId = "3",
            dub = "The Worst",
            player = player3,
            preRoundScore = 2000,
            currentRoundScore = 0,
            totalScore = 6500,
            votes = null
        },
        new LeaderboardEntry
        {
            userId = "4",
            dub = "Number 4",
            player = player4,
            preRoundScore = 500,
            currentRoundScore = 1000,
            totalScore = 5750,
            votes = new List<PlayerVoteInfo>
            {
                player5.ToPlayerVoteInfo(),
            }
        },
        new LeaderboardEntry
        {
            userId = "5",
            dub = "Need more dubs",
            player = player5,
            preRoundScore = 500,
            currentRoundScore = 1000,
            totalScore = 2000,
            votes = new List<PlayerVoteInfo>
            {
                player6.ToPlayerVoteInfo(),
            }
        },
        new LeaderboardEntry
        {
            userId = "6",
            dub = "All 6 players",
            player = player6,
            preRoundScore = 1000,
            currentRoundScore = 1000,
            totalScore = 0,
            votes = new List<PlayerVoteInfo>
            {
                player4.ToPlayerVoteInfo(),
            }
        }
    };
}
