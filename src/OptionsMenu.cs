/*
 * Runs an options screen made of a top-level menu and four sub-menus, switching between them with
 * alpha fades run as coroutines in unscaled time. Open resets state and fades the top level in.
 * Picking an entry cross-fades to that sub-menu. The back input either returns to the top level,
 * saving settings first, or fades the whole screen out. Each fade coroutine sets _isCrossFading,
 * and Update ignores back input while it is set. The close callback fires either at once on exit
 * or after the fade-out, depending on the flag passed to Open.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class OptionsMenu : MonoBehaviour
{
    public delegate void OptionsMenuClosed();
    
    [SerializeField]
    private Color _normalColor = Color.white;
    [SerializeField]
    private Color _highlightedColor = Color.white;
    [SerializeField]
    private Color _disabledColor = Color.white;

    private OptionsMenuClosed _onClosed;
    /// <summary>
    /// When true, the close callback waits until FadeOffTopLevelMenu has hidden the UI; otherwise
    /// ExitMenu calls it before the fade starts.
    /// </summary>
    private bool _waitForCloseComplete;
    private bool _isCrossFading;
    
    [SerializeField]
    private GameObject _uiElements;
    [SerializeField]
    private TMP_Text _videoMenuLabel;
    [SerializeField]
    private OptionsMenuTopLevel _topLevelMenu;
    [SerializeField]
    private OptionsSubMenu _gameplayMenu;
    [SerializeField]
    private OptionsSubMenu _streamingMenu;
    [SerializeField]
    private OptionsSubMenu _audioMenu;
    [SerializeField]
    private OptionsSubMenu _videoMenu;

    /// <summary>
    /// Null only between Open and the first sub-menu visit; it then always holds the last sub-menu
    /// shown, and ShowTopLevelMenu uses it as the source of the cross-fade back.
    /// </summary>
    private OptionsSubMenu _currentSubMenu;

    private float _enterExitFadeTime = 0.10f;
    private const float _crossFadeTime = 0.2f;
    private bool _inSubmenu;

    private void Awake()
    {
        UpdateVideoOptionsHeading(_videoMenuLabel);
        SetColors();
    }

    public void SetEnterExitCrossFadeTime(float time)
    {
        // Changes the fade length used when entering through Open and leaving through ExitMenu;
        // cross-fades between menus keep using _crossFadeTime.
        _enterExitFadeTime = time;
    }
    
    private void SetColors()
    {
        foreach (MenuOption option in gameObject.GetComponentsInChildren<MenuOption>(true))
        {
            option.SetColors(_normalColor, _highlightedColor);
        }
        
        foreach (OptionsSubMenu option in gameObject.GetComponentsInChildren<OptionsSubMenu>(true))
        {
            option.SetHeaderColor(_normalColor);
        }
    }

    private void Update()
    {
        if (!_isCrossFading && InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuBack))
        {
            // Inside a sub-menu, back returns to the top level; at the top level, it closes the
            // whole options screen.
            if (_inSubmenu)
            {
                BackFromSubmenu();
            }
            else
            {
                ExitMenu();
            }
        }
    }
    
    public void Open(OptionsMenuClosed optionsMenuClosed, bool waitForCompleteClose = false)
    {
        enabled = true;
        _onClosed = optionsMenuClosed;
        _waitForCloseComplete = waitForCompleteClose;
        _uiElements.SetActive(true);
        gameObject.SetActive(true);
        _currentSubMenu = null;
        _isCrossFading = false;
        _inSubmenu = false;
        // The top level is reset to entry 0, so each opening starts on the first option.
        _topLevelMenu.PrepareForOpening(0);

        ShowTopLevelMenu();
    }
    
    public void ExitMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        if (!_waitForCloseComplete)
        {
            _onClosed?.Invoke();
        }
        StartCoroutine(FadeOffTopLevelMenu());
    }
    
    public void BackFromSubmenu()
    {
        // Settings are saved each time a sub-menu is left with back, which keeps edits made there.
        SaveDataManager.Instance.Save();
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        ShowTopLevelMenu();
    }

    private void ShowTopLevelMenu()
    {
        // Every sub-menu is hidden first; CrossFadeToMenu then reactivates only the one it fades
        // from.
        _audioMenu.gameObject.SetActive(false);
        _videoMenu.gameObject.SetActive(false);
        _gameplayMenu.gameObject.SetActive(false);
        _streamingMenu.gameObject.SetActive(false);

        // The first show after Open has no sub-menu to fade from, so it uses a plain fade-in.
        if (_currentSubMenu == null)
        {
            StartCoroutine(FadeOnTopLevelMenu());
            return;
        }

        StartCoroutine(CrossFadeToMenu(_topLevelMenu, _currentSubMenu));
    }
    
    public void ShowAudioMenu()
    {
        ShowSubMenu(_audioMenu);
    }

    public void ShowVideoMenu()
    {
        ShowSubMenu(_videoMenu);
    }

    public void ShowGameplayMenu()
    {
        // In the pause menu these entries are disabled, so choosing one only plays the error
        // sound.
        if (_topLevelMenu.IsPauseMenu())
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }
        
        ShowSubMenu(_gameplayMenu);
    }

    public void ShowStreamingMenu()
    {
        if (_topLevelMenu.IsPauseMenu())
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }
        
        ShowSubMenu(_streamingMenu);
    }

    private void ShowSubMenu(OptionsSubMenu menu)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        menu.PrepareForOpening();
        StartCoroutine(CrossFadeToMenu(menu, _topLevelMenu));
    }
    
    private IEnumerator CrossFadeToMenu(OptionsSubMenu fadeTo, OptionsSubMenu fadeFrom)
    {
        // Set from the target before fading, by reference comparison with the top-level instance,
        // so Update routes the next back press correctly.
        _inSubmenu = fadeTo != _topLevelMenu;
        
        _isCrossFading = true;
        // Input is off on both menus, and both objects are active, so the outgoing menu stays
        // visible while it fades.
        fadeTo.SetAlpha(0);
        fadeTo.SetMenuEnabled(false);
        fadeFrom.SetMenuEnabled(false);
        fadeTo.gameObject.SetActive(true);
        fadeFrom.gameObject.SetActive(true);
        
        float elapsed = 0;
        // At 0.2 s and 60 fps this takes about 13 frames; the final t exceeds 1 and Lerp clamps
        // it, so the alphas end at exactly 1 and 0.
        while (elapsed <= _crossFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            fadeTo.SetAlpha(Mathf.Lerp(0, 1, elapsed / _crossFadeTime));
            fadeFrom.SetAlpha(Mathf.Lerp(1, 0, elapsed / _crossFadeTime));
            
            yield return null;
        }
        
        fadeFrom.gameObject.SetActive(false);
        fadeTo.SetMenuEnabled(true);
        
        // Only sub-menus are remembered; a cross-fade back to the top level leaves the previous
        // sub-menu stored.
        if (_inSubmenu)
        {
            _currentSubMenu = fadeTo;
        }

        _isCrossFading = false;
    }
    
    
    private IEnumerator FadeOffTopLevelMenu()
    {
        _isCrossFading = true;
        _topLevelMenu.SetMenuEnabled(false);
        _topLevelMenu.gameObject.SetActive(true);

        float elapsed = 0;
        while (elapsed <= _enterExitFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _topLevelMenu.SetAlpha(Mathf.Lerp(1, 0, elapsed / _enterExitFadeTime));
            yield return null;
        }
        
        _isCrossFading = false;

        // The UI is hidden before the deferred callback, so the caller sees a fully closed menu.
        _uiElements.SetActive(false);

        if (_waitForCloseComplete)
        {
            _onClosed?.Invoke();
        }

        gameObject.SetActive(false);
    }
    
    private IEnumerator FadeOnTopLevelMenu()
    {
        _isCrossFading = true;
        _topLevelMenu.SetMenuEnabled(false);
        _topLevelMenu.gameObject.SetActive(true);
        _topLevelMenu.SetAlpha(0);

        float elapsed = 0;
        while (elapsed <= _enterExitFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _topLevelMenu.SetAlpha(Mathf.Lerp(0, 1, elapsed / _enterExitFadeTime));
            
            yield return null;
        }
        
        _isCrossFading = false;
        _topLevelMenu.SetMenuEnabled(true);
    }

    /// <summary>
    /// A static method that writes a fixed heading string into whatever text component it is given.
    /// </summary>
    public static void UpdateVideoOptionsHeading(TMP_Text text)
    {
        text.text = "PANTALLA/SUBTITULOS";
    }
}
