/*
 * Lobby panel that rebuilds the list of nicknames in the current Photon room every frame. Once at
 * least three players are present, it shows the start button only to the master client, while the
 * others see a waiting label. StartGame only latches a flag, which the caller reads through
 * ShouldStartGame.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class WaitingForPlayersUi : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _playerList;
    [SerializeField]
    private TMP_Text _waitingLabel;
    [SerializeField]
    private GameObject _startGameButton;

    private bool _startGame = false;

    private void Update()
    {
        UpdatePlayerList();
        UpdateDisplay();
    }

    private void UpdatePlayerList()
    {
        // Rebuilt from scratch every frame, so joins and leaves show up without any event
        // handling.
        _playerList.text = "Players:" + "\n";
        foreach (int actorNumber in PhotonNetwork.CurrentRoom.Players.Keys)
        {
            _playerList.text += PhotonNetwork.CurrentRoom.Players[actorNumber].NickName + "\n";
        }
    }

    private void UpdateDisplay()
    {
        // Below three players, everyone sees the waiting label and nobody the start button.
        if (PhotonNetwork.CurrentRoom.PlayerCount >= 3)
        {
            _waitingLabel.text = "Esperando que el anfitrion inicie el juego";
            _waitingLabel.gameObject.SetActive(!PhotonNetwork.IsMasterClient);
            _startGameButton.gameObject.SetActive(PhotonNetwork.IsMasterClient);
        }
        else
        {
            _waitingLabel.text = "Esperando que se unan jugadores";
            _waitingLabel.gameObject.SetActive(true);
            _startGameButton.gameObject.SetActive(false);
        }
    }

    public void StartGame()
    {
        // Only the master client can latch the start flag, and once set it is never cleared here.
        if (!PhotonNetwork.IsMasterClient) { return; }
        _startGame = true;
    }

    public bool ShouldStartGame()
    {
        return _startGame;
    }
}
