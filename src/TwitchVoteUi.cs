/*
 * Shows the chat voting panel, placing the assigned cards from a fixed position table keyed by how
 * many items are shown, either submitted dubs or video clip thumbnails. Show and FadeAway fade the
 * alpha of every text and image under this object. The panel is switched on when a fade starts
 * from zero and hidden when a fade ends at zero. Hiding also clears the countdown text.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TwitchVoteUi : MonoBehaviour
{
    [SerializeField] private GameObject _ui;
    [SerializeField] private TMP_Text _countdown;
    [SerializeField] private TwitchVoteCard[] _cards;

    /// <summary>
    /// Collected once in Awake, including inactive children, so cards enabled later are faded too.
    /// </summary>
    private List<Graphic> _graphics;

    private const float CARD_HORIZONTAL_OFFSET = 523f;
    private const float CARD_TOP_ROW = 275f;
    private const float CARD_BOTTOM_ROW = 15f;
    private const float CARD_SINGLE_ROW = 145f;

    /// <summary>
    /// Maps item count to one position per card. Counts above 6 have no entry, so the first lookup
    /// throws KeyNotFoundException; with 0 items every card is hidden and no lookup happens.
    /// </summary>
    private Dictionary<int, Vector2[]> _cardPositions;

    private void Awake()
    {
        StoreAlphaChangingGraphics();
        Hide();
    }

    private void OnDisable()
    {
        Hide();
    }

    private void StoreAlphaChangingGraphics()
    {
        _graphics = new List<Graphic>(gameObject.GetComponentsInChildren<TMP_Text>(true));
        _graphics.AddRange(gameObject.GetComponentsInChildren<Image>(true));
    }

    public void Show(float fadeTime, float delay)
    {
        StartCoroutine(Fade(0f, 1f, fadeTime, delay));
    }

    public void FadeAway(float fadeTime = 0.3f)
    {
        StartCoroutine(Fade(1f, 0f, fadeTime));
    }

    private IEnumerator Fade(float start, float end, float time, float initialDelay = 0f)
    {
        // The start alpha is applied only after the delay, so a delayed Show leaves the graphics
        // at their current alpha until then.
        if (initialDelay > 0) yield return Yielders.Get(initialDelay);
        
        _graphics.SetAlpha(start);
        
        if (Mathf.Approximately(start, 0f)) _ui.SetActive(true);
        
        float elapsed = 0f;
        // On the final frame elapsed / time passes 1, but Lerp clamps it, so the fade ends exactly
        // at end; with a time of 0 the loop still runs once.
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _graphics.SetAlpha(Mathf.Lerp(start, end, elapsed / time));
            yield return null;
        }

        if (Mathf.Approximately(end, 0f)) Hide();
    }

    public void Hide()
    {
        _ui.gameObject.SetActive(false);
        UpdateCountdown();
    }

    public void UpdateCountdown(string text = "")
    {
        _countdown.text = text;
    }

    public void SetupClipSelectionDisplay(List<string> clips)
    {
        for (int i = 0; i < _cards.Length; i++)
        {
            // Cards beyond the item count are hidden. For example, 3 clips on 6 cards shows cards
            // 0–2 in the 3-layout (two on top, one centered below) and hides cards 3–5.
            if (i >= clips.Count)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }

            _cards[i].SetSize(new Vector2(450f, 197f));
            _cards[i].SetText("");
            _cards[i].SetSprite(VideoClipThumbnailHelper.Instance.GetSpriteForClip(clips[i]));
            _cards[i].SetVoteLabel("Vote " + (i+1));
            _cards[i].SetPosition(_cardPositions[clips.Count][i]);
            _cards[i].gameObject.SetActive(true);
        }
    }

    public void Setup(List<SubmittedDub> dubs)
    {
        for (int i = 0; i < _cards.Length; i++)
        {
            if (i >= dubs.Count)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }
            
            _cards[i].SetDub(dubs[i]);
            _cards[i].SetPosition(_cardPositions[dubs.Count][i]);
            _cards[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Fills the layout table in the constructor, so it exists without depending on Awake. Rows of
    /// two sit at ±261.5 and rows of three at -523, 0 and 523; one or two cards use the single
    /// middle row at 145.
    /// </summary>
    public TwitchVoteUi()
    {
        _cardPositions = new Dictionary<int, Vector2[]>();
        _cardPositions.Add(1, new Vector2[]
        {
            new Vector2(0f, CARD_SINGLE_ROW),
        });
        _cardPositions.Add(2, new Vector2[]
        {
            new Vector2(-261.5f, CARD_SINGLE_ROW),
            new Vector2(261.5f, CARD_SINGLE_ROW),
        });
        _cardPositions.Add(3, new Vector2[]
        {
            new Vector2(-261.5f, CARD_TOP_ROW),
            new Vector2(261.5f, CARD_TOP_ROW),
            new Vector2(0f,CARD_BOTTOM_ROW),
        });
        _cardPositions.Add(4, new Vector2[]
        {
            new Vector2(-261.5f, CARD_TOP_ROW),
            new Vector2(261.5f, CARD_TOP_ROW),
            new Vector2(-261.5f, CARD_BOTTOM_ROW),
            new Vector2(261.5f, CARD_BOTTOM_ROW),
        });
        _cardPositions.Add(5, new Vector2[]
        {
            new Vector2(-CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW),
            new Vector2(0f,CARD_TOP_ROW),
            new Vector2(CARD_HORIZONTAL_OFFSET,CARD_TOP_ROW),
            new Vector2(-261.5f,CARD_BOTTOM_ROW),
            new Vector2(261.5f,CARD_BOTTOM_ROW),
        });
        _cardPositions.Add(6, new Vector2[]
        {
            new Vector2(-CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW),
            new Vector2(0f,CARD_TOP_ROW),
            new Vector2(CARD_HORIZONTAL_OFFSET,CARD_TOP_ROW),
            new Vector2(-CARD_HORIZONTAL_OFFSET,CARD_BOTTOM_ROW),
            new Vector2(0f,CARD_BOTTOM_ROW),
            new Vector2(CARD_HORIZONTAL_OFFSET,CARD_BOTTOM_ROW),
        });
        
        
    }
}
