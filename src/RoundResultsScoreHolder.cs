/*
 * Runs the leaderboard panel of round results over a fixed set of score rows lined up with rank
 * labels. UpdateLastRoundScores must run first: it binds each entry to the row at its index, snaps
 * rows to their rank label heights, shows pre-round scores and fills the user-id map that
 * DisplayScoreIncrease and MoveToIndex use to find rows. DisplayScoreIncrease then counts one row
 * up to its new total, and ReorderLeaderboard slides rows to their sorted ranks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class RoundResultsScoreHolder : MonoBehaviour
{
    [SerializeField] private RoundResultsScore[] _scores;
    [SerializeField] private TMP_Text[] _rankLabels;
    [SerializeField] private RectTransform[] _rankLabelRects;
    [SerializeField] private Color _greenColor;
    private bool _playedReorderSfx = false;

    private void Awake()
    {
        // Everything starts fully transparent.
        SetAlpha(0);
    }

    public void SetAlpha(float a)
    {
        for (int i = 0; i < _scores.Length; i++)
        {
            _scores[i].SetAlpha(a);
        }
        for (int i = 0; i < _rankLabels.Length; i++)
        {
            _rankLabels[i].SetAlpha(a);
        }
    }

    public void UpdateLastRoundScores(List<LeaderboardEntry> cardInfo)
    {
        _idScoreMap.Clear();
        // Clears stale bindings and hides the panel before rebinding; _rankLabels and
        // _rankLabelRects are indexed alongside _scores.
        SetAlpha(0);

        for (int i = 0; i < _scores.Length; i++)
        {
            RectTransform rect = _scores[i].GetRectTransform();
            Vector2 pos = rect.anchoredPosition;
            // Only y is reset to slot i's rank label height, undoing any earlier reorder; x stays.
            pos.y = _rankLabelRects[i].anchoredPosition.y;
            rect.anchoredPosition = pos;

            if (i >= cardInfo.Count)
            {
                _scores[i].gameObject.SetActive(false);
                _rankLabels[i].gameObject.SetActive(false);
            }
            else
            {
                _scores[i].gameObject.SetActive(true);
                _rankLabels[i].gameObject.SetActive(true);
                _scores[i].UpdateDisplay(cardInfo[i].player.name, cardInfo[i].preRoundScore);
                // Rows are keyed by user id; a repeated id keeps the later row.
                _idScoreMap[cardInfo[i].userId] = _scores[i];
            }
        }
    }

    public IEnumerator DisplayScoreIncrease(LeaderboardEntry entry)
    {
        // Unknown users and zero-score rounds change nothing and play no sound.
        if (!_idScoreMap.ContainsKey(entry.userId) || entry.currentRoundScore == 0)
        {
            yield break;
        }

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsBubbleUp, 1f);

        RoundResultsScore scoreHolder = _idScoreMap[entry.userId];
        scoreHolder.SetScoreTextColor(_greenColor);

        float elapsed = 0;
        float time = 0.9f;
        int newScore = entry.preRoundScore + entry.currentRoundScore;

        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            // Rounds up each frame: from 100 adding 50, at half time the lerp gives 125.
            int score = Mathf.CeilToInt(Mathf.Lerp(entry.preRoundScore, newScore, elapsed / time));
            scoreHolder.UpdateScore(score);
            yield return null;
        }

        // Mathf.Lerp clamps the fraction, and this final set pins the exact total.
        scoreHolder.UpdateScore(newScore);
        // Green only while counting, then back to white.
        scoreHolder.SetScoreTextColor(Color.white);
    }

    public IEnumerator ReorderLeaderboard(List<LeaderboardEntry> entries)
    {
        // Reset so the rearrange sound plays at most once per reorder.
        _playedReorderSfx = false;
        float scoreMovementLength = 0.5f;
        // Sorts by total after the round, breaking ties by higher round score.
        entries = entries.OrderByDescending(x => x.preRoundScore + x.currentRoundScore).ThenByDescending(x => x.currentRoundScore).ToList();
        for (int i = 0; i < entries.Count; i++)
        {
            // All moves start at once; the method waits one shared 0.5 s rather than each move.
            StartCoroutine(MoveToIndex(entries[i].userId, i, scoreMovementLength));
        }

        yield return Yielders.Get(scoreMovementLength);
    }

    public IEnumerator MoveToIndex(string userId, int index, float time)
    {
        if (!_idScoreMap.ContainsKey(userId))
        {
            yield break;
        }

        RectTransform rect = _idScoreMap[userId].GetRectTransform();
        Vector2 start = rect.anchoredPosition;
        Vector2 end = new Vector2(start.x, _rankLabelRects[index].anchoredPosition.y);

        // The sound fires only for the first row that actually moves; if no row moves, nothing
        // plays.
        if (!_playedReorderSfx && Vector2.Distance(start, end) > Mathf.Epsilon)
        {
            _playedReorderSfx = true;
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsLeaderboardRearrange, 1f);
        }

        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            rect.anchoredPosition = Vector2.Lerp(start, end, elapsed / time);
            yield return null;
        }
    }

    /// <summary>
    /// Map from user id to bound row, rebuilt by UpdateLastRoundScores.
    /// </summary>
    private Dictionary<string, RoundResultsScore> _idScoreMap = new Dictionary<string, RoundResultsScore>();
}
