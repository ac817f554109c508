/*
 * Lobby panel that, on the host, lists the joined players, greets each new name by text-to-speech
 * and shows the start button once the room holds four players. Other clients only see a waiting
 * message. Update redraws all of this every frame. StartGame silences speech, then runs the
 * callback set through SetStartGameCallback when there is one, or else the game manager's
 * StartGame.
 */
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using Crosstales.RTVoice;
using System.Collections.Generic;

public class LocalPlayWaitForPlayersToJoinUi : MonoBehaviour
{
    [SerializeField] private TMP_Text _playerList = default;
    [SerializeField] private TMP_Text _waitingLabel = default;
    [SerializeField] private GameObject _startGameButton = default;

    public delegate void StartGameCallback();
    public StartGameCallback _startGameCallback;

    /// <summary>
    /// Sets the method to call instead of calling gamemanager's startgame function.
    /// Used so messy invite/waiting code doesn't need to change all the games.
    /// </summary>
    /// <param name="callback"></param>
    public void SetStartGameCallback(StartGameCallback callback) {
        _startGameCallback = callback; 
    }

    private void Update() {
        if (!LocalPlayGameManager.Instance.IsServer())
        {
            _waitingLabel.gameObject.SetActive(true);
            _waitingLabel.text = "Waiting for host to start game";
            _startGameButton.gameObject.SetActive(false);
            _playerList.gameObject.SetActive(false);
            return;
        }
        
        UpdatePlayerList();
        UpdateDisplay();
    }

    /// <summary>
    /// Names already greeted are kept across frames, so each unique name is spoken only once even
    /// though the list is rebuilt every frame.
    /// </summary>
    private List<string> _welcomedList = new List<string>();

    private void UpdatePlayerList()
    {
        var playerCount = PhotonNetwork.CurrentRoom.Players.Count;

        // A room holding only the host has no one to list.
        if (playerCount == 1)
        {
            _playerList.gameObject.SetActive(false);
            return;
        }

        _playerList.gameObject.SetActive(true);
        _playerList.text = "Players:\n";

        List<string> names = new List<string>();

        foreach (var key in PhotonNetwork.CurrentRoom.Players.Keys)
        {
            var player = PhotonNetwork.CurrentRoom.Players[key];

            // The host is left out of its own list.
            if (PhotonNetwork.LocalPlayer.UserId == player.UserId) continue;

            string name = player.NickName;
            string uniqueName = name;
            int testCount = 1;
            // Duplicate nicknames get a number suffix: three players named Sam become Sam, Sam 1
            // and Sam 2, and the new nickname is written back to that player.
            while (names.Contains(uniqueName))
            {
                uniqueName = name + " " + testCount;
                testCount++;
            }
            if (name != uniqueName) {
                player.NickName = uniqueName;
            }

            _playerList.text += uniqueName + "\n";
            names.Add(uniqueName);

            if (!_welcomedList.Contains(uniqueName)) {
                _welcomedList.Add(uniqueName);

                string[] greetings = new string[] { "Welcome", "Hello", "How's it going" };
                var greeting = greetings[Random.Range(0,greetings.Length)];

                Speaker.Instance.SpeakNative(greeting + " " + uniqueName, null, 1f, 1, 1);
            }
        }
    }

    private void UpdateDisplay()
    {
        // PlayerCount includes the host, so three joiners plus the host are enough to show the
        // start button.
        if (PhotonNetwork.CurrentRoom.PlayerCount >= 4)
        {
            _waitingLabel.gameObject.SetActive(false);
            _startGameButton.gameObject.SetActive(true);
        }
        else
        {
            _waitingLabel.gameObject.SetActive(true);
            _waitingLabel.text = "Waiting for Players to Join";
            _startGameButton.gameObject.SetActive(false);
        }
    }

    public void StartGame()
    {
        Speaker.Instance.Silence();
        
        if (_startGameCallback != null) {
            _startGameCallback.Invoke();
            return;
        }
        
        LocalPlayGameManager.Instance.StartGame();
    }
}
