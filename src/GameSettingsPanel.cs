/*
 * Runs the settings menu: a top-level page and two sub-pages (advanced, audio/video) that
 * cross-fade into each other, with each control writing its change straight into the shared
 * settings object. Open plays the GameSettingsPanelTransition animation, and its completion
 * callback reveals the UI and fades the top level in. Close fades the menu out, saves, then closes
 * the transition, whose callback deactivates the panel. Every fade is a coroutine that holds
 * _isCrossFading true, and Update ignores the back button while that flag is set or before the
 * opening fade has set _canHide.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsPanel : GameSettingsPanelBase
{
    [Header("UI")]
    [SerializeField] private GameObject _uiElements;
    
    [Header("Main Menu Options")]
    [SerializeField] private GameObject _topLevelMenuUi;
    [SerializeField] private GameObject _audioVideoUi;
    [SerializeField] private MenuOption _videoTopLevelOption;
    [SerializeField] private MenuButtonGroup _topLevelMenuButtonGroup;
    [SerializeField] private MenuOptionMultiSelect _roundLength;
    [SerializeField] private MenuOptionMultiSelect _dubInputTime;
    [SerializeField] private MenuOptionMultiSelect _voteTime;
    
    [Header("Advanced Menu Options")]
    [SerializeField] private GameObject _advancedUi;
    [SerializeField] private MenuButtonGroup _advancedMenuButtonGroup;
    [SerializeField] private MenuButtonToggle _startFromAppOnlyToggle;
    [SerializeField] private MenuButtonToggle _badWordFilterToggle;
    [SerializeField] private MenuButtonToggle _hideRoomCodeToggle;
    [SerializeField] private MenuButtonToggle _negativeAnnouncerVo;
    [SerializeField] private MenuButtonToggle _kickInactiveAudience;
    [SerializeField] private MenuButtonToggle _allowAudience;
    [SerializeField] private MenuButtonToggle _requireTwitchLogin;
    
    
    /// <summary>
    /// True while a fade coroutine runs; it blocks back input in Update and repeated crossfades in
    /// ShowTopLevelMenu.
    /// </summary>
    private bool _isCrossFading;
    /// <summary>
    /// Set only when the opening fade finishes and cleared by Close, so back input cannot close the
    /// panel while it opens or call Close twice.
    /// </summary>
    private bool _canHide;
    private bool _inSubMenu;
    private const float _crossFadeTime = 0.2f;
    private const float _enterExitFadeTime = 0.1f;
    private List<Graphic> _topLevelGraphics;
    private List<Graphic> _audioVideoGraphics;
    private List<Graphic> _advancedMenuGraphics;

    /// <summary>
    /// Base callbacks are registered first. The UI root starts hidden until the open transition
    /// completes. Graphics are collected here, before any fade has touched their alpha, so the
    /// alpha filter sees the authored colours.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        _uiElements.gameObject.SetActive(false);

        _startFromAppOnlyToggle.SetOnValueChanged(StartFromAppOnlyValueChanged);
        _badWordFilterToggle.SetOnValueChanged(BadWordFilterValueChanged);
        _hideRoomCodeToggle.SetOnValueChanged(HideRoomCodeValueChanged);
        _roundLength.SetOnValueChanged(RoundLengthValueChanged);
        _negativeAnnouncerVo.SetOnValueChanged(NegativeVoChanged);
        _dubInputTime.SetOnValueChanged(EnterDubTimeValueChanged);
        _voteTime.SetOnValueChanged(VoteTimeValueChanged);
        _kickInactiveAudience.SetOnValueChanged(KickInactiveAudienceValueChanged);
        _allowAudience.SetOnValueChanged(AllowAudienceValueChanged);
        _requireTwitchLogin.SetOnValueChanged(RequireTwitchLoginValueChanged);

        _topLevelGraphics = GetAlphaChangingGraphics(_topLevelMenuUi);
        _audioVideoGraphics = GetAlphaChangingGraphics(_audioVideoUi);

        _advancedMenuGraphics = GetAlphaChangingGraphics(_advancedUi);
    }

    /// <summary>
    /// Gathers TMP text and Image components under obj and keeps those whose alpha is above zero at
    /// call time, so elements authored fully transparent are never driven to full opacity by the
    /// fades.
    /// </summary>
    private List<Graphic> GetAlphaChangingGraphics(GameObject obj)
    {
        var graphics = new List<Graphic>(obj.GetComponentsInChildren<TMPro.TMP_Text>());
        graphics.AddRange(obj.GetComponentsInChildren<Image>());

        return graphics.Where(x => x.color.a > 0).ToList();
    }

    /// <summary>
    /// Coroutines stop when the object is disabled, so _isCrossFading is reset here in case an
    /// interrupted fade left it true. The controls are then rebuilt from the saved settings; the
    /// start-from-app toggle shows the inverse of allowClientManagement.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        _isCrossFading = false;

        _topLevelMenuButtonGroup.UpdateSelected(0);
        
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        
        SetRoundLengthValues(settings.numberOfRounds);
        // Dub time offers 30, 45, ..., 120 (7 options) and vote time offers 15, 30, 45, 60; a
        // saved value not on the list selects the first option.
        SetInputTimeValues(_dubInputTime, settings.enterDubTime, 30, 120);
        SetInputTimeValues(_voteTime, settings.voteTime, 15, 60);
        _startFromAppOnlyToggle.SetValue(!settings.allowClientManagement);
        _badWordFilterToggle.SetValue(settings.badWordFilter);
        _hideRoomCodeToggle.SetValue(settings.hideRoomCode);
        _negativeAnnouncerVo.SetValue(settings.negativeVo);
        _kickInactiveAudience.SetValue(settings.kickInactiveAudienceMembers);
        _allowAudience.SetValue(settings.allowAudience);
        _requireTwitchLogin.SetValue(settings.requireTwitchLogin);
    }

    public void BackFromSubMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
        
        ShowTopLevelMenu();
    }

    /// <summary>
    /// With crossfade false (the opening path), the top level fades in from nothing and
    /// _isCrossFading is not checked. Otherwise a running fade makes this a no-op, and the page
    /// faded out is the advanced page if it is active, else the audio/video page.
    /// </summary>
    public void ShowTopLevelMenu(bool crossfade = true)
    {
        _inSubMenu = false;
        
        if (!crossfade)
        {
            StartCoroutine(FadeOnTopLevelMenu());
            return;
        }

        if (_isCrossFading)
        {
            return;
        }
        
        if (_advancedUi.activeSelf)
        {
            StartCoroutine(CrossFadeToTopLevel(_advancedUi, _advancedMenuButtonGroup, _advancedMenuGraphics));
        }
        else
        {
            StartCoroutine(CrossFadeToTopLevel(_audioVideoUi, _audioVideoSettingsMenuGroup, _audioVideoGraphics));
        }
    }

    /// <summary>
    /// Shows only the top-level page and fades it from 0 to 1, keeping its buttons disabled until
    /// the end; finishing is what enables back-button closing.
    /// </summary>
    private IEnumerator FadeOnTopLevelMenu()
    {
        _isCrossFading = true;
        
        _topLevelMenuButtonGroup.enabled = false;
        _topLevelMenuUi.SetActive(true);
        _audioVideoUi.SetActive(false);
        _advancedUi.SetActive(false);
        
        float elapsed = 0;
        // Mathf.Lerp clamps t, so the last pass, where elapsed has gone past the fade time, lands
        // exactly on the end alpha; at 60 fps a 0.1 s fade takes about six or seven frames.
        // Unscaled time keeps fades running when timeScale is zero.
        while (elapsed <= _enterExitFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _topLevelGraphics.SetAlpha(Mathf.Lerp(0, 1f, elapsed / _enterExitFadeTime));

            yield return null;
        }
        
        _topLevelMenuButtonGroup.enabled = true;

        _isCrossFading = false;

        _canHide = true;
    }

    /// <summary>
    /// Mirror of the fade-in, from 1 to 0. It then hides the UI root and starts the close
    /// transition with CloseTransitionComplete as its callback; the top-level buttons stay disabled
    /// until the next fade-in.
    /// </summary>
    private IEnumerator FadeOffTopLevelMenu()
    {
        _isCrossFading = true;
        
        _topLevelMenuButtonGroup.enabled = false;
        _topLevelMenuUi.SetActive(true);
        _audioVideoUi.SetActive(false);
        _advancedUi.SetActive(false);
        
        float elapsed = 0;
        while (elapsed <= _enterExitFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _topLevelGraphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _enterExitFadeTime));

            yield return null;
        }

        _isCrossFading = false;

        _uiElements.SetActive(false);
        
        Singleton<GameSettingsPanelTransition>.Instance.Close(CloseTransitionComplete);
    }

    /// <summary>
    /// Both pages stay active while the top level rises from 0 and the sub-page falls to 0; the
    /// sub-page is then deactivated, and only the top-level buttons are re-enabled.
    /// </summary>
    private IEnumerator CrossFadeToTopLevel(GameObject subMenuUi, MenuButtonGroup subMenuButtons,
        List<Graphic> subMenuGraphics)
    {
        _isCrossFading = true;
        
        _topLevelGraphics.SetAlpha(0);
        
        subMenuButtons.enabled = false;
        _topLevelMenuButtonGroup.enabled = false;
        
        _topLevelMenuUi.SetActive(true);
        subMenuUi.SetActive(true);
        
        float elapsed = 0;
        while (elapsed <= _crossFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _topLevelGraphics.SetAlpha(Mathf.Lerp(0, 1f, elapsed / _crossFadeTime));
            subMenuGraphics.SetAlpha(Mathf.Lerp(1f, 0, elapsed / _crossFadeTime));

            yield return null;
        }
        
        _topLevelMenuButtonGroup.enabled = true;

        subMenuUi.SetActive(false);
        
        _isCrossFading = false;
    }
    
    public void ShowAdvancedMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
        
        _inSubMenu = true;
        _advancedMenuButtonGroup.UpdateSelected(0);
        
        StartCoroutine(CrossFadeToAdvancedMenu());
    }

    /// <summary>
    /// Reverse of CrossFadeToTopLevel: the advanced page rises from 0 as the top level falls, then
    /// the top level is deactivated and only the advanced buttons are re-enabled.
    /// </summary>
    private IEnumerator CrossFadeToAdvancedMenu()
    {
        _isCrossFading = true;
        
        _advancedMenuGraphics.SetAlpha(0);
        
        _advancedMenuButtonGroup.enabled = false;
        _topLevelMenuButtonGroup.enabled = false;
        
        _topLevelMenuUi.SetActive(true);
        _advancedUi.SetActive(true);
        
        float elapsed = 0;
        while (elapsed <= _crossFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _advancedMenuGraphics.SetAlpha(Mathf.Lerp(0, 1f, elapsed / _crossFadeTime));
            _topLevelGraphics.SetAlpha(Mathf.Lerp(1f, 0, elapsed / _crossFadeTime));

            yield return null;
        }
        
        _advancedMenuButtonGroup.enabled = true;

        _topLevelMenuUi.SetActive(false);
        
        _isCrossFading = false;
    }

    public void ShowAudioVideoMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
        
        _inSubMenu = true;
        _audioVideoSettingsMenuGroup.UpdateSelected(0);
        
        StartCoroutine(CrossFadeToAudioVideoMenu());
    }
    
    private IEnumerator CrossFadeToAudioVideoMenu()
    {
        _isCrossFading = true;
        
        _audioVideoGraphics.SetAlpha(0);
        
        _audioVideoSettingsMenuGroup.enabled = false;
        _topLevelMenuButtonGroup.enabled = false;
        
        _topLevelMenuUi.SetActive(true);
        _audioVideoUi.SetActive(true);
        
        float elapsed = 0;
        while (elapsed <= _crossFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _audioVideoGraphics.SetAlpha(Mathf.Lerp(0, 1f, elapsed / _crossFadeTime));
            _topLevelGraphics.SetAlpha(Mathf.Lerp(1f, 0, elapsed / _crossFadeTime));

            yield return null;
        }
        
        _audioVideoSettingsMenuGroup.enabled = true;

        _topLevelMenuUi.SetActive(false);
        
        _isCrossFading = false;
    }

    /// <summary>
    /// Offers 3 to 10 rounds (8 options), each value a boxed int that RoundLengthValueChanged casts
    /// back. A saved 5 selects index 2; a value outside 3..10 selects index 0.
    /// </summary>
    private void SetRoundLengthValues(int currentValue)
    {
        List<(object, string)> values = new List<(object, string)>();

        int currentIndex = 0;
        for (int i = 3; i <= 10; i++)
        {
            values.Add((i, i.ToString()));

            if (currentValue == i)
            {
                currentIndex = values.Count - 1;
            }
        }
        
        _roundLength.SetOptions(values, currentIndex);
    }

    /// <summary>
    /// Steps from min by increments and includes max only if a step lands on it. For min 30 and max
    /// 120 this gives 30, 45, 60, 75, 90, 105, 120, and a saved 90 selects index 4.
    /// </summary>
    private void SetInputTimeValues(MenuOptionMultiSelect option, int currentValue, int min, int max, int increments = 15)
    {
        List<(object, string)> values = new List<(object, string)>();
        
        int currentIndex = 0;
        for (int i = min; i <= max; i += increments)
        {
            values.Add((i, i.ToString()));
            
            if (currentValue == i)
            {
                currentIndex = values.Count - 1;
            }
        }
        
        option.SetOptions(values, currentIndex);
    }

    /// <summary>
    /// The UI root is hidden so only the transition animation shows; OpenTransitionComplete reveals
    /// it.
    /// </summary>
    public void Open()
    {
        _uiElements.SetActive(false);
        gameObject.SetActive(true);
        
        Singleton<GameSettingsPanelTransition>.Instance.Open(OpenTransitionComplete);
    }

    /// <summary>
    /// The handlers below have already written each change into the settings object, so Save
    /// persists them as the fade-out starts. Clearing _canHide stops Update from calling Close
    /// again during the fade.
    /// </summary>
    public void Close()
    {
        StartCoroutine(FadeOffTopLevelMenu());

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);

        SaveDataManager.Instance.Save();
        
        _canHide = false;
    }

    private void OpenTransitionComplete()
    {
        _uiElements.SetActive(true);
        ShowTopLevelMenu(false);

        FilmGrainAnimation.Instance.Show();
    }

    /// <summary>
    /// Tells LocalPlayWebMenu that the panel closed, then deactivates the panel, which also stops
    /// its Update and coroutines.
    /// </summary>
    private void CloseTransitionComplete()
    {
        Singleton<LocalPlayWebMenu>.Instance.SettingsPanelClosed();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Inside a sub-page, back returns to the top level; otherwise it closes the panel.
    /// </summary>
    private void Update()
    {
        if (_canHide && !_isCrossFading && InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuBack))
        {
            if (_inSubMenu)
            {
                BackFromSubMenu();
            }
            else
            {
                Close();
            }
        }
    }
    
    private void ExtendedInputTimeValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().extendedInputTime = value;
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
    
    /// <summary>
    /// The toggle is inverted: on is stored as allowClientManagement false.
    /// </summary>
    private void StartFromAppOnlyValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowClientManagement = !value;
    }

    private void BadWordFilterValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().badWordFilter = value;
    }

    private void HideRoomCodeValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().hideRoomCode = value;
    }

    private void NegativeVoChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().negativeVo = value;
    }

    /// <summary>
    /// Values arrive as the boxed ints placed in the option lists, so these casts rely on those
    /// lists holding ints.
    /// </summary>
    private void RoundLengthValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().numberOfRounds = (int)value;
    }

    private void EnterDubTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().enterDubTime = (int)value;
    }

    private void VoteTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().voteTime = (int)value;   
    }
    
    /// <summary>
    /// Signature of the callbacks GameSettingsPanelTransition stores and invokes when its open or
    /// close animation ends.
    /// </summary>
    public delegate void GamePanelTransitionCompleteEvent();
}
