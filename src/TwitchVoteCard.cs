/*
 * One card in the chat voting display. It shows a dub's text, a "vote N" label and a background
 * sprite, and it sets its own anchored position and size. The plain Text font is replaced in Awake
 * with one from a shared font manager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TwitchVoteCard : MonoBehaviour
{
    [SerializeField] private TMP_Text _dubText;
    [SerializeField] private TMP_Text _voteLabel;
    [SerializeField] private Text _plainText;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private Image _image;
    [SerializeField] private Sprite _originalSprite;
    private ArabicText _arabicText;

    private void Awake()
    {
        _plainText.font = ArialFontManager.Instance.GetFont();
    }

    public void SetDub(SubmittedDub dub)
    {
        SetText(dub.displayText);
        SetVoteLabel("vote " + dub.twitchVoteId);
        SetSprite(_originalSprite);
        SetSize(new Vector2(492.8f, 245.8502f));
    }

    public void SetText(string text)
    {
        // An ArabicText component is added to the plain text object on first use and left
        // disabled; Utils.SetUiText receives all three text targets.
        if (_arabicText == null)
        {
            _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
            _arabicText.enabled = false;
        }
        Utils.SetUiText(text, _dubText, _plainText, _arabicText);
    }
    
    public void SetVoteLabel(string label)
    {
        _voteLabel.text = label;
    }
    
    public void SetPosition(Vector2 pos)
    {
        _rect.anchoredPosition = pos;
    }
    
    public void SetSize(Vector2 size)
    {
        _rect.sizeDelta = size;
    }
    
    public void SetSprite(Sprite sprite)
    {
        _image.sprite = sprite;
    }
}
