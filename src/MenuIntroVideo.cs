/*
 * Drives an intro animation shown in an Image. PlayVideo activates the object, fires the
 * animator's Start trigger and shows the image. RemoveAnimator freezes the image on a fixed sprite
 * by disabling the animator, and SkipIntro does that and makes the image visible. RaiseUpMenu
 * forwards to the menu singleton.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuIntroVideo : MonoBehaviour
{
#region INSPECTOR_FIELDS
    [SerializeField] private Sprite _holdFrame;
    [SerializeField] private Animator _animator;
    [SerializeField] private Image _image;
#endregion
#region LOCAL_VARS
    private bool _destroyed;
    #endregion
    public void Hide()
    {
        _image.enabled = false;
    }

    public void Show()
    {
        _image.enabled = true;
    }

    public void PlayVideo()
    {
        gameObject.SetActive(true);
        _animator.SetTrigger("Start");
        Show();
    }

    public void RaiseUpMenu()
    {
        LocalPlayWebMenu.Instance.RaiseUpMenuPanel();
    }

    public void RemoveAnimator()
    {
        _image.sprite = _holdFrame;
        _animator.enabled = false;
    }

    public void SkipIntro()
    {
        RemoveAnimator();
        _image.enabled = true;
    }
}
