/*
 * Shows a modal with the stored moderation password, lets it be regenerated, and fades the modal
 * in and out over 0.15 s of unscaled time. Display caches the visible graphics, sets them to zero
 * alpha and runs FadeOn, which turns input on only when the fade ends. CloseMenu, also reached by
 * the back input in Update, turns input off and runs FadeOff. The closing callback fires as the
 * fade-out starts, and the close callback fires after it ends, just before the object is
 * deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModerationModal : MonoBehaviour
{
    public delegate void OnClose();
    
    [SerializeField]
    private Color _normalColor;
    [SerializeField]
    private Color _highlightedColor;
    [SerializeField]
    private Image _background;
    [SerializeField]
    private TMP_Text _passwordText;
    [SerializeField]
    private MenuButtonGroup _menuGroup;

    private const float _fadeTime = 0.15f;
    private const float _bgAlpha = 0.75f;

    private OnClose _onCloseEvent;
    private OnClose _onClosingEvent;
    /// <summary>
    /// Text and Image components under the modal, collected on the first Display and reused after
    /// that, so graphics added later are never faded.
    /// </summary>
    private List<Graphic> _graphics;

    private void StoreAlphaChangingGraphics()
    {
        if (_graphics != null)
        {
            return;
        }

        _graphics = new List<Graphic>(gameObject.GetComponentsInChildren<TMP_Text>(true));
        _graphics.AddRange(gameObject.GetComponentsInChildren<Image>(true));
        // Graphics authored as fully transparent are left out, because the fade drives every
        // cached graphic up to alpha 1 and would otherwise reveal them.
        _graphics = _graphics.Where(x => !Mathf.Approximately(x.color.a, 0)).ToList();

        SetColors();
    }

    private void SetColors()
    {
        foreach (MenuOption option in  gameObject.GetComponentsInChildren<MenuOption>(true))
        {
            option.SetColors(_normalColor, _highlightedColor);
        }
    }

    private void Update()
    {
        if (InputDeviceManager.MenuBackDown())
        {
            CloseMenu();
        }
    }

    public void ResetPassword()
    {
        // Replaces the password in the in-memory settings and refreshes the label; nothing is
        // written to disk here.
        SaveDataManager.Instance.GetGameSettings().moderationPassword = Utils.GetRandomModerationPassword(5);
        UpdatePasswordDisplay();
    }

    public void CloseMenu()
    {
        enabled = false;
        _menuGroup.enabled = false;
        StartCoroutine(FadeOff());
    }

    public void OpenWebsite()
    {
        Application.OpenURL("https://game.example/mod");
    }

    public void Display(OnClose onClosing, OnClose onClose)
    {
        UpdatePasswordDisplay();
        _menuGroup.enabled = false;
        _menuGroup.UpdateSelected(0);
        _onClosingEvent = onClosing;
        _onCloseEvent = onClose;

        StoreAlphaChangingGraphics();
        // Input stays off for the whole fade-in, so a back press cannot start FadeOff while FadeOn
        // is still running.
        enabled = false;
        _graphics.SetAlpha(0);
        gameObject.SetActive(true);

        StartCoroutine(FadeOn());
    }

    private void UpdatePasswordDisplay()
    {
        _passwordText.text = SaveDataManager.Instance.GetGameSettings().moderationPassword;
    }
    
    private IEnumerator FadeOn()
    {
        float elapsed = 0;
        while (elapsed <= _fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            // The last frame overshoots, e.g. 0.16 / 0.15, but Mathf.Lerp clamps t to 1, so alphas
            // finish at exactly 1 and 0.75.
            _graphics.SetAlpha(Mathf.Lerp(0, 1, elapsed / _fadeTime));
            _background.SetAlpha(Mathf.Lerp(0, _bgAlpha, elapsed / _fadeTime));
            yield return null;
        }

        enabled = true;
        _menuGroup.enabled = true;
    }

    private IEnumerator FadeOff()
    {
        enabled = false;
        float elapsed = 0;

        // Fires before the fade so the owner can update its layout while the modal is still
        // fading.
        _onClosingEvent?.Invoke();
        
        while (elapsed <= _fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _graphics.SetAlpha(Mathf.Lerp(1, 0, elapsed / _fadeTime));
            _background.SetAlpha(Mathf.Lerp(_bgAlpha, 0, elapsed / _fadeTime));
            yield return null;
        }
        
        _onCloseEvent?.Invoke();
        
        gameObject.SetActive(false);
    }
}
