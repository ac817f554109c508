/*
 * A hold-to-skip control. While either of two buttons is held, Update counts the hold and, after
 * 0.1 seconds, sets the animator's Skipping flag. AnimationComplete then runs the stored callback
 * and hides the control. SetOnSkipComplete arms it, and a null callback or disabling the object
 * disarms it.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Random = UnityEngine.Random;

public class SkipUi : MonoBehaviour
{
    public delegate void OnSkipComplete();

    [SerializeField]
    private Image _image;

    [SerializeField]
    private Animator _animator;

    public OnSkipComplete _onSkipComplete;

    private float _heldTime;

    void Awake()
    {
        _animator.speed = 2;
        _image.raycastTarget = false;
    }

    void Update()
    {
        if (_onSkipComplete == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // Returns before touching _heldTime, so a hold in progress keeps its count through the
        // pause.
        if (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            return;
        }

        if (InputDeviceManager.Input.GetButton(RewiredConsts.Action.Skip) || InputDeviceManager.Input.GetButton(RewiredConsts.Action.MenuConfirm))
        {
            _heldTime += Time.deltaTime;
            _image.SetAlpha(1);

            if (_heldTime >= 0.1f)
            {
                _animator.SetBool("Skipping", true);
            }
        }
        else
        {
            // Releasing resets the count, so a skip needs one unbroken hold.
            _heldTime = 0;
            _animator.SetBool("Skipping", false);
        }
    }

    void OnDisable()
    {
        _onSkipComplete = null;
        _animator.SetBool("Skipping", false);
        _animator.SetTrigger("Reset");
        _image.SetAlpha(0);
        _heldTime = 0;
    }

    public void SetOnSkipComplete(OnSkipComplete onSkipComplete)
    {
        _onSkipComplete = onSkipComplete;
        _image.SetAlpha(0);

        if (_onSkipComplete != null)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Deactivating runs OnDisable, which clears the callback, so after this call nothing stays
    /// armed.
    /// </summary>
    public void AnimationComplete()
    {
        if (_onSkipComplete != null)
        {
            _onSkipComplete();
        }

        gameObject.SetActive(false);
    }
}
