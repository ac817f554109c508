/// <summary>
/// Achievement identifiers with explicit values, reported through IAchievementManager alongside
/// Stat counters. Because the values are fixed, reordering members does not change them.
/// </summary>
public enum Achievement
{
    SUBMIT_FIRST_DUB = 1,
    COMPLETED_FIRST_GAME = 2,
    NO_VOTES = 3,                           // The player got no votes in a game.
    ALL_VOTES = 4,                          // Every audience member voted for the same response
    WIN_EVERY_ROUND = 5,
    WIN_ROUND_LONG_RESPONSE = 6,
    ONE_WORD_WINNER = 7,
    INLINE_SFX = 8,
    MAX_PLAYERS = 9,
    MAX_AUDIENCE = 10,
    MAX_ROUNDS = 11,
    QUICK_DUB_RESPONSE = 12,                // Add a quick dub response while a dub is playing. 
    LAST_SECOND_RESPONSE = 13,              // Add a submission in the last 0.1 seconds of the dubbing period. 
    WIN_3_GAMES_IN_ROW = 14,
    BAD_WORD_FILTER = 15,                   // Bad word filter censors a players' name or a dub.
    NO_VOTES_ALL_GAME = 16,                 // Don't receive any votes during a single game.
    MULTIPLE_PEOPLE_SAME_RESPONSE = 17,     // More than one person submits the same response.
    EVERY_WORD_STARTS_SAME_LETTER = 18,
    WIN_MULTIPLE_ROUNDS_SAME_RESPONSE = 19, // Win multiple rounds with the same submission.
    WIN_ROUND_TIE = 20,
    WIN_GAME_BY_2X = 21,
    WORST_TO_FIRST = 22,                    // Come in last place to winning a game.
    /// <summary>
    /// Game-count milestones at 8, 16, 35 and 70 completed games are each a separate achievement.
    /// </summary>
    COMPLETED_8_GAMES = 23,                 // Completing 8 games.
    COMPLETED_16_GAMES = 24,                // Completing 16 games.
    COMPLETED_35_GAMES = 25,                // Completing 35 games.
    COMPLETED_70_GAMES = 26,                // Completing 70 games.
    SAME_PLAYERS_2_GAMES = 27,              // Play two games with the same exact player list.
    SAME_PLAYERS_5_GAMES = 28,              // Play five games with the same exact player list.
    SAME_PLAYERS_10_GAMES = 29,             // Play ten games with the same exact player list.
    USE_DEVS_NAME = 30,                     // Submit a response with one of the developers names.
}

/// <summary>
/// Single entry point for unlocking and checking achievements and for setting stat values, keyed by
/// the Achievement and Stat enums.
/// </summary>
public interface IAchievementManager
{
    bool UnlockAchievement(Achievement achievement);
    bool IsAchievementUnlocked(Achievement achievement);
    void SetStat(Stat stat, int value);
}

public enum Stat
{
    /// <summary>
    /// This is the only stat defined, and its explicit value is 2, so casting it to int gives 2,
    /// not 0.
    /// </summary>
    TOTAL_GAMES = 2,
}
