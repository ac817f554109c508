/*
 * One leaderboard row: a name and a formatted score, with UpdateDots padding the name with dots to
 * fill a fixed width.
 */
using UnityEngine;
using TMPro;

public class RoundResultsScore : MonoBehaviour
{
    [SerializeField] private TMP_Text _nameText;
    [SerializeField] private TMP_Text _scoreText;

    private const float _dotWidth = 19.5f;

    private string _name;
    private RectTransform _rect;

    public RectTransform GetRectTransform()
    {
        // The RectTransform is looked up on first call and cached.
        if (_rect == null)
        {
            _rect = GetComponent<RectTransform>();
        }

        return _rect;
    }

    public void UpdateDisplay(string name, int score)
    {
        _name = name;
        _nameText.text = _name;
        UpdateScore(score);
    }

    public void UpdateScore(int score)
    {
        _scoreText.text = Utils.FormatScore(score);
    }

    public void UpdateDots()
    {
        // Rebuilt from the stored name so repeated calls do not stack dots.
        _nameText.text = _name;
        // Mesh updates make textBounds reflect the current strings before measuring.
        _nameText.ForceMeshUpdate();
        _scoreText.ForceMeshUpdate();

        // Fills 400 units of width: a 200 name and 60 score leave 140, which fits seven 19.5 dots,
        // with 3.5 left over.
        float remainingWidth = 400;
        remainingWidth -= _nameText.textBounds.size.x;
        remainingWidth -= _scoreText.textBounds.size.x;

        while (remainingWidth >= _dotWidth)
        {
            _nameText.text += " .";
            remainingWidth -= _dotWidth;
        }
    }

    public void SetAlpha(float alpha)
    {
        _nameText.SetAlpha(alpha);
        _scoreText.SetAlpha(alpha);
    }

    public void SetScoreTextColor(Color c)
    {
        _scoreText.color = c;
    }
}
