/*
 * Extension methods shared across the game: curve-driven lerps, alpha changes on UI graphics,
 * in-place shuffles, dictionary look-ups with a fallback, dub command parsing, resolution labels,
 * camera letterboxing to 16:9, rect rotation and position helpers, and the Photon player and room
 * properties the local play host reads and writes.
 *
 * Player custom properties (set by the phones unless noted): "internal_id" (the phone's lasting id;
 * the Photon UserId stands in when absent), "is_moderator" (bool), "twitch_access_token" (string),
 * "is_local_play_server" (bool, set by the host on itself). Room property "game_manager_id" holds
 * the internal id of the phone that manages the game.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class Extensions
{
    private const float TARGET_ASPECT = 16f / 9f;
    private const string INTERNAL_ID_PROP = "internal_id";
    private const string MODERATOR_PROP = "is_moderator";
    private const string TWITCH_ACCESS_TOKEN_PROP = "twitch_access_token";
    private const string LOCAL_PLAY_SERVER_PROP = "is_local_play_server";
    private const string GAME_MANAGER_ROOM_PROP = "game_manager_id";

    #region Curves

    /// <summary>
    /// The curve's value at t picks the point between a and b; it is not clamped, so overshooting
    /// curves overshoot the end points.
    /// </summary>
    public static float Lerp(this AnimationCurve curve, float a, float b, float t)
    {
        return Mathf.LerpUnclamped(a, b, curve.Evaluate(t));
    }

    public static Vector2 Lerp(this AnimationCurve curve, Vector2 a, Vector2 b, float t)
    {
        return Vector2.LerpUnclamped(a, b, curve.Evaluate(t));
    }

    public static Vector3 Lerp(this AnimationCurve curve, Vector3 a, Vector3 b, float t)
    {
        return Vector3.LerpUnclamped(a, b, curve.Evaluate(t));
    }

    #endregion

    #region Graphics

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetAlpha(this IEnumerable<Graphic> graphics, float alpha)
    {
        foreach (Graphic graphic in graphics)
        {
            graphic.SetAlpha(alpha);
        }
    }

    public static List<Graphic> GetAlphaChangingGraphics(this GameObject obj)
    {
        return Utils.GetAlphaChangingGraphics(obj);
    }

    public static void ClearRenderTexture(this RawImage image)
    {
        if (image.texture is RenderTexture renderTexture)
        {
            Utils.ClearRenderTexture(renderTexture);
        }
    }

    public static bool IsRankedVotingColor(this Color color)
    {
        return color == WtdConstants.goldColor || color == WtdConstants.silverColor || color == WtdConstants.bronzeColor;
    }

    #endregion

    #region Collections

    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
    {
        return dictionary.GetOrElse(key, default(TValue));
    }

    public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
        return dictionary.GetOrElse(key, defaultValue);
    }

    public static TValue GetOrElse<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
        return key != null && dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
    }

    /// <summary>
    /// Each command reads "userId|movie"; one without the separator is skipped.
    /// </summary>
    public static List<DubCommand> ToCommands(this string[] commands)
    {
        List<DubCommand> dubCommands = new List<DubCommand>();
        foreach (string command in commands)
        {
            int separator = command.IndexOf('|');
            if (separator < 0)
            {
                continue;
            }

            dubCommands.Add(new DubCommand
            {
                userId = command.Substring(0, separator),
                moviePath = command.Substring(separator + 1)
            });
        }

        return dubCommands;
    }

    #endregion

    #region Text and settings

    /// <summary>
    /// Drops control characters and the markup characters that speech engines read as SSML.
    /// </summary>
    public static string RemoveBadCharacters(this string text)
    {
        return new string(text.Where(c => !char.IsControl(c) && c != '<' && c != '>' && c != '&').ToArray());
    }

    public static bool UseBadWordFilter(this ProfanityFilterType type)
    {
        return type == ProfanityFilterType.Moderate || type == ProfanityFilterType.Strict;
    }

    public static string GetDisplay(this Resolution resolution)
    {
        return resolution.width + " x " + resolution.height;
    }

    public static bool IsCurrentResolution(this Resolution resolution)
    {
        return resolution.width == Screen.width && resolution.height == Screen.height;
    }

    #endregion

    #region Transforms and cameras

    /// <summary>
    /// Fits the camera's viewport to 16:9 in the middle of the screen, with bars above and below
    /// on a narrower screen or at the sides on a wider one. Without letterboxing it fills the screen.
    /// </summary>
    public static void LetterboxCamera(this Camera camera, bool letterbox)
    {
        float scaleHeight = (float)Screen.width / Screen.height / TARGET_ASPECT;
        if (!letterbox || Mathf.Approximately(scaleHeight, 1f))
        {
            camera.rect = new Rect(0f, 0f, 1f, 1f);
        }
        else if (scaleHeight < 1f)
        {
            camera.rect = new Rect(0f, (1f - scaleHeight) / 2f, 1f, scaleHeight);
        }
        else
        {
            float scaleWidth = 1f / scaleHeight;
            camera.rect = new Rect((1f - scaleWidth) / 2f, 0f, scaleWidth, 1f);
        }
    }

    public static T GetComponentInParentIncludeInactive<T>(this Component component) where T : Component
    {
        for (Transform current = component.transform; current != null; current = current.parent)
        {
            T found = current.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// The z rotation in degrees, 0 to 360 as the transform keeps it.
    /// </summary>
    public static float GetRotation(this RectTransform rect)
    {
        return rect.localEulerAngles.z;
    }

    public static void SetRotation(this RectTransform rect, float z)
    {
        Vector3 angles = rect.localEulerAngles;
        rect.localEulerAngles = new Vector3(angles.x, angles.y, z);
    }

    public static void SetYPosition(this RectTransform rect, float y)
    {
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, y);
    }

    public static AudioSource GetAudioSource(this VideoPlayer videoPlayer)
    {
        return videoPlayer.GetTargetAudioSource(0);
    }

    #endregion

    #region Photon

    public static string GetInternalPlayerID(this Player player)
    {
        return player.CustomProperties[INTERNAL_ID_PROP] is string id && !string.IsNullOrWhiteSpace(id)
            ? id
            : player.UserId;
    }

    public static void SetIsLocalPlayServer(this Player player)
    {
        player.SetCustomProperties(new Hashtable { { LOCAL_PLAY_SERVER_PROP, true } });
    }

    public static bool IsModerator(this Player player)
    {
        return player.CustomProperties[MODERATOR_PROP] is bool isModerator && isModerator;
    }

    public static string GetTwitchAccessToken(this Player player)
    {
        return player.CustomProperties[TWITCH_ACCESS_TOKEN_PROP] as string;
    }

    /// <summary>
    /// A null value removes the property, so the token is read once only.
    /// </summary>
    public static void ClearTwitchAccessToken(this Player player)
    {
        player.SetCustomProperties(new Hashtable { { TWITCH_ACCESS_TOKEN_PROP, null } });
    }

    public static RaiseEventOptions GetTargetedEventOptions(this Player player)
    {
        return new RaiseEventOptions { TargetActors = new[] { player.ActorNumber } };
    }

    public static string GetLocalPlayGameManager(this Room room)
    {
        return room.CustomProperties[GAME_MANAGER_ROOM_PROP] as string;
    }

    /// <summary>
    /// The earliest joined phone that is neither the host, a moderator nor banned; null if none.
    /// </summary>
    public static string ComputeGameManager(this Room room, List<string> bannedPlayerIds)
    {
        return room.Players.Values
            .Where(x => !(x.CustomProperties[LOCAL_PLAY_SERVER_PROP] is bool isServer && isServer))
            .Where(x => !x.IsModerator())
            .Where(x => bannedPlayerIds == null || !bannedPlayerIds.Contains(x.GetInternalPlayerID()))
            .OrderBy(x => x.ActorNumber)
            .Select(x => x.GetInternalPlayerID())
            .FirstOrDefault();
    }

    #endregion
}
