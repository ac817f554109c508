/*
 * Shows or hides a header panel and passes whether the audience can join to a WebsiteLabel child,
 * which is looked up on first use.
 */
using UnityEngine;

public class HeaderRoomInfo : Singleton<HeaderRoomInfo>
{
    [SerializeField] private GameObject _ui;
    private WebsiteLabel _websiteLabel;

    void Awake()
    {
        Singleton<HeaderRoomInfo>.instance = this;
    }

    public void Show()
    {
        _ui.SetActive(true);
    }

    public void Hide()
    {
        _ui.SetActive(false);
    }

    public void UpdateWebsiteLabel(bool canAudienceJoin)
    {
        // If no child label is found, the lookup runs again on the next call.
        if (_websiteLabel == null)
        {
            _websiteLabel = GetComponentInChildren<WebsiteLabel>();
        }

        if (_websiteLabel != null)
        {
            _websiteLabel.UpdateDisplay(canAudienceJoin);
        }
    }
}
