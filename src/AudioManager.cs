/*
 * Acts as the game's central audio hub, a singleton MonoBehaviour that plays clips through one of
 * four mixer groups and picks voice-over lines for each game phase. Most line pickers step through
 * a shuffled array, so a line comes back only after every other line has played. Awake builds the
 * inline sound-effect tables: keyword replacements that map text cues to clips, and a sorted
 * display list for the web front end. A coroutine then adds short .wav files found in
 * StreamingAssets/CustomSfx to both tables. Each play call adds a fresh AudioSource to this
 * GameObject and tracks it in a list, and Update destroys sources once they stop. Saved volume
 * settings, from 0 to 10, are applied a frame late and converted to decibels on exposed mixer
 * parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

/// <summary>
/// Holds clip references assigned in the Inspector, plus per-category rotation indexes that persist
/// for the object's lifetime.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance
    {
        // Falls back to a scene search while _instance is unset, for example when called before
        // this object's Awake has run.
        get { return _instance == null ? FindObjectOfType<AudioManager>() : _instance; }
    }

    #region Mixer Setup

    [Header("Mixer")]
    [SerializeField]
    private AudioMixer _mixer;
    [SerializeField]
    private AudioMixerGroup _voiceOverMixerGroup;
    [SerializeField]
    private AudioMixerGroup _sfxMixerGroup;
    [SerializeField]
    private AudioMixerGroup _videoClipMixerGroup;
    [SerializeField]
    private AudioMixerGroup _musicMixerGroup;

    #endregion

    #region Inline Sfx

    [Header("Inline Sfx")]
    [SerializeField]
    private AudioClip wilhelmScream;
    [SerializeField]
    private AudioClip[] fart;
    [SerializeField]
    private AudioClip[] boing;
    [SerializeField]
    private AudioClip[] burp;
    [SerializeField]
    private AudioClip[] femaleScream;
    [SerializeField]
    private AudioClip[] maleScream;
    [SerializeField]
    private AudioClip babyCry;
    [SerializeField]
    private AudioClip maleCry;
    [SerializeField]
    private AudioClip femaleCry;
    [SerializeField]
    private AudioClip bell;
    [SerializeField]
    private AudioClip bloop;
    [SerializeField]
    private AudioClip clap;
    [SerializeField]
    private AudioClip carHorn;
    [SerializeField]
    private AudioClip laser;
    [SerializeField]
    private AudioClip liquidPouring;
    [SerializeField]
    private AudioClip robotic;
    [SerializeField]
    private AudioClip shotgunRacking;
    [SerializeField]
    private AudioClip[] slap;
    [SerializeField]
    private AudioClip sneeze;
    [SerializeField]
    private AudioClip splash;
    [SerializeField]
    private AudioClip toilet;
    [SerializeField]
    private AudioClip censoredBeep;
    [SerializeField]
    private AudioClip siren;

    #endregion

    #region UI Sfx

    [Header("Ui Sfx")]
    [SerializeField]
    private AudioClip menuMovement;
    [SerializeField]
    private AudioClip menuSelect;
    [SerializeField]
    private AudioClip menuError;
    [SerializeField]
    private AudioClip beepLow;
    [SerializeField]
    private AudioClip beepHigh;
    [SerializeField]
    private AudioClip[] playerActivity;
    [SerializeField]
    private AudioClip audienceActivity;
    [SerializeField]
    private AudioClip swipe;
    [SerializeField]
    private AudioClip resultsBubble;
    [SerializeField]
    private AudioClip resultsBubbleUp;
    [SerializeField]
    private AudioClip resultsDing;
    [SerializeField]
    private AudioClip resultsLeaderboardRearrange;

    #endregion

    /// <summary>
    /// Filled in SetupInlineSfx from the female and male scream arrays; it backs the generic
    /// "scream" keywords.
    /// </summary>
    private AudioClip[] scream;
    /// <summary>
    /// Filled in SetupInlineSfx from the three single cry clips; it backs the generic "cry"
    /// keywords.
    /// </summary>
    private AudioClip[] cry;

    #region Lines

    [Header("Voice Over")]
    [SerializeField]
    private AudioClip instructions;
    [SerializeField]
    private AudioClip[] intro;
    [SerializeField]
    private AudioClip[] nextRoundNumeric;
    [SerializeField]
    private AudioClip[] nextRound;
    [SerializeField]
    private AudioClip lastRound;
    [SerializeField]
    private AudioClip secondLastRound;
    [SerializeField]
    private AudioClip[] enterYourDub;
    [SerializeField]
    private AudioClip[] noDubEntered;
    [SerializeField]
    private AudioClip[] voteTime;
    [SerializeField]
    private AudioClip[] timeRunningOutVote;
    [SerializeField]
    private AudioClip[] timeRunningOutDub;
    [SerializeField]
    private AudioClip[] positiveResults;
    [SerializeField]
    private AudioClip[] negativeResults;
    [SerializeField]
    private AudioClip[] creditsDrumRoll;
    [SerializeField]
    private AudioClip[] creditsScroll;
    [SerializeField]
    private AudioClip[] endGame;
    [SerializeField]
    private AudioClip[] newGame;
    [SerializeField]
    private AudioClip[] newGameSamePlayers;
    [SerializeField]
    private AudioClip newGameNewPlayers;
    [SerializeField]
    private AudioClip[] endOfGameLoser;
    [SerializeField]
    private AudioClip[] endOfGameWinner;
    [SerializeField]
    private AudioClip[] quitGameVoiceOver;
    [SerializeField]
    private AudioClip[] allEnteredTheSameDub;

    #endregion

    /// <summary>
    /// Subset of creditsScroll chosen by clip name in SetupCreditsPositiveOnly, used when negative
    /// voice-over is turned off.
    /// </summary>
    private List<AudioClip> creditsPositiveOnly = new List<AudioClip>();
    /// <summary>
    /// Every AudioSource created by PlayAudioClip; RemoveCompletedAudioSources prunes it each
    /// frame.
    /// </summary>
    private List<AudioSource> _audioSources = new List<AudioSource>();
    /// <summary>
    /// Passed to TrimEnd so numbered custom files such as "honk1.wav" and "honk2.wav" share the key
    /// "honk".
    /// </summary>
    private char[] DIGITS = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

    #region In-Game Sfx

    [Header("In Game Sfx")]
    [SerializeField]
    public AudioClip crowdBoo;
    [SerializeField]
    public AudioClip crowdClap;

    #endregion

    #region Stings

    [Header("Stings")]
    [SerializeField]
    private AudioClip roundSting;
    [SerializeField]
    private AudioClip drumRollSting;
    [SerializeField]
    private AudioClip winnerSting;
    [SerializeField]
    private AudioClip loserSting;

    #endregion

    // Indexes for resulting in setting lines to non-repeat until they've all played
    private int _nextRoundGenericIndex = MAX_AUDIO_INDEX;
    private int _positiveIndex = MAX_AUDIO_INDEX;
    private int _negativeIndex = MAX_AUDIO_INDEX;
    private int _voteTimeIndex = MAX_AUDIO_INDEX;
    private int _enterDubIndex = MAX_AUDIO_INDEX;
    private int _timeRunningOutDubIndex = MAX_AUDIO_INDEX;
    private int _timeRunningOutVoteIndex = MAX_AUDIO_INDEX;
    private int _noDubEnteredIndex = MAX_AUDIO_INDEX;
    private int _creditScrollIndex = MAX_AUDIO_INDEX;
    private int _creditsScrollPositiveIndex = MAX_AUDIO_INDEX;
    private int _introIndex = MAX_AUDIO_INDEX;
    private int _drumRollVoiceOverIndex = MAX_AUDIO_INDEX;
    private int _newGameIndex = MAX_AUDIO_INDEX;
    private int _newGameSamePlayersIndex = MAX_AUDIO_INDEX;
    private int _endOfGameLoserIndex = MAX_AUDIO_INDEX;
    private int _endOfGameWinnerIndex = MAX_AUDIO_INDEX;
    private int _quitGameVoiceOverIndex = MAX_AUDIO_INDEX;
    private int _allSameDubIndex = MAX_AUDIO_INDEX;

    /// <summary>
    /// Each rotation index starts here, so the first call's increment already passes any array
    /// length, resets to 0 and shuffles before the first pick. For a 4-clip array the first call
    /// moves from 100000 to 100001, resets to 0, shuffles and returns element 0; later calls return
    /// 1, 2 and 3, and the fifth call reshuffles.
    /// </summary>
    private const int MAX_AUDIO_INDEX = 100000;
    private static AudioManager _instance;
    /// <summary>
    /// Keyword-to-clip table built in SetupInlineSfx, extended by InlineSfxV2 and later by custom
    /// files; GetReplacements exposes the same list instance.
    /// </summary>
    private List<SfxReplacement> _replacements;

    /// <summary>
    /// Each entry holds a "display" key and a "replacement" key, and the array is kept sorted by
    /// display text.
    /// </summary>
    private Dictionary<string, string>[] _inlineSfxForWebApp;

    /// <summary>
    /// Set by ResetVolumes and consumed by the next Update, so several requests within one frame
    /// apply the settings only once.
    /// </summary>
    private bool _needSetVolumes;
    /// <summary>
    /// Length of the longest "replacement" string, set in SetupInlineSfxForFrontEnd.
    /// </summary>
    public static int MAX_SFX_REPLACEMENT_LENGTH;

    /// <summary>
    /// Serializable pair of a text and a list of file names.
    /// </summary>
    [System.Serializable]
    public class CustomSfxData
    {
        public string Text;
        public string[] Files;
    }

    /// <summary>
    /// One keyword and its clips. Several instances may share one display string, such as "fart"
    /// and "farts", which both show "(Farts)".
    /// </summary>
    public class SfxReplacement
    {  
        /// <summary>
        /// Lower-case keyword text; custom entries are stored lower-cased as well.
        /// </summary>
        public string toFind;
        public string displayReplacement;
        public List<AudioClip> clips = new List<AudioClip>();
        /// <summary>
        /// The keyword wrapped as "(x)", "[x]" and "*x*", built once in the constructor.
        /// </summary>
        public List<string> midSentenceReplacements = new List<string>();

        /// <summary>
        /// Wraps a single clip, so GetClip always returns that clip.
        /// </summary>
        public SfxReplacement(string find, string display, AudioClip clip)
        {
            toFind = find;
            displayReplacement = display;
            clips.Add(clip);
            StoreMidsentenceReplacements();  
        }

        public SfxReplacement(string find, string display, AudioClip[] clip)
        {
            toFind = find;
            displayReplacement = display;
            clips.AddRange(clip);
            StoreMidsentenceReplacements();
        }

        /// <summary>
        /// For toFind "bell", this stores "(bell)", "[bell]" and "*bell*".
        /// </summary>
        private void StoreMidsentenceReplacements()
        {
            midSentenceReplacements.Add("(" + toFind + ")");
            midSentenceReplacements.Add("[" + toFind + "]");
            midSentenceReplacements.Add("*" + toFind + "*");
        }

        public AudioClip GetClip()
        {
            // The integer Random.Range excludes its upper bound, so any index from 0 to Count-1
            // can be returned.
            return clips[Random.Range(0, clips.Count)];
        }
    }

    /// <summary>
    /// The setup calls run in an order the later ones depend on: _replacements and
    /// _inlineSfxForWebApp must exist before the custom-sound coroutine appends to them.
    /// </summary>
    private void Awake()
    {
        // When another instance is registered, the previous component is destroyed and this one
        // takes over the static reference.
        if (_instance != null && _instance != this)
        {
            Destroy(_instance);
        }

        _instance = this;
        SetupInlineSfx();
        SetupInlineSfxForFrontEnd();
        SetupCreditsPositiveOnly();
        ResetVolumes();
        // The coroutine loads files asynchronously, so until it finishes both tables hold only the
        // built-in and InlineSfxV2 entries.
        StartCoroutine(StoreCustomInlineSfx());
    }

    private void SetupCreditsPositiveOnly()
    {
        for(int i = 0; i < creditsScroll.Length; i++)
        {
            // Matching ignores case, so a clip named "Credits_3" is also taken.
            if(creditsScroll[i].name.ToLower() == "credits_1" ||
               creditsScroll[i].name.ToLower() == "credits_3" ||
               creditsScroll[i].name.ToLower() == "credits_9")
            {
                creditsPositiveOnly.Add(creditsScroll[i]);
            }
        }
    }

    /// <summary>
    /// Built with the platform separator, which the file-name parsing in StoreCustomInlineSfx also
    /// splits on.
    /// </summary>
    private string GetCustomInlineSfxPath()
    {
        return Application.streamingAssetsPath + System.IO.Path.DirectorySeparatorChar + "CustomSfx" + System.IO.Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Files are grouped by name with trailing digits removed, and each group becomes one
    /// replacement that picks randomly among its clips. For "Goat Bleat2.wav" the key is "goat
    /// bleat", the display is "Goat Bleat", the replacement text is "(Goat Bleat)" and the keyword
    /// is "goat bleat".
    /// </summary>
    private IEnumerator StoreCustomInlineSfx()
    {
        // Only the top level of the folder is searched, and only for the .wav pattern.
        List<string> filePaths = new List<string>(System.IO.Directory.GetFiles(GetCustomInlineSfxPath(), "*.wav"));

        Dictionary<string, List<AudioClip>> customClipMap = new Dictionary<string, List<AudioClip>>();

        for(int i = 0; i < filePaths.Count; i++)
        {
            string filePath = filePaths[i];
            using(UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.WAV))
            {
                // Files load one after another, with each request finishing before the next
                // starts.
                yield return uwr.SendWebRequest();

                // A failed load is logged and that file is skipped.
                if(uwr.isNetworkError || uwr.isHttpError)
                {
                    Debug.Log(uwr.error);
                }
                else
                {
                    // Keeps the part after the last separator, lower-cases it, removes ".wav",
                    // strips trailing digits and trims spaces. "Siren 03.wav" therefore becomes
                    // "siren".
                    string fileName = filePath.Substring(filePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1).ToLower().Replace(".wav", "").TrimEnd(DIGITS).Trim();
                    AudioClip audioClip = DownloadHandlerAudioClip.GetContent(uwr);
                    // Clips longer than five seconds are left out; the continue still disposes the
                    // request through the using block.
                    if(audioClip.length > 5f)
                    {
                        continue;
                    }

                    if(!customClipMap.ContainsKey(fileName))
                    {
                        customClipMap[fileName] = new List<AudioClip>();
                    }

                    customClipMap[fileName].Add(audioClip);
                }
            }
        }

        // If no usable clip loaded, both tables are left as they are.
        if(customClipMap.Count == 0)
        {
            yield break;
        }

        List<Dictionary<string, string>> inlineSfxForWebApp = new List<Dictionary<string, string>>();

        // The culture is fixed so title casing does not depend on the player's system settings.
        System.Globalization.TextInfo textInfo = new System.Globalization.CultureInfo("en-US", false).TextInfo;

        foreach(string fileName in customClipMap.Keys)
        {
            string titleCase = textInfo.ToTitleCase(fileName);
            inlineSfxForWebApp.Add(new Dictionary<string, string>()
            {
                { "display", titleCase },
                { "replacement", "(" + titleCase + ")" }
            });
            // The keyword is the title-cased name lower-cased again, so it matches the lower-case
            // keywords used by the built-in entries.
            _replacements.Add(new SfxReplacement(titleCase.ToLower(), "(" + titleCase + ")", customClipMap[fileName].ToArray()));
        }

        // Custom entries are placed in front of the existing list and the combined list is
        // re-sorted, so the front end receives one alphabetical list.
        inlineSfxForWebApp.AddRange(_inlineSfxForWebApp);
        // Quote characters are removed only for ordering; the display strings themselves keep
        // them.
        _inlineSfxForWebApp = inlineSfxForWebApp.OrderBy(x => x.Get("display", "").Replace("\"", "")).ToArray();
    }

    /// <summary>
    /// Builds the list lazily if it is requested before Awake has set it.
    /// </summary>
    public Dictionary<string, string>[] GetInlineSfxForFrontEnd()
    {
        if(_inlineSfxForWebApp == null)
        {
            SetupInlineSfxForFrontEnd();
        }

        return _inlineSfxForWebApp;
    }

    /// <summary>
    /// Display labels can differ from the replacement text; "Crying - Baby", for example, inserts
    /// "(Baby Crying)".
    /// </summary>
    private void SetupInlineSfxForFrontEnd()
    {
        List<Dictionary<string, string>> display = new List<Dictionary<string, string>>() {
            new Dictionary<string, string>(){  { "display", "Beep" }, { "replacement", "(Beep)" } },
            new Dictionary<string, string>(){  { "display", "Bell" }, { "replacement", "(Bell)" } },
            new Dictionary<string, string>(){  { "display", "Bloop" }, { "replacement", "(Bloop)" } },
            new Dictionary<string, string>(){  { "display", "Boing" }, { "replacement", "(Boing)" } },
            new Dictionary<string, string>(){  { "display", "Burp" }, { "replacement", "(Burp)" } },
            new Dictionary<string, string>(){  { "display", "Car Horn" }, { "replacement", "(Car Horn)" } },
            new Dictionary<string, string>(){  { "display", "Censored" }, { "replacement", "(Censored)" } },
            new Dictionary<string, string>(){  { "display", "Clapping" }, { "replacement", "(Clapping)" } },
            new Dictionary<string, string>(){  { "display", "Crying - Baby" }, { "replacement", "(Baby Crying)" } },
            new Dictionary<string, string>(){  { "display", "Crying - Female" }, { "replacement", "(Female Crying)" } },
            new Dictionary<string, string>(){  { "display", "Crying - Male" }, { "replacement", "(Male Crying)" } },
            new Dictionary<string, string>(){  { "display", "Fart" }, { "replacement", "(Fart)" } },
            new Dictionary<string, string>(){  { "display", "Laser" }, { "replacement", "(Laser)" } },
            new Dictionary<string, string>(){  { "display", "Liquid Pouring" }, { "replacement", "(Liquid Pouring)" } },
            new Dictionary<string, string>(){  { "display", "Robotic Noise" }, { "replacement", "(Robotic Noise)" } },
            new Dictionary<string, string>(){  { "display", "Scream - Female" }, { "replacement", "(Female Scream)" } },
            new Dictionary<string, string>(){  { "display", "Scream - Male" }, { "replacement", "(Male Scream)" } },
            new Dictionary<string, string>(){  { "display", "Scream - Wilhelm" }, { "replacement", "(Wilhelm Scream)" } },
            new Dictionary<string, string>() {  { "display", "Shotgun Racking" },  { "replacement", "(Shotgun Racking)" }
            },
            new Dictionary<string, string>(){  { "display", "Siren" }, { "replacement", "(Siren)" } },
            new Dictionary<string, string>(){  { "display", "Slap" }, { "replacement", "(Slap)" } },
            new Dictionary<string, string>(){  { "display", "Sneeze" }, { "replacement", "(Sneeze)" } },
            new Dictionary<string, string>(){  { "display", "Splash" }, { "replacement", "(Splash)" } },
            new Dictionary<string, string>(){  { "display", "Toilet Flushes" }, { "replacement", "(Toilet Flushes)" } },
        };

        // Entries from InlineSfxV2 join the list before the maximum length is measured, so they
        // count toward it.
        display.AddRange(InlineSfxV2.Instance.SetupInlineSfxForFrontEnd());

        // Measured on this list only; entries added later by StoreCustomInlineSfx do not change
        // it.
        MAX_SFX_REPLACEMENT_LENGTH = display.OrderByDescending(x => x.Get("replacement", "").Length).First().Get("replacement", "").Length;

        _inlineSfxForWebApp = display.OrderBy(x => x.Get("display", "").Replace("\"", "")).ToArray();
    }

    /// <summary>
    /// Each call rebuilds _replacements, so any custom entries added earlier are replaced by the
    /// built-in set.
    /// </summary>
    private void SetupInlineSfx()
    {
        cry = new AudioClip[] { femaleCry, maleCry, babyCry };
        // Female screams come first, then male ones, in a single array.
        scream = femaleScream.Concat(maleScream).ToArray();

        // Both singular and plural keywords are listed and map to the same display text and clips,
        // for example "cry", "crying" and "cries".
        _replacements = new List<SfxReplacement>()
        {
            new SfxReplacement("wilhelm", "(Wilhelm Scream)", wilhelmScream),
            new SfxReplacement("wilhelm scream", "(Wilhelm Scream)", wilhelmScream),
            new SfxReplacement("fart", "(Farts)", fart),
            new SfxReplacement("farts", "(Farts)", fart),
            new SfxReplacement("boing", "(Boing)", boing),
            new SfxReplacement("burp", "(Burps)", burp),
            new SfxReplacement("burps", "(Burps)", burp),
            new SfxReplacement("scream", "(Screams)", scream),
            new SfxReplacement("screams", "(Screams)", scream),
            new SfxReplacement("female screams", "(Screams)", femaleScream),
            new SfxReplacement("female scream", "(Screams)", femaleScream),
            new SfxReplacement("male screams", "(Screams)", maleScream),
            new SfxReplacement("male scream", "(Screams)", maleScream),
            new SfxReplacement("cry", "(Crying)", cry),
            new SfxReplacement("crying", "(Crying)", cry),
            new SfxReplacement("cries", "(Crying)", cry),
            new SfxReplacement("baby cries", "(Baby Crying)", babyCry),
            new SfxReplacement("baby crying", "(Baby Crying)", babyCry),
            new SfxReplacement("male cries", "(Male Crying)", maleCry),
            new SfxReplacement("male crying", "(Male Crying)", maleCry),
            new SfxReplacement("female cries", "(Female Crying)", femaleCry),
            new SfxReplacement("female crying", "(Female Crying)", femaleCry),
            new SfxReplacement("bell", "(Bell Chimes)", bell),
            new SfxReplacement("bell chimes", "(Bell Chimes)", bell),
            new SfxReplacement("bloop", "(Bloop)", bloop),
            new SfxReplacement("clap", "(Clapping)", clap),
            new SfxReplacement("clapping", "(Clapping)", clap),
            new SfxReplacement("car horn honks", "(Car Horn Honks)", carHorn),
            new SfxReplacement("car horn", "(Car Horn Honks)", carHorn),
            new SfxReplacement("horn", "(Car Horn Honks)", carHorn),
            new SfxReplacement("laser", "(Laser)", laser),
            new SfxReplacement("liquid", "(Liquid Pouring)", liquidPouring),
            new SfxReplacement("liquid pours", "(Liquid Pouring)", liquidPouring),
            new SfxReplacement("liquid pouring", "(Liquid Pouring)", liquidPouring),
            new SfxReplacement("robotic noise", "(Robotic Noise)", robotic),
            new SfxReplacement("robotic", "(Robotic Noise)", robotic),
            new SfxReplacement("shotgun racking", "(Shotgun Racking)", shotgunRacking),
            new SfxReplacement("shotgun", "(Shotgun Racking)", shotgunRacking),
            new SfxReplacement("slap", "(Slap)", slap),
            new SfxReplacement("sneeze", "(Sneeze)", sneeze),
            new SfxReplacement("splash", "(Splash)", splash),
            new SfxReplacement("toilet flushes", "(Toilet Flushes)", toilet),
            new SfxReplacement("toilet", "(Toilet Flushes)", toilet),
            new SfxReplacement("censored", "(#%!*$)", censoredBeep),
            new SfxReplacement("beep", "(Beep)", censoredBeep),  
            new SfxReplacement("siren", "(Siren)", siren)
        };

        // Entries from InlineSfxV2 are appended after the built-in ones.
        _replacements.AddRange(InlineSfxV2.Instance.SetupInlineSfx());
    }

    private void Update()
    {
        // Reads the saved settings only when a reset was requested, then clears the flag.
        if (_needSetVolumes)
        {
            SetVolumes(SaveDataManager.Instance.GetGameSettings());
            _needSetVolumes = false;
        }

        RemoveCompletedAudioSources();
    }

    /// <summary>
    /// Removes finished or already-destroyed sources from the list and destroys the finished ones.
    /// </summary>
    private void RemoveCompletedAudioSources()
    {
        if(LocalPlayWebPauseGame.Instance != null && LocalPlayWebPauseGame.Instance.IsPaused())
        {
            // Do not clear or remove clips while the web page is paused, since they will fade out unexpectedly
            // and stop playing when the audio context is reactivated.
            return;
        }

        // Walks the list backwards so RemoveAt does not shift entries that have not been visited
        // yet.
        for (int i = _audioSources.Count - 1; i >= 0; i--)
        {
            try
            {
                // Unity's overloaded equality treats a destroyed component as null, so sources
                // removed elsewhere, for example by CleanupAudioSources, are dropped here.
                if (_audioSources[i] == null)
                {
                    _audioSources.RemoveAt(i);
                    continue;
                }

                // Sources that are still playing stay both in the list and on the GameObject.
                if (_audioSources[i].isPlaying)
                {
                    continue;
                }

                Destroy(_audioSources[i]);               
            }
            catch(System.Exception)
            {}

            // Reached after a Destroy, or after an exception was swallowed; either way the entry
            // leaves the list.
            _audioSources.RemoveAt(i);
        }
    }

    /// <summary>
    /// Applies the settings on the next Update rather than right away.
    /// </summary>
    public void ResetVolumes()
    {
        _needSetVolumes = true;
    }

    public List<SfxReplacement> GetReplacements()
    {
        return _replacements;
    }

    /// <summary>
    /// The round number is 1-based: the final round gets lastRound, and the other rounds usually
    /// get nextRoundNumeric[round - 1].
    /// </summary>
    public AudioClip GetNextRoundAudioClip(int round)
    {
        int rounds = SaveDataManager.Instance.GetGameSettings().numberOfRounds;
        // Checked first, so the final round never receives a generic or numeric line.
        if (round == rounds)
        {
            return lastRound;
        }

        // 34 of the values 0 to 99 are multiples of 3, so a generic line is chosen about 34% of
        // the time.
        if (Random.Range(0, 100) % 3 == 0)
        {
            // On the second-to-last round, half of those generic picks (50 of 100 values are even)
            // become secondLastRound, about 17% overall.
            if(round == rounds - 1 && Random.Range(0, 100) % 2 == 0)
            {
                return secondLastRound;
            }

            _nextRoundGenericIndex++;
            if (_nextRoundGenericIndex >= nextRound.Length)
            {
                _nextRoundGenericIndex = 0;
                nextRound.Shuffle();
            }

            return nextRound[_nextRoundGenericIndex];
        }

        // Round 1 reads element 0, so this array needs an entry for every round except the last.
        return nextRoundNumeric[round - 1];
    }

    /// <summary>
    /// Last positive clip returned; GetEndOfGameWinnerClip also avoids it.
    /// </summary>
    private AudioClip _lastPositive;
    public AudioClip GetPositiveResultsClip()
    {
        // Keeps advancing until the clip differs from the previous pick, so a reshuffle cannot put
        // the last clip first again.
        do
        {
            _positiveIndex++;
            if (_positiveIndex >= positiveResults.Length)
            {
                _positiveIndex = 0;
                positiveResults.Shuffle();
            }
        }
        while (positiveResults[_positiveIndex] == _lastPositive);

        _lastPositive = positiveResults[_positiveIndex];
        return _lastPositive;
    }

    /// <summary>
    /// Last negative clip returned; GetEndOfGameLoserClip also avoids it.
    /// </summary>
    private AudioClip _lastNegativeClip;
    public AudioClip GetNegativeResultsClip()
    {
        do
        {
            _negativeIndex++;
            if (_negativeIndex >= negativeResults.Length)
            {
                _negativeIndex = 0;
                negativeResults.Shuffle();
            }
        }
        while (negativeResults[_negativeIndex] == _lastNegativeClip);

        _lastNegativeClip = negativeResults[_negativeIndex];
        return _lastNegativeClip;
    }

    /// <summary>
    /// Same rotation as the other pickers: advance, reshuffle and reset once past the end, then
    /// return.
    /// </summary>
    public AudioClip GetVoteTimeClip()
    {
        _voteTimeIndex++;
        if (_voteTimeIndex >= voteTime.Length)
        {
            _voteTimeIndex = 0;
            voteTime.Shuffle();
        }

        return voteTime[_voteTimeIndex];
    }

    public AudioClip GetEnterDubClip()
    {
        _enterDubIndex++;
        if (_enterDubIndex >= enterYourDub.Length)
        {
            _enterDubIndex = 0;
            enterYourDub.Shuffle();
        }

        return enterYourDub[_enterDubIndex];
    }

    public AudioClip GetTimeRunningOutDubClip()
    {
        _timeRunningOutDubIndex++;
        if (_timeRunningOutDubIndex >= timeRunningOutDub.Length)
        {
            _timeRunningOutDubIndex = 0;
            timeRunningOutDub.Shuffle();
        }

        return timeRunningOutDub[_timeRunningOutDubIndex];
    }

    public AudioClip GetTimeRunningOutVoteClip()
    {
        _timeRunningOutVoteIndex++;
        if (_timeRunningOutVoteIndex >= timeRunningOutVote.Length)
        {
            _timeRunningOutVoteIndex = 0;
            timeRunningOutVote.Shuffle();
        }

        return timeRunningOutVote[_timeRunningOutVoteIndex];
    }

    public AudioClip GetNoDubEnteredClip()
    {
        _noDubEnteredIndex++;
        if (_noDubEnteredIndex >= noDubEntered.Length)
        {
            _noDubEnteredIndex = 0;
            noDubEntered.Shuffle();
        }

        return noDubEntered[_noDubEnteredIndex];
    }

    /// <summary>
    /// Uses a separate rotation over the positive-only subset when negativeVo is off; each of the
    /// two rotations keeps its own index.
    /// </summary>
    public AudioClip GetCreditScrollClip()
    {
        if(!SaveDataManager.Instance.GetGameSettings().negativeVo)
        {
            return GetCreditsScrollPositiveOnlyClip();
        }

        _creditScrollIndex++;
        if (_creditScrollIndex >= creditsScroll.Length)
        {
            _creditScrollIndex = 0;
            creditsScroll.Shuffle();
        }

        return creditsScroll[_creditScrollIndex];
    }

    private AudioClip GetCreditsScrollPositiveOnlyClip()
    {
        _creditsScrollPositiveIndex++;
        if(_creditsScrollPositiveIndex >= creditsPositiveOnly.Count)
        {
            _creditsScrollPositiveIndex = 0;
            creditsPositiveOnly.Shuffle();
        }
        return creditsPositiveOnly[_creditsScrollPositiveIndex];
    }

    public AudioClip GetIntroClip()
    {
        _introIndex++;
        if (_introIndex >= intro.Length)
        {
            _introIndex = 0;
            intro.Shuffle();
        }

        return intro[_introIndex];
    }

    public AudioClip GetDrumRollVoClip()
    {
        _drumRollVoiceOverIndex++;
        if (_drumRollVoiceOverIndex >= creditsDrumRoll.Length)
        {
            _drumRollVoiceOverIndex = 0;
            creditsDrumRoll.Shuffle();
        }

        return creditsDrumRoll[_drumRollVoiceOverIndex];
    }

    public AudioClip GetNewGameClip()
    {
        _newGameIndex++;
        if (_newGameIndex >= newGame.Length)
        {
            _newGameIndex = 0;
            newGame.Shuffle();
        }

        return newGame[_newGameIndex];
    }

    public AudioClip GetNewGameSamePlayersClip()
    {
        _newGameSamePlayersIndex++;
        if (_newGameSamePlayersIndex >= newGameSamePlayers.Length)
        {
            _newGameSamePlayersIndex = 0;
            newGameSamePlayers.Shuffle();
        }

        return newGameSamePlayers[_newGameSamePlayersIndex];
    }

    /// <summary>
    /// Even values are 50 of 0 to 99, so the dedicated line plays half the time and a general
    /// new-game line the rest.
    /// </summary>
    public AudioClip GetNewGameNewPlayersClip()
    {
        if (Random.Range(0, 100) % 2 == 0)
        {
            return newGameNewPlayers;
        }

        return GetNewGameClip();
    }

    /// <summary>
    /// Skips the clip last returned by GetNegativeResultsClip but does not update it, so it can
    /// still repeat its own previous pick.
    /// </summary>
    public AudioClip GetEndOfGameLoserClip()
    {
        do
        {
            _endOfGameLoserIndex++;
            if (_endOfGameLoserIndex >= endOfGameLoser.Length)
            {
                _endOfGameLoserIndex = 0;
                endOfGameLoser.Shuffle();
            }
        }
        while (endOfGameLoser[_endOfGameLoserIndex] == _lastNegativeClip);

        return endOfGameLoser[_endOfGameLoserIndex];
    }

    /// <summary>
    /// Avoids the last positive results clip, but gives up after ten advances and returns whatever
    /// the index then points at.
    /// </summary>
    public AudioClip GetEndOfGameWinnerClip()
    {
        int failsafe = 0;
        do
        {
            failsafe++;
            // The eleventh pass breaks before advancing, so the clip returned is the one reached
            // on the tenth advance.
            if(failsafe > 10)
            {
                break;
            }

            _endOfGameWinnerIndex++;
            if (_endOfGameWinnerIndex >= endOfGameWinner.Length)
            {
                _endOfGameWinnerIndex = 0;
                endOfGameWinner.Shuffle();
            }
        }
        while (endOfGameWinner[_endOfGameWinnerIndex] == _lastPositive);

        return endOfGameWinner[_endOfGameWinnerIndex];
    }

    public AudioClip GetQuitGameVoiceOver()
    {
        _quitGameVoiceOverIndex++;
        if (_quitGameVoiceOverIndex >= quitGameVoiceOver.Length)
        {
            _quitGameVoiceOverIndex = 0;
            quitGameVoiceOver.Shuffle();
        }

        return quitGameVoiceOver[_quitGameVoiceOverIndex];
    }

    public AudioClip GetAllEnteredSameDub()
    {
        _allSameDubIndex++;
        if (_allSameDubIndex >= allEnteredTheSameDub.Length)
        {
            _allSameDubIndex = 0;
            allEnteredTheSameDub.Shuffle();
        }

        return allEnteredTheSameDub[_allSameDubIndex];
    }

    public AudioSource PlayInstructions()
    {
        return PlayVoiceOver(instructions);
    }

    public AudioSource PlayRoundSting()
    {
        return PlayAudioClip(roundSting, GetMusicMixerGroup());
    }

    public AudioSource PlayDrumRollSting()
    {
        return PlayAudioClip(drumRollSting, GetMusicMixerGroup());
    }

    public AudioSource PlayWinnerSting()
    {
        return PlayAudioClip(winnerSting, GetMusicMixerGroup());
    }

    public AudioSource PlayLoserSting()
    {
        return PlayAudioClip(loserSting, GetMusicMixerGroup());
    }

    public AudioSource PlayAudienceActivitySfx()
    {
        return PlaySfx(audienceActivity);
    }

    public AudioSource PlaySfx(AudioClip clip)
    {
        return PlayAudioClip(clip, GetSfxMixerGroup());
    }

    public AudioSource PlayVoiceOver(AudioClip clip)
    {
        return PlayAudioClip(clip, GetVoiceOverMixerGroup());
    }

    public AudioClip[] GetPlayerActivityClips()
    {
        return playerActivity;
    }

    /// <summary>
    /// Yields until the source has started playing, then until it stops, is destroyed, or the web
    /// page is paused.
    /// </summary>
    public IEnumerator PlayAudioClipAndWait(AudioClip clip, AudioMixerGroup mixer = null)
    {
        AudioSource audioSource = PlayAudioClip(clip, mixer);
        // Covers the gap before playback actually reports as started, so the second loop does not
        // end at once.
        while (audioSource != null && audioSource.isPlaying == false)
        {
            yield return null;
        }

        while (audioSource != null && audioSource.isPlaying && !LocalPlayWebPauseGame.Instance.IsPaused())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Every call adds its own component, so overlapping sounds never share a source, and the
    /// source is returned so callers can stop or inspect it.
    /// </summary>
    public AudioSource PlayAudioClip(AudioClip clip, AudioMixerGroup mixer = null, float volume = 1)
    {
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.clip = clip;
        // Without a group, audio goes to the voice-over group, as PlayAudioClipAndWait does with
        // its default.
        audioSource.outputAudioMixerGroup = mixer != null ? mixer : GetVoiceOverMixerGroup();
        audioSource.volume = volume;
        audioSource.Play();
        // Tracking here is what lets Update remove the component after playback ends.
        _audioSources.Add(audioSource);

        return audioSource;
    }

    public enum UiSfx
    {
        MenuMovement,
        MenuSelect,
        MenuError,
        CountdownBeepLow,
        CountdownBeepHigh,
        Swipe,
        ResultsBubble,
        ResultsBubbleUp,
        ResultsDing,
        ResultsLeaderboardRearrange
    }

    /// <summary>
    /// Enum values without a case, or clips left unassigned in the Inspector, leave the clip null
    /// and nothing plays.
    /// </summary>
    public void PlayUiSfx(UiSfx sfx, float volume = 1)
    {
        AudioClip audioClip = null;
        switch (sfx)
        {
            case UiSfx.MenuMovement:
                audioClip = menuMovement;
                break;
            case UiSfx.MenuError:
                audioClip = menuError;
                break;
            case UiSfx.MenuSelect:
                audioClip = menuSelect;
                break;
            case UiSfx.CountdownBeepHigh:
                audioClip = beepHigh;
                break;
            case UiSfx.CountdownBeepLow:
                audioClip = beepLow;
                break;
            case UiSfx.Swipe:
                audioClip = swipe;
                break;
            case UiSfx.ResultsBubble:
                audioClip = resultsBubble;
                break;
            case UiSfx.ResultsBubbleUp:
                audioClip = resultsBubbleUp;
                break;
            case UiSfx.ResultsDing:
                audioClip = resultsDing;
                break;
            case UiSfx.ResultsLeaderboardRearrange:
                audioClip = resultsLeaderboardRearrange;
                break;
        }

        if (audioClip == null)
        {
            return;
        }

        PlayAudioClip(audioClip, GetSfxMixerGroup(), volume);
    }

    /// <summary>
    /// A value of 0 plays the high beep and every other value plays the low one.
    /// </summary>
    public void PlayCountdownSfx(int countdown)
    {
        if(countdown == 0)
        {
            PlayUiSfx(UiSfx.CountdownBeepHigh);
        }
        else
        {
            PlayUiSfx(UiSfx.CountdownBeepLow);
        }
    }

    /// <summary>
    /// Destroys every AudioSource on this GameObject, including any not created by PlayAudioClip,
    /// and empties the tracking list first.
    /// </summary>
    public void CleanupAudioSources()
    {
        _audioSources.Clear();
        foreach (AudioSource source in GetComponents<AudioSource>())
        {
            Destroy(source);
        }
    }

    #region Get Mixer Groups

    public AudioMixerGroup GetMusicMixerGroup()
    {
        return _musicMixerGroup;
    }

    public AudioMixerGroup GetVoiceOverMixerGroup()
    {
        return _voiceOverMixerGroup;
    }

    public AudioMixerGroup GetSfxMixerGroup()
    {
        return _sfxMixerGroup;
    }

    public AudioMixerGroup GetVideoClipMixerGroup()
    {
        return _videoClipMixerGroup;
    }

    #endregion

    #region Volume Controls

    private void SetVolumes(SaveDataGameSettings settings)
    {
        StartCoroutine(DelayedSetVolumes(settings));
    }

    /// <summary>
    /// Waits one frame before writing to the mixer.
    /// </summary>
    private IEnumerator DelayedSetVolumes(SaveDataGameSettings settings)
    {
        yield return null;

        SetMasterVolume(settings.masterVolume);
        SetMusicVolume(settings.musicVolume);
        SetVoiceOverVolume(settings.voiceOverVolume);
        SetSfxVolume(settings.sfxVolume);
        SetVideoClipVolume(settings.videoVolume);
    }

    public void SetMasterVolume(int volumeValue)
    {
        SetVolume("MasterVolume", volumeValue);
    }

    public void SetMusicVolume(int volumeValue)
    {
        SetVolume("MusicVolume", volumeValue);
    }

    public void SetVoiceOverVolume(int volumeValue)
    {
        SetVolume("VoiceOverVolume", volumeValue);
    }

    public void SetSfxVolume(int volumeValue)
    {
        SetVolume("SfxVolume", volumeValue);
    }

    public void SetVideoClipVolume(int volumeValue)
    {
        SetVolume("VideoClipVolume", volumeValue);
    }

    /// <summary>
    /// The name must match an exposed parameter on _mixer; only the master volume is also forwarded
    /// to AudioMixerManager, with the raw 0 to 10 value.
    /// </summary>
    private void SetVolume(string prop, int volumeValue)
    {
        _mixer.SetFloat(prop, LinearToDecibel(volumeValue));

        if(prop == "MasterVolume")
        {
            AudioMixerManager.Instance.SetVolume(prop, volumeValue);
        }
    }

    // 0 to 10
    public static float LinearToDecibel(int value)
    {
        // Maps the step to linear gain: 5 becomes 0.5, which gives 20 * log10(0.5), about -6.02
        // dB, and 1 becomes 0.1, which gives -20 dB.
        float modifiedValue = value / 10f;

        // Values above 10 are clamped to unity gain, 0 dB.
        if (modifiedValue > 1)
        {
            return 0f;
        }
        else if (Mathf.Approximately(0, modifiedValue))
        {
            // Silence is mapped to -144 dB because log10(0) is undefined.
            return -144f;
        }
        else
        {
            // Standard amplitude-to-decibel conversion; 10 gives 1.0, which is 0 dB.
            return 20 * Mathf.Log10(modifiedValue);
        }
    }

    #endregion
}
