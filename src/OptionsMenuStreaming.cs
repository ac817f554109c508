/*
 * Binds the streaming sub-menu's toggles to the saved settings and hosts two modals, one for
 * Twitch integration and one for moderation. Turning either of those toggles on turns off input on
 * the options menu, on this menu's button group and on this component, then shows the matching
 * modal. The modal's closing callback redoes the layout, and its closed callback restores input.
 * UpdateAvailableOptions shows either the audience options or the Twitch clip option, depending on
 * whether Twitch integration is set up, moves the back button, and re-stores the group's buttons.
 */
using UnityEngine;

public class OptionsMenuStreaming : OptionsSubMenu
{
    [SerializeField]
    private MenuButtonToggle _startFromAppOnlyToggle;
    [SerializeField]
    private MenuButtonToggle _hideRoomCodeToggle;

    [SerializeField]
    private MenuButtonToggle _kickInactiveAudience;
    [SerializeField]
    private MenuButtonToggle _allowAudience;

    [SerializeField]
    private MenuButtonToggle _moderation;
    [SerializeField]
    private MenuButtonToggle _requireTwitchLogin;
    [SerializeField]
    private MenuButtonToggle _twitchAudienceIntegration;
    [SerializeField]
    private MenuButtonToggle _twitchPicksNextClip;
    
    [SerializeField]
    private TwitchIntegrationModal _twitchIntegrationModal;
    
    [SerializeField]
    private ModerationModal _moderationModal;

    [SerializeField]
    private OptionsMenu _optionsMenu;
    
    [SerializeField]
    private RectTransform _backRect;

    protected override void Awake()
    {
        base.Awake();
        _startFromAppOnlyToggle.SetOnValueChanged(StartFromAppOnlyValueChanged);
        _hideRoomCodeToggle.SetOnValueChanged(HideRoomCodeValueChanged);
        _kickInactiveAudience.SetOnValueChanged(KickInactiveAudienceValueChanged);
        _allowAudience.SetOnValueChanged(AllowAudienceValueChanged);
        _requireTwitchLogin.SetOnValueChanged(RequireTwitchLoginValueChanged);
        _twitchAudienceIntegration.SetOnValueChanged(TwitchIntegrationValueChanged);
        _twitchPicksNextClip.SetOnValueChanged(TwitchPicksNextClipValueChanged);
        _moderation.SetOnValueChanged(ModerationValueChanged);
    }

    void OnEnable()
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        // The toggle shows the inverse of allowClientManagement, and StartFromAppOnlyValueChanged
        // inverts it again when storing.
        _startFromAppOnlyToggle.SetValue(!settings.allowClientManagement);
        _hideRoomCodeToggle.SetValue(settings.hideRoomCode);
        _kickInactiveAudience.SetValue(settings.kickInactiveAudienceMembers);
        _allowAudience.SetValue(settings.allowAudience);
        _requireTwitchLogin.SetValue(settings.requireTwitchLogin);
        // Shows TwitchIntegrationSetup(), not the raw useTwitchIntegration flag that the handler
        // writes.
        _twitchAudienceIntegration.SetValue(settings.TwitchIntegrationSetup());
        _twitchPicksNextClip.SetValue(settings.twitchSelectsNextClip);
        _moderation.SetValue(settings.moderationEnabled);

        // A modal left open is hidden whenever this menu becomes active again.
        _twitchIntegrationModal.gameObject.SetActive(false);
        _moderationModal.gameObject.SetActive(false);
        
        UpdateAvailableOptions();
    }

    /// <summary>
    /// Hiding the modals here as well closes them as soon as the menu is prepared for opening,
    /// before OnEnable runs.
    /// </summary>
    public override void PrepareForOpening(int selected = 0)
    {
        base.PrepareForOpening(selected);
        _twitchIntegrationModal.gameObject.SetActive(false);
        _moderationModal.gameObject.SetActive(false);
    }

    private void UpdateAvailableOptions()
    {
        // Vector2 is a struct, so this edits a copy that the assignment at the end writes back.
        Vector2 backButtonPosition = _backRect.anchoredPosition;
        
        if (SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup())
        {
            // The back button sits 80 units higher in Twitch mode (-280 against -360), where the
            // two audience toggles are hidden and one Twitch toggle is shown.
            backButtonPosition.y = -280;
            _allowAudience.gameObject.SetActive(false);
            _kickInactiveAudience.gameObject.SetActive(false);
            _twitchPicksNextClip.gameObject.SetActive(true);
        }
        else
        {
            backButtonPosition.y = -360;
            _allowAudience.gameObject.SetActive(true);
            _kickInactiveAudience.gameObject.SetActive(true);
            _twitchPicksNextClip.gameObject.SetActive(false);
        }

        _backRect.anchoredPosition = backButtonPosition;
        // Re-stores the group's buttons after the changes to which options are active.
        _menuGroup.StoreButtons(true);
    }

    private void HideRoomCodeValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().hideRoomCode = value;
    }
    
    private void StartFromAppOnlyValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowClientManagement = !value;
    }    
    
    private void AllowAudienceValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowAudience = value;
    }
    
    private void RequireTwitchLoginValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().requireTwitchLogin = value;
    }
    
    private void KickInactiveAudienceValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().kickInactiveAudienceMembers = value;
    }
    
    private void TwitchPicksNextClipValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().twitchSelectsNextClip = value;
    }
    
    private void TwitchIntegrationValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().useTwitchIntegration = value;

        // Only switching the option on opens the modal; switching it off just stores the flag and
        // redoes the layout.
        if (value)
        {
            // Input is turned off on all three layers so the back input and navigation cannot act
            // behind the modal; OnModalClosed turns the same three back on.
            _optionsMenu.enabled = false;
            _menuGroup.enabled = false;
            enabled = false;
            _twitchIntegrationModal.Display(OnModalClosing, OnModalClosed);
        }
        
        UpdateAvailableOptions();
    }

    private void ModerationValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().moderationEnabled = value;

        if (value)
        {
            _optionsMenu.enabled = false;
            _menuGroup.enabled = false;
            enabled = false;
            _moderationModal.Display(OnModalClosing, OnModalClosed);
        }

        UpdateAvailableOptions();
    }

    /// <summary>
    /// Runs as the modal starts fading out, so the layout already matches the new settings when the
    /// menu is usable again.
    /// </summary>
    private void OnModalClosing()
    {
        UpdateAvailableOptions();
    }

    private void OnModalClosed()
    {
        enabled = true;
        _optionsMenu.enabled = true;
        _menuGroup.enabled = true;
    }
}
