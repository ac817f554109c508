using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;

public abstract class ILocalPlayWebWaitForPlayersToJoinUi : MonoBehaviourPunCallbacks
{
    public delegate void StartGameCallback();
    protected StartGameCallback _startGameCallback;

    /// <summary>
    /// Sets the method to call instead of calling gamemanager's startgame function.
    /// Used so messy invite/waiting code doesn't need to change all the games.
    /// </summary>
    /// <param name="callback"></param>
    public abstract void SetStartGameCallback(StartGameCallback callback);
    public abstract void SetActive(bool active);
    public abstract List<Player> GetPlayers();
    public abstract List<Player> GetAudience();
    public abstract void PlayerEnteredRoom(Player newPlayer);
    public abstract void PlayerLeftRoom(Player player);
    public abstract void BeginStartGameCountdown();
    public abstract void CancelStartGameCountdown();
}
