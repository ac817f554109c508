/*
 * Runs a full-screen theater transition. StartTransition resets all state, records the active
 * players who still owe a vote, fires the Animator trigger named by the transition type and hides
 * the video bars. UpdateWaiting and PlayerKicked then shrink that record as updates arrive. A
 * caption with a translucent backing panel fades in and out to show how many audience members
 * remain, or shows a fixed override message or a moderator notice instead. EndTransition fires
 * "End", and AnimationComplete then restores the video bars and deactivates the object. Callers
 * poll IsAnimationComplete to learn when the transition has fully played out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TheaterTransitionAnimator : MonoBehaviour
{
    /// <summary>
    /// The backing panel stops at this alpha, while the caption itself fades all the way to full
    /// opacity.
    /// </summary>
    private const float audienceOverlayMaxAlpha = 0.7f;

    [SerializeField]
    private TMP_Text _countdownText;
    [SerializeField]
    private TMP_Text _waitingForAudienceText;
    [SerializeField]
    private Image _waitingForAudienceOverlay;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private TheaterCharacterSet _characters;

    private RectTransform _overlayRect;
    private string _transitionType;
    /// <summary>
    /// Set only by AnimationComplete after EndTransition has run, and cleared again by
    /// StartTransition.
    /// </summary>
    private bool _animationComplete = false;
    /// <summary>
    /// Guards AnimationComplete, so a completion call that arrives before EndTransition does not
    /// hide the object early.
    /// </summary>
    private bool _hasBeenEnded = false;

    /// <summary>
    /// Starts as the ids of players marked active and only ever loses entries, through kicks or
    /// intersection with later waiting lists.
    /// </summary>
    private List<string> _waitingOnPlayerIds;
    /// <summary>
    /// Stays true while the count caption is shown, so a changed count only swaps the text instead
    /// of restarting the fade-in.
    /// </summary>
    private bool _hasShownAudienceText = false;
    /// <summary>
    /// Stops a second fade-out from starting while one is already running.
    /// </summary>
    private bool _fadingAudienceText = false;
    /// <summary>
    /// Counts the caption fades started, so an earlier fade stops once a later one has begun.
    /// </summary>
    private int _audienceTextFades = 0;
    /// <summary>
    /// Counts countdown fades and updates, so a fade stops once a new value is set.
    /// </summary>
    private int _countdownChanges = 0;
    /// <summary>
    /// When true, UpdateAudienceText returns at once, so the count never replaces the override
    /// message.
    /// </summary>
    private bool _hasAudienceOverrideText = false;
    private bool _fadeOnAudienceTextAfterAnimation = false;

    private const float audienceFadeTime = 0.3f;

    private void Awake()
    {
        // Cached here so that ResizeOverlay can size the panel without another lookup.
        _overlayRect = _waitingForAudienceOverlay.GetComponent<RectTransform>();
    }

    public void StartTransition(string transitionType, List<PlayerAndColor> players, string audienceOverrideText = "")
    {
        // Text that is only whitespace counts as no override.
        _hasAudienceOverrideText = !string.IsNullOrWhiteSpace(audienceOverrideText);
        _fadeOnAudienceTextAfterAnimation = _hasAudienceOverrideText;

        _waitingOnPlayerIds = players.Where(x => x.isActive).Select(x => x.playerId).ToList();
        _transitionType = transitionType;
        UpdateAudienceText();
        _characters.Init(players);

        _fadingAudienceText = false;
        _waitingForAudienceText.text = "";
        // Caption and panel start fully transparent, and only the fade coroutines raise them.
        _waitingForAudienceText.SetAlpha(0);
        _waitingForAudienceOverlay.SetAlpha(0);

        UpdateCountdown("");
        _animationComplete = false;
        _hasBeenEnded = false;
        _hasShownAudienceText = false;
        gameObject.SetActive(true);
        // The trigger name is the transition type itself, so the Animator needs a trigger for each
        // type used, such as "Vote".
        _animator.SetTrigger(transitionType);
        TheaterVideoOverlay.Instance.Hide();

        if (_hasAudienceOverrideText)
        {
            _waitingForAudienceText.text = audienceOverrideText;
            // The override message waits 1.5 s before it fades in over audienceFadeTime.
            StartCoroutine(FadeAudienceText(true, 1.5f));
        }
    }

    public void PlayerKicked(string playerId)
    {
        _characters.PlayerKicked(playerId);
        // Null-conditional because a kick can arrive before any StartTransition has created the
        // list.
        _waitingOnPlayerIds?.Remove(playerId);
    }

    public void UpdateWaiting(List<string> waitingOnPlayerIds, bool playSfx = true, bool showAudienceText = true)
    {
        // The characters get every update, but the caption logic below depends on the transition
        // type.
        _characters.UpdateWaiting(waitingOnPlayerIds, playSfx);

        if (_transitionType == "Vote")
        {
            // Iterates in reverse so that RemoveAt does not skip the entry after a removed one,
            // keeping only ids still present in the new list.
            for (int i = _waitingOnPlayerIds.Count - 1; i >= 0; i--)
            {
                if (!waitingOnPlayerIds.Contains(_waitingOnPlayerIds[i]))
                {
                    _waitingOnPlayerIds.RemoveAt(i);
                }
            }

            // The count appears only after every originally active player has dropped out while
            // others are still listed. For example, stored [A,B] with incoming [C,D] empties the
            // stored list, so "Waiting for 2 Audience Members" is shown.
            if (waitingOnPlayerIds.Count > 0 && _waitingOnPlayerIds.Count == 0 && showAudienceText)
            {
                UpdateAudienceText(waitingOnPlayerIds.Count);
            }
            else
            {
                UpdateAudienceText();
            }
        }
        else
        {
            UpdateAudienceText();
        }
    }

    /// <summary>
    /// A count of zero or less takes the fade-out path.
    /// </summary>
    private void UpdateAudienceText(int waitingCount = 0)
    {
        if (_hasAudienceOverrideText) { return; }

        if (waitingCount <= 0)
        {
            // No one is waiting
            _hasShownAudienceText = false;
            // Fades out only text that is visible and not already fading. Otherwise it just blanks
            // the text.
            if (!string.IsNullOrWhiteSpace(_waitingForAudienceText.text) && !_fadingAudienceText)
            {
                _fadingAudienceText = true;
                StartCoroutine(FadeAudienceText(false));
            }
            else
            {
                _waitingForAudienceText.text = "";
            }
            return;
        }
        // A count of 1 gives "Waiting for 1 Audience Member" and a count of 3 gives "Waiting for 3
        // Audience Members".
        string text = "Waiting for " + waitingCount + " Audience Member";

        if (waitingCount > 1)
        {
            text += "s";
        }

        // Only the first call fades in from zero alpha; later calls fall through and just replace
        // the text.
        if (!_hasShownAudienceText)
        {
            _hasShownAudienceText = true;
            _waitingForAudienceText.SetAlpha(0);
            _waitingForAudienceOverlay.SetAlpha(0);
            StartCoroutine(FadeAudienceText(true));
        }

        _waitingForAudienceText.text = text;
    }

    /// <summary>
    /// Lerps the caption alpha between 0 and 1 and the panel alpha between 0 and 0.7 over
    /// audienceFadeTime, after an optional delay. A fade-out blanks the text at the end. A fade that
    /// a later one has replaced stops where it is and changes nothing more.
    /// </summary>
    private IEnumerator FadeAudienceText(bool on, float waitTime = 0f)
    {
        int fade = ++_audienceTextFades;
        if (on)
        {
            // The resize starts immediately and is not held back by waitTime.
            StartCoroutine(ResizeOverlayRoutine());
        }

        if (waitTime > 0)
        {
            yield return Yielders.Get(waitTime);
        }

        float elapsed = 0f;
        var start = on ? 0f : 1f;
        var end = on ? 1f : 0f;

        var overlayStart = on ? 0f : audienceOverlayMaxAlpha;
        var overlayEnd = on ? audienceOverlayMaxAlpha : 0f;

        // Because elapsed grows before it is used, the last ratio can exceed 1. Mathf.Lerp clamps
        // it, so the alpha ends exactly on its target.
        while (elapsed <= audienceFadeTime && fade == _audienceTextFades)
        {
            elapsed += Time.deltaTime;
            _waitingForAudienceText.SetAlpha(Mathf.Lerp(start, end, (elapsed / audienceFadeTime)));
            _waitingForAudienceOverlay.SetAlpha(Mathf.Lerp(overlayStart, overlayEnd, (elapsed / audienceFadeTime)));
            yield return null;
        }

        if (fade != _audienceTextFades)
        {
            yield break;
        }

        if (!on)
        {
            _waitingForAudienceText.text = "";
        }

        _fadingAudienceText = false;
    }

    /// <summary>
    /// Blanks the caption instantly with no fade, and leaves the panel alpha as it is.
    /// </summary>
    public void EndTransition()
    {
        _fadingAudienceText = false;
        _waitingForAudienceText.text = "";
        _animator.SetTrigger("End");
        _hasBeenEnded = true;
    }

    public void UpdateCountdown(string value)
    {
        // Ends a running countdown fade and restores full alpha, so a value set after FadeCountdown
        // becomes visible again.
        _countdownChanges++;
        _countdownText.SetAlpha(1);
        _countdownText.text = value;
    }

    public void ShowWaitingForModeratorText()
    {
        // Fades in only when the caption is empty; otherwise the current text is just replaced.
        if (string.IsNullOrEmpty(_waitingForAudienceText.text))
        {
            StartCoroutine(FadeAudienceText(true));
        }
        
        _waitingForAudienceText.text = "Waiting for Moderator";
    }

    public void FadeCountdown()
    {
        StartCoroutine(FadeCountdownRoutine());

        // The caption fades only if it currently shows text.
        if (!string.IsNullOrWhiteSpace(_waitingForAudienceText.text))
        {
            StartCoroutine(FadeAudienceText(false));
        }
    }

    private IEnumerator FadeCountdownRoutine()
    {
        int fade = ++_countdownChanges;
        float elapsed = 0f;

        while (elapsed <= audienceFadeTime && fade == _countdownChanges)
        {
            elapsed += Time.deltaTime;
            _countdownText.SetAlpha(Mathf.Lerp(1, 0f, (elapsed / audienceFadeTime)));
            yield return null;
        }

        if (fade != _countdownChanges)
        {
            yield break;
        }

        _countdownText.text = "";
    }

    public void AnimationComplete()
    {
        // Ignored until EndTransition has run.
        if (!_hasBeenEnded) { return; }

        _animationComplete = true;
        TheaterVideoOverlay.Instance.Show();
        gameObject.SetActive(false);
    }

    public bool IsAnimationComplete()
    {
        return _animationComplete;
    }

    /// <summary>
    /// Sizes the panel once now and again next frame. Callers set the new text after starting this
    /// routine, so only the second pass measures it.
    /// </summary>
    private IEnumerator ResizeOverlayRoutine()
    {
        ResizeOverlay();
        yield return null;
        ResizeOverlay();
    }

    private void ResizeOverlay()
    {
        _waitingForAudienceText.ForceMeshUpdate();
        var newSize = (Vector2)_waitingForAudienceText.bounds.size;
        // The panel is the text bounds plus 50 by 20 padding, at least 60 high. For example, text
        // of 200x30 gives a panel of 250x60.
        newSize += new Vector2(50, 20);
        if (newSize.y < 60)
        {
            newSize.y = 60;
        }

        _overlayRect.sizeDelta = newSize;
    }
}
