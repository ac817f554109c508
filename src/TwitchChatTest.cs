/*
 * Connects to Twitch chat with a fixed config through TwitchChatClient and logs any error message.
 * On success it logs each received chat message as display name and text. The message handler is
 * attached only in OnSuccess, so nothing is logged before the connection succeeds.
 */
using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;
using UnityEngine;

public class TwitchChatTest : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Debug.Log("Calling Init");
        TwitchConnectConfig config = new TwitchConnectConfig("TestUser", "oauth:YOUR_OAUTH_TOKEN", "test_channel");
        TwitchChatClient.instance.Init(config, OnSuccess, OnError);
    }

    void OnSuccess()
    {
        Debug.Log("Connected to twitch");
        TwitchChatClient.instance.onChatMessageReceived += MessageReceived;
    }

    void OnError(string message)
    {
        Debug.Log("Error connecting to twitch - " + message);
    }

    void MessageReceived(TwitchChatMessage message)
    {
        Debug.Log(message.User.DisplayName + ": " + message.Message);
    }
}
