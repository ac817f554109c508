/*
 * Binds the audio sub-menu's seven volume selectors and a text-to-speech toggle to the saved game
 * settings. Each time the menu is enabled, the selectors are rebuilt from the current settings. A
 * changed value is written into the settings and, for volumes, passed on at once to the audio
 * manager or the mixer manager. The settings reach disk when OptionsMenu leaves the sub-menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenuAudio : OptionsSubMenu
{
    [SerializeField]
    private MenuOptionMultiSelect _masterVolume;
    
    [SerializeField]
    private MenuOptionMultiSelect _musicVolume;
    
    [SerializeField]
    private MenuOptionMultiSelect _voiceOverVolume;
    
    [SerializeField]
    private MenuOptionMultiSelect _sfxVolume;
    
    [SerializeField]
    private MenuOptionMultiSelect _videoClipVolume;
    
    [SerializeField]
    private MenuOptionMultiSelect _dubVolume;
    
    [SerializeField]
    private MenuOptionMultiSelect _dubSfxVolume;

    [SerializeField]
    private MenuButtonToggle _useNativeTts;

    [SerializeField]
    private RectTransform _backButtonRect;
    
    /// <summary>
    /// Handlers are registered once, after the base sub-menu setup.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _masterVolume.SetOnValueChanged(UpdateMasterVolume);
        _musicVolume.SetOnValueChanged(UpdateMusicVolume);
        _voiceOverVolume.SetOnValueChanged(UpdateVoiceOverVolume);
        _videoClipVolume.SetOnValueChanged(UpdateVideoClipVolume);
        _sfxVolume.SetOnValueChanged(UpdateSfxVolume);
        _dubVolume.SetOnValueChanged(UpdateDubVolume);
        _dubSfxVolume.SetOnValueChanged(UpdateDubSfxVolume);
        _useNativeTts.SetOnValueChanged(UseNativeTtsChanged);
    }

    /// <summary>
    /// Runs on each activation, including each cross-fade into this menu, so the selectors show the
    /// stored values instead of stale ones.
    /// </summary>
    void OnEnable()
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        
        SetVolumeOptionValues(_masterVolume, settings.masterVolume);
        SetVolumeOptionValues(_musicVolume, settings.musicVolume);
        SetVolumeOptionValues(_voiceOverVolume, settings.voiceOverVolume);
        SetVolumeOptionValues(_sfxVolume, settings.sfxVolume);
        SetVolumeOptionValues(_videoClipVolume, settings.videoVolume);
        SetVolumeOptionValues(_dubVolume, settings.dubVolume);
        SetVolumeOptionValues(_dubSfxVolume, settings.dubSfxVolume);
        _useNativeTts.SetValue(settings.useNativeTts);
    }

    /// <summary>
    /// Builds eleven options, 0 to 10, each a boxed int with its text as the label, and selects the
    /// one equal to currentValue; for example, 7 gives index 7. A stored value outside 0..10 leaves
    /// index 0 selected.
    /// </summary>
    private void SetVolumeOptionValues(MenuOptionMultiSelect multiSelect, int currentValue)
    {
        List<(object, string)> options = new List<(object, string)>();

        int indexToSet = 0;
        for (int i = 0; i <= 10; i++)
        {
            options.Add((i, i.ToString()));

            if (i == currentValue)
            {
                indexToSet = options.Count - 1;
            }
        }
        
        multiSelect.SetOptions(options, indexToSet);
    }
    
    private void UpdateMasterVolume(object value)
    {
        // The options built by SetVolumeOptionValues hold boxed ints, so this unboxing cast
        // matches them.
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().masterVolume = volume;
        AudioManager.Instance.SetMasterVolume(volume);
    }
    
    private void UpdateMusicVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().musicVolume = volume;
        AudioManager.Instance.SetMusicVolume(volume);
    }
    
    private void UpdateVoiceOverVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().voiceOverVolume = volume;
        AudioManager.Instance.SetVoiceOverVolume(volume);
    }
    
    private void UpdateSfxVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().sfxVolume = volume;
        AudioManager.Instance.SetSfxVolume(volume);
    }
    
    private void UpdateVideoClipVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().videoVolume = volume;
        AudioManager.Instance.SetVideoClipVolume(volume);
    }

    private void UpdateDubVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().dubVolume = volume;
        // The two dub volumes go to AudioMixerManager rather than AudioManager.
        AudioMixerManager.Instance.SetDubVolume(volume);
    }
    
    private void UpdateDubSfxVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().dubSfxVolume = volume;
        AudioMixerManager.Instance.SetDubSfxVolume(volume);
    }

    private void UseNativeTtsChanged(bool value)
    {
        // Only stored in the settings; no other component is told here.
        SaveDataManager.Instance.GetGameSettings().useNativeTts = value;
    }
}
