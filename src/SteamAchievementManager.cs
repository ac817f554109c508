/*
 * Stores achievements and stats through Steam, as one component that survives scene loads. It asks
 * Steam for the user's stats every frame until the request is accepted and fills local maps when
 * the matching callback returns. Only then are unlocks and stat writes allowed. Unlocks are set at
 * once, and saving is retried on later frames until StoreStats succeeds.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;


public class SteamAchievementManager : MonoBehaviour, IAchievementManager
{
    private static SteamAchievementManager s_instance;

    /// <summary>
    /// Seeded false for every value in Awake, so lookups work before stats arrive.
    /// </summary>
    private Dictionary<Achievement, bool> _achievementUnlockedMap = new Dictionary<Achievement, bool>();
    private Dictionary<Stat, int> _statValueMap = new Dictionary<Stat, int>();
    
    /// <summary>
    /// Compared against each callback's game ID so results for other apps are ignored.
    /// </summary>
    private CGameID _gameID;
    /// <summary>
    /// Stays false, and the request is retried each frame, until RequestCurrentStats returns true.
    /// </summary>
    private bool _requestedStats;
    private bool _statsValid;
    /// <summary>
    /// Set by UnlockAchievement and SetStat and kept true until a StoreStats call succeeds.
    /// </summary>
    private bool _needToStoreStats;
    /// <summary>
    /// Held in a field so the callback registration lives as long as this component.
    /// </summary>
    private Callback<UserStatsReceived_t> _userStatsReceieved;


    /// <summary>
    /// Awake runs during AddComponent and registers s_instance, so later calls return the same
    /// object.
    /// </summary>
    public static SteamAchievementManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                return new GameObject("SteamAchievementManager").AddComponent<SteamAchievementManager>();
            }
            else
            {
                return s_instance;
            }
        }
    }

    
    private void Awake()
    {
        // Any later copy destroys itself, leaving the first one as the single manager.
        if (s_instance != null && s_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            s_instance = this;
        }
        
        DontDestroyOnLoad(gameObject);

        foreach (Achievement achievement in Enum.GetValues(typeof(Achievement)))
        {
            _achievementUnlockedMap[achievement] = false;
        }
    }


    private void OnEnable()
    {
        // Without SteamManager.Initialized nothing is registered, so stats never become valid and
        // unlocks return false.
        if (!SteamManager.Initialized) return;

        _gameID = new CGameID(SteamUtils.GetAppID());

        _userStatsReceieved = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        // Resetting both flags on every enable means stats are requested and validated again.
        _requestedStats = false;
        _statsValid = false;
    }


    private void Update()
    {
        if (!SteamManager.Initialized) return;

        if (!_requestedStats)
        {
            _requestedStats = SteamUserStats.RequestCurrentStats();
        }

        // Check if there are any achievements to store
        if (_needToStoreStats)
        {
            // A failed store keeps the flag set, so it is tried again on the next frame.
            _needToStoreStats = !SteamUserStats.StoreStats();
        }
    }


    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized) return;

        if ((ulong) _gameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                _statsValid = true;

                foreach (Stat stat in Enum.GetValues(typeof(Stat)))
                {
                    // Steam is queried with the enum member names, so each Stat and Achievement
                    // member must match the name configured for the app.
                    if (SteamUserStats.GetStat(stat.ToString(), out int value))
                    {
                        _statValueMap[stat] = value;
                    }
                }
                
                foreach (Achievement achievement in Enum.GetValues(typeof(Achievement)))
                {
                    // Achievements Steam does not report keep the false they were seeded with.
                    if (SteamUserStats.GetAchievement(achievement.ToString(), out bool unlocked))
                    {
                        _achievementUnlockedMap[achievement] = unlocked;
                    }
                }
            }
        }
    }


    public bool UnlockAchievement(Achievement achievement)
    {
        // Unlocks before stats have loaded are refused and not queued.
        if (!_statsValid) return false;

        // Returns true only for a new unlock; no popup is queued from here.
        if (IsAchievementUnlocked(achievement)) return false;
        
        SteamUserStats.SetAchievement(achievement.ToString());
        _needToStoreStats = true;
        _achievementUnlockedMap[achievement] = true;
        return true;
    }


    public void SetStat(Stat stat, int value)
    {
        // Stats that Steam did not return at load are never written; for example, with a loaded
        // value of 8, SetStat(7) is dropped and SetStat(9) is sent.
        if (!_statsValid || !_statValueMap.ContainsKey(stat)) return;

        // For convenience we always treat _stats as increment only
        // so the new value has to be higher than the old
        if (value < _statValueMap[stat]) return;

        SteamUserStats.SetStat(stat.ToString(), value);
        _needToStoreStats = true;
        _statValueMap[stat] = value;
    }

    
    public bool IsAchievementUnlocked(Achievement achievement)
    {
        // Unknown keys count as locked.
        if (!_achievementUnlockedMap.ContainsKey(achievement)) return false;
        return _achievementUnlockedMap[achievement];
    }
}
