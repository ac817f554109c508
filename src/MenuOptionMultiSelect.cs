/*
 * A menu entry that cycles through a list of values with left/right input. It shows the current
 * entry's text, with arrows only where movement is still possible. Left and right change the
 * index, redraw and notify the value-changed callback; confirm passes the current value to a
 * separate callback. A deselected callback fires when the highlight is lost, detected by comparing
 * with the previous UpdateDisplay call.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MenuOptionMultiSelect : MenuOption
{
#region INSPECTOR_FIELDS
    [SerializeField] private GameObject _leftArrow;

    [SerializeField] private GameObject _rightArrow;

    [SerializeField] private TMP_Text _valueText;
    [SerializeField] private GameObject _selectedDots;
    [SerializeField] private GameObject _notSelectedDots;
#endregion
#region LOCAL_VARS
    public delegate void OnValueChanged(object value);
    
    /// <summary>
    /// Each entry pairs the value returned by GetSelected with the string shown as-is in the value
    /// text.
    /// </summary>
    private List<(object val, string localizeKey)> _options = new List<(object, string)>();
    private OnValueChanged _onValueChange;
    private OnValueChanged _onMenuConfirm;
    private OnValueChanged _onDeselected;
    private int _optionIndex;
    private bool _lastSelected;
#endregion
    /// <summary>
    /// selectedIndex must lie within a non-empty list, since UpdateDisplayedText indexes it
    /// directly.
    /// </summary>
    public void SetOptions(List<(object val, string locKey)> options, int selectedIndex)
    {
        _options = options;
        _optionIndex = selectedIndex;
        UpdateDisplayedText();
    }

    public void SetOnValueChanged(OnValueChanged onValueChanged)
    {
        _onValueChange = onValueChanged;
    }
    
    public void SetOnMenuConfirmed(OnValueChanged onValueChanged)
    {
        _onMenuConfirm = onValueChanged;
    }
    
    public void SetOnDeselected(OnValueChanged onValueChanged)
    {
        _onDeselected = onValueChanged;
    }
    
    private void UpdateSelectedDots(bool selected)
    {
        if (_selectedDots != null && _notSelectedDots != null)
        {
            _selectedDots.SetActive(selected);
            _notSelectedDots.SetActive(!selected);
        }
    }

    public override void UpdateDisplay(bool isSelected)
    {
        base.UpdateDisplay(isSelected);
        // Example: with 3 options, index 0 shows only the right arrow, and index 2 shows only the
        // left arrow.
        _leftArrow.SetActive(_optionIndex > 0);
        _rightArrow.SetActive(_optionIndex < _options.Count - 1);
        UpdateDisplayedText();
        // Fires only on the change from highlighted to not highlighted.
        if (_lastSelected && !isSelected && _onDeselected != null)
            _onDeselected.Invoke(GetSelected());
        _lastSelected = isSelected;
        // The selected dots show only while highlighted and past the first option; otherwise the
        // not-selected dots show, and only when both objects are assigned.
        UpdateSelectedDots(isSelected && _optionIndex > 0);
    }

    private void UpdateDisplayedText()
    {
        if (_options.Count == 0)
        {
            _valueText.text = "";
            return;
        }

        _valueText.text = _options[_optionIndex].localizeKey;
    }

    public override void Selected()
    {
        _onMenuConfirm?.Invoke(GetSelected());
    }

    private void NotifyValueChanged()
    {
        if (_onValueChange == null)
            return;
        _onValueChange.Invoke(GetSelected());
    }

    public override void MenuLeftPressed()
    {
        // At either end an error sound plays and the index stays unchanged.
        if (_optionIndex == 0)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }

        _optionIndex--;
        // Passes true because only the highlighted option receives left/right, which also keeps
        // the deselected callback from firing.
        UpdateDisplay(true);
        NotifyValueChanged();
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
    }

    public override void MenuRightPressed()
    {
        if (_optionIndex >= _options.Count - 1)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }

        _optionIndex++;
        UpdateDisplay(true);
        NotifyValueChanged();
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
    }

    /// <summary>
    /// Indexing an empty list here throws.
    /// </summary>
    public object GetSelected()
    {
        return _options[_optionIndex].val;
    }
}
