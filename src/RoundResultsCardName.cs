/*
 * Shows one voter badge on a results card: SetupPlayerName fills name and colour, Clear empties
 * the text, and Display places the badge at a given position and grows it from zero to full scale
 * over the given time.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundResultsCardName : MonoBehaviour
{
    [SerializeField] private TMP_Text _text;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private Image _image;

    /// <summary>
    /// Near-black, with 0x11 on each channel.
    /// </summary>
    private static Color blackNameColor = new Color(0x11 / 255f, 0x11 / 255f, 0x11 / 255f);

    public void Clear()
    {
        _text.text = "";
    }

    public void SetupPlayerName(PlayerVoteInfo player)
    {
        _text.text = player.name;
        _image.color = player.color;
        // Name text turns near-black on ranked-voting colours and white on all others, while the
        // badge image takes the player colour.
        _text.color = player.color.IsRankedVotingColor() ? blackNameColor : Color.white;
    }

    public IEnumerator Display(Vector2 position, float time, AnimationCurve curve)
    {
        Vector2 start = Vector2.zero;
        Vector2 end = Vector2.one;
        _rect.localScale = start;
        _rect.anchoredPosition = position;
        _rect.gameObject.SetActive(true);

        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _rect.localScale = Extensions.Lerp(curve, start, end, elapsed / time);
            yield return null;
        }
    }
}
