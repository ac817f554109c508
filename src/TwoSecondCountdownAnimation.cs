/*
 * Plays a countdown animation on an image and reports its end through a stored callback. Play
 * enables the Animator and image and fires "Play"; AnimationComplete invokes the callback;
 * PlayBeep plays a quiet low beep.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoSecondCountdownAnimation : MonoBehaviour
{
    public delegate void OnCountdownComplete();

    public static TwoSecondCountdownAnimation INSTANCE;

    private OnCountdownComplete _onComplete;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Image _image;

    private void Awake()
    {
        Hide();
        INSTANCE = this;
    }

    public void Hide()
    {
        _image.enabled = false;
        // Disabling the Animator also freezes it, so OnDisable leaves the countdown stopped as
        // well as hidden.
        _animator.enabled = false;
    }

    private void OnDisable()
    {
        Hide();
    }

    public void Play(OnCountdownComplete onComplete = null)
    {
        // Each Play replaces the previous callback, and a null callback means nothing is invoked.
        _onComplete = onComplete;
        _animator.enabled = true;
        _animator.SetTrigger("Play");
        _image.enabled = true;
    }

    public void PlayBeep()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.CountdownBeepLow, 0.25f);
    }

    public void AnimationComplete()
    {
        _onComplete?.Invoke();
    }
}
