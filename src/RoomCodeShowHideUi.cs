/*
 * Swaps an icon between show and hide sprites chosen by controller type; Show and Hide each pick
 * from three sprite pairs assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomCodeShowHideUi : MonoBehaviour
{
    [SerializeField]
    private Image _image;

    [Header("Xbox")]
    [SerializeField]
    private Sprite _showXbox;
    [SerializeField]
    private Sprite _hideXbox;

    [Header("PS")]
    [SerializeField]
    private Sprite _showPs;
    [SerializeField]
    private Sprite _hidePs;

    [Header("Switch")]
    [SerializeField]
    private Sprite _showSwitch;
    [SerializeField]
    private Sprite _hideSwitch;

    public void Show()
    {
        // A controller type with no case here leaves the current sprite unchanged.
        switch (GetControllerType())
        {
            case ControllerType.Switch:
                _image.sprite = _showSwitch;
                return;
            case ControllerType.PS:
                _image.sprite = _showPs;
                return;
            case ControllerType.Xbox:
                _image.sprite = _showXbox;
                return;
        }
    }

    public void Hide()
    {
        switch (GetControllerType())
        {
            case ControllerType.Switch:
                _image.sprite = _hideSwitch;
                return;
            case ControllerType.PS:
                _image.sprite = _hidePs;
                return;
            case ControllerType.Xbox:
                _image.sprite = _hideXbox;
                return;
        }
    }

    /// <summary>
    /// Returns Xbox in every case, so Show and Hide set the Xbox sprites.
    /// </summary>
    private ControllerType GetControllerType()
    {
        return ControllerType.Xbox;
    }

    private enum ControllerType
    {
        PS,
        Xbox,
        Switch
    }
}
