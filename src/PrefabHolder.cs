/*
 * Gives lazy, cached access to UI components that sit somewhere beneath this object, with one
 * getter per type. Each getter searches the children on first use, inactive ones included, and
 * keeps the result in its private field so later calls skip the search.
 */
using UnityEngine;

public class PrefabHolder : MonoBehaviour
{
    /// <summary>
    /// Each field stays null until its getter first finds the component.
    /// </summary>
    private GameSettingsPanelTransition _mainMenuOptionsTransition;
    private AchievementUi _achievementsUi;
    private LocalPlayWebWaitForPlayersToJoinProjectorUi _waitForPlayers;
    private TheaterTransitionAnimator _theaterTransitionAnimator;
    private RoundResultsUi _roundResultsUi;
    private LocalPlayWebPauseGame _pauseGame;
    private CreditsUi _creditsUi;
    private TwitchVoteUi _twitchVoteUi;
    private TwoSecondCountdownAnimation _twoSecondCountdown;

    /// <summary>
    /// Unity's overloaded null check treats a destroyed component as null, so a getter searches
    /// again after its cached component is destroyed. When nothing of the type exists, the getter
    /// returns null and repeats the search on the next call.
    /// </summary>
    public AchievementUi GetAchievementUi()
    {
        if (_achievementsUi == null)
        {
            // Passing true includes inactive children, so panels that start hidden are still
            // found; the first match in hierarchy order is the one cached.
            _achievementsUi = GetComponentInChildren<AchievementUi>(true);
        }
        return _achievementsUi;
    }

    public GameSettingsPanelTransition GetMainMenuOptionsTransition()
    {
        if (_mainMenuOptionsTransition == null)
        {
            _mainMenuOptionsTransition = GetComponentInChildren<GameSettingsPanelTransition>(true);
        }
        return _mainMenuOptionsTransition;
    }

    public LocalPlayWebWaitForPlayersToJoinProjectorUi GetWaitingForPlayersUi()
    {
        if (_waitForPlayers == null)
        {
            _waitForPlayers = GetComponentInChildren<LocalPlayWebWaitForPlayersToJoinProjectorUi>(true);
        }
        return _waitForPlayers;
    }

    public TheaterTransitionAnimator GetTheaterTransitionAnimator()
    {
        if (_theaterTransitionAnimator == null)
        {
            _theaterTransitionAnimator = GetComponentInChildren<TheaterTransitionAnimator>(true);
        }
        return _theaterTransitionAnimator;
    }

    public RoundResultsUi GetRoundResultsUi()
    {
        if (_roundResultsUi == null)
        {
            _roundResultsUi = GetComponentInChildren<RoundResultsUi>(true);
        }
        return _roundResultsUi;
    }

    public LocalPlayWebPauseGame GetPauseGame()
    {
        if (_pauseGame == null)
        {
            _pauseGame = GetComponentInChildren<LocalPlayWebPauseGame>(true);
        }
        return _pauseGame;
    }

    public CreditsUi GetCreditsUi()
    {
        if (_creditsUi == null)
        {
            _creditsUi = GetComponentInChildren<CreditsUi>(true);
        }
        return _creditsUi;
    }

    public TwitchVoteUi GetTwitchVoteUi()
    {
        if (_twitchVoteUi == null)
        {
            _twitchVoteUi = GetComponentInChildren<TwitchVoteUi>(true);
        }
        return _twitchVoteUi;
    }

    public TwoSecondCountdownAnimation GetTwoSecondCountdown()
    {
        if (_twoSecondCountdown == null)
        {
            _twoSecondCountdown = GetComponentInChildren<TwoSecondCountdownAnimation>(true);
        }
        return _twoSecondCountdown;
    }
}
