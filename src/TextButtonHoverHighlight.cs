/*
 * Tints a child TMP text between a normal and a highlighted color as the pointer enters and
 * leaves. The event-system handlers forward to parameterless overloads that can also be called
 * directly. Those overloads change nothing while the cursor is hidden or before _text has been
 * found.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems; 

public class TextButtonHoverHighlight : MonoBehaviour, IPointerEnterHandler,  IPointerExitHandler
{
    [SerializeField] private Color _normalColor = Color.white;
    [SerializeField] private Color _highlightedColor = Color.white;

    private TMP_Text _text;

    void Awake()
    {
        // GetComponentInChildren also checks this object, and the call to OnPointerExit sets the
        // starting color to normal.
        _text = GetComponentInChildren<TMP_Text>();
        OnPointerExit();
    }

    /// <summary>
    /// Unlike the hover methods, this reset ignores cursor visibility, so a highlight left when the
    /// object was disabled is cleared on re-enable.
    /// </summary>
    private void OnEnable()
    {
        _text.color = _normalColor;
    }

    public void OnPointerExit()
    {
        // While the cursor is hidden, hover changes are ignored and the current color stays.
        if (Cursor.visible == false)
        {
            return;
        }
        if (_text == null)
        {
            return;
        }
        
        _text.color = _normalColor;
    }
    public void OnPointerEnter()
    {
        if (Cursor.visible == false)
        {
            return;
        }
        if (_text == null)
        {
            return;
        }

        _text.color = _highlightedColor;
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPointerEnter();
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        OnPointerExit();
    }
}
