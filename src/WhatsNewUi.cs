/*
 * Shows a "what's new" splash once. CheckDisplayWhatsNew compares the saved last-seen version with
 * WHATS_NEW_VERSION and, if the saved one is older, fades the image in, waits half a second, then
 * fades in the press-any-button prompt. The component enables itself only after that fade, so
 * Update starts polling input then. The first button press disables it again, records the version,
 * saves, fades both images out, hides the canvas and invokes the callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WhatsNewUi : Singleton<WhatsNewUi>
{
    public delegate void OnComplete();

    public const int WHATS_NEW_VERSION = 2; // when a new version of NEW shows up, we should bump to this, but still keep existing values

    private const float FADE_TIME = 0.25f;
    private const float FADE_PRESS_ANY_BUTTON_TIME = 0.15f;
    private WhatsNewUi.OnComplete _onComplete;
    [SerializeField] private Canvas _canvas;
    [SerializeField] private Image _whatsNewImage;
    [SerializeField] private Image _pressAnyButtonImage;

    private void Awake()
    {
        this._canvas.gameObject.SetActive(false);
        this.enabled = false;
    }

    private void Update()
    {
        this.CheckPressAnyButton();
    }

    private void CheckPressAnyButton()
    {
        if (!InputDeviceManager.GetAnyButton())
            return;

        StartCoroutine(FadeOffDisplay());
    }

    public bool CheckDisplayWhatsNew(OnComplete onComplete)
    {
        var gameSettings = SaveDataManager.Instance.GetGameSettings();
        // Returns false without calling onComplete, so when nothing is shown the callers must
        // carry on themselves.
        if (gameSettings.lastSeenWhatsNewVersion >= WHATS_NEW_VERSION)
        {
            return false;
        }

        this._onComplete = onComplete;
        StartCoroutine(FadeOnDisplay());
        return true;
    }

    private IEnumerator FadeOnDisplay()
    {
        this._whatsNewImage.SetAlpha(0f);
        this._pressAnyButtonImage.SetAlpha(0f);
        this._canvas.gameObject.SetActive(true);

        var elapsed = 0f;
        // Elapsed can overshoot FADE_TIME on the last frame; Lerp clamps the ratio, so alpha stops
        // at exactly 1.
        while (elapsed <= FADE_TIME)
        {
            elapsed += Time.deltaTime;
            this._whatsNewImage.SetAlpha(Mathf.Lerp(0, 1, elapsed / FADE_TIME));
            yield return null;
        }

        yield return Yielders.Get(0.5f);

        elapsed = 0f;
        while (elapsed <= FADE_PRESS_ANY_BUTTON_TIME)
        {
            elapsed += Time.deltaTime;
            this._pressAnyButtonImage.SetAlpha(Mathf.Lerp(0, 1, elapsed / FADE_PRESS_ANY_BUTTON_TIME));
            yield return null;
        }

        this.enabled = true;
    }

    private IEnumerator FadeOffDisplay()
    {
        // Disabling first stops Update from starting a second fade-out on the next frame while the
        // button is still held.
        this.enabled = false;
        var gameSettings = SaveDataManager.Instance.GetGameSettings();
        gameSettings.lastSeenWhatsNewVersion = WHATS_NEW_VERSION;
        SaveDataManager.Instance.Save();

        var elapsed = 0f;
        while (elapsed <= FADE_TIME)
        {
            elapsed += Time.deltaTime;
            this._whatsNewImage.SetAlpha(Mathf.Lerp(1, 0, elapsed / FADE_TIME));
            this._pressAnyButtonImage.SetAlpha(Mathf.Lerp(1, 0, elapsed / FADE_TIME));
            yield return null;
        }

        this._canvas.gameObject.SetActive(false);
        this._onComplete?.Invoke();
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
