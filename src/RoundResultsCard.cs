/*
 * Builds and animates one round-results card for a leaderboard entry: Init fills and hides it,
 * RaiseUp slides it up from below, DisplayCardInfo pops in the name, voter badges and score with
 * sounds, and Drop slides it back down and deactivates it. Awake creates a plain Text with an
 * ArabicText sibling, which Init passes to Utils.SetUiText along with the TMP dub field.
 * SetupNames, called from Init, stores how many voter badges are filled, and DisplayNames reads
 * that count to pick a layout.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundResultsCard : MonoBehaviour
{
    [SerializeField] private TMP_Text _dubText;
    [SerializeField] private TMP_Text _nameText;
    [SerializeField] private TMP_Text _scoreText;
    [SerializeField] private RectTransform _rect;
    /// <summary>
    /// Pooled voter badges; only the first _namesToShow are filled and later shown.
    /// </summary>
    [SerializeField] private RoundResultsCardName[] _names;

    private Text _plainText;
    private ArabicText _arabicText;

    /// <summary>
    /// Set by SetupNames and read by DisplayNames; zero when there are no votes.
    /// </summary>
    private int _namesToShow;

    /// <summary>
    /// Badge layouts keyed by badge count, one to six, where entry i is badge i's anchored
    /// position; the first row sits at y 0 and the second at NAME_SECOND_ROW. For three badges, two
    /// sit at x -73 and 73 on the first row and the third is centred on the second row.
    /// </summary>
    private readonly Dictionary<int, Vector2[]> _namePositions = new Dictionary<int, Vector2[]>
    {
        { 1, new [] { new Vector2(0, 0) } },
        { 2, new [] { new Vector2(-NAME_HALF_OFFSET, 0), new Vector2(NAME_HALF_OFFSET, 0) } },
        { 3, new [] { new Vector2(-NAME_HALF_OFFSET, 0), new Vector2(NAME_HALF_OFFSET, 0), new Vector2(0, NAME_SECOND_ROW) } },
        { 4, new [] 
        { 
            new Vector2(-NAME_HALF_OFFSET, 0), 
            new Vector2(NAME_HALF_OFFSET, 0), 
            new Vector2(-NAME_HALF_OFFSET, NAME_SECOND_ROW), 
            new Vector2(NAME_HALF_OFFSET, NAME_SECOND_ROW) 
            } },
        { 5, new [] 
        { 
            new Vector2(-NAME_FULL_OFFSET, 0), 
            new Vector2(0, 0), 
            new Vector2(NAME_FULL_OFFSET, 0), 
            new Vector2(-NAME_HALF_OFFSET, NAME_SECOND_ROW), 
            new Vector2(NAME_HALF_OFFSET, NAME_SECOND_ROW) 
        } },
        { 6, new [] 
        { 
            new Vector2(-NAME_FULL_OFFSET, 0), 
            new Vector2(0, 0), 
            new Vector2(NAME_FULL_OFFSET, 0), 
            new Vector2(-NAME_FULL_OFFSET, NAME_SECOND_ROW), 
            new Vector2(0, NAME_SECOND_ROW), 
            new Vector2(NAME_FULL_OFFSET, NAME_SECOND_ROW) } }
    };

    private LeaderboardEntry _entry;

    private const float NAME_FULL_OFFSET = 146f;
    private const float NAME_HALF_OFFSET = 73f;
    private const float NAME_SECOND_ROW = -31f;

    private void Awake()
    {
        // The plain text lives on its own child object under the card.
        GameObject textParent = new GameObject();
        textParent.transform.parent = transform;
        _plainText = textParent.AddComponent<Text>();
        _plainText.fontSize = Mathf.CeilToInt(70f);
        _plainText.resizeTextForBestFit = true;
        // Best fit may shrink the text but never grow it past the starting size of 70.
        _plainText.resizeTextMaxSize = _plainText.fontSize;
        _plainText.color = Color.black;
        _plainText.font = ArialFontManager.Instance.GetFont();
        _plainText.alignment = TextAnchor.MiddleCenter;
        // dub text position: {x: 0, y: -5, z: 0}
        // dub text size: {x: 390, y: 98.7000008}
        _arabicText = textParent.AddComponent<ArabicText>();
        // Added disabled, so only the plain Text is on after Awake.
        _arabicText.enabled = false;

        RectTransform textTransform = _plainText.GetComponent<RectTransform>();
        textTransform.localRotation = Quaternion.identity;
        // Half scale with a doubled sizeDelta keeps the visible box at 390 by 98.7: a local width
        // of 780 times 0.5 gives 390.
        textTransform.localScale = 0.5f * Vector3.one;
        textTransform.anchoredPosition = new Vector2(0, -5);
        textTransform.sizeDelta = new Vector2(390f, 98.7f) / 0.5f;
    }

    public void Init(LeaderboardEntry cardInfo)
    {
        _entry = cardInfo;
        // The card starts hidden; RaiseUp activates it.
        gameObject.SetActive(false);
        _nameText.text = cardInfo.player.name;
        _nameText.color = cardInfo.player.color;
        // An empty or whitespace-only dub falls back to a fixed message before being passed with
        // the TMP and plain/Arabic text targets.
        Utils.SetUiText(
            !string.IsNullOrWhiteSpace(cardInfo.dub) ? cardInfo.dub : "No Dub Submitted",
            _dubText,
            _plainText,
            _arabicText);
        // A score of zero or below shows no score text at all.
        if (cardInfo.currentRoundScore > 0)
        {
            _scoreText.text = "+" + Utils.FormatScore(cardInfo.currentRoundScore);
        }
        else
        {
            _scoreText.text = "";
        }

        // Both start hidden so DisplayCardInfo can enable and scale them in.
        _scoreText.enabled = false;
        _nameText.enabled = false;

        SetupNames(cardInfo.votes);
    }

    public LeaderboardEntry GetLeaderboardEntry()
    {
        return _entry;
    }

    public RectTransform GetRect()
    {
        return _rect;
    }

    public IEnumerator RaiseUp(Vector2 targetPosition, float time, AnimationCurve curve)
    {
        // Badges stay hidden during the rise and are revealed later by DisplayNames.
        for (int i = 0; i < _names.Length; i++)
        {
            _names[i].gameObject.SetActive(false);
        }

        // Starts 1080 units directly below the target and moves straight up.
        Vector2 startPosition = targetPosition - new Vector2(0f, 1080f);
        _rect.anchoredPosition = startPosition;
        gameObject.SetActive(true);
        bool playedSwipeSfx = false;

        // With plain text present, the card spends one frame with Overflow before Wrap is
        // restored, delaying the rise by that frame.
        if (!string.IsNullOrWhiteSpace(_plainText.text))
        {
            _plainText.horizontalOverflow = HorizontalWrapMode.Overflow;
            yield return null;
            _plainText.horizontalOverflow = HorizontalWrapMode.Wrap;
        }

        float elapsed = 0f;
        // The loop runs until elapsed passes time, so the final step feeds a fraction of 1 or
        // slightly more to the curve lerp.
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _rect.anchoredPosition = Extensions.Lerp(curve, startPosition, targetPosition, elapsed / time);
            // The swipe plays once, on the first frame the card is above y -500; with a target y
            // of 0 the card starts at -1080 and the sound fires as it crosses -500.
            if (!playedSwipeSfx && _rect.anchoredPosition.y > -500)
            {
                playedSwipeSfx = true;
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe, 1f);
            }
            yield return null;
        }
    }

    public IEnumerator Drop(float time, AnimationCurve curve)
    {
        // Unlike RaiseUp, the swipe plays at the very start of the move.
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe, 1f);
        Vector2 startPosition = _rect.anchoredPosition;
        // Mirrors RaiseUp: 1080 units straight down from wherever the card is now.
        Vector2 targetPosition = startPosition - new Vector2(0f, 1080f);

        float elapsed = 0f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _rect.anchoredPosition = Extensions.Lerp(curve, startPosition, targetPosition, elapsed / time);
            yield return null;
        }

        // Hidden only after the slide ends.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Requires Init first, since it reads _entry. Steps run strictly in order, each waiting for
    /// the last: name, badges, a negative clip for NoVotes, then for a positive score a 0.1 s
    /// pause, a positive clip only for TopEntry, and the score pop. Achievements are unlocked last.
    /// </summary>
    public IEnumerator DisplayCardInfo(AnimationCurve curve, RoundResultsUi.FeaturedCardType featuredCardType)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsBubble, 1f);
        yield return StartCoroutine(ScaleUpText(_nameText, curve));
        yield return StartCoroutine(DisplayNames(curve));

        if (featuredCardType == RoundResultsUi.FeaturedCardType.NoVotes)
        {
            yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetNegativeResultsClip()));
        }

        if (_entry.currentRoundScore > 0)
        {
            yield return Yielders.Get(0.1f);
            if (featuredCardType == RoundResultsUi.FeaturedCardType.TopEntry)
            {
                yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetPositiveResultsClip()));
            }

            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsBubble, 1f);
            yield return StartCoroutine(ScaleUpText(_scoreText, curve));
        }

        // Every achievement listed on the entry is unlocked once the card has finished, whatever
        // its score.
        for (int i = 0; i < _entry.unlockedAchievements.Count; i++)
        {
            AchievementManager.UnlockAchievement(_entry.unlockedAchievements[i]);
        }
    }

    private IEnumerator ScaleUpText(TMP_Text text, AnimationCurve curve)
    {
        RectTransform rect = text.GetComponent<RectTransform>();
        // Set to zero scale before enabling so the text never shows at full size first.
        rect.localScale = Vector3.zero;
        text.enabled = true;

        float elapsed = 0f;
        // Fixed 0.5 s duration, independent of the curve passed in.
        float total = 0.5f;
        while (elapsed <= total)
        {
            elapsed += Time.deltaTime;
            rect.localScale = Extensions.Lerp(curve, Vector2.zero, Vector2.one, elapsed / total);
            yield return null;
        }
    }

    public void SetupNames(List<PlayerVoteInfo> players)
    {
        // A null list counts as no votes.
        _namesToShow = players?.Count ?? 0;
        for (int i = 0; i < _names.Length; i++)
        {
            // Badges past the vote count are emptied and hidden; votes beyond the badge array
            // length are ignored.
            if (i >= _namesToShow)
            {
                _names[i].Clear();
                _names[i].gameObject.SetActive(false);
            }
            else
            {
                // Filled badges keep their current active state; each is activated by its own
                // Display.
                _names[i].SetupPlayerName(players[i]);
            }
        }
    }

    public IEnumerator DisplayNames(AnimationCurve curve, float betweenWaitTime = 0.15f)
    {
        // No badges means no ding and no wait.
        if (_namesToShow <= 0)
        {
            yield break;
        }

        for (int i = 0; i < _names.Length; i++)
        {
            if (i < _namesToShow)
            {
                Vector2 pos = _namePositions[_namesToShow][i];
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsDing, 1f);
                // Each badge animation starts without being awaited, so pops overlap: with three
                // badges and the default 0.15 s they start at 0, 0.15 and 0.30 s, and the method
                // returns near 0.45 s while the last 0.6 s pop still runs.
                StartCoroutine(_names[i].Display(pos, 0.6f, curve));
                yield return Yielders.Get(betweenWaitTime);
            }
        }
    }
}
