/// <summary>
/// Static front that picks an achievement backend once and forwards every call to it. Initialize
/// keeps an existing choice; otherwise it takes the Steam manager's instance and falls back to the
/// no-op manager if that is null. Each forwarding method initializes lazily first.
/// </summary>
public class AchievementManager
{
    private static IAchievementManager INSTANCE;
    
    
    public static void Initialize()
    {
        if (INSTANCE != null) return;

        INSTANCE = SteamAchievementManager.Instance;

        if (INSTANCE == null)
        {
            INSTANCE = new NoopAchievementManager();
        }
    }


    public static void XboxUserLoggedIn()
    {
    }


    public static bool UnlockAchievement(Achievement achievement)
    {
        if (INSTANCE == null) Initialize();
        
        return INSTANCE.UnlockAchievement(achievement);
    }


    public static void SetStat(Stat stat, int value)
    {
        if (INSTANCE == null) Initialize();
        
        INSTANCE.SetStat(stat, value);
    }


    public static bool IsAchievementUnlocked(Achievement achievement)
    {
        if (INSTANCE == null) Initialize();
        
        return INSTANCE.IsAchievementUnlocked(achievement);
    }
}
