/*
 * Base class for menu entries managed by a MenuButtonGroup. StoreComponents caches child texts
 * lazily. UpdateDisplay recolours them with the normal or highlight colour, keeps each text's
 * alpha, and toggles the optional stars. Init gives the option its group and index, and pointer
 * hover then moves the group's selection to that index. Subclasses implement Selected and may
 * override left/right handling.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class MenuOption : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField] private Color _normalColor = Color.white;
    [SerializeField] private Color _highlightedColor = Color.white;
    [SerializeField] private GameObject _stars;
    [SerializeField] private TMP_Text _titleText;
    protected Button _button;
    protected TMP_Text[] _text;
    protected MenuButtonGroup _buttonGroup;
    /// <summary>
    /// Position in the group's filtered option array, assigned by Init.
    /// </summary>
    protected int _index;
    protected bool _disabled;

    public abstract void Selected();

    protected virtual void Awake()
    {
        StoreComponents();
        if (_stars != null)
            _stars.SetActive(false);
    }

    public void SetDisabled(bool disabled)
    {
        _disabled = disabled;
    }

    protected TMP_Text GetTitleText()
    {
        return _titleText;
    }
    
    public void SetTitleText(string text)
    {
        _titleText.text = text;
    }

    public void Init(MenuButtonGroup buttonGroup, int index)
    {
        _buttonGroup = buttonGroup;
        _index = index;
    }

    protected virtual void StoreComponents()
    {
        // _text acts as the cache flag, so a subclass that replaces it after calling the base
        // method keeps its own array on later calls.
        if (_text != null)
            return;
        _button = GetComponentInChildren<Button>();
        _text = GetComponentsInChildren<TMP_Text>();
        for (int i = 0; i < _text.Length; i++) // disable raycasting on texts
        {
            _text[i].raycastTarget = false;
        }
    }

    public virtual void UpdateDisplay(bool isSelected = false)
    {
        StoreComponents();
        for (int i = 0; i < _text.Length; i++)
        {
            Color color = isSelected ? _highlightedColor : _normalColor;
            // Keeps each text's current alpha so only the hue changes and any fade in progress is
            // preserved.
            color.a = _text[i].color.a;
            _text[i].color = color;
        }

        if (_stars != null)
            _stars.SetActive(isSelected);
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (_disabled) // don't highlight disabled options
            return;
        if (!Cursor.visible) // don't highlight when not using mouse
            return;
        if (_buttonGroup == null) // guard against not having a button group assigned
            return;
        if (_buttonGroup.GetSelectedIndex() == _index) // already highlighted
            return;
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
        // Going through the group redraws every option, which also clears the previous highlight.
        _buttonGroup.UpdateSelected(_index);
    }

    public virtual void MenuLeftPressed()
    {
    }

    public virtual void MenuRightPressed()
    {
    }

    public int GetIndex()
    {
        return _index;
    }

    public void SetColors(Color normal, Color highlighted)
    {
        _normalColor = normal;
        _highlightedColor = highlighted;
    }

    public bool IsDisabled()
    {
        return _disabled;
    }

    protected Color GetNormalColor()
    {
        return _normalColor;
    }

    protected Color GetHighlightColor()
    {
        return _highlightedColor;
    }
}
