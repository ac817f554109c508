/*
 * Acts as the options top level. When flagged as a pause menu, Awake greys out and disables the
 * gameplay and streaming buttons, re-stores the button group and selects entry 0. OptionsMenu
 * calls IsPauseMenu to refuse those two entries with an error sound.
 */
using UnityEngine;

public class OptionsMenuTopLevel : OptionsSubMenu
{
    [SerializeField]
    private Color _disabledColor;

    [SerializeField]
    private bool _isPauseMenu;
    
    [SerializeField]
    private MenuButton _gameSettingsButton;
    
    [SerializeField]
    private MenuButton _streamingSettingsButton;

    protected override void Awake()
    {
        base.Awake();
        if (!_isPauseMenu)
        {
            return;
        }
        
        _gameSettingsButton.SetColors(_disabledColor, _disabledColor);
        _streamingSettingsButton.SetColors(_disabledColor, _disabledColor);
        _gameSettingsButton.SetDisabled(true);
        _streamingSettingsButton.SetDisabled(true);
        _gameSettingsButton.UpdateDisplay();
        _streamingSettingsButton.UpdateDisplay();
        _menuGroup.StoreButtons(true);
        _menuGroup.UpdateSelected(0);
    }

    public bool IsPauseMenu()
    {
        return _isPauseMenu;
    }
}
