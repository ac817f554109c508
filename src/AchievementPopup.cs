/*
 * Shows a queued popup for each unlocked achievement and holds the titles and descriptions used
 * wherever achievements appear. AchievementUnlocked appends to a list and starts one DisplayPopup
 * coroutine if none is running. That coroutine fills the popup from the head of the list, slides
 * it on, holds it, slides it off and removes the entry, looping until the list is empty. The
 * _displaying flag keeps a second coroutine from starting while one is still working.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class AchievementPopup : Singleton<AchievementPopup>
{
    /// <summary>
    /// Each slide lasts this many unscaled seconds, whatever the curve.
    /// </summary>
    private const float _animationTime = 0.5f;
    
    [SerializeField] private RectTransform _popup;
    [SerializeField] private Image _image;
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _descriptionText;
    /// <summary>
    /// This curve shapes the slide-in.
    /// </summary>
    [SerializeField] private AnimationCurve _popupCurve;
    /// <summary>
    /// This curve shapes the slide-off.
    /// </summary>
    [SerializeField] private AnimationCurve _returnCurve;
    
    /// <summary>
    /// Both positions share x -50 and differ only in y, so the popup moves straight between -250
    /// and 48.
    /// </summary>
    private Vector2 _offScreen = new Vector2(-50f, -250f);
    private Vector2 _onScreen = new Vector2(-50f, 48f);
    /// <summary>
    /// The head of the list is the popup on screen, and it stays in the list until its slide-off
    /// ends, so new unlocks queue behind it.
    /// </summary>
    private List<Achievement> _toDisplay = new List<Achievement>();
    /// <summary>
    /// True from the start of DisplayPopup until its list is empty.
    /// </summary>
    private bool _displaying;


    private void Awake()
    {
        // Starting at the off-screen position means the first slide-in does not jump.
        _popup.anchoredPosition = _offScreen;
    }


    /// <summary>
    /// Fills text and icon for the head entry before its slide-in starts.
    /// </summary>
    private void UpdatePopupDisplay(Achievement achievement)
    {
        // Texts come from the static tables below, so an achievement without a case shows empty
        // strings.
        _titleText.text = GetAchievementDisplayName(achievement);
        _descriptionText.text = GetAchievementDescription(achievement);

        // The icon holder returns null for an unmapped achievement, which leaves the Image without
        // a sprite.
        _image.sprite = AchievementIconHolder.Instance.GetUnlockedImage(achievement);
        
        // The popup is switched on for every entry, but nothing here switches it off; after a
        // slide-off it rests at the off-screen position.
        _popup.gameObject.SetActive(true);
    }
    
    
    public void AchievementUnlocked(Achievement achievement)
    {
        // Duplicates are not filtered, so the same achievement added twice is shown twice.
        _toDisplay.Add(achievement);

        // While a run is active, its while loop picks up the new entry, so no second coroutine is
        // needed.
        if (!_displaying)
        {
            StartCoroutine(DisplayPopup());
        }
    }

    
    private IEnumerator DisplayPopup()
    {
        // StartCoroutine runs this synchronously up to the first yield, so the flag is already set
        // when AchievementUnlocked returns.
        _displaying = true;
        
        while (_toDisplay.Count > 0)
        {
            // Always the oldest queued unlock.
            UpdatePopupDisplay(_toDisplay[0]);
            
            // Yielding the nested coroutine waits until the slide-in has fully finished.
            yield return StartCoroutine(AnimatePopup(_offScreen, _onScreen, _popupCurve));
            
            // Holds the popup on screen for 2 seconds, requested through Yielders.GetRealtime.
            yield return Yielders.GetRealtime(2f);
            
            // The slide-off runs from on-screen back to off-screen with its own curve.
            yield return StartCoroutine(AnimatePopup(_onScreen, _offScreen, _returnCurve));

            // Removal comes only after the slide-off, so index 0 is the shown achievement for the
            // whole cycle.
            _toDisplay.RemoveAt(0);

            // The 1-second gap is added only between popups, not after the last one.
            if (_toDisplay.Count > 0)
            {
                yield return Yielders.GetRealtime(1f);
            }
        }

        // Cleared once the list is empty, so the next unlock starts a new run.
        _displaying = false;
    }

    
    /// <summary>
    /// Moves the popup from start to end along the given curve over _animationTime, advancing one
    /// step per frame.
    /// </summary>
    private IEnumerator AnimatePopup(Vector2 start, Vector2 end, AnimationCurve curve)
    {
        float elapsed = 0f;

        // Unscaled time is used, so popups still animate while Time.timeScale is zero.
        while (elapsed <= _animationTime)
        {
            elapsed += Time.unscaledDeltaTime;
            // elapsed grows before it is used, so the first frame is already past start and the
            // last frame passes a fraction above 1, e.g. 0.51 / 0.5 = 1.02.
            _popup.anchoredPosition = curve.Lerp(start, end, elapsed / _animationTime);
            yield return null;
        }
    }

    
    /// <summary>
    /// Every Achievement value needs a case here and in GetAchievementDescription; for example,
    /// COMPLETED_70_GAMES gives "Technirama".
    /// </summary>
    public static string GetAchievementDisplayName(Achievement achievement)
    {
        switch (achievement)
        {
            case Achievement.COMPLETED_FIRST_GAME:
                return "In the Can";
            case Achievement.MAX_PLAYERS:
                return "Full House";
            case Achievement.MAX_AUDIENCE:
                return "Blockbuster";
            case Achievement.NO_VOTES:
                return "Snubbed";
            case Achievement.ALL_VOTES:
                return "Toast of the Town";
            case Achievement.SAME_PLAYERS_2_GAMES:
                return "Cameo";
            case Achievement.SAME_PLAYERS_5_GAMES:
                return "Ensemble";
            case Achievement.SAME_PLAYERS_10_GAMES:
                return "Rat Pack";
            case Achievement.COMPLETED_8_GAMES:
                return "Super 8";
            case Achievement.COMPLETED_16_GAMES:
                return "16mm";
            case Achievement.COMPLETED_35_GAMES:
                return "35mm";
            case Achievement.COMPLETED_70_GAMES:
                return "Technirama";
            case Achievement.WIN_GAME_BY_2X:
                return "Scene Stealer";
            case Achievement.WIN_3_GAMES_IN_ROW:
                return "Break Out";
            case Achievement.WIN_EVERY_ROUND:
                return "Hollywood Darling";
            case Achievement.WORST_TO_FIRST:
                return "The Comeback Kid";
            case Achievement.ONE_WORD_WINNER:
                return "Tagline";
            case Achievement.BAD_WORD_FILTER:
                return "Moppet";
            case Achievement.MAX_ROUNDS:
                return "Contract Player";
            case Achievement.EVERY_WORD_STARTS_SAME_LETTER:
                return "Art House";
            case Achievement.WIN_ROUND_LONG_RESPONSE:
                return "Auteur";
            case Achievement.SUBMIT_FIRST_DUB:
                return "And We're Rolling";
            case Achievement.NO_VOTES_ALL_GAME:
                return "Blacklisted";
            case Achievement.WIN_ROUND_TIE:
                return "Second Banana";
            case Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE:
                return "Doppelganger";
            case Achievement.LAST_SECOND_RESPONSE:
                return "Nail-Biter";
            case Achievement.QUICK_DUB_RESPONSE:
                return "Rushes";
            case Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE:
                return "One Hit Wonder";
            case Achievement.INLINE_SFX:
                return "Foley Artist";
            case Achievement.USE_DEVS_NAME:
                return "Bio-pic";
        }

        // Reached for any value that has no case above.
        return "";
    }
    
    
    /// <summary>
    /// Gives the description shown under each title in both the popup and the list, one case per
    /// value, like the titles.
    /// </summary>
    public static string GetAchievementDescription(Achievement achievement)
    {
        switch (achievement)
        {
            case Achievement.COMPLETED_FIRST_GAME:
                return "Finish your first game";
            case Achievement.MAX_PLAYERS:
                return "Play a game with max players";
            case Achievement.MAX_AUDIENCE:
                return "Play a game with max audience";
            case Achievement.NO_VOTES:
                return "Receive no votes in a round";
            case Achievement.ALL_VOTES:
                return "Receive all of the votes in a round";
            case Achievement.SAME_PLAYERS_2_GAMES:
                return "Play two games in a row with the same players";
            case Achievement.SAME_PLAYERS_5_GAMES:
                return "Play five games in a row with the same players";
            case Achievement.SAME_PLAYERS_10_GAMES:
                return "Play ten games in a row with the same players";
            case Achievement.COMPLETED_8_GAMES:
                return "Play 8 Games";
            case Achievement.COMPLETED_16_GAMES:
                return "Play 16 Games";
            case Achievement.COMPLETED_35_GAMES:
                return "Play 35 Games";
            case Achievement.COMPLETED_70_GAMES:
                return "Play 70 Games";
            case Achievement.WIN_GAME_BY_2X:
                return "Win a game with double the points of second place";
            case Achievement.WIN_3_GAMES_IN_ROW:
                return "Win 3 games in a row";
            case Achievement.WIN_EVERY_ROUND:
                return "Win every round of a game";
            case Achievement.WORST_TO_FIRST:
                return "Win a game after being in last place at the start of the last round";
            case Achievement.ONE_WORD_WINNER:
                return "Win a round with a one word answer";
            case Achievement.BAD_WORD_FILTER:
                return "Play a game with the bad word filter on";
            case Achievement.MAX_ROUNDS:
                return "Complete a game with the max number of rounds";
            case Achievement.EVERY_WORD_STARTS_SAME_LETTER:
                return "Submit a dub where every word starts with the same letter";
            case Achievement.WIN_ROUND_LONG_RESPONSE:
                return "Win a round with a dub that is at least 90 characters long";
            case Achievement.SUBMIT_FIRST_DUB:
                return "Submit your first dub";
            case Achievement.NO_VOTES_ALL_GAME:
                return "Get no votes an entire game";
            case Achievement.WIN_ROUND_TIE:
                return "Tie for the highest score in a round";
            case Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE:
                return "Multiple people enter the same dub";
            case Achievement.LAST_SECOND_RESPONSE:
                return "Submit a dub at the last second";
            case Achievement.QUICK_DUB_RESPONSE:
                return "Submit a dub within 5 seconds";
            case Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE:
                return "Win multiple rounds of a game with the same dub";
            case Achievement.INLINE_SFX:
                return "Use a sound effect in your dub";
            case Achievement.USE_DEVS_NAME:
                return "Use a developer's name in the response";
        }

        // A value with no case in either table shows an empty title and an empty description.
        return "";
    }
}
