/*
 * Builds the audio and video controls shared by settings panels. Awake wires each control to a
 * handler, and OnEnable fills the controls from saved settings and the current screen state.
 * Volume handlers store the value and apply it through AudioManager at once. Resolution changes go
 * to Screen and are followed, two frames later, by a reset of every FixAspectRatioCamera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsPanelBase : MonoBehaviour
{
    [Header("Base")]
    [SerializeField] protected MenuButtonGroup _audioVideoSettingsMenuGroup;
    [SerializeField] private MenuButtonToggle _fullscreenToggle;
    [SerializeField] private MenuOptionMultiSelect _resolutionMenuOption;
    [SerializeField] private MenuOptionMultiSelect _masterVolume;
    [SerializeField] private MenuOptionMultiSelect _musicVolume;
    [SerializeField] private MenuOptionMultiSelect _voiceOverVolume;
    [SerializeField] private MenuOptionMultiSelect _sfxVolume;
    [SerializeField] private MenuOptionMultiSelect _videoClipVolume;
    [SerializeField] private MenuButtonToggle _showSubtitlesToggle;
    [SerializeField] private RectTransform _audioVideoBackButton;
    [SerializeField] private TMPro.TMP_Text _audioVideoMenuHeader;
    [SerializeField] private MenuButtonToggle _disableAutoSleep;
    
    /// <summary>
    /// A resolution is applied on confirm or when the option loses selection. The auto-sleep toggle
    /// is always hidden, though its value is still loaded and saved.
    /// </summary>
    protected virtual void Awake()
    {
        _masterVolume.SetOnValueChanged(UpdateMasterVolume);
        _musicVolume.SetOnValueChanged(UpdateMusicVolume);
        _voiceOverVolume.SetOnValueChanged(UpdateVoiceOverVolume);
        _videoClipVolume.SetOnValueChanged(UpdateVideoClipVolume);
        _sfxVolume.SetOnValueChanged(UpdateSfxVolume);
        _fullscreenToggle.SetOnValueChanged(FullScreenValueChanged);
        _disableAutoSleep.SetOnValueChanged(DisableAutoSleepValueChanged);

        _showSubtitlesToggle.SetOnValueChanged(ShowSubitlesValueChanged);
        _resolutionMenuOption.SetOnMenuConfirmed(UpdateResolution);
        _resolutionMenuOption.SetOnDeselected(UpdateResolution);
        
        _disableAutoSleep.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Fullscreen is read from Screen rather than from saved settings, so the toggle reflects the
    /// real window state.
    /// </summary>
    protected virtual void OnEnable()
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        
        SetResolutionValues();
        SetVolumeValues(settings);
        _showSubtitlesToggle.SetValue(settings.showAllSubtitles);
        _fullscreenToggle.SetValue(Screen.fullScreen);
        _disableAutoSleep.SetValue(settings.allowSleepDisable);
    }

    private void SetVolumeValues(SaveDataGameSettings settings)
    {
        SetVolumeOptionValues(_masterVolume, settings.masterVolume);
        SetVolumeOptionValues(_musicVolume, settings.musicVolume);
        SetVolumeOptionValues(_voiceOverVolume, settings.voiceOverVolume);
        SetVolumeOptionValues(_sfxVolume, settings.sfxVolume);
        SetVolumeOptionValues(_videoClipVolume, settings.videoVolume);
    }

    /// <summary>
    /// Offers 0 to 10 (11 options), so the index equals the saved value; an out-of-range value
    /// selects 0.
    /// </summary>
    private void SetVolumeOptionValues(MenuOptionMultiSelect multiSelect, int currentValue)
    {
        List<(object, string)> values = new List<(object, string)>();
        int currentIndex = 0;
        
        for (int i = 0; i <= 10; i++)
        {
            values.Add((i, i.ToString()));

            if (i == currentValue)
            {
                currentIndex = values.Count - 1;
            }
        }
        
        multiSelect.SetOptions(values, currentIndex);
    }

    /// <summary>
    /// Keeps the first resolution for each display string and drops widths outside 1024..5000, so
    /// 800 and 5120 wide modes are never listed. Each option stores the Resolution itself for
    /// UpdateResolution to cast back.
    /// </summary>
    private void SetResolutionValues()
    {
        List<(object,string)> resolutions = new List<(object, string)>();
        HashSet<string> displayStrings = new HashSet<string>();

        var currentIndex = 0;
        
        foreach (var res in Screen.resolutions)
        {
            var display = res.GetDisplay();
            
            if (displayStrings.Contains(display))
            {
                continue;
            }

            if (res.width < 1024 || res.width > 5000)
            {
                continue;
            }
            
            displayStrings.Add(display);
            resolutions.Add((res, display));
            
            if (res.IsCurrentResolution())
            {
                currentIndex = resolutions.Count - 1;
            }
        }
        
        _resolutionMenuOption.SetOptions(resolutions, currentIndex);
    }
    
    private void DisableAutoSleepValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowSleepDisable = value;
    }

    /// <summary>
    /// Keeps the current width and height and changes only the fullscreen mode.
    /// </summary>
    private void FullScreenValueChanged(bool value)
    {
        Screen.SetResolution(Screen.width, Screen.height, value);
    }

    /// <summary>
    /// Choosing the resolution already in use does nothing, which also avoids resetting cameras on
    /// every deselect.
    /// </summary>
    private void UpdateResolution(object value)
    {
        Resolution resolution = (Resolution)value;
        
        if (resolution.IsCurrentResolution())
        {
            return;
        }

        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        StartCoroutine(ResetAspectRatios());
    }

    private void UpdateMasterVolume(object value)
    {
        int master = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().masterVolume = master;
        AudioManager.Instance.SetMasterVolume(master);
    }

    private void UpdateMusicVolume(object value)
    {
        int music = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().musicVolume = music;
        AudioManager.Instance.SetMusicVolume(music);
    }

    private void UpdateVoiceOverVolume(object value)
    {
        int voiceOver = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().voiceOverVolume = voiceOver;
        AudioManager.Instance.SetVoiceOverVolume(voiceOver);
    }

    private void UpdateSfxVolume(object value)
    {
        int sfx = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().sfxVolume = sfx;
        AudioManager.Instance.SetSfxVolume(sfx);   
    }

    private void UpdateVideoClipVolume(object value)
    {
        int video = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().videoVolume = video;
        AudioManager.Instance.SetVideoClipVolume(video);   
    }
    
    private void ShowSubitlesValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().showAllSubtitles = value;
    }

    /// <summary>
    /// Screen.SetResolution takes effect after the current frame, so two frames are waited before
    /// the cameras recompute their aspect ratios.
    /// </summary>
    IEnumerator ResetAspectRatios()
    {
        yield return null;
        yield return null;
        
        var cams = FindObjectsOfType<FixAspectRatioCamera>();

        foreach (var c in cams)
        {
            c.ResetAspectRatio();
        }
    }
}
