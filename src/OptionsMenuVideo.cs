/*
 * Builds the video options page. On each enable it fills the resolution picker from the display's
 * supported modes and sets the toggles from saved settings and from Screen.fullScreen, while Awake
 * wires each control to its handler. Subtitle toggles write straight into the game settings
 * object. A chosen resolution goes through Screen.SetResolution, and two yielded frames later
 * every active FixAspectRatioCamera resets its aspect ratio.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuVideo : OptionsSubMenu
{
    [SerializeField] private MenuButtonToggle _fullscreenToggle;
    [SerializeField] private MenuButtonToggle _showSubtitlesToggle;
    [SerializeField] private MenuButtonToggle _showDubSubtitlesToggle;
    [SerializeField] private MenuOptionMultiSelect _resolutionMenuOption;
    [SerializeField] private RectTransform _backButtonRect;

    protected override void Awake()
    {
        base.Awake();

        OptionsMenu.UpdateVideoOptionsHeading(_header);

        _fullscreenToggle.SetOnValueChanged(FullScreenValueChanged);
        _showSubtitlesToggle.SetOnValueChanged(ShowSubitlesValueChanged);
        _showDubSubtitlesToggle.SetOnValueChanged(ShowDubSubitlesValueChanged);

        // Both confirming and deselecting apply the choice, so moving off the picker also commits
        // the shown resolution. UpdateResolution returns early when the choice already matches the
        // current mode, so a repeat causes no resize and no coroutine.
        _resolutionMenuOption.SetOnMenuConfirmed(UpdateResolution);
        _resolutionMenuOption.SetOnDeselected(UpdateResolution);
    }

    private void OnEnable()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();
        SetResolutionValues();
        _showSubtitlesToggle.SetValue(settings.showAllSubtitles);
        _showDubSubtitlesToggle.SetValue(settings.showDubSubtitles);
        _fullscreenToggle.SetValue(Screen.fullScreen);
    }

    private void SetResolutionValues()
    {
        List<(object, string)> options = new List<(object, string)>();
        HashSet<string> resolutionOptions = new HashSet<string>();
        int currentIndex = 0;
        // Only the first mode for each display string is kept, in Screen.resolutions order, and
        // only if its width is between 1024 and 5000 inclusive. currentIndex points into the
        // filtered list and stays 0 when no kept mode is current. Example: widths 800, 1280 and
        // 1920 with 1920 current give two options and an index of 1.
        foreach (var res in Screen.resolutions)
        {
            var display = res.GetDisplay();
            if (!resolutionOptions.Contains(display) && res.width >= 1024 && res.width <= 5000)
            {
                resolutionOptions.Add(display);
                options.Add((res, display));
                if (res.IsCurrentResolution())
                {
                    currentIndex = options.Count - 1;
                }
            }
        }
        _resolutionMenuOption.SetOptions(options, currentIndex);
    }

    private void FullScreenValueChanged(bool value)
    {
        Screen.SetResolution(Screen.width, Screen.height, value);
    }

    private void UpdateResolution(object value)
    {
        // The picker holds the Resolution values that SetResolutionValues stored as object, so
        // this unboxing matches them.
        var resolution = (Resolution)value;
        if (resolution.IsCurrentResolution())
        {
            return;
        }
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        StartCoroutine(ResetAspectRatios());
    }

    private void ShowSubitlesValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().showAllSubtitles = value;
    }

    private void ShowDubSubitlesValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().showDubSubtitles = value;
    }

    private IEnumerator ResetAspectRatios()
    {
        // Need to wait for a couple frames. Screen.SetResolution doesn't really say when it is applied.
        yield return null;
        yield return null;
        foreach (var cam in FindObjectsOfType<FixAspectRatioCamera>())
        {
            cam.ResetAspectRatio();
        }
    }
}
