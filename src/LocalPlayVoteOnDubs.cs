/*
 * Shows each other player's submitted dub on a vote button in random order and sends the chosen
 * dub's user id as the vote. SetupVoting leaves out the local player's own submission, so no one
 * can vote for themselves. Buttons past the dub count are hidden, and dubs past the button count
 * get no button. ButtonClicked maps the button index into the same shuffled list, so SetupVoting
 * must run first.
 */
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class LocalPlayVoteOnDubs : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.Button[] _buttons = default;
    [SerializeField] private TMP_Text[] _buttonText = default;
    [SerializeField] private TMP_Text _infoText = default;

    private System.Collections.Generic.List<SubmittedDubOld> _submittedDubs;

    public void SetupVoting(System.Collections.Generic.List<SubmittedDubOld> submittedDubs)
    {
        _submittedDubs = submittedDubs.Where(x => x.userId != PhotonNetwork.LocalPlayer.UserId).ToList();
        _submittedDubs.Shuffle();

        for (var i = 0; i < _buttons.Length; i++)
        {
            if (i >= _submittedDubs.Count)
            {
                _buttons[i].gameObject.SetActive(false);
            }
            else
            {
                _buttons[i].gameObject.SetActive(true);
                _buttonText[i].text = _submittedDubs[i].dub;
            }
        }

        if (_submittedDubs.Count > 0)
        {
            _infoText.text = "Voting Time!";
        }
        else
        {
            _infoText.text = "Waiting for Players to Vote";
        }

        gameObject.SetActive(true);
    }

    public void ButtonClicked(int index)
    {
        LocalPlayGameManager.Instance.SubmitVote(_submittedDubs[index].userId);

        _infoText.text = "Waiting for Players to Vote";

        // Hiding every button after one click limits each player to a single vote per SetupVoting
        // call.
        for (var i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].gameObject.SetActive(false);
        }
    }
}
