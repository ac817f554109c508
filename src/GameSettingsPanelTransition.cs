/*
 * Plays the open and close animations that frame the settings panel and calls back when each ends.
 * Open and Close store a callback and fire an animator trigger. OpenComplete and CloseComplete
 * invoke that callback and switch the animator and image off again.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsPanelTransition : Singleton<GameSettingsPanelTransition>
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Image _image;

    private GameSettingsPanel.GamePanelTransitionCompleteEvent _openCompleteCallback;
    private GameSettingsPanel.GamePanelTransitionCompleteEvent _closeCompleteCallback;

    public void Hide()
    {
        _image.enabled = false;
        _animator.enabled = false;
    }
    
    public void Open(GameSettingsPanel.GamePanelTransitionCompleteEvent callback)
    {
        _openCompleteCallback = callback;
        PlayAnimation("Open");
    }

    public void Close(GameSettingsPanel.GamePanelTransitionCompleteEvent callback)
    {
        _closeCompleteCallback = callback;
        PlayAnimation("Close");
        
        FilmGrainAnimation.Instance.Hide();
    }

    /// <summary>
    /// Each callback field keeps only the most recent one, and a missing callback is skipped.
    /// Closing invokes its callback before Hide, while opening hides before invoking.
    /// </summary>
    public void OpenComplete()
    {
        _image.enabled = false;
        _animator.enabled = false;
        
        _openCompleteCallback?.Invoke();
    }

    public void CloseComplete()
    {
        _closeCompleteCallback?.Invoke();
        Hide();
    }

    public void RaiseMenuPanel()
    {
        Singleton<LocalPlayWebMenu>.Instance.RaiseUpMenuPanel();
    }

    private void PlayAnimation(string trigger)
    {
        _animator.enabled = true;
        _animator.SetTrigger(trigger);
        _image.enabled = true;
    }
}
