/*
 * Holds shared coroutine waits and game-wide constants. Yielders caches WaitForSeconds and
 * WaitForSecondsRealtime objects per duration in static dictionaries, so repeated yields reuse one
 * instance instead of allocating a new one. The end-of-frame and fixed-update waits are single
 * shared instances. WtdConstants gathers limits for dub text, player names, timers, player and
 * round counts, plus medal colors and build flags.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Yielders
{
    /// <summary>
    /// Keys compare with Mathf.Approximately, so nearly equal durations share one cached wait.
    /// </summary>
    private static Dictionary<float, WaitForSeconds> _timeInterval =
        new Dictionary<float, WaitForSeconds>(100, new FloatComparer());

    private static Dictionary<float, WaitForSecondsRealtime> _realTime =
        new Dictionary<float, WaitForSecondsRealtime>(100, new FloatComparer());

    private static WaitForEndOfFrame _endOfFrame = new WaitForEndOfFrame();
    private static WaitForFixedUpdate _fixedUpdate = new WaitForFixedUpdate();
    public static WaitForEndOfFrame EndOfFrame => _endOfFrame;
    public static WaitForFixedUpdate FixedUpdate => _fixedUpdate;

    /// <summary>
    /// WaitForSeconds is garbage collected every time a new yield is performed, and thus can affect performance.
    /// This can mitigate that.
    ///
    /// taken from: https://forum.unity.com/threads/fast-ienumerator-in-update-without-gc-alloc.694176/
    /// </summary>
    public static WaitForSeconds Get(float seconds)
    {
        // A duration not yet cached is created once and stored; for example, two calls with 0.5
        // return the same object.
        if (!_timeInterval.TryGetValue(seconds, out var wfs))
            _timeInterval.Add(seconds, wfs = new WaitForSeconds(seconds));
        return wfs;
    }

    public static WaitForSecondsRealtime GetRealtime(float seconds)
    {
        if (!_realTime.TryGetValue(seconds, out var wfsr))
            _realTime.Add(seconds, wfsr = new WaitForSecondsRealtime(seconds));
        return wfsr;
    }

    private class FloatComparer : IEqualityComparer<float>
    {
        bool IEqualityComparer<float>.Equals(float x, float y)
        {
            return Mathf.Approximately(x, y);
        }

        int IEqualityComparer<float>.GetHashCode(float obj)
        {
            return obj.GetHashCode();
        }
    }
}

public class WtdConstants
{
    public const int MAX_DUB_LENGTH_CHARACTERS = 150;
    public const int MAX_PLAYER_NAME_LENGTH = 10;
    public const string DISCORD_LINK = "https://discord.gg/example";
    /// <summary>
    /// Being static rather than const, this value and ALLOW_NO_SCORE_MODE can be changed at
    /// runtime; null means no value is set.
    /// </summary>
    public static float? MAX_INLINE_SFX = null;
    public static bool ALLOW_NO_SCORE_MODE = true;

    /// <summary>
    /// Channels run from 0 to 1; gold is full red, about 0.84 green and no blue.
    /// </summary>
    public static Color goldColor = new Color(1.0f, 0.84313726f, 0);
    public static Color silverColor = new Color(0.7529412f, 0.7529412f, 0.7529412f);
    public static Color bronzeColor = new Color(0.8039216f, 0.49803922f, 0.19607843f);

    public const int SHOW_UPDATED_OPTIONS_CURRENT_VERSION = 4;
    public const string TWITCH_CLIENT_ID = "YOUR_TWITCH_CLIENT_ID";
    public const string APP_ID = "YOUR_APP_ID";
    public const string GAME_VERSION = "v0.1_local_play";
    public const string JAVASCRIPT_VERSION = "3";
    public const int MAX_CREATE_ROOM_ATTEMPTS = 50;
    public const float START_GAME_COUNTDOWN_TIME = 3.0f;
    public const float SUBTITLE_PADDING = 60;
    public const int MIN_DUB_INPUT_TIME = 30;
    public const int MAX_DUB_INPUT_TIME = 120;
    public const int MIN_VOTE_TIME = 15;
    public const int MAX_VOTE_TIME = 60;
    public const float MIN_VOTE_TIME_KICK_AUDIENCE = 15;
    /// <summary>
    /// These are compile-time constants, so any branch on them is fixed when the game is built.
    /// </summary>
    public const bool IS_CONSOLE = false;
    public const bool IS_SWITCH = false;
    public const float SUBMISSION_MODERATION_COUNTDOWN = 20;
    public const bool SPEED_MODE_DEBUG = false;
    public const bool PLAY_INTRO_VOICE_OVER = true;
    public const int MAX_LOCAL_PLAYERS = 6;
    public const int MIN_PLAYERS = 3;
    public const int MAX_AUDIENCE = 12;
    public const int MIN_ROUNDS = 3;
    public const int MAX_ROUNDS = 10;
}
