/*
 * A menu entry wrapping a text input field. The field takes keyboard focus whenever the group
 * highlights the entry and drops it otherwise. Dropping focus selects a separate button so the
 * field's own highlight clears. The highlight image follows the same normal and highlight colours
 * as the text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuOptionInput : MenuOption
{
#region INSPECTOR_FIELDS
    [SerializeField] private TMP_InputField _input;
    [SerializeField] private Image _highlightImage;
    [SerializeField] private Button _fakeFocusButon; // used to remove focus when menu moves to another option
#endregion
    
    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public override void UpdateDisplay(bool isSelected)
    {
        base.UpdateDisplay(isSelected);
        _highlightImage.color = isSelected ? GetHighlightColor() : GetNormalColor();
        if (isSelected)
        {
            Focus();
        }
        else
        {
            RemoveFocus();
        }
    }

    /// <summary>
    /// Confirm only refocuses the field.
    /// </summary>
    public override void Selected()
    {
        Focus();
    }

    private void Focus()
    {
        _input.Select();
        _input.ActivateInputField();
        _input.Select();
    }

    private void RemoveFocus()
    {
        _input.DeactivateInputField(false);
        _fakeFocusButon.Select(); // to remove highlight when moving to another option
    }
}
