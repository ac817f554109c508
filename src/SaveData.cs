using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ExitGames.Client.Photon;
using Steamworks;
using UnityEngine;
using Random = System.Random;

public class SaveDataManager
{
    private static SaveDataManager _instance;

    public static SaveDataManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SaveDataManager();
            }

            return _instance;
        }
    }

    private WtdSaveData SAVE_DATA;

    public interface ISaveDataFileHandler
    {
        void LoadData(SaveDataLoadedEvent callback);

        void Save(WtdSaveData data);
    }

    public delegate void SaveDataLoadedEvent(WtdSaveData saveData);

    private ISaveDataFileHandler _saveDataFileHandler;

    private SaveDataManager()
    {
        _saveDataFileHandler = new SteamSaveDataFileManager();
        _saveDataFileHandler.LoadData(SetSaveData);
        if (SAVE_DATA == null)
        {
            SetSaveData(new WtdSaveData());
        }
    }

    /// <summary>
    /// Used to ensure the singleton is initialized. Not strictly necessary, but useful to
    /// make sure the constructor has already been run before other things using it.
    /// </summary>
    public void Init()
    {
    }

    public WtdSaveData GetSaveData()
    {
        if (SAVE_DATA == null)
        {
            SAVE_DATA = new WtdSaveData();
        }

        return SAVE_DATA;
    }

    public SaveDataGameSettings GetGameSettings()
    {
        if (SAVE_DATA == null)
        {
            SAVE_DATA = new WtdSaveData();
        }

        return SAVE_DATA.settings;
    }

    public void SetSaveData(WtdSaveData data)
    {
        SAVE_DATA = data;
        if (SAVE_DATA == null)
        {
            SAVE_DATA = new WtdSaveData();
        }

        SAVE_DATA.Init();

        UnityMainThreadDispatcher.Instance().Enqueue(PostSetSaveData());
    }

    System.Collections.IEnumerator PostSetSaveData()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.ResetVolumes();
        }

        if (LocalPlayWebGameManager.Instance != null)
        {
            LocalPlayWebGameManager.Instance.ResetClipFinder();
        }

        yield break;
    }

    public void Save()
    {
        if (SAVE_DATA == null)
        {
            return;
        }

        _saveDataFileHandler.Save(SAVE_DATA);
    }

    public void CompletedGame()
    {
        var saveData = GetSaveData();
        saveData.completedGameCount++;
        Save();
        AchievementManager.SetStat(Stat.TOTAL_GAMES, saveData.completedGameCount);
        
        if (saveData.settings.profanityFilterType.UseBadWordFilter())
        {
            AchievementManager.UnlockAchievement(Achievement.BAD_WORD_FILTER);
        }
        AchievementManager.UnlockAchievement(Achievement.COMPLETED_FIRST_GAME);

        if (saveData.completedGameCount >= 8)
        {
            AchievementManager.UnlockAchievement(Achievement.COMPLETED_8_GAMES);
        }

        if (saveData.completedGameCount >= 16)
        {
            AchievementManager.UnlockAchievement(Achievement.COMPLETED_16_GAMES);
        }

        if (saveData.completedGameCount >= 35)
        {
            AchievementManager.UnlockAchievement(Achievement.COMPLETED_35_GAMES);
        }

        if (saveData.completedGameCount >= 70)
        {
            AchievementManager.UnlockAchievement(Achievement.COMPLETED_70_GAMES);
        }
    }
}

[Serializable]
public class WtdSaveData
{
    public SaveDataGameSettings settings;

    public int completedGameCount;

    /**
     * A list of recently played clips by all games since the loop point of when they were last all seen.
     */
    public HashSet<string> lifetimeViewedClips = new HashSet<string>();

    /**
     * A list of recently played clips by all games.
     */
    public List<string> recentlyUsedClips = new List<string>();

    /**
     * Whether we've cycled at least once through the list of recent clips
     */
    public bool hasCycledClips;

    public HashSet<Achievement> unlockedAchievements = new HashSet<Achievement>();

    public string twitchChatAccessToken;

    public WtdSaveData()
    {
        Init();
    }

    public void Init()
    {
        if (settings == null)
        {
            settings = new SaveDataGameSettings();
        }

        settings.Init();
        if (recentlyUsedClips == null)
        {
            recentlyUsedClips = new List<string>();
        }

        if (unlockedAchievements == null)
        {
            unlockedAchievements = new HashSet<Achievement>();
        }

        if (lifetimeViewedClips == null)
        {
            lifetimeViewedClips = new HashSet<string>();
        }

        if (lifetimeViewedClips.Count == 0)
        {
            for (var i = 0; i < recentlyUsedClips.Count; i++)
            {
                lifetimeViewedClips.Add(recentlyUsedClips[i]);
            }
        }
    }
}

[Serializable]
public class SaveDataGameSettings
{
    /**
     * Used to identify who saved this
     */
    public string userId;

    /**
     * Public members can control the game state
     */
    public bool allowClientManagement = true;

    public bool showAllSubtitles = true;

    public bool showDubSubtitles = true;

    [DefaultValue(true)]
    public bool negativeVo = true;

    /**
     * The number of rounds, between 3 and 10
     */
    [DefaultValue(5)]
    public int numberOfRounds = 5;

    /**
     * Various volume controls from 0 to 10
     */
    [DefaultValue(10)]
    public int masterVolume = 10;

    [DefaultValue(10)]
    public int musicVolume = 10;

    [DefaultValue(10)]
    public int voiceOverVolume = 10;

    [DefaultValue(10)]
    public int videoVolume = 10;

    [DefaultValue(10)]
    public int sfxVolume = 10;

    [DefaultValue(10)]
    public int dubVolume = 10;

    [DefaultValue(10)]
    public int dubSfxVolume = 10;

    /**
     * The time in seconds that voice over is allowed to be entered
     */
    [DefaultValue(60)]
    public int enterDubTime = 45;

    /**
     * The time in seconds that people are allowed to vote for their favorite dub
     */
    [DefaultValue(30)]
    public int voteTime = 30;

    [DefaultValue(true)]
    public bool allowAudience = true;

    [DefaultValue(true)]
    public bool progressiveScoring = true;

    [DefaultValue(false)]
    public bool kickInactiveAudienceMembers = false;

    [DefaultValue(false)]
    public bool requireTwitchLogin = false;
    
    /**
     * Have the twitch chat vote for which clip plays next
     */
    [DefaultValue(true)]
    public bool twitchSelectsNextClip = true;

    public bool allowSleepDisable;

    /**
     * Whether the players should have the option to repeat clips
     */
    public bool repeatClip;

    public bool delayBetweenDubs;

    /**
     * Whether we should use the native TTS
     */
    public bool useNativeTts;

    /**
     * Name of a channel to connect with integrations
     */
    public string twitchIntegrationChannel;
    
    /**
     * Whether we should communicate with Twitch chat to vote on certain things
     */
    public bool useTwitchIntegration;

    /**
     * Which What's New version we have last seen, to determine if we should show any recent updates to the game
     */
    public int lastSeenWhatsNewVersion = 0;

    public bool allowRankedVoting = false;

    /**
     * Whether enhanced moderation is enabled, so players can ban specific players from their room and vote to change movies on their behalf
     */
    public bool moderationEnabled = false;

    /**
     * If the above is true, what the moderation password should be. This way players can also share their dub rooms with others.
     */
    public string moderationPassword = null;

    [OnDeserializing]
    internal void OnDeserializingMethod(StreamingContext context)
    {
        // These are extra serialized variables, because we have new fields.
        lastSeenWhatsNewVersion = 0;
        kickInactiveAudienceMembers = true;
        requireTwitchLogin = false;
        allowAudience = true;
        allowClientManagement = true;
        negativeVo = true;
        numberOfRounds = 5;
        progressiveScoring = true;
        twitchSelectsNextClip = true;
        enterDubTime = 45;
        voteTime = 30;
        showUpdatedOptionsVersion = 1;
        showDubSubtitles = true;
        dubVolume = 10;
        dubSfxVolume = 10;
        profanityFilterType = ProfanityFilterType.Unknown;

        allowSleepDisable = true;
    }

    public int showUpdatedOptionsVersion = WtdConstants.SHOW_UPDATED_OPTIONS_CURRENT_VERSION;

    public ProfanityFilterType profanityFilterType = ProfanityFilterType.Unknown;

    #region Old Settings

    public bool extendedInputTime;

    public bool badWordFilter;

    public bool hideRoomCode;

    #endregion

    public bool AllowModerator()
    {
        return !string.IsNullOrEmpty(moderationPassword) && moderationEnabled;
    }

    public void Init()
    {        
        if (userId == null)
        {
            userId = System.Guid.NewGuid().ToString();
            lastSeenWhatsNewVersion = 2;
        }

        if (string.IsNullOrWhiteSpace(moderationPassword))
        {
            moderationPassword = Utils.GetRandomModerationPassword(5);
        }

        if (numberOfRounds < WtdConstants.MIN_ROUNDS)
        {
            numberOfRounds = WtdConstants.MIN_ROUNDS;
        }
        else if (numberOfRounds > WtdConstants.MAX_ROUNDS)
        {
            numberOfRounds = WtdConstants.MAX_ROUNDS;
        }

        if (profanityFilterType == ProfanityFilterType.Unknown)
        {
            if (badWordFilter)
            {
                profanityFilterType = ProfanityFilterType.Strict;
            }
            else
            {
                profanityFilterType = ProfanityFilterType.None;
            }
        }

        switch (showUpdatedOptionsVersion)
        {
            case 1:
                enterDubTime = extendedInputTime ? 120 : 45;
                voteTime = extendedInputTime ? 45 : 30;
                showDubSubtitles = true;
                dubVolume = 10;
                dubSfxVolume = 10;
                break;

            case 2:
                showDubSubtitles = true;
                dubVolume = 10;
                dubSfxVolume = 10;
                break;
        }
        showUpdatedOptionsVersion = WtdConstants.SHOW_UPDATED_OPTIONS_CURRENT_VERSION;

        if (enterDubTime < WtdConstants.MIN_DUB_INPUT_TIME)
        {
            enterDubTime = 45;
        }
        if (voteTime < WtdConstants.MIN_VOTE_TIME)
        {
            voteTime = 30;
        }
    }

    /**
     * There are two invalid states:
     * 1. Use Twitch Integration is checked, but no channel slug is provided
     * 2. The Twitch Integration is setup, but allow audience is checked.
     * This chooses whether to allow Audience members, which takes the second
     * validity rule above into account.
     */
    public bool ShouldAllowAudiencePlayers()
    {
        return allowAudience && !TwitchIntegrationSetup();
    }

    public bool TwitchIntegrationSetup()
    {
        return useTwitchIntegration && !string.IsNullOrWhiteSpace(twitchIntegrationChannel);
    }

    public bool TwitchVoteForClipEnabled()
    {
        return TwitchIntegrationSetup() && twitchSelectsNextClip;
    }
}
