/*
 * Static helpers shared across the game: random room names and numeric passwords, choosing video
 * clips from StreamingAssets, and reading clip timing and voice gender from subtitle data or the
 * file name. Profanity filtering produces separate display and speech strings. There are also
 * helpers for choosing which text component shows a string, and small UI, render-texture and
 * version-comparison utilities. The methods are independent except that ApplyBadWordFilter builds
 * on CircumventSfxBadWordFiltering and GetMovieDubStartAndEndTimes wraps GetClipInfo. The only
 * mutable shared state is the replacement-character list, which ApplyBadWordFilter reorders in
 * place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Crosstales.BWF;
using Crosstales.BWF.Manager;
using Crosstales.Common.Util;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Gender = Crosstales.RTVoice.Model.Enum.Gender;

public class Utils : MonoBehaviour {
    private const string NUMBERS = "1234567890"; 
    private const string LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    /// <summary>
    /// Uppercase substrings that GetRandomRoomName refuses to return. Names are drawn only from
    /// uppercase letters, so an exact-case Contains is enough.
    /// </summary>
    private static string[] BAD_WORDS = new[] {
        "ANAL",
        "ANUS", "FUCK",
        "SUCK", "CUCK",
        "COCK", "PISS",
        "TITS", "HOES",
        "JIZZ", "MOAN",
        "TITZ", "DICK",
        "SHIT", "CUNT",
        "KUNT", "SHAG",
        "BLOW", "WANK",
        "PUSS", "SUCC",
        "ASS",
        "SEX",
        "FUK", "FUC",
        "SUK", "SUC",
        "COK", "COC",
        "KOK", "KOC",
        "DIK", "DIC",
        "HOE", "TIT",
        "JEWS", "DEGO",
        "DAGO", "DONG", 
        "NAZI", "KYKE", 
        "KIKE", "NIG", "NYG"
    };
    
    /// <summary>
    /// Shuffled in place on every censored run, so its order carries over between calls.
    /// </summary>
    private static List<string> badWordReplacementCharacters = new List<string> {"@","#","$","%","&"};
    private static Regex badWordReplaceRegex = new Regex("<bad_word_man>(.*?)</bad_word_man>");
    
    private static string GetRandomRoomNameInternal(int numLetters = 4) {
        string randomName = "";
        for (int i = 0; i < numLetters; i++) {
            randomName += LETTERS[Random.Range(0, LETTERS.Length)];
        }

        return randomName;
    }

    /// <summary>
    /// Redraws the whole name until it contains none of the listed substrings. For example, a draw
    /// of "XSEX" is discarded because it contains "SEX". There is no attempt limit.
    /// </summary>
    public static string GetRandomRoomName(int numLetters = 4) {
        string randomName = null;
        while (randomName == null) {
            randomName = GetRandomRoomNameInternal(numLetters);
            for (int i = 0; i < BAD_WORDS.Length; i++) {
                if (randomName.Contains(BAD_WORDS[i])) {
                    randomName = null;
                    break;
                }
            }
        }
        return randomName;
    }
    
    /// <summary>
    /// IsArabic reports a match if any single character falls inside one of the listed ranges.
    /// </summary>
    private static Regex arabicRegex = new Regex("[\u0600-ۿ]|[ݐ-ݿ]|[ﭐ-ﰿ]|[ﹰ-ﻼ]");

    /// <summary>
    /// Picks without replacement, so no name repeats. It returns fewer than count names when the
    /// folder holds fewer .mp4 files. Directory.GetFiles throws if the folder does not exist.
    /// </summary>
    public static List<string> GetRandomVideos(int count, string folder = "VideoClips") {
        List<string> fileNames = new List<string>();
        List<string> files =
            new List<string>(
                Directory.GetFiles(Application.streamingAssetsPath + Path.DirectorySeparatorChar + folder, "*.mp4")
            );

        for (int i = 0; i < count && files.Count > 0; i++) {
            string file = files[Random.Range(0, files.Count)];
            files.Remove(file);
            string fileName = file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            fileNames.Add(fileName);
        }

        return fileNames;
    }

    public static List<string> GetPhotonPlayerIds() {
        List<string> ids = new List<string>();

        // Keys are actor numbers. The list follows the dictionary's enumeration order.
        foreach (int playerId in PhotonNetwork.CurrentRoom.Players.Keys) {
            ids.Add(PhotonNetwork.CurrentRoom.Players[playerId].UserId);
        }

        return ids;
    }

    public static (float startTime, float? endTime) GetMovieDubStartAndEndTimes(string movieName) {
        ClipInfo info = GetClipInfo(movieName);
        return (info.startTime, info.endTime);
    }

    /// <summary>
    /// Prefers the dub block from the clip's SRT data. Otherwise it reads a name such as
    /// "Title-f-12.5-30.mp4": "f" selects female, 12.5 is the start and 30 is the end. A missing or
    /// unparsable part leaves male, 0 or null.
    /// </summary>
    public static ClipInfo GetClipInfo(string movieName) {
        SRTParser parser = new SRTParser(movieName);
        SubtitleBlock dubBlock = parser.GetDubBlock();
        if (dubBlock != null) {
            return new ClipInfo {
                startTime = (float)dubBlock.From,
                endTime = (float)dubBlock.To,
                gender = dubBlock.Gender
            };
        } else {
            // Fallback to parsing the filename for backwards compatibility if
            // there wasn't a #DUB section in the SRT file
            string[] parts = movieName.Replace(".mp4", "").Split('-');
            // Each part is parsed in its own try, so one bad field does not discard the others.
            Gender gender = Gender.MALE;
            try {
                if (parts[1].ToLower() == "f") {
                    gender = Gender.FEMALE;
                }
            } catch (Exception) {
            }

            float start = 0.0f;
            float? end = null;
            try {
                start = float.Parse(parts[2], CultureInfo.InvariantCulture);
            } catch (Exception) {
            }

            try {
                end = float.Parse(parts[3], CultureInfo.InvariantCulture);
            } catch (Exception) {
            }

            return new ClipInfo {
                startTime = start,
                endTime = end,
                gender = gender
            };
        }
    }

    /// <summary>
    /// Shields "(gun cocking)" from the profanity manager. Each case-insensitive occurrence is
    /// swapped for a placeholder, ReplaceAll runs, and the phrase is restored as "(Gun Cocking)" in
    /// that casing. The input is returned unchanged when no manager instance exists.
    /// </summary>
    public static string CircumventSfxBadWordFiltering(string input) {
        BWFManager badWordManager = Crosstales.Common.Util.Singleton<BWFManager>.Instance;
        if (badWordManager == null) {
            return input;
        }

        string processedInput = input;
        while (processedInput.ToLower().Contains("(gun cocking)")) {
            int index = processedInput.ToLower().IndexOf("(gun cocking)");
            // 13 is the length of "(gun cocking)", so this points just past the matched phrase.
            int endTextIndex = index + 13;
            processedInput = processedInput.Substring(0, index) + " ||CIRCUMVENT_GUN_SFX|| " +
                             processedInput.Substring(endTextIndex);
        }

        return badWordManager.ReplaceAll(processedInput)
            .Replace(" ||CIRCUMVENT_GUN_SFX|| ", "(Gun Cocking)");
    }
    
    /// <summary>
    /// Returns (display, speech). When filtering changed nothing but case, both are the filtered
    /// text. Otherwise it compares the input and filtered text at each index, so the filtered text
    /// must be at least as long as the input. The first differing character of a run adds
    /// "(censored)" to speech and all five shuffled symbols to display. Later differing characters
    /// in that run add nothing. For example, "oh heck" filtered to "oh ****" yields the speech "oh
    /// (censored)".
    /// </summary>
    public static (string, string) ApplyBadWordFilter(string input) {
        string badWordProcessed = CircumventSfxBadWordFiltering(input);
        
        if (input.ToLower() == badWordProcessed.ToLower()) {
            return (badWordProcessed, badWordProcessed);
        }

        string processedForSpeech = "";
        string processedForDisplay = "";
        bool continuousBad = true;
        for (int i = 0; i < input.Length; i++) {
            if (char.ToLower(input[i]) == char.ToLower(badWordProcessed[i])) {
                processedForSpeech += input[i];
                processedForDisplay += input[i];
                continuousBad = true;
            } else if (continuousBad) {
                continuousBad = false;
                processedForSpeech += "(censored)";
                badWordReplacementCharacters.Shuffle();
                processedForDisplay += string.Join("", badWordReplacementCharacters);
            }
        }

        return (processedForDisplay, processedForSpeech);
    }

    public static bool IsArabic(string text) {
        return arabicRegex.IsMatch(text);
    }

    /// <summary>
    /// Uses the TMP text when its font has every glyph. Otherwise it falls back to the legacy Text,
    /// and Arabic strings also enable and reshape the ArabicText.
    /// </summary>
    public static void SetUiText(string text, TMP_Text stylizedText, Text arialText, ArabicText arabicText) {
        if (!stylizedText.font.HasCharacters(text)) {
            if (IsArabic(text)) {
                stylizedText.text = "";
                arialText.text = text;
                arabicText.Text = text;
                arabicText.enabled = true;
                arabicText.FixTextForUI();
            } else {
                arabicText.enabled = false;
                arialText.text = text;
                stylizedText.text = "";
            }
        } else {
            arabicText.enabled = false;
            arialText.text = "";
            stylizedText.text = text;
        }
    }

    /// <summary>
    /// Restores the previously active render texture so later drawing is unaffected. Both depth and
    /// color are cleared to transparent.
    /// </summary>
    public static void ClearRenderTexture(RenderTexture texture) {
        RenderTexture lastActiveRenderTexture = RenderTexture.active;
        RenderTexture.active = texture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = lastActiveRenderTexture;
    }

    public static string FormatScore(int score) {
        // "n0" adds group separators with no decimals in the current culture, e.g. 1234567 gives
        // "1,234,567" under en-US.
        return $"{score:n0}";
    }

    public static List<string> GetClipsFromStreamingAssetsFolder(string folderName) {
        return new List<string>(
                Directory.GetFiles(Application.streamingAssetsPath + Path.DirectorySeparatorChar + folderName, "*.mp4")
            )
            .Select(GetFilename)
            .ToList();
    }

    private static string GetFilename(string filePath) {
        return filePath.Substring(filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
    }

    /// <summary>
    /// Coroutine. Graphics are gathered once at start and their starting alphas are keyed by
    /// instance ID. Mathf.Lerp clamps, so the last frame sets alpha 0. Example: with duration 0.5
    /// at 0.25 elapsed, each alpha is half its original.
    /// </summary>
    public static IEnumerator FadeAllGraphics(GameObject gameObject, float duration) {
        Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();

        // Store original color alphas to interpolate from
        Dictionary<int, float> startingAlpha = new Dictionary<int, float>();
        for (int i = 0; i < graphics.Length; i++) {
            startingAlpha[graphics[i].GetInstanceID()] = graphics[i].color.a;
        }

        // Interpolate alpha down to 0
        float elapsed = 0f;
        while (elapsed <= duration) {
            elapsed += Time.deltaTime;
            for (int i = 0; i < graphics.Length; i++) {
                graphics[i].SetAlpha(Mathf.Lerp(startingAlpha[graphics[i].GetInstanceID()], 0f, elapsed / duration));
            }

            yield return null;
        }
    }

    /// <summary>
    /// Extra subtitle padding chosen by clip-name prefix. Null or unlisted names get 0.
    /// </summary>
    public static float GetAdditionalSubtitlePadding(string clip) {
        if (clip == null) {
            return 0f;
        }

        if (clip.StartsWith("WarOfTheRobots")) {
            return 160f;
        } else if (clip.StartsWith("VoyageToThePlanetOfPrehistoricWomen")) {
            return 20f;
        } else if (clip.StartsWith("BattleOfTheWorlds")) {
            return 80f;
        } else if (clip.StartsWith("JesseJamesMeetsFrankensteinsDaughter")) {
            return 60f;
        } else if (clip.StartsWith("CityOfTheDead_0_03_50")) {
            return 120f;
        } else if (clip.StartsWith("SantaFeTrail")) {
            return 360f;
        }

        return 0f;
    }

    /// <summary>
    /// Only TMP_Text and Image components are gathered. Fully transparent ones are excluded.
    /// </summary>
    public static List<Graphic> GetAlphaChangingGraphics(GameObject obj) {
        List<Graphic> graphics = new List<Graphic>(obj.GetComponentsInChildren<TMP_Text>());
        graphics.AddRange(obj.GetComponentsInChildren<Image>());

        return graphics.Where(x => x.color.a > 0).ToList();
    }

    /// <summary>
    /// Maps typographic dashes, quotes, primes and the ellipsis to ASCII. The ellipsis becomes
    /// three dots, which lengthens the string.
    /// </summary>
    public static string SanitizeDubInput(string text) {
        return text
            .Replace('–', '-')
            .Replace('—', '-')
            .Replace('―', '-')
            .Replace('‗', '_')
            .Replace('‘', '\'')
            .Replace('’', '\'')
            .Replace('‚', ',')
            .Replace('‛', '\'')
            .Replace('“', '\"')
            .Replace('”', '\"')
            .Replace('„', '\"')
            .Replace("…", "...")
            .Replace('′', '\'')
            .Replace('″', '\"');
    }

    /// <summary>
    /// Worker threads in use are the maximum minus the available count. I/O completion threads are
    /// read but not reported.
    /// </summary>
    public static void DebugThreadCount() {
        int maxAvailableWorker, maxAvailableIoc, availableWorker, availableIoc;
        ThreadPool.GetMaxThreads(out maxAvailableWorker, out maxAvailableIoc);
        ThreadPool.GetAvailableThreads(out availableWorker, out availableIoc);

        int runningThreadCount = maxAvailableWorker - availableWorker;
        Debug.Log("\nRunning Threads Count: " + runningThreadCount);
    }

    /// <summary>
    /// Bytes 250–255 are redrawn so that the 250 accepted values split evenly over the 10 digits,
    /// 25 each. Without this, the first six digits would be slightly more likely.
    /// </summary>
    public static string GetRandomModerationPassword(int length = 5) {
        string randomPassword = "";
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
            byte[] randomByte = new byte[1];
            for (int i = 0; i < length; i++) {
                do {
                    rng.GetBytes(randomByte);
                } while (randomByte[0] >= 250);

                randomPassword += NUMBERS[randomByte[0] % NUMBERS.Length];
            }
        }

        return randomPassword;
    }

    /// <summary>
    /// Compares numerically part by part after zero-padding the shorter list. So "1.2" equals
    /// "1.2.0", and "1.10" is greater than "1.9". int.Parse throws on a non-numeric part.
    /// </summary>
    public static int CompareVersions(string version1, string version2) {
        List<int> parts1 = version1.Split('.').Select(x => int.Parse(x)).ToList();
        List<int> parts2 = version2.Split('.').Select(x => int.Parse(x)).ToList();

        while (parts1.Count < parts2.Count) {
            parts1.Add(0);
        }

        while (parts2.Count < parts1.Count) {
            parts2.Add(0);
        }

        for (int i = 0; i < parts1.Count; i++) {
            if (parts1[i] > parts2[i]) {
                return 1;
            } else if (parts1[i] < parts2[i]) {
                return -1;
            }
        }

        return 0;
    }
}
