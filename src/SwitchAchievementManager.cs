/// <summary>
/// Keeps unlocks in the local save data. IsAchievementUnlocked checks the saved list, while
/// UnlockAchievement adds a new entry, saves at once, queues the popup and returns false for
/// repeats; stats are ignored.
/// </summary>
public class SwitchAchievementManager : IAchievementManager
{
    public bool IsAchievementUnlocked(Achievement achievement)
    {
        return SaveDataManager.Instance.GetSaveData().unlockedAchievements.Contains(achievement);
    }

    public void SetStat(Stat stat, int value)
    {
        
    }

    public bool UnlockAchievement(Achievement achievement)
    {
        if (IsAchievementUnlocked(achievement)) return false;
        SaveDataManager.Instance.GetSaveData().unlockedAchievements.Add(achievement);
        SaveDataManager.Instance.Save();
        AchievementPopup.Instance.AchievementUnlocked(achievement);
        return true;
    }
}
