/*
 * Passes a confetti animation's completion on to the linked winner view.
 */
using UnityEngine;

public class RoundResultsConfetti : MonoBehaviour
{
    [SerializeField] private RoundResultsWinner _winner;

    public void ConfettiAnimationComplete()
    {
        _winner.ConfettiComplete();
    }
}
