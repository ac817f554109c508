/*
 * Builds a vertical list of achievement rows once in Awake and scrolls it one row at a time with
 * two input buttons. Opening resets the scroll, then waits for the settings panel transition
 * before it shows the list and accepts input. Closing turns input off first and reports back to
 * the local play menu when the close transition ends. Each scroll stops any running lerp and
 * starts a new one from the current position, and direction flags block repeats until that lerp
 * finishes.
 */
using System;
using Action = RewiredConsts.Action;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AchievementUi : Singleton<AchievementUi>
{
    /// <summary>
    /// Rows start at y 65 and step down 135 each, so row i sits at 65 - 135·i; row 29 is at -3850.
    /// </summary>
    private const float _startYPlacement = 65f;
    /// <summary>
    /// The scroll target is index·135, which moves the content up exactly one row per index.
    /// </summary>
    private const float _yPlacementOffset = 135f;
    private const float _movementTime = 0.2f;
    
    [SerializeField] private GameObject _ui;
    [SerializeField] private RectTransform _scrollContent;
    [SerializeField] private AnimationCurve _scrollCurve;
    [SerializeField] private Transform _achievementEntryPrefab;
    
    private List<RectTransform> _children = new List<RectTransform>();
    /// <summary>
    /// This is the on-screen order, and only achievements listed here get a row.
    /// </summary>
    private Achievement[] _achievements = new []
    {
        Achievement.SUBMIT_FIRST_DUB,
        Achievement.COMPLETED_FIRST_GAME,
        Achievement.NO_VOTES,
        Achievement.ALL_VOTES,
        Achievement.WIN_EVERY_ROUND,
        Achievement.WIN_ROUND_LONG_RESPONSE,
        Achievement.ONE_WORD_WINNER,
        Achievement.INLINE_SFX,
        Achievement.MAX_PLAYERS,
        Achievement.MAX_AUDIENCE,
        Achievement.MAX_ROUNDS,
        Achievement.QUICK_DUB_RESPONSE,
        Achievement.LAST_SECOND_RESPONSE,
        Achievement.WIN_3_GAMES_IN_ROW,
        Achievement.BAD_WORD_FILTER,
        Achievement.NO_VOTES_ALL_GAME,
        Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE,
        Achievement.EVERY_WORD_STARTS_SAME_LETTER,
        Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE,
        Achievement.WIN_ROUND_TIE,
        Achievement.WIN_GAME_BY_2X,
        Achievement.WORST_TO_FIRST,
        Achievement.COMPLETED_8_GAMES,
        Achievement.COMPLETED_16_GAMES,
        Achievement.COMPLETED_35_GAMES,
        Achievement.COMPLETED_70_GAMES,
        Achievement.SAME_PLAYERS_2_GAMES,
        Achievement.SAME_PLAYERS_5_GAMES,
        Achievement.SAME_PLAYERS_10_GAMES,
        Achievement.USE_DEVS_NAME
    };

    /// <summary>
    /// Gates all input in Update; it is true only between the end of the open transition and Close.
    /// </summary>
    private bool _canHide;
    private int _index;
    private bool _isMoving;
    private bool _movingUp;
    private bool _movingDown;
    
    
    private void Awake()
    {
        Vector2 yPlacement = new Vector2(0, _startYPlacement);

        for (int i = 0; i < _achievements.Length; i++)
        {
            Achievement achievement = _achievements[i];
            Transform go = Instantiate(_achievementEntryPrefab, _scrollContent.transform);
            AchievementUiEntry entry = go.GetComponent<AchievementUiEntry>();
            entry.SetAchievement(achievement);
            RectTransform child = entry.GetComponent<RectTransform>();
            child.anchoredPosition = yPlacement;
            yPlacement.y -= _yPlacementOffset;
            _children.Add(child);

            // The last row hides its separator so no line trails the list.
            if (i == _achievements.Length - 1)
            {
                entry.HideSeparator();
            }
        }
    }


    private void Update()
    {
        if (!_canHide) return;

        if (InputDeviceManager.Input.GetButton(Action.MenuDown) && !_movingDown)
        {
            // Scrolling down stops while four rows remain past the index; with 30 rows the index
            // peaks at 26, which is content y 3510.
            if (_index >= _achievements.Length - 4)
            {
                return;
            }

            _movingDown = true;
            _index++;
            // Stopping coroutines also ends an unfinished lerp, so the new one starts from where
            // the content currently is.
            StopAllCoroutines();
            StartCoroutine(LerpToIndex());
        }
        else if (InputDeviceManager.Input.GetButton(Action.MenuUp) && !_movingUp)
        {
            if (_index == 0)
            {
                return;
            }

            _movingUp = true;
            _index--;
            StopAllCoroutines();
            StartCoroutine(LerpToIndex());
        }
        else if (InputDeviceManager.MenuBackDown())
        {
            Close();
        }
    }

    
    public void Hide()
    {
        _ui.gameObject.SetActive(false);
    }

    
    public void Open()
    {
        // The list stays hidden until OpenTransitionComplete, and the reset of scroll and index
        // makes every open start at the top.
        _ui.SetActive(false);
        gameObject.SetActive(true);
        GameSettingsPanelTransition.Instance.Open(OpenTransitionComplete);
        _scrollContent.anchoredPosition = Vector2.zero;
        _index = 0;
    }

    
    public void Close()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
        // Input is switched off before the transition so Update cannot scroll or close again
        // meanwhile.
        _canHide = false;
        _ui.SetActive(false);
        GameSettingsPanelTransition.Instance.Close(CloseTransitionComplete);
    }

    
    private void OpenTransitionComplete()
    {
        _canHide = true;
        _ui.SetActive(true);
        FilmGrainAnimation.Instance.Show();
    }

    
    private void CloseTransitionComplete()
    {
        LocalPlayWebMenu.Instance.SettingsPanelClosed();
        gameObject.SetActive(false);
    }

    
    private IEnumerator LerpToIndex()
    {
        _isMoving = true;
        Vector2 start = _scrollContent.anchoredPosition;
        Vector2 end = new Vector2(0, _index * _yPlacementOffset);
        float offset = Mathf.Abs(start.y - end.y);
        // Duration scales with distance: one row takes 0.2s, and going from y 67.5 to 270 takes
        // 202.5 / 135 · 0.2 = 0.3s.
        float time = (offset / _yPlacementOffset) * _movementTime;
        float elapsed = 0;

        while (elapsed <= time)
        {
            // Scaled Time.deltaTime is used here, unlike the popup, so this scroll depends on
            // Time.timeScale.
            elapsed += Time.deltaTime;
            _scrollContent.anchoredPosition = _scrollCurve.Lerp(start, end, elapsed / time);
            yield return null;
        }

        _isMoving = false;
        // Clearing both flags here is what lets the next press start another step.
        _movingUp = false;
        _movingDown = false;
    }
}
