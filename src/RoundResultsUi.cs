/*
 * Plays the round-results screen as a chain of coroutines. DisplayResults resets the UI, waits for
 * the spotlight video to finish preparing and starts it, then hands off to DisplayScores.
 * DisplayScores pops in the header, raises one card per entry, and shows the leaderboard except on
 * the last round. It then reveals each card in turn, featuring the best and worst entries. It ends
 * by either reordering the leaderboard or dropping the cards and showing the winner. The
 * _movingHeaderToLeft flag lets the header animation run alongside the card raise, and
 * _fadedOriginalAlphas carries alphas from FadeEverything to the next restore.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SonyPS4SaveData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class RoundResultsUi : MonoBehaviour
{
    /// <summary>
    /// Passed to the card's DisplayCardInfo. DisplayCards uses TopEntry for the best entry when any
    /// votes were cast, NoVotes for the worst entry with a zero round score when the negative
    /// voice-over setting is on, and Normal for every other card.
    /// </summary>
    public enum FeaturedCardType { TopEntry, NoVotes, Normal }


    [SerializeField] private AnimationCurve _bounceAnimationCurve;
    [SerializeField] private AnimationCurve _cardEnterAnimationCurve;
    [SerializeField] private AnimationCurve _featuredCardAnimationCurve;
    [SerializeField] private AnimationCurve _overshootAnimationCurve;
    [SerializeField] private AnimationCurve _leaderboardRaiseAnimationCurve;
    [SerializeField] private AnimationCurve _dropCardsAnimationCurve;
    [SerializeField] private GameObject _uiHolder;
    [SerializeField] private TMP_Text _roundResultsHeaderText;
    [SerializeField] private RectTransform _cardHolder;
    [SerializeField] private RoundResultsCard[] _cards;
    [SerializeField] private Image _overlay;
    [SerializeField] private RoundResultsScoreHolder _scoreHolder;
    [SerializeField] private RawImage _videoPlaybackTarget;
    [SerializeField] private RoundResultsWinner _winner;
    
    /// <summary>
    /// Created by PrepareVideoPlayer and released by DisposeVideoPlayer; null means no player
    /// exists, and DisplayResults then builds one itself.
    /// </summary>
    private IVideoPlayerWrapper _videoPlayer;

    private RectTransform _roundResultsHeaderTextRect;
    
    /// <summary>
    /// The header starts centred at size 80 and is animated to size 40 at the left location by
    /// MoveResultsHeaderToLeft, which is used on non-final rounds only.
    /// </summary>
    private const float ROUND_RESULTS_CENTERED_TEXT_SIZE = 80f;
    private readonly Vector2 ROUND_RESULTS_CENTERED_LOCATION = Vector2.zero;
    private const float ROUND_RESULTS_LEFT_SIZE_TEXT_SIZE = 40f;
    private readonly Vector2 ROUND_RESULTS_LEFT_SIZE_LOCATION = new Vector2(-529.1f, 0f);
    private const float ROUND_RESULTS_POP_ON_TIME = 1f;
    private const float ROUND_RESULTS_MOVE_TO_LEFT_TIME = .33f;
    private const float ROUND_RESULTS_FADE_TEXT_TIME = .3f;
    private const float CARD_ENTER_TIME = 1f;
    private const float TIME_BETWEEN_CARDS_ENTER = .15f;
    private const float CARD_DROP_TIME = .4f;
    private const float TIME_BETWEEN_CARDS_DROP = .1f;
    private const float FEATURE_CARD_MOVEMENT_TIME = .3f;
    private const float FEATURE_CARD_OVERSHOOT_TIME = .3f;
    private const float FEATURE_CARD_SCALE = 2f;
    private const float FEATURE_CARD_OVERSHOT_SCALE = 2.2f;
    private const float FEATURE_CARD_UNDERSHOOT_SCALE = .8f;
    /// <summary>
    /// Peak overlay alpha reached while a card is featured; the overlay fades back to zero when the
    /// card returns.
    /// </summary>
    private const float FEATURE_CARD_OVERLAY_ALPHA = .6640625f;
    /// <summary>
    /// Card holder x offset for normal rounds; on the last round DisplayResults uses the centred
    /// value instead, since no leaderboard is shown beside the cards.
    /// </summary>
    private const float CARDHOLDER_X_POSITION = 268.5f;
    private const float CARDHOLDER_X_POSITION_CENTERED = 7f;

    /// <summary>
    /// Snapshot of each child Graphic's alpha taken by FadeEverything, so ResetFadedAlphas can put
    /// it back once the UI is hidden; emptied after each restore.
    /// </summary>
    private Dictionary<Graphic, float> _fadedOriginalAlphas = new Dictionary<Graphic, float>();
    
    /// <summary>
    /// True while MoveResultsHeaderToLeft runs, including its trailing pause; DisplayScores waits
    /// on it before showing the leaderboard, which takes over the header.
    /// </summary>
    private bool _movingHeaderToLeft;

    private const float CARD_LEFT_X_POSITION = -261.5f;
    private const float CARD_RIGHT_X_POSITION = 261.5f;
    private const float CARD_MIDDLE_X_POSITION = 0;
    private const float CARD_FULL_OFFSET_Y = 275f;
    private const float CARD_HALF_OFFSET_Y = 137.5f;

    /// <summary>
    /// Card layouts keyed by entry count, with index i giving the slot for _cards[i] and
    /// entries[i]. Only counts 2 to 6 exist; any other count makes the lookups in RaiseCards and
    /// DropCards throw KeyNotFoundException. Example: 3 entries put two cards on a top row at y
    /// 137.5 and the third centred below at y -137.5.
    /// </summary>
    private Dictionary<int, Vector2[]> _cardPositions = new Dictionary<int, Vector2[]>()
    {
        {2,new[]
        {
            new Vector2(CARD_LEFT_X_POSITION, 0),
            new Vector2(CARD_RIGHT_X_POSITION, 0),
        }},
        {3, new[]
        {
            new Vector2(CARD_LEFT_X_POSITION, CARD_HALF_OFFSET_Y),
            new Vector2(CARD_RIGHT_X_POSITION, CARD_HALF_OFFSET_Y),
            new Vector2(CARD_MIDDLE_X_POSITION, -CARD_HALF_OFFSET_Y),
        }},
        {4, new[]
        {
            new Vector2(CARD_LEFT_X_POSITION, CARD_HALF_OFFSET_Y),
            new Vector2(CARD_RIGHT_X_POSITION, CARD_HALF_OFFSET_Y),
            new Vector2(CARD_LEFT_X_POSITION, -CARD_HALF_OFFSET_Y),
            new Vector2(CARD_RIGHT_X_POSITION, -CARD_HALF_OFFSET_Y),
        }},
        {5, new[]
        {
            new Vector2(CARD_LEFT_X_POSITION, CARD_FULL_OFFSET_Y),
            new Vector2(CARD_RIGHT_X_POSITION, CARD_FULL_OFFSET_Y),
            new Vector2(CARD_LEFT_X_POSITION, 0),
            new Vector2(CARD_RIGHT_X_POSITION, 0),
            new Vector2(CARD_MIDDLE_X_POSITION, -CARD_FULL_OFFSET_Y),
        }},
        {6, new[]
        {
            new Vector2(CARD_LEFT_X_POSITION, CARD_FULL_OFFSET_Y),
            new Vector2(CARD_RIGHT_X_POSITION, CARD_FULL_OFFSET_Y),
            new Vector2(CARD_LEFT_X_POSITION, 0),
            new Vector2(CARD_RIGHT_X_POSITION, 0),
            new Vector2(CARD_LEFT_X_POSITION, -CARD_FULL_OFFSET_Y),
            new Vector2(CARD_RIGHT_X_POSITION, -CARD_FULL_OFFSET_Y),
        }},
    };

    /// <summary>
    /// The header rect is cached here, and DisplayResults, the header animations and
    /// DisplayLeaderboard all rely on it.
    /// </summary>
    private void Start()
    {
        _roundResultsHeaderTextRect = _roundResultsHeaderText.GetComponent<RectTransform>();
        ResetUi();
    }

    private void ResetUi()
    {
        _videoPlaybackTarget.SetAlpha(0);
        _uiHolder.gameObject.SetActive(false);
        _winner.gameObject.SetActive(false);
        HideAllCards();
        _overlay.SetAlpha(0);
    }

    /// <summary>
    /// Any previous player is disposed first, so only one exists at a time; the last round uses the
    /// centre spotlight clip. Prepare only starts preparation, and DisplayResults polls IsPrepared
    /// before playing.
    /// </summary>
    public void PrepareVideoPlayer(bool lastRound = false)
    {
        DisposeVideoPlayer();
        _videoPlaybackTarget.SetAlpha(0);
        string vidName = lastRound ? "Spotlight-Center.mp4" : "Spotlight-Right.mp4";
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject,
            vidName,
            "UiVideo",
            1658, 933,
            true,
            UnityEngine.Video.VideoAspectRatio.FitInside);
        
        _videoPlayer.Prepare();
    }

    private void OnDisable()
    {
        DisposeVideoPlayer();
        ResetUi();
    }

    public void DisposeVideoPlayer()
    {
        _videoPlaybackTarget.SetAlpha(0);
        // The target is hidden even when there is no player, so repeated calls just keep the
        // target transparent.
        if (_videoPlayer == null) { return;}
        _videoPlayer.Dispose();
        _videoPlayer = null;
    }

    private void HideAllCards()
    {
        for (int i = 0; i < _cards.Length; i++)
        {
            _cards[i].gameObject.SetActive(false);
        }
    }

    public void Hide()
    {
        _uiHolder.gameObject.SetActive(false);
        DisposeVideoPlayer();
    }

    /// <summary>
    /// Takes a snapshot of the alphas of active child graphics, lerps each from its own start value
    /// to zero, then hides the UI and restores the alphas. Inactive children are not in the
    /// snapshot. With a zero fadeTime, the first frame pushes elapsed past the limit, so one frame
    /// passes and Lerp's clamp gives zero alpha.
    /// </summary>
    public IEnumerator FadeEverything(float fadeTime)
    {
        _fadedOriginalAlphas.Clear();
        Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();
        for (int i = 0; i < graphics.Length; i++)
        {
            _fadedOriginalAlphas[graphics[i]] = graphics[i].color.a;
        }

        float elapsed = 0f;
        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            for (int i = 0; i < graphics.Length; i++)
            {
                // On the final frame elapsed / fadeTime can exceed 1; Mathf.Lerp clamps t, so
                // every graphic ends exactly at zero.
                graphics[i].SetAlpha(Mathf.Lerp(_fadedOriginalAlphas[graphics[i]], 0, elapsed / fadeTime));
            }

            yield return null;
        }

        // Restoring after Hide keeps the faded look on screen while leaving the hidden graphics
        // with their normal alphas for the next showing.
        Hide();
        ResetFadedAlphas();
    }

    private void ResetFadedAlphas()
    {
        foreach (var graphic in _fadedOriginalAlphas.Keys)
        {
            // Any exception from setting one graphic's alpha is ignored, so the remaining graphics
            // are still restored and the dictionary is still cleared.
            try
            {
                graphic.SetAlpha(_fadedOriginalAlphas[graphic]);
            }
            catch
            {
            }
        }
        _fadedOriginalAlphas.Clear();
    }

    /// <summary>
    /// Fades the winner's end-of-game graphics plus the video target from alpha 1 to 0, whatever
    /// alpha they had, then hides the UI. The video target is appended to the list returned by the
    /// winner.
    /// </summary>
    public IEnumerator ClearResultsEndOfGame(float fadeTime)
    {
        List<Graphic> toFade = _winner.GetEndOfGameFaders();
        toFade.Add(_videoPlaybackTarget);
        
        float elapsed = 0f;
        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            float alpha = Mathf.Lerp(1f, 0f, elapsed / fadeTime);
            for (int i = 0; i < toFade.Count; i++)
            {
                toFade[i].SetAlpha(alpha);
            }

            yield return null;
        }
        Hide();
    }

    /// <summary>
    /// Entry point for one round. Every step before activating the holder returns the screen to its
    /// starting state. The header is reparented back to the UI holder because DisplayLeaderboard
    /// moves it under the score holder, and its scale is set to zero for the pop-in.
    /// </summary>
    public IEnumerator DisplayResults(List<LeaderboardEntry> entries, int round, bool lastRound)
    {
        Singleton<WtdPostProcessingCamera>.Instance.Reset();
        ResetFadedAlphas();
        _cardHolder.anchoredPosition = new Vector2(lastRound ? CARDHOLDER_X_POSITION_CENTERED : CARDHOLDER_X_POSITION, 0);
        _scoreHolder.SetAlpha(0);
        _roundResultsHeaderText.fontSize = ROUND_RESULTS_CENTERED_TEXT_SIZE;
        _roundResultsHeaderText.text = "Resultados ronda " + round;
        _roundResultsHeaderText.SetAlpha(1f);
        _roundResultsHeaderText.transform.SetParent(_uiHolder.transform);
        _roundResultsHeaderText.gameObject.SetActive(true);
        _roundResultsHeaderTextRect.anchoredPosition = ROUND_RESULTS_CENTERED_LOCATION;
        _roundResultsHeaderTextRect.localScale = Vector3.zero;
        _winner.gameObject.SetActive(false);
        HideAllCards();
        
        _uiHolder.SetActive(true);

        // A player prepared earlier through PrepareVideoPlayer is reused as is, so the clip chosen
        // then is kept even if lastRound differs now.
        if (_videoPlayer == null) { PrepareVideoPlayer(lastRound); }
        while (!_videoPlayer.IsPrepared()) { yield return null; }
        _videoPlayer.Play(_videoPlaybackTarget);
        _videoPlaybackTarget.SetAlpha(1f);
        yield return StartCoroutine(DisplayScores(entries, lastRound));
    }

    /// <summary>
    /// Sequences the reveal. The header move or fade is started without being awaited, so it
    /// overlaps the card raise. Non-final rounds wait for the header flag, show the leaderboard,
    /// reveal the cards and reorder the standings. The last round reveals the cards, drops them and
    /// shows the winner.
    /// </summary>
    private IEnumerator DisplayScores(List<LeaderboardEntry> entries, bool isLastRound)
    {
        Singleton<ResultsMusic>.Instance.Play();
        yield return StartCoroutine(RoundResultsHeaderPopIn());
        yield return Yielders.Get(.2f);

        if (isLastRound)
        {
            StartCoroutine(FadeResultsText());
        }
        else
        {
            StartCoroutine(MoveResultsHeaderToLeft());
        }
        
        yield return null;
        yield return StartCoroutine(RaiseCards(entries));

        if (!isLastRound)
        {
            while (_movingHeaderToLeft) { yield return null;}

            _scoreHolder.gameObject.SetActive(true);
            yield return StartCoroutine(DisplayLeaderboard(entries));            
        }
        else
        {
            _scoreHolder.gameObject.SetActive(false);
        }

        yield return Yielders.Get(1f);
        yield return StartCoroutine(DisplayCards(entries, isLastRound));
        if (!isLastRound)
        {
            yield return Yielders.Get(1f);
            yield return StartCoroutine(_scoreHolder.ReorderLeaderboard(entries));
            yield return Yielders.Get(3f);
            Singleton<ResultsMusic>.Instance.FadeToVolume(.8f, .3f);
        }
        else
        {
            yield return Yielders.Get(3f);
            yield return StartCoroutine(DropCards(entries));
            Singleton<ResultsMusic>.Instance.Stop(.7f);
            yield return Yielders.Get(.5f);
            
            // The final ranking is by total score, with ties broken by this round's score.
            // Example: A with 10+5 and B with 12+3 both total 15, and A ranks first on its higher
            // round score. The first and last entries go to ShowWinner.
            entries = entries
                .OrderByDescending(x => x.preRoundScore + x.currentRoundScore)
                .ThenByDescending(x => x.currentRoundScore)
                .ToList();
            yield return StartCoroutine(_winner.ShowWinner(entries[0], entries[entries.Count-1]));
        }
    }

    /// <summary>
    /// Cards beyond the layout size are disabled. Each used card is initialised with the entry at
    /// its own index, reparented to the holder as the last sibling, and reset to unit scale. The
    /// raises are then started 0.15 s apart without being awaited.
    /// </summary>
    private IEnumerator RaiseCards(List<LeaderboardEntry> cardInfo)
    {
        _cardHolder.gameObject.SetActive(true);
        Vector2[] cardPositions = _cardPositions[cardInfo.Count];
        for (int i = 0; i < _cards.Length; i++)
        {
            if (cardPositions.Length <= i)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }
            
            _cards[i].Init(cardInfo[i]);

            _cards[i].transform.SetParent(_cardHolder);
            _cards[i].transform.SetAsLastSibling();
            _cards[i].GetRect().localScale = Vector3.one;
        }

        // Waits two frames after initialising the cards before any raise starts.
        yield return null;
        yield return null;
        
        for (int i = 0; i < _cards.Length; i++)
        {
            if (cardPositions.Length <= i) { continue;}
            // Not awaited. With 4 cards this coroutine returns about 0.6 s after the first raise
            // starts, while the last card still has most of its 1 s animation left.
            StartCoroutine(_cards[i].RaiseUp(cardPositions[i], CARD_ENTER_TIME, _cardEnterAnimationCurve));
            yield return Yielders.Get(TIME_BETWEEN_CARDS_ENTER);
        }
    }

    /// <summary>
    /// Drops the cards in reverse index order, starting each 0.1 s after the previous one without
    /// waiting for it to finish; unused cards are disabled.
    /// </summary>
    private IEnumerator DropCards(List<LeaderboardEntry> cardInfo)
    {
        Vector2[] cardPositions = _cardPositions[cardInfo.Count];
        for (int i = _cards.Length-1; i >= 0; i--)
        {
            if (cardPositions.Length <= i)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }
            StartCoroutine(_cards[i].Drop(CARD_DROP_TIME, _dropCardsAnimationCurve));
            yield return Yielders.Get(TIME_BETWEEN_CARDS_DROP);
        }
    }

    /// <summary>
    /// Ranks the entries by round score, with ties broken by pre-round score, to find the best and
    /// worst. It then walks the entries in their original order so that card i still matches entry
    /// i as set by RaiseCards. When no votes were cast at all, a single voice-over plays and no
    /// card is featured, because both featured branches require votes.
    /// </summary>
    private IEnumerator DisplayCards(List<LeaderboardEntry> entries, bool isLastRound)
    {
        List<LeaderboardEntry> entriesByScore = entries
            .OrderByDescending(x => x.currentRoundScore)
            .ThenByDescending(x => x.preRoundScore)
            .ToList();
        
        LeaderboardEntry best = entriesByScore[0];
        // entries.Count equals entriesByScore.Count, so this is the last-ranked entry.
        LeaderboardEntry worst = entriesByScore[entries.Count-1];
        
        int numberOfVotes = entriesByScore.Sum(x => x.GetTotalVotes());
        if (numberOfVotes == 0)
        {
            AudioManager.Instance.PlayVoiceOver(AudioManager.Instance.GetAllEnteredSameDub());
        }

        bool allowNegativeVo = SaveDataManager.Instance.GetGameSettings().negativeVo;

        for (int i = 0; i < entries.Count; i++)
        {
            LeaderboardEntry entry = entries[i];
            LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.DisplayingIndividualRoundScore, entry.ToEventDict());

            // The best check comes first, so an entry that is both best and worst is featured as
            // the top entry.
            if (entry.userId == best.userId && numberOfVotes > 0)
            {
                yield return StartCoroutine(FeatureCard(_cards[i], FeaturedCardType.TopEntry));
            }
            else if (allowNegativeVo && entry.userId == worst.userId && entry.currentRoundScore == 0 && numberOfVotes > 0)
            {
                yield return StartCoroutine(FeatureCard(_cards[i], FeaturedCardType.NoVotes));
            }
            else
            {
                yield return StartCoroutine(_cards[i].DisplayCardInfo(_bounceAnimationCurve, FeaturedCardType.Normal));   
            }

            // The last round has no leaderboard, so a fixed one-second pause replaces the score
            // increase.
            if (isLastRound)
            {
                yield return Yielders.Get(1f);
            }
            else
            {
                yield return StartCoroutine(_scoreHolder.DisplayScoreIncrease(entry));   
            }
        }
    }

    /// <summary>
    /// Scales the header from zero to full size along the bounce curve over one second; on the last
    /// frame t can slightly exceed 1.
    /// </summary>
    private IEnumerator RoundResultsHeaderPopIn()
    {
        float elapsed = 0f;
        while (elapsed <= ROUND_RESULTS_POP_ON_TIME)
        {
            elapsed += Time.deltaTime;
            _roundResultsHeaderTextRect.localScale = Extensions.Lerp(
                _bounceAnimationCurve,
                Vector3.zero,
                Vector3.one,
                elapsed / ROUND_RESULTS_POP_ON_TIME);
            yield return null;
        }
    }

    /// <summary>
    /// Moves the header to the left and shrinks its font together over 0.33 s, then holds 0.2 s
    /// more before clearing the flag, so DisplayScores also waits out that pause.
    /// </summary>
    private IEnumerator MoveResultsHeaderToLeft()
    {
        _movingHeaderToLeft = true;
        float elapsed = 0f;
        float totalTime = ROUND_RESULTS_MOVE_TO_LEFT_TIME;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            _roundResultsHeaderTextRect.anchoredPosition = Vector2.Lerp(
                ROUND_RESULTS_CENTERED_LOCATION,
                ROUND_RESULTS_LEFT_SIZE_LOCATION,
                elapsed / totalTime);
            _roundResultsHeaderText.fontSize = Mathf.Lerp(
                ROUND_RESULTS_CENTERED_TEXT_SIZE,
                ROUND_RESULTS_LEFT_SIZE_TEXT_SIZE,
                elapsed / totalTime);
            yield return null;
        }

        yield return Yielders.Get(.2f);
        _movingHeaderToLeft = false;
    }

    /// <summary>
    /// Last-round replacement for the move to the left: the header simply fades out over 0.3 s.
    /// </summary>
    private IEnumerator FadeResultsText()
    {
        float elapsed = 0f;
        float totalTime = ROUND_RESULTS_FADE_TEXT_TIME;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            _roundResultsHeaderText.SetAlpha(Mathf.Lerp(
                1f,
                0f,
                elapsed / totalTime));
            yield return null;
        }
    }

    /// <summary>
    /// Enlarges a card over a darkening overlay, shows its info, then plays the same lerps in
    /// reverse. The card is reparented under the overlay so it draws after, and so on top of, the
    /// overlay. Afterwards it goes back to the card holder at its original position. The fixed
    /// initialScale of one matches the scale RaiseCards sets.
    /// </summary>
    private IEnumerator FeatureCard(RoundResultsCard card, FeaturedCardType cardType)
    {
        _overlay.SetAlpha(0);
        _overlay.enabled = true;
        _overlay.gameObject.SetActive(true);
        
        RectTransform cardRect = card.GetRect();
        card.transform.SetParent(_overlay.transform);

        float originalRotation = cardRect.GetRotation();
        // Brings the angle into the range -180 to 180 so the lerp to zero takes the short way. For
        // example, 350 becomes -10, and the card turns 10 degrees instead of 350.
        if (originalRotation > 180)
        {
            originalRotation = originalRotation - 360;
        }
        else if (originalRotation < -180)
        {
            originalRotation = originalRotation + 360;
        }

        Vector2 initialPosition = cardRect.anchoredPosition;
        Vector3 initialScale = Vector3.one;
        Vector3 featuredScale = new Vector3(FEATURE_CARD_SCALE, FEATURE_CARD_SCALE, FEATURE_CARD_SCALE);
        float elapsed = 0f;
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe);
        
        while (elapsed <= FEATURE_CARD_MOVEMENT_TIME)
        {
            elapsed += Time.deltaTime;

            _overlay.SetAlpha(Mathf.Lerp(0f, FEATURE_CARD_OVERLAY_ALPHA, elapsed / FEATURE_CARD_MOVEMENT_TIME));
            cardRect.anchoredPosition = Extensions.Lerp(
                _featuredCardAnimationCurve,
                initialPosition,
                Vector2.zero,
                elapsed / FEATURE_CARD_MOVEMENT_TIME);
            cardRect.SetRotation(Mathf.Lerp(
                originalRotation,
                0,
                elapsed / FEATURE_CARD_MOVEMENT_TIME));
            cardRect.localScale = Vector3.Lerp(initialScale, featuredScale, elapsed / FEATURE_CARD_MOVEMENT_TIME);
            yield return null;
        }

        // Snaps to the exact featured pose, since the last frame of the loop may stop short of or
        // overshoot it.
        cardRect.SetRotation(0);
        cardRect.anchoredPosition = Vector2.zero;
        cardRect.localScale = featuredScale;

        // The card drop time is reused here as a pause before and after the card info is shown.
        yield return Yielders.Get(CARD_DROP_TIME);
        
        yield return card.DisplayCardInfo(_bounceAnimationCurve, cardType);
        
        yield return Yielders.Get(CARD_DROP_TIME);
        // The return trip counts elapsed down from 0.3 to below zero, running the forward lerps
        // backwards. The negative t of the final frame is clamped by Mathf.Lerp and Vector3.Lerp,
        // and the snap below restores the exact start values.
        elapsed = FEATURE_CARD_MOVEMENT_TIME;
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe);
        
        while (elapsed >= 0)
        {
            elapsed -= Time.deltaTime;

            _overlay.SetAlpha(Mathf.Lerp(0f, FEATURE_CARD_OVERLAY_ALPHA, elapsed / FEATURE_CARD_MOVEMENT_TIME));
            cardRect.anchoredPosition = Extensions.Lerp(
                _featuredCardAnimationCurve,
                initialPosition,
                Vector2.zero,
                elapsed / FEATURE_CARD_MOVEMENT_TIME);
            cardRect.localScale = Vector3.Lerp(initialScale, featuredScale, elapsed / FEATURE_CARD_MOVEMENT_TIME);
            cardRect.SetRotation(Mathf.Lerp(
                originalRotation,
                0,
                elapsed / FEATURE_CARD_MOVEMENT_TIME));
            yield return null;
        }
        
        cardRect.SetRotation(0);
        cardRect.anchoredPosition = initialPosition;
        cardRect.localScale = Vector3.one;
        card.transform.SetParent(_cardHolder);
    }

    /// <summary>
    /// Shows the standings as they were before this round by sorting on pre-round score. The header
    /// is reparented under the score holder at y 0 so it rises with the leaderboard. The
    /// leaderboard then fades in while sliding up along the raise curve over 0.3 s.
    /// </summary>
    private IEnumerator DisplayLeaderboard(List<LeaderboardEntry> entries)
    {
        entries = entries.OrderByDescending(x => x.preRoundScore).ToList();
        RectTransform scoreRect = _scoreHolder.GetComponent<RectTransform>();
        _scoreHolder.UpdateLastRoundScores(entries);
        _roundResultsHeaderText.transform.SetParent(_scoreHolder.transform);
        _roundResultsHeaderTextRect.SetYPosition(0);
        
        float height = 70;
        // Base height 70; above 3 entries it adds 25 per entry beyond two. Example: 3 entries give
        // 70, 4 give 120, and 6 give 170.
        if (entries.Count > 3)
        {
            height = height + (entries.Count - 2) * 25;
        }
        Vector2 start = Vector2.zero;
        Vector2 end = new Vector2(start.x, height);
        float elapsed = 0f;
        float time = FEATURE_CARD_MOVEMENT_TIME;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            
            _scoreHolder.SetAlpha(Mathf.Lerp(0, 1f, elapsed / time));
            
            scoreRect.anchoredPosition = Extensions.Lerp(
                _leaderboardRaiseAnimationCurve,
                start,
                end,
                elapsed / time);
            yield return null;
        }
    }
}
