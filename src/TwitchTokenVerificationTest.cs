/*
 * Checks on start whether the token in the config asset can log into a fixed test channel's chat.
 * If it fails, it downloads a token from a remote text file and tries again with that token. Each
 * outcome is only logged; nothing is saved and nothing is retried beyond this second attempt.
 */
using System.Collections;
using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using UnityEngine;
using UnityEngine.Networking;

public class TwitchTokenVerificationTest : MonoBehaviour
{
    [SerializeField] private TwitchConnectData _initTwitchConnectData;

    private void Start()
    {
        TwitchConnectConfig config = new TwitchConnectConfig(_initTwitchConnectData.TwitchConnectConfig.Username,
            "oauth:" + _initTwitchConnectData.TwitchConnectConfig.UserToken,
            "examplestreamer");

        TwitchChatClient.instance.Init(config, StoredTokenConnected, StoredTokenError);
    }

    private void StoredTokenConnected()
    {
        Debug.Log("Connected with prefab token");
    }
    
    private void StoredTokenError(string message)
    {
        Debug.Log("Prefab Token Failed - " + message);
        StartCoroutine(PullTwitchTokenFromS3());
    }
    
    private IEnumerator PullTwitchTokenFromS3()
    {
        Debug.Log("Checking for updated token");
        // Make an HTTP GET request to retrieve the file from S3
        UnityWebRequest webRequest = UnityWebRequest.Get("https://token-bucket.example/bot-access-token.txt");
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(webRequest.error);
            yield break;
        }

        string parsedToken = webRequest.downloadHandler.text;
        if (!string.IsNullOrWhiteSpace(parsedToken))
        {
            Debug.Log("Got S3 Token");
            // The username and channel match the first attempt, so only the token differs between
            // the two tries.
            TwitchConnectConfig config = new TwitchConnectConfig(_initTwitchConnectData.TwitchConnectConfig.Username,
                "oauth:" + parsedToken,
                "examplestreamer");

            TwitchChatClient.instance.Init(config, S3TokenConnected, S3TokenError);
        }
    }
    
    private void S3TokenConnected()
    {
        Debug.Log("Connected with S3 token");
    }
    
    private void S3TokenError(string message)
    {
        Debug.Log("S3 Token Failed - " + message);
    }
}
