/*
 * The game's speech. Each line is spoken natively by RT-Voice's Speaker or by the Google Cloud voice of
 * WtdGoogleCloudTtsManager, as the settings' useNativeTts says at the time of the call. SpeakAndWait lasts until the
 * speech has been heard to its end; GenerateAudioClip hands the spoken text back as a clip for later playback. The
 * manager lives on its own object, made on first use, that survives scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using Crosstales.RTVoice.Model.Wrapper;
using UnityEngine;

public class WtdTtsManager : MonoBehaviour, IWtdTtsManager
{
    private const string DEFAULT_LANGUAGE = "en-US";

    /// <summary>
    /// Both voices end a clip with about 0.3 s of silence, so playback of the game's languages may move on this
    /// much before a clip's end.
    /// </summary>
    private const float END_OF_CLIP_SILENCE = 0.25f;

    /// <summary>
    /// The languages the players can dub in: language code to the name shown on the phones.
    /// </summary>
    public static readonly Dictionary<string, string> LANGUAGES = new Dictionary<string, string>
    {
        { "en-US", "English" },
        { "es-ES", "Español" },
        { "fr-FR", "Français" },
        { "de-DE", "Deutsch" },
        { "it-IT", "Italiano" },
        { "pt-BR", "Português" },
    };

    private static WtdTtsManager _instance;

    private readonly HashSet<string> _nativeSpeeches = new HashSet<string>();
    private readonly Dictionary<string, AudioClipGenerated> _nativeClipCallbacks = new Dictionary<string, AudioClipGenerated>();
    private Speaker _speaker;
    private WtdGoogleCloudTtsManager _cloud;

    public static WtdTtsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<WtdTtsManager>();
            }
            if (_instance == null)
            {
                _instance = new GameObject("WtdTtsManager").AddComponent<WtdTtsManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    public static string GetDefaultLanguage()
    {
        return DEFAULT_LANGUAGE;
    }

    private static bool UseNativeTts => SaveDataManager.Instance.GetGameSettings().useNativeTts;

    private static string Language(string languageCode)
    {
        return string.IsNullOrWhiteSpace(languageCode) ? DEFAULT_LANGUAGE : languageCode;
    }

    private Speaker NativeSpeaker
    {
        get
        {
            if (_speaker == null)
            {
                _speaker = Speaker.Instance;
                _speaker.OnSpeakComplete += wrapper => _nativeSpeeches.Remove(wrapper.Uid);
                _speaker.OnSpeakAudioGenerationComplete += NativeClipGenerated;
            }

            return _speaker;
        }
    }

    /// <summary>
    /// The scene's cloud manager if it has one (CloudTtsTest), else one on this object.
    /// </summary>
    private WtdGoogleCloudTtsManager Cloud
    {
        get
        {
            if (_cloud == null)
            {
                _cloud = FindObjectOfType<WtdGoogleCloudTtsManager>();
            }
            if (_cloud == null)
            {
                _cloud = gameObject.AddComponent<WtdGoogleCloudTtsManager>();
            }

            return _cloud;
        }
    }

    /// <summary>
    /// Readies the native voices: the native speaker lists its voices.
    /// </summary>
    public void Init()
    {
        if (NativeSpeaker.Voices.Count == 0)
        {
            Debug.LogWarning("No native text-to-speech voices found");
        }
    }

    public Dictionary<string, string> GetLanguageOptionsForFrontEnd()
    {
        if (!UseNativeTts)
        {
            return Cloud.GetLanguageOptionsForFrontEnd();
        }

        return LANGUAGES.Where(l => NativeSpeaker.VoicesForCulture(l.Key).Count > 0).ToDictionary(l => l.Key, l => l.Value);
    }

    private Voice NativeVoice(Gender? gender, string languageCode)
    {
        return NativeSpeaker.VoiceForGender(gender ?? Gender.UNKNOWN, Language(languageCode));
    }

    public IEnumerator SpeakAndWait(string text, Gender? gender = null, string languageCode = null)
    {
        if (!UseNativeTts)
        {
            yield return Cloud.SpeakAndWait(text, gender, Language(languageCode));
            yield break;
        }

        var uid = NativeSpeaker.SpeakNative(text, NativeVoice(gender, languageCode));
        _nativeSpeeches.Add(uid);
        while (_nativeSpeeches.Contains(uid))
        {
            yield return null;
        }
    }

    public void Speak(string text, Gender? gender = null, string languageCode = null)
    {
        if (UseNativeTts)
        {
            NativeSpeaker.SpeakNative(text, NativeVoice(gender, languageCode));
        }
        else
        {
            Cloud.Speak(text, gender, Language(languageCode));
        }
    }

    public void SilenceAll()
    {
        NativeSpeaker.Silence();
        Cloud.Silence();
    }

    public bool IsSpeaking()
    {
        return NativeSpeaker.isSpeaking || Cloud.IsSpeaking();
    }

    public void GenerateAudioClip(string text, Gender? gender, AudioClipGenerated callback, string languageCode = null)
    {
        if (!UseNativeTts)
        {
            Cloud.GenerateAudioClip(text, gender, callback, Language(languageCode));
            return;
        }

        var uid = NativeSpeaker.Speak(text, null, NativeVoice(gender, languageCode), false);
        _nativeClipCallbacks[uid] = callback;
    }

    private void NativeClipGenerated(SpeakWrapper wrapper)
    {
        if (_nativeClipCallbacks.TryGetValue(wrapper.Uid, out var callback))
        {
            _nativeClipCallbacks.Remove(wrapper.Uid);
            callback(wrapper.Clip);
        }
    }

    /// <summary>
    /// Null for a language the game does not offer: its clips are played to their end.
    /// </summary>
    public float? GetTtsEndOfClipCutOffTime(string languageCode)
    {
        return LANGUAGES.ContainsKey(Language(languageCode)) ? END_OF_CLIP_SILENCE : (float?)null;
    }

    public void SetSampleRate(double sampleRate)
    {
        Cloud.SetSampleRate(sampleRate);
    }
}
