/*
 * Modal that links a Twitch channel by access code. Display snapshots the saved channel, shows
 * either the authorize controls or the connected channel, and fades in over 0.15 seconds of
 * unscaled time before enabling input. Authorize sends the trimmed code to TwitchManager, and the
 * callback either shows an error or saves the channel. CloseMenu restores the snapshot unless a
 * new channel was authorized, then fades out. It invokes the closing callback as the fade starts
 * and the close callback at its end, just before deactivating.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TwitchIntegrationModal : MonoBehaviour
{
    private const float _fadeTime = 0.15f;
    private const float _bgAlpha = 0.75f;
    [SerializeField] private Color _normalColor;
    [SerializeField] private Color _highlightedColor;
    [SerializeField] private Image _background;
    [SerializeField] private MenuButtonGroup _menuGroup;
    [SerializeField] private TMP_Text _currentChannelText;
    [SerializeField] private GameObject _authorizeButton;
    [SerializeField] private GameObject _switchChannelButton;
    [SerializeField] private GameObject _websiteButton;
    [SerializeField] private TMP_InputField _accessCodeInput;
    [SerializeField] private TMP_Text _errorText;
    [SerializeField] private TMP_Text _authorizingText;
    private OnClose _onCloseEvent;
    private OnClose _onClosingEvent;
    private List<Graphic> _graphics;
    public delegate void OnClose();
    /// <summary>
    /// Holds the channel saved when Display ran; while it is non-null, CloseMenu writes it back and
    /// turns integration on, and a successful authorize clears it. Example: open with channel A,
    /// call SwitchChannel, and close without authorizing, and A is restored.
    /// </summary>
    private string _originalConnectedChannel;

    private void StoreAlphaChangingGraphics()
    {
        if (_graphics != null)
        {
            return;
        }
        // Inactive children are included because the buttons switched by UpdateDisplayForChannel
        // must fade too. The list is cached once, so the option colours are applied only on the
        // first Display.
        _graphics = new List<Graphic>(gameObject.GetComponentsInChildren<TMP_Text>(true));
        _graphics.AddRange(gameObject.GetComponentsInChildren<Image>(true));
        _graphics = _graphics.Where(x => !Mathf.Approximately(x.color.a, 0)).ToList();
        SetColors();
    }

    private void SetColors()
    {
        var options = gameObject.GetComponentsInChildren<MenuOption>(true);
        foreach (var option in options)
        {
            option.SetColors(_normalColor, _highlightedColor);
        }
    }

    private void Update()
    {
        // Update runs only while enabled, which stays false during both fades, so the back input
        // cannot start a close mid-fade.
        if (InputDeviceManager.MenuBackDown())
        {
            CloseMenu();
        }
    }

    public void CloseMenu()
    {
        if (_originalConnectedChannel != null)
        {
            SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel = _originalConnectedChannel;
            SaveDataManager.Instance.GetGameSettings().useTwitchIntegration = true;
        }
        enabled = false;
        _menuGroup.enabled = false;
        StartCoroutine(FadeOff());
    }

    public void OpenWebsite()
    {
        Application.OpenURL("https://game.example/twitchchat");
    }

    private bool UpdateDisplayForChannel()
    {
        var channel = SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel;
        var hasChannel = !string.IsNullOrWhiteSpace(channel);
        if (!hasChannel)
        {
            _authorizeButton.SetActive(true);
            _switchChannelButton.SetActive(false);
            _currentChannelText.gameObject.SetActive(false);
            _websiteButton.SetActive(true);
            _accessCodeInput.gameObject.SetActive(true);
        }
        else
        {
            _authorizeButton.SetActive(false);
            _switchChannelButton.SetActive(true);
            _currentChannelText.text = "Canal conectado: " + channel;
            _currentChannelText.gameObject.SetActive(true);
            _websiteButton.SetActive(false);
            _accessCodeInput.gameObject.SetActive(false);
        }
        // Runs after the active states change, so the group stores the current set of buttons.
        _menuGroup.StoreButtons(true);
        return hasChannel;
    }

    public void SwitchChannel()
    {
        SaveDataManager.Instance.GetGameSettings().useTwitchIntegration = false;
        SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel = null;
        UpdateDisplayForChannel();
        _menuGroup.UpdateSelected(0);
    }

    public void ResetPlaceholderText(string value = null)
    {
        _errorText.gameObject.SetActive(false);
    }

    public void Display(OnClose onClosing, OnClose onClose)
    {
        _originalConnectedChannel = SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel;
        _menuGroup.enabled = false;
        _accessCodeInput.text = "";
        ResetPlaceholderText();
        if (UpdateDisplayForChannel())
        {
            _menuGroup.UpdateSelected(-1);
        }
        else
        {
            _menuGroup.UpdateSelected(0);
        }
        _authorizingText.gameObject.SetActive(false);
        _onClosingEvent = onClosing;
        _onCloseEvent = onClose;
        StoreAlphaChangingGraphics();
        // Input stays off until FadeOn finishes. Every cached graphic is set to alpha 0 before the
        // object is activated, so no frame shows them fully opaque.
        enabled = false;
        _graphics.SetAlpha(0);
        gameObject.SetActive(true);
        StartCoroutine(FadeOn());
    }

    private IEnumerator FadeOn()
    {
        var elapsed = 0f;
        while (elapsed <= _fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            // Lerp clamps its t, so the final step leaves the graphics at 1 and the background at
            // 0.75; at 60 frames per second this takes about 10 frames. Unscaled time keeps the
            // fade running even when the time scale is zero.
            _graphics.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _fadeTime));
            _background.SetAlpha(Mathf.Lerp(0f, _bgAlpha, elapsed / _fadeTime));
            yield return null;
        }
        enabled = true;
        _menuGroup.enabled = true;
    }

    private IEnumerator FadeOff()
    {
        enabled = false;
        var elapsed = 0f;
        _onClosingEvent?.Invoke();
        while (elapsed <= _fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _graphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _fadeTime));
            _background.SetAlpha(Mathf.Lerp(_bgAlpha, 0f, elapsed / _fadeTime));
            yield return null;
        }
        _onCloseEvent?.Invoke();
        gameObject.SetActive(false);
    }

    public void Authorize()
    {
        var token = _accessCodeInput.text;
        // Blank or whitespace input is ignored; otherwise the menu stays disabled until the
        // callback runs.
        if (string.IsNullOrWhiteSpace(token))
        {
            return;
        }
        token = token.Trim();
        _menuGroup.enabled = false;
        _authorizingText.gameObject.SetActive(true);
        _errorText.gameObject.SetActive(false);
        TwitchManager.Instance.GetChannelForToken(token, GetChannelForTokenCallback);
    }

    private void GetChannelForTokenCallback(TwitchUserInfo user)
    {
        _authorizingText.gameObject.SetActive(false);
        _menuGroup.enabled = true;
        // A null user is treated as failure: the error text shows and the selection returns to the
        // first button.
        if (user == null)
        {
            _menuGroup.UpdateSelected(0);
            _errorText.gameObject.SetActive(true);
        }
        else
        {
            TwitchManager.Instance.SetTwitchChannel(user.display_name);
            SaveDataManager.Instance.GetGameSettings().useTwitchIntegration = true;
            UpdateDisplayForChannel();
            _menuGroup.UpdateSelected(-1);
            // Clearing the snapshot keeps the newly authorized channel when the modal closes.
            _originalConnectedChannel = null;
        }
    }
}
