/*
 * Runs the end-of-game credits. DisplayCredits shows the UI, hides every page, fills the cast
 * page, starts the credits music and launches a coroutine that fades in the background and steps
 * through the pages. Each page crossfades with the previous one and holds for its wait time, and
 * the first page can also wait for a winner voice-over. A non-blank countdown text swaps the pages
 * for the next-game countdown. Disabling the object stops the sequence, fades the music and resets
 * the post-processing camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreditsUi : MonoBehaviour
{
    [SerializeField]
    GameObject _uiHolder;

    [SerializeField]
    Image _background;

    [SerializeField]
    Image _backgroundFrame;
    
    [SerializeField]
    CreditsCast _cast;

    [SerializeField]
    GameObject _pagesHolder;

    [SerializeField]
    GameObject _nextGameCountdownHolder;
    [SerializeField]
    TMPro.TMP_Text _countdownText;
    
    CreditsPage[] _pages;
    private bool _voiceOverComplete = false;

    private bool _countingDown = false;

    private Graphic[] _countingDownGraphics;

    void Awake()
    {
        _uiHolder.SetActive(false);
        
        // Includes inactive children, so pages that start hidden are still found and reset.
        _pages = GetComponentsInChildren<CreditsPage>(true);

        for (int i = 0; i < _pages.Length; i++)
        {
            _pages[i].Reset();
        }
        
        // The countdown holder itself must carry a TMP_Text; that text and the countdown number
        // are forced opaque whenever a countdown starts.
        _countingDownGraphics = new Graphic[] 
        { 
            _nextGameCountdownHolder.GetComponent<TMPro.TMP_Text>(),
             _countdownText,
        };

    }

    private void OnDisable()
    {
        StopAllCoroutines();

        Singleton<CreditsMusic>.Instance.FadeOut(0.5f);
        
        Singleton<WtdPostProcessingCamera>.Instance.Reset();
    }

    public void DisplayCredits(List<LeaderboardEntry> entries, float fadeBgTime = 0.3f, bool displayScores = true)
    {
        UpdateCountdownText("");
        _voiceOverComplete = false;

        _uiHolder.SetActive(true);

        for (int i = 0; i < _pages.Length; i++)
        {
            _pages[i].Reset();
        }

        _background.SetAlpha(0);
        _backgroundFrame.SetAlpha(0);

        gameObject.SetActive(true);

        _cast.UpdateDisplay(entries, displayScores);

        StartCoroutine(DisplayCredits(fadeBgTime, displayScores));
        
        Singleton<CreditsMusic>.Instance.Play();
    }

    IEnumerator FadeOnBackground(float fadeTime)
    {
        float elapsed = 0.0f;
        while(elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            
            _background.SetAlpha(Mathf.Lerp(0, 1, elapsed / fadeTime));

            _backgroundFrame.SetAlpha(Mathf.Lerp(0, 1, elapsed / fadeTime));

            yield return null;
        }
    }

    /// <summary>
    /// The last page is never faded out and stays on screen once the loop ends.
    /// </summary>
    IEnumerator DisplayCredits(float fadeBgTime, bool playWinnerVo)
    {
        Singleton<WtdPostProcessingCamera>.Instance.ResetSaturation();

        Singleton<WtdPostProcessingCamera>.Instance.SetCreditsEffects();

        yield return StartCoroutine(FadeOnBackground(fadeBgTime));

        yield return Yielders.Get(0.5f);

        float pageSwapTime = 0.5f;

        for (int i = 0; i < _pages.Length; i++)
        {
            if (i != 0) //first page fade should not be delayed
            {
                // Start the fading out animation for the previous page
                StartCoroutine(_pages[i - 1].FadeText(1, 0, pageSwapTime));
            }

            // Start the fading in animation for the current page
            StartCoroutine(_pages[i].FadeText(0, 1, pageSwapTime));

            // Gather the amount of time this page is supposed to show for in total
            float waitTime = _pages[i].GetWaitTime() + pageSwapTime;

            // Subtracts the clip length and the 1 s pause from waitTime, but not the 0.5 s
            // pre-delay. With a hold of 4 and a 3 s clip, waitTime goes from 4.5 to 0.5, and the
            // page shows for 0.5 + 3 + 1 + 0.5 = 5 s. If waitTime becomes negative, the wait loop
            // is skipped.
            if(i == 0 && playWinnerVo)
            {
                yield return Yielders.Get(0.5f);

                AudioClip currentClip = AudioManager.Instance.GetCreditScrollClip();

                waitTime -= currentClip.length;

                yield return AudioManager.Instance.PlayAudioClipAndWait(currentClip);
                
                waitTime -= 1;

                yield return Yielders.Get(1f);
            }

            // Set after the first page's voice-over, or at once when no voice-over plays, and
            // cleared only by DisplayCredits.
            _voiceOverComplete = true;
            
            // Wait the remaining time for this page
            float elapsed = 0.0f;

            while (elapsed <= waitTime)
            {
                elapsed += Time.deltaTime;

                yield return null;
            }
        }
    }

    public bool IsVoiceOverComplete()
    {
        return _voiceOverComplete;
    }

    /// <summary>
    /// Null, empty or whitespace text shows the pages; any other text hides them and shows the
    /// countdown.
    /// </summary>
    public void UpdateCountdownText(string text)
    {
        _countdownText.text = text;
        _countingDown = !string.IsNullOrWhiteSpace(text);

        _pagesHolder.gameObject.SetActive(!_countingDown);
        _nextGameCountdownHolder.gameObject.SetActive(_countingDown);

        if (_countingDown)
        {
            _countingDownGraphics.SetAlpha(1);
        }
    }
}
