/*
 * A button that flips a boolean on click, shows it as on/off text and reports the new value to a
 * registered callback. SetValue alone only updates the text and never calls the callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuButtonToggle : MenuButton
{
    public delegate void OnValueChanged(bool value);
    private string _offText = "OFF";
    private string _onText = "ON";
    private OnValueChanged _onValueChange;

    [SerializeField] private TMP_Text _valueText;

    private bool _value;

    protected override void Awake()
    {
        base.Awake();
        _button.onClick.AddListener(ToggleValue);
    }

    public void SetValue(bool value)
    {
        _value = value;
        _valueText.text = _value ? _onText : _offText;
    }

    /// <summary>
    /// Replaces only the "on" label; the "off" label keeps its value.
    /// </summary>
    public void SetOnText(string text)
    {
        _onText = text;
    }

    public void SetOnValueChanged(OnValueChanged onValueChanged)
    {
        _onValueChange = onValueChanged;
    }

    public void ToggleValue()
    {
        EventSystem.current.SetSelectedGameObject(null);
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        SetValue(!_value);
        _onValueChange?.Invoke(_value);
    }
}
