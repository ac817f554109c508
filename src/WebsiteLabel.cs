/*
 * Label that switches its TextMeshPro text between two invitations to join on the website,
 * depending on whether the audience can be joined.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WebsiteLabel : MonoBehaviour
{
    private static bool VISIBLE = true;

    private TMP_Text _text;
    private string _originalText;

    private void Awake()
    {
        _text = GetComponent<TMP_Text>();
        // Without a TMP_Text on the same object, the component disables itself and skips the
        // resizing below.
        if (_text == null)
        {
            enabled = false;
            return;
        }

        _originalText = _text.text;
        var rectTransform = gameObject.GetComponent<RectTransform>();
        var sizeDelta = rectTransform.sizeDelta;
        // Widens the rect to 1000 units and keeps its height.
        sizeDelta.x = 1000;
        rectTransform.sizeDelta = sizeDelta;
    }

    public void UpdateDisplay(bool canJoinAudience)
    {
        
        if (canJoinAudience)
        {
            _text.text = "Unete al publico en <color=#FCBA19>partygame.example</color>";
        }
        else
        {
            _text.text = "Unete en <color=#FCBA19>partygame.example</color>";
        }
    }
}
