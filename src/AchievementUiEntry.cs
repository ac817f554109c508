/*
 * Draws one row of the achievement list. It stores the row's achievement and redraws icon, title
 * and description when that is set and again each time the row is enabled, so a reopened list
 * shows unlocks earned since.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class AchievementUiEntry : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private TMP_Text _description;
    [SerializeField] private GameObject _separator;

    /// <summary>
    /// Null until SetAchievement runs, so an OnEnable before then leaves the row as the prefab drew
    /// it.
    /// </summary>
    private Achievement? _achievement;


    public void SetAchievement(Achievement achievement)
    {
        _achievement = achievement;
        DisplayAchievement();
    }


    private void OnEnable()
    {
        DisplayAchievement();
    }


    public void HideSeparator()
    {
        _separator.SetActive(false);
    }


    public void DisplayAchievement()
    {
        if (_achievement == null) return;
        // Unlock state is asked of the manager on every redraw rather than cached, and the texts
        // come from the popup's static tables.
        if (AchievementManager.IsAchievementUnlocked(_achievement.Value))
        {
            _icon.sprite = AchievementIconHolder.Instance.GetUnlockedImage(_achievement.Value);
        }
        else
        {
            _icon.sprite = AchievementIconHolder.Instance.GetLockedImage(_achievement.Value);
        }

        _title.text = AchievementPopup.GetAchievementDisplayName(_achievement.Value);
        _description.text = AchievementPopup.GetAchievementDescription(_achievement.Value);
    }
}
