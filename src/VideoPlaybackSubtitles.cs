/*
 * Shows one subtitle line over the video with a backing panel sized to fit it. SetText colours the
 * line, routes it through Utils.SetUiText into a TextMeshPro text or a plain UI Text with an
 * ArabicText helper, and copies the TMP content into a sizing text. It then resizes the panel now
 * and again next frame. UpdateTextWidth gives all three texts the same width and resizes a shown
 * panel immediately.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class VideoPlaybackSubtitles : Singleton<VideoPlaybackSubtitles>
{
    [SerializeField]
    private TMP_Text _text;
    [SerializeField]
    private TMP_Text _sizingText;
    [SerializeField]
    private RectTransform _textRect;
    [SerializeField]
    private RectTransform _sizingTextRect;
    [SerializeField]
    private RectTransform _overlayRect;
    [SerializeField]
    private UnityEngine.UI.Text _plainText;
    [SerializeField]
    private RectTransform _plainTextRect;

    /// <summary>
    /// Dub lines use a colour parsed in Awake from a hex string, and all other lines are white.
    /// </summary>
    private Color _dubTextColor = Color.white;
    private ArabicText _arabicText;

    private void Awake()
    {
        SetText("");
        _plainText.font = ArialFontManager.Instance.GetFont();
        ColorUtility.TryParseHtmlString("#FCBA19", out _dubTextColor);
    }

    public void SetText(string text, bool isDubText = false)
    {
        // Created on first use, which is Awake's own SetText call. It is added in a disabled
        // state.
        if (_arabicText == null)
        {
            _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
            _arabicText.enabled = false;
        }

        _text.color = isDubText ? _dubTextColor : Color.white;
        _plainText.color = isDubText ? _dubTextColor : Color.white;
        Utils.SetUiText(text, _text, _plainText, _arabicText);
        _sizingText.text = _text.text;
        // Empty or whitespace text hides the panel instead of resizing it.
        if (string.IsNullOrWhiteSpace(text))
        {
            _overlayRect.gameObject.SetActive(false);
        }
        else
        {
            StartCoroutine(ResizeOverlayRoutine());
        }
    }

    private IEnumerator ResizeOverlayRoutine()
    {
        ResizeOverlay();
        yield return null;
        ResizeOverlay();
    }

    private void ResizeOverlay()
    {
        Vector2 newSize;
        // When the plain Text holds nothing, the TextMeshPro copy is measured; otherwise the plain
        // Text's preferred size is used. Padding is 30 by 10 with a minimum height of 60, so
        // 300x40 becomes 330x60.
        if (string.IsNullOrWhiteSpace(_plainText.text))
        {
            _sizingText.ForceMeshUpdate();
            newSize = _sizingText.bounds.size;
        }
        else
        {
            newSize = new Vector2(_plainText.preferredWidth, _plainText.preferredHeight);
        }

        newSize += new Vector2(30, 10);
        if (newSize.y < 60)
        {
            newSize.y = 60;
        }

        _overlayRect.sizeDelta = newSize;
        _overlayRect.gameObject.SetActive(true);
    }

    public void UpdateTextWidth(float width)
    {
        var size = _textRect.sizeDelta;
        size.x = width;
        _textRect.sizeDelta = size;
        _sizingTextRect.sizeDelta = size;
        _plainTextRect.sizeDelta = size;
        // Resizes a shown panel at once, because the same text now wraps at the new width.
        if (_overlayRect.gameObject.activeSelf)
        {
            ResizeOverlay();
        }
    }
}
