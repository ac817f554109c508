/// <summary>
/// Reports every achievement as locked, never unlocks and ignores stat updates.
/// </summary>
public class NoopAchievementManager : IAchievementManager
{
    public bool IsAchievementUnlocked(Achievement achievement)
    {
        return false;
    }

    public void SetStat(Stat stat, int value)
    {
        
    }

    public bool UnlockAchievement(Achievement achievement)
    {
        return false;
    }
}
