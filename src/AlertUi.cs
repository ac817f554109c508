/*
 * Shows one modal alert that slides down from off-screen over a darkening overlay, with header and
 * body text chosen by AlertType. Open fills in the texts, picks the confirm or yes/no buttons and
 * starts OpenRoutine. Input is ignored until that animation finishes and sets _canConfirm.
 * Confirmed, YesButtonClicked and NoButtonClicked all end in Close, which either hides the alert
 * at once or runs CloseRoutine. Alert types that pause the game also call LocalPlayWebPauseGame
 * and hide its object while open, and Close shows that object again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AlertUi : MonoBehaviour
{
    public const int WHATS_NEW_VERSION = 1;
    
    public enum AlertType { None, Disconnected, CouldNotConnect, SwitchAccountProblem, SwitchTokenError, ProfileSignedOut, ControllerPairingChanged, WhatsNew }
    public delegate void OnConfirmCallback();

    OnConfirmCallback _onConfirm;

    const float OVERLAY_MAX_ALPHA = 0.85f;
    const float _onScreenY = 0.0f;
    const float _offScreenY = 870f;
    const float _animationTime = 0.3f;

    private static AlertUi _instance;

    /// <summary>
    /// Falls back to FindObjectOfType when no instance has registered itself in Awake yet, and can
    /// still return null if the scene has none.
    /// </summary>
    public static AlertUi Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AlertUi>();
            }

            return _instance;
        }
    }

	[SerializeField]
	GameObject _ui;

	[SerializeField]
	Image _overlay;

	[SerializeField]
	RectTransform _alert;
	
	[SerializeField]
	TMPro.TMP_Text _headerText;
	
	[SerializeField]
	TMPro.TMP_Text _alertText;
	
	[SerializeField]
	MenuButtonGroup _confirmButtonGroup;

	[SerializeField]
	MenuButtonGroup _yesNoButtonGroup;
	
	/// <summary>
	/// Set only at the end of OpenRoutine and cleared by Close, so button presses during the
	/// slide-in or after closing are ignored.
	/// </summary>
	bool _canConfirm = false;
	
	AlertType _currentAlertType = AlertType.None;
	
	bool _isOpen = false;

    /// <summary>
    /// A second AlertUi destroys its own GameObject and leaves the first as Instance; the first
    /// hides its UI until Open is called.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
        {
            if (_instance != null)
            {
                Destroy(gameObject);
                
                return;
            }
        }
        
        _instance = this; 
        
        _ui.SetActive(false);
    }

    /// <summary>
    /// Types with no case here, such as None and SwitchTokenError, fall back to "Error!";
    /// GetBodyMessage follows the same rule.
    /// </summary>
    string GetHeaderMessage(AlertType type)
    {
        switch(type)
        {
            case AlertType.CouldNotConnect : return "Unable to Connect!";
            case AlertType.Disconnected : return "Disconnected!";
            case AlertType.SwitchAccountProblem : return "Account Issue!";
            case AlertType.ProfileSignedOut: return "Profile Signed Out!";
            case AlertType.ControllerPairingChanged: return "Controller Pairing Changed!";
            case AlertType.WhatsNew: return "What's New - Version 1.4!";
        }
        return "Error!";
    }
    
    string GetBodyMessage(AlertType type)
    {
        switch(type)
        {
            case AlertType.CouldNotConnect : return "Could not connect to server. Please check your internet settings and try again.";
            case AlertType.Disconnected : return "Lost connection to server. Please check your internet settings and try again.";
            case AlertType.SwitchAccountProblem : return "There is a problem with your account and it could not connect to the server. Please check your account settings and try again.";
            case AlertType.ProfileSignedOut : return "Your profile has been signed out. Please sign in again to continue playing.";
            case AlertType.ControllerPairingChanged : return "Your controller has been paired with another profile. Continue playing with the previous profile?";
            case AlertType.WhatsNew: return "- Twitch Audience Voting Option\n- Single & Two Player Modes\n-Additional TTS Language Options\n- Now up to 12 Audience Members";
        }
        
        return "Error!";
    }

    void Update()
    {
        if (!_canConfirm)
        {
            return;
        }
    }
    
    /// <summary>
    /// Only ControllerPairingChanged shows the yes/no pair, and its selection is reset to index 0
    /// each time; every other type shows the single confirm group.
    /// </summary>
    void UpdateDisplayedButtonGroup(AlertType type)
    {
        bool showYesNoGroup = type == AlertType.ControllerPairingChanged;

        if (showYesNoGroup)
        {
            _confirmButtonGroup.gameObject.SetActive(false);
            _yesNoButtonGroup.gameObject.SetActive(true);
            _yesNoButtonGroup.UpdateSelected(0);
        }
        else
        {
            _confirmButtonGroup.gameObject.SetActive(true);
            _yesNoButtonGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reopening the type already on screen is ignored. A different type replaces the texts, the
    /// button group and the stored callback, and restarts the slide-in from off-screen.
    /// </summary>
    public void Open(AlertType type, OnConfirmCallback callback)
    {
        if (_isOpen && _currentAlertType == type)
        {
            return;
        }
        
        _isOpen = true;
        _currentAlertType = type;

        _onConfirm = callback;

        _headerText.text = GetHeaderMessage(type);
        _alertText.text = GetBodyMessage(type);

        UpdateDisplayedButtonGroup(type);
        
        StartCoroutine(OpenRoutine());
        
        CheckNeedPause();        
    }

    /// <summary>
    /// Only ProfileSignedOut and ControllerPairingChanged pause; for these the pause object stays
    /// hidden while the alert is up, and Close re-enables it.
    /// </summary>
    void CheckNeedPause()
    {
        if (!CurrentAlertPausesGame())
        {
            return;
        }
        
        LocalPlayWebPauseGame.CheckPause();

        LocalPlayWebPauseGame.Instance.gameObject.SetActive(false);
    }

    bool CurrentAlertPausesGame()
    {
        switch(_currentAlertType)
        {
            case AlertType.ProfileSignedOut: return true;
            case AlertType.ControllerPairingChanged: return true;
        }
        
        return false;
    }

    
    /// <summary>
    /// Runs on unscaled time, so it keeps animating even when Time.timeScale is zero. Vector2.Lerp
    /// and Mathf.Lerp clamp the ratio, so the last step, which overshoots _animationTime, lands
    /// exactly on screen. At elapsed 0.15 the alert is at y 435 and the overlay alpha is 0.425.
    /// </summary>
    IEnumerator OpenRoutine()
    {
        float elapsed = 0.0f;

        Vector2 start = new Vector2(0, _offScreenY);
        Vector2 end = new Vector2(0, _onScreenY);

        _alert.anchoredPosition = start;

        _overlay.SetAlpha(0);

        _ui.SetActive(true);

        while (elapsed <= _animationTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _alert.anchoredPosition = Vector2.Lerp(start, end, elapsed / _animationTime);
            
            _overlay.SetAlpha(Mathf.Lerp(0, OVERLAY_MAX_ALPHA, elapsed / _animationTime));

            yield return null;
        }
        
        _canConfirm = true;
    }

    /// <summary>
    /// Runs the stored callback, if there is one, before closing; ProfileSignedOut alerts cannot be
    /// dismissed this way.
    /// </summary>
    public void Confirmed()
    {
        if (!_canConfirm)
        {
            return;
        }
        
        if (_currentAlertType == AlertType.ProfileSignedOut)
        {
            // This type doesn't have a confirm option.
            return;
        }

        if (_onConfirm != null)
        {
            _onConfirm();
        }

        Close();
    }

    /// <summary>
    /// Both the yes and the no answer only close the alert; neither runs the stored confirm
    /// callback.
    /// </summary>
    public void YesButtonClicked()
    {
        if (!_canConfirm)
        {
            return;
        }
        
        if (_currentAlertType != AlertType.ControllerPairingChanged)
        {
            // This type should only be activated by YesButtonClicked().
            return;
        }

        Close();
    }
    
    public void NoButtonClicked()
    {
        if (!_canConfirm)
        {
            return;
        }
        
        if (_currentAlertType != AlertType.ControllerPairingChanged)
        {
            // This type should only be activated by NoButtonClicked().
            return;
        }

        Close();
    }

    /// <summary>
    /// Pausing alerts are hidden instantly and reset to their off-screen start, then the pause
    /// object is re-enabled; the early return leaves _currentAlertType unchanged. Other alerts
    /// animate out through CloseRoutine.
    /// </summary>
    public void Close()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        _isOpen = false;
        _canConfirm = false;

        if (CurrentAlertPausesGame())
        {
            _ui.SetActive(false);

            _overlay.SetAlpha(0);
                
            _alert.anchoredPosition = new Vector2(0, _offScreenY);
                
            LocalPlayWebPauseGame.Instance.gameObject.SetActive(true);

            return;
        }
        else
        {
            StartCoroutine(CloseRoutine());
        }
                
        _currentAlertType = AlertType.None;
    }

    /// <summary>
    /// Mirrors OpenRoutine on unscaled time, sliding back up to y 870 and fading the overlay out,
    /// then hides the UI and re-enables the pause object.
    /// </summary>
    IEnumerator CloseRoutine()
    {
        float elapsed = 0.0f;

        Vector2 end = new Vector2(0, _offScreenY);
        Vector2 start = new Vector2(0, _onScreenY);

        _alert.anchoredPosition = start;

        _overlay.SetAlpha(1);

        _ui.SetActive(true);

        while (elapsed <= _animationTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _alert.anchoredPosition = Vector2.Lerp(start, end, elapsed / _animationTime);

            _overlay.SetAlpha(Mathf.Lerp(OVERLAY_MAX_ALPHA, 0f, elapsed / _animationTime));

            yield return null;
        }

        _ui.SetActive(false);
        
        LocalPlayWebPauseGame.Instance.gameObject.SetActive(true);
    }
}
