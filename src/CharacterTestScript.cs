/*
 * Developer scene for the theater transition screen, run against six fixed players with preset
 * colors. For each transition name, the coroutine starts the animator and then removes one random
 * player from the waiting list every second, passing the shrinking list to UpdateWaiting. When the
 * list is empty, the countdown label is cleared and the coroutine idles every frame from then on.
 * A separate coroutine can count a label down from 45 while _countdown is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterTestScript : MonoBehaviour
{
    [SerializeField] private TheaterTransitionAnimator _transition;

    private List<PlayerAndColor> players = new List<PlayerAndColor>
    {
        new PlayerAndColor("1", "Avery", GameDataHelper.playerColorsOptions[0]),
        new PlayerAndColor("2", "Blair", GameDataHelper.playerColorsOptions[1]),
        new PlayerAndColor("3", "Corey", GameDataHelper.playerColorsOptions[2]),
        new PlayerAndColor("4", "Devon", GameDataHelper.playerColorsOptions[3]),
        new PlayerAndColor("5", "Ellis", GameDataHelper.playerColorsOptions[4]),
        new PlayerAndColor("6", "New Guy", GameDataHelper.playerColorsOptions[5])
    };

    private bool _countdown;

    void Start()
    {
        // The animator is hidden at first and is expected to show itself when StartTransition is
        // called.
        _transition.gameObject.SetActive(false);
        StartCoroutine(TestIt());
    }

    private IEnumerator TestIt()
    {
        var transitions = new[] {"EnterDub", "Vote"};
        for (var i = 0; i < transitions.Length; i++)
        {
            var transition = transitions[i];
            yield return Yielders.Get(1f);
            
            var playerIds = new List<string>();
            foreach (var playerAndColor in players)
            {
                playerIds.Add(playerAndColor.playerId);
            }
            
            _transition.StartTransition(transition, players, null);
            _countdown = true;
            StartCoroutine(Countdown());
            
            while (playerIds.Count > 0)
            {
                yield return Yielders.Get(1f);
                // Removing at a random index makes players finish in a different order on each
                // run.
                playerIds.RemoveAt(Random.Range(0, playerIds.Count));
                _transition.UpdateWaiting(playerIds, true, true);
            }
            yield return Yielders.Get(1f);
            _countdown = false;
            _transition.UpdateCountdown(null);
            while (true)
            {
                yield return null;
            }
        }
    }
    
    private IEnumerator Countdown()
    {
        var countdown = 45;
        while (_countdown)
        {
            _transition.UpdateCountdown("" + countdown);
            yield return Yielders.Get(1f);
            countdown--;
        }
    }
}
