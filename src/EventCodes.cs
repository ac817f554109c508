/*
 * Photon event codes outside LocalPlayWebGameManager.LocalPlayEventType: the moderation code both
 * sides use, and the code the LocalPlay app host sends when a game ends with a winner.
 */
public static class GameEventRaiser
{
    public enum ClientCodes
    {
        CLIENT_MODERATION = (int)LocalPlayWebGameManager.LocalPlayEventType.ModerationEvent
    }
}

public static class PunConstants
{
    public enum PunEvents
    {
        /// <summary>
        /// Carries the winner's user id to the other players; the first code after ModerationEvent.
        /// </summary>
        LOCAL_PLAY_SAVE_HISTORY = 152
    }
}
