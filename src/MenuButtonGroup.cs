/*
 * Handles keyboard and controller navigation over child menu options and tracks one selected
 * index. StoreButtons collects the active, non-disabled options, gives each one its position, and
 * caches the array; UpdateDisplay then tells each option whether it is the selected one. Each
 * frame, Update reads confirm, previous/next and left/right actions with a hold-to-repeat
 * countdown. It moves the selection with wrap-around or forwards left/right to the selected
 * option. Options call UpdateSelected on pointer hover, and AutoLayout can centre the options
 * along one axis from their measured text sizes.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuButtonGroup : MonoBehaviour
{
#region INSPECTOR_FIELDS
    [SerializeField] private bool _isVertical = true;

    [SerializeField] private bool _autoLayout; // Set vertical positions based on text size

    [SerializeField] private float _autoLayoutGap; // amount between options

    [SerializeField] private float _autoLayoutConsoleGap; // amount between options (controller)

    /// <summary>
    /// Length along the layout axis within which AutoLayout centres the options.
    /// </summary>
    [SerializeField] private float _maxLayoutSize = 1920; // size to fit menu options in
#endregion
#region LOCAL_VARS
    private MenuOption[] _buttons;
    private Dictionary<int, MenuOption> _buttonInstanceIDs = new Dictionary<int, MenuOption>();
    private int _selectedIndex;
    private int _decreaseIndexAction;
    private int _increaseIndexAction;
    /// <summary>
    /// Seconds a direction must be held before it repeats, and the interval between repeats.
    /// </summary>
    private const float _holdDownTimeout = 0.2f;
    private float _holdDownCountdown;
    #endregion
    private void Awake()
    {
        // Vertical groups step with up and down, horizontal groups with left and right.
        _decreaseIndexAction = _isVertical ? RewiredConsts.Action.MenuUp : RewiredConsts.Action.MenuLeft;
        _increaseIndexAction = _isVertical ? RewiredConsts.Action.MenuDown : RewiredConsts.Action.MenuRight;
        StoreButtons();
        if (_autoLayout)
            AutoLayout();
    }

    private void OnEnable()
    {
        _holdDownCountdown = 0f;
        UpdateDisplay();
    }

    /// <summary>
    /// Returns the cached array unless forced. On a rebuild, inactive or disabled options are
    /// dropped and the rest are numbered 0 to n-1 in hierarchy order, matching their array
    /// positions, so an option's own index equals the group's selected index for it.
    /// </summary>
    public MenuOption[] StoreButtons(bool forceRefresh = false)
    {
        if (_buttons != null && !forceRefresh)
            return _buttons;
        _buttons = GetComponentsInChildren<MenuOption>();

        List<MenuOption> buttonsTemp = new List<MenuOption>();
        for (int i = 0; i < _buttons.Length; i++)
        {
            if (_buttons[i].gameObject.activeSelf && !_buttons[i].IsDisabled())
            {
                _buttons[i].Init(this,buttonsTemp.Count);
                _buttonInstanceIDs[_buttons[i].gameObject.GetInstanceID()] = _buttons[i];
                buttonsTemp.Add(_buttons[i]);
            }
        }
        _buttons = buttonsTemp.ToArray();
        return _buttons;
    }

    private void Start()
    {
        UpdateDisplay();
    }

    public void UpdateDisplay() // tells all child buttons to update their display
    {
        StoreButtons();
        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].UpdateDisplay(i == _selectedIndex);
        }
    }

    /// <summary>
    /// Only negative values are adjusted: they wrap to the last option.
    /// </summary>
    public void UpdateSelected(int index)
    {
        if (index < 0)
            index = _buttons.Length - 1;
        _selectedIndex = index;
        UpdateDisplay();
    }

    public int GetSelectedIndex()
    {
        return _selectedIndex;
    }

    #region UPDATE

    private void Update()
    {
        CheckKeyboardInput();
    }

    /// <summary>
    /// While any direction is held the countdown runs down, and when none is held it resets to the
    /// timeout. A fresh press therefore acts through GetButtonDown, and repeats begin once the
    /// countdown reaches zero.
    /// </summary>
    private void CheckKeyboardInput()
    {
        if (InputDeviceManager.MenuConfirmDown())
        {
            _buttons[_selectedIndex].Selected();
        }
        else if (InputDeviceManager.Input.GetButton(_decreaseIndexAction) || InputDeviceManager.Input.GetButton(_increaseIndexAction) ||
            InputDeviceManager.Input.GetButton((int)InputAction.MenuLeft) || InputDeviceManager.Input.GetButton((int)InputAction.MenuRight))
            _holdDownCountdown -= Time.unscaledDeltaTime;
        else
            _holdDownCountdown = _holdDownTimeout;
        
        // Example: holding the decrease action steps once on the press, then again each time the
        // countdown reaches zero, roughly every 0.2 s.
        if (InputDeviceManager.Input.GetButtonDown(_decreaseIndexAction) ||
            InputDeviceManager.Input.GetButton(_decreaseIndexAction) && _holdDownCountdown <= 0)
        {
            // The movement sound plays only when there is more than one option, but the index
            // still moves; with one option it wraps back to 0.
            if(_buttons != null && _buttons.Length > 1)
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
            _selectedIndex--;
            if (_selectedIndex < 0)
                _selectedIndex = _buttons.Length - 1;
            _holdDownCountdown = _holdDownTimeout;
            UpdateDisplay();
        }
        else if (InputDeviceManager.Input.GetButtonDown(_increaseIndexAction) ||
            InputDeviceManager.Input.GetButton(_increaseIndexAction) && _holdDownCountdown <= 0)
        {
            if(_buttons != null && _buttons.Length > 1)
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
            _selectedIndex++;
            if (_selectedIndex >= _buttons.Length)
                _selectedIndex = 0;
            _holdDownCountdown = _holdDownTimeout;
            UpdateDisplay();
        }
        else if (InputDeviceManager.Input.GetButtonDown((int)InputAction.MenuLeft) ||
            InputDeviceManager.Input.GetButton((int)InputAction.MenuLeft) && _holdDownCountdown <= 0)
        {
            _holdDownCountdown = _holdDownTimeout;
            // Left/right are passed to the selected option, which can use them to change its
            // value, with the same repeat timing.
            _buttons[_selectedIndex].MenuLeftPressed();
        }
        else if (InputDeviceManager.Input.GetButtonDown((int)InputAction.MenuRight) ||
            InputDeviceManager.Input.GetButton((int)InputAction.MenuRight) && _holdDownCountdown <= 0)
        {
            _holdDownCountdown = _holdDownTimeout;
            _buttons[_selectedIndex].MenuRightPressed();
        }
    }
    #endregion

    /// <summary>
    /// Example: vertical, three options 50 tall, gap 10, max size 1920. Total length is 170, free
    /// space is 875, and the start is 960 - 875 = 85. The centres become 60, 0 and -60, so the
    /// options are centred on 0 and run downward.
    /// </summary>
    public void AutoLayout(bool forceRefresh = false)
    {
        float gap = _autoLayoutGap;
        var buttons = StoreButtons(forceRefresh);
        Dictionary<int, Vector2> optionSizes = new Dictionary<int, Vector2>();
        float totalLength = 0;
        for (int i = 0; i < buttons.Length; i++) // save button size, calc total length
        {
            var text = buttons[i].GetComponentInChildren<TMPro.TMP_Text>();
            text.ForceMeshUpdate();
            var size = (Vector2) text.textBounds.size;
            optionSizes[i] = size;
            totalLength += _isVertical ? size.y : size.x;
        }

        totalLength += gap * (buttons.Length - 1);
        float availableSpace = (_maxLayoutSize - totalLength) / 2;
        float directionModifier = _isVertical ? -1 : 1;
        float currentPos = (_maxLayoutSize / 2 * -directionModifier);
        currentPos += availableSpace * directionModifier;
        for (int i = 0; i < buttons.Length; i++)
        {
            var rect = buttons[i].GetComponent<RectTransform>();
            var size = optionSizes[i];
            // A negative measured size gives a zero rect; otherwise 20 units of padding are added
            // on each axis. Spacing still uses the measured size.
            if (size.x < 0 || size.y < 0)
            {
                rect.sizeDelta = Vector2.zero;
            }
            else
                rect.sizeDelta = size + new Vector2(20, 20);
            var buttonSize = (_isVertical ? size.y : size.x)/2;
            currentPos += buttonSize * directionModifier;
            if (_isVertical)
                rect.anchoredPosition = new Vector2(0, currentPos);
            else
                rect.anchoredPosition = new Vector2(currentPos, 0);
            currentPos += (buttonSize + gap) * directionModifier;
        }
    }
    /// <summary>
    /// Reapplies the layout in the editor whenever an inspector value changes.
    /// </summary>
    private void OnValidate()
    {
        if (_autoLayout)
        {
            AutoLayout();
        }
    }
}
