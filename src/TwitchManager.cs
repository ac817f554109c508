/*
 * Connects the game to a Twitch channel's chat, turns chat text and !vote commands into votes for
 * the local-play game manager, and posts messages back. The channel comes from saved settings, and
 * the token comes from save data or the config asset. Failed connections retry a limited number of
 * times, and the first authentication failure triggers one download of a fresh token, which is
 * saved and used to reconnect. A message sent while disconnected is stored and posted once the
 * connection callback fires. Helix API calls look up the user for a token and send a follow
 * request for a newly set channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;
using UnityEngine;
using UnityEngine.Networking;
using DownloadHandler = UnityEngine.Networking.DownloadHandler;

[Serializable]
public class TwitchUserData
{
    /// <summary>
    /// Shape of a Helix users response for JsonUtility; callers here read only the first entry.
    /// </summary>
    public TwitchUserInfo[] data;
}

[Serializable]
public class TwitchUserInfo
{
    public string id;
    public string display_name;
}

public class TwitchManager : Singleton<TwitchManager>
{
    /// <summary>
    /// Body of the follow POST, serialized with JsonUtility, so the field names become the JSON
    /// keys.
    /// </summary>
    [Serializable]
    private class FollowRequest
    {
        public string to_id;
        public string from_id;
    }

    /// <summary>
    /// Caps both reconnect attempts after errors and send attempts per message; with RECONNECT_WAIT
    /// at 0.1 s, a failing send loop gives up after about 2 s.
    /// </summary>
    private const int MAX_CONNECTION_ATTEMPTS = 20;
    private const float RECONNECT_WAIT = 0.1f;

    private int _connectRetryCount;
    private string _channelName;
    private string _userToken;
    /// <summary>
    /// Set when a token download starts and never reset, so later authentication failures go
    /// through the normal retry path instead of downloading again.
    /// </summary>
    private bool _checkedS3Token;

    /// <summary>
    /// Message to post after the next successful connection; null means the default welcome is sent
    /// instead.
    /// </summary>
    private string _disconnectedSendMessage;

    [SerializeField] private TwitchConnectData _initTwitchConnectData;

    private void Start()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);

        _userToken = _initTwitchConnectData.TwitchConnectConfig.UserToken;
        string savedToken = SaveDataManager.Instance.GetSaveData().twitchChatAccessToken;
        
        // A saved token that is not blank overrides the one in the config asset.
        if (!string.IsNullOrWhiteSpace(savedToken))
        {
            _userToken = savedToken;
        }
    }

    public void SetTwitchChannel(string channelName)
    {
        // Only a changed channel is saved and followed, and this method does not connect.
        if (SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel == channelName) return;
        
        SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel = channelName;
        SaveDataManager.Instance.Save();
        StartCoroutine(FollowChannel(channelName));
    }

    public void ConnectToChannel()
    {
        // Resets the retry counter and the pending message so each explicit connect starts with a
        // fresh attempt budget.
        _disconnectedSendMessage = null;
        _connectRetryCount = 0;
        _channelName = SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel;
        
        if (string.IsNullOrWhiteSpace(_channelName)) return;

        if (!SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup()) return;
        
        ConnectToChannelInternal();
    }

    private void ConnectToChannelInternal()
    {
        Debug.Log("Conectando al canal de Twitch: " + _channelName);
        try
        {
            // The channel name is lower-cased and the token is sent with an oauth: prefix.
            TwitchConnectConfig config = new TwitchConnectConfig(_initTwitchConnectData.TwitchConnectConfig.Username,
                "oauth:" + _userToken,
                _channelName.ToLower());
        
            TwitchChatClient.instance.Init(config, TwitchChatConnected, TwitchChatConnectionError);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // An exception during Init goes through the same error handler, so it counts toward
            // the retries.
            TwitchChatConnectionError("Exception in Init");
        }
    }

    private IEnumerator ConnectToChannelDelayed()
    {
        yield return Yielders.Get(RECONNECT_WAIT);
        ConnectToChannelInternal();
    }

    private void TwitchChatConnected()
    {
        Debug.Log("Conectado al chat de Twitch");
        // Handlers are added on each successful connect; Disconnect clears them by assigning null.
        TwitchChatClient.instance.onChatMessageReceived += MessageReceived;
        TwitchChatClient.instance.onChatCommandReceived += CommandReceived;

        if (_disconnectedSendMessage != null)
        {
            SendMessage(_disconnectedSendMessage);
            return;
        }
        SendMessage("Bienvenidos a What The Dub?!");
    }

    private void TwitchChatConnectionError(string message)
    {
        Debug.LogError("No se puede conectar al chat de Twitch: " + message);
        // Only the first error whose text contains the authentication-failure phrase starts a
        // token download, and that path returns without counting a retry.
        if (!_checkedS3Token)
        {
            //if it failed to connect, maybe the access token is expired
            //check for a new one that might have been renewed
            if (message != null && message.ToLower().Contains("autenticacion fallida"))
            {
                StartCoroutine(PullTwitchTokenFromS3());
                return;
            }
        }
        
        _connectRetryCount++;
        
        // Example: the 21st error raises the count to 21, which is above 20, so no further attempt
        // is scheduled.
        if (_connectRetryCount > MAX_CONNECTION_ATTEMPTS) return;
        
        StartCoroutine(ConnectToChannelDelayed());
    }

    private IEnumerator PullTwitchTokenFromS3()
    {
        Debug.Log("Comprobando token actualizado");
        _checkedS3Token = true;
        // Make an HTTP GET request to retrieve the file from S3
        using UnityWebRequest webRequest = UnityWebRequest.Get("https://token-bucket.example/bot-access-token.txt");
        yield return webRequest.SendWebRequest();

        // After a failed download no reconnect is made, and since _checkedS3Token is already set,
        // later authentication errors use plain retries.
        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(webRequest.error);
            yield break;
        }

        // A blank response keeps the current token and does not reconnect.
        string parsedToken = webRequest.downloadHandler.text;
        if (!string.IsNullOrWhiteSpace(parsedToken))
        {
            _userToken = parsedToken;
            SaveDataManager.Instance.GetSaveData().twitchChatAccessToken = _userToken;
            SaveDataManager.Instance.Save();
            ConnectToChannelInternal();
        }
    }

    public void CheckAndReconnect()
    {
        try
        {
            if (!SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup()) return;
            
            // Reconnects only when the client is not both connected and authenticated.
            if (TwitchChatClient.instance.IsConnected() && TwitchChatClient.instance.IsAuthenticated()) return;
            
            StartCoroutine(DelayedReconnect());
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private IEnumerator DelayedReconnect()
    {
        // Disconnects first and waits a second, then calls ConnectToChannel, which resets retries
        // and reads the channel from settings again.
        Disconnect();
        
        yield return Yielders.Get(1f);
        
        ConnectToChannel();
    }

    public void SendMessage(string message)
    {
        if (!SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup()) return;
        
        if (ReconnectAfterDisconnect(message)) return;
        
        StartCoroutine(SendMessageRoutine(message));
    }

    private bool ReconnectAfterDisconnect(string resendMessage = null)
    {
        // When disconnected, the message is kept and sent later by TwitchChatConnected; returning
        // true tells the caller to skip sending now.
        if (TwitchChatClient.instance.IsConnected()) return false;

        _connectRetryCount = 0;
        _disconnectedSendMessage = resendMessage;
        ConnectToChannelInternal();
        return true;
    }

    private IEnumerator SendMessageRoutine(string message)
    {
        bool wasSent = false;
        
        // Tries up to MAX_CONNECTION_ATTEMPTS times, 0.1 s apart, and an exception counts as a
        // failed try. If none succeeds, ReconnectAfterDisconnect runs with no stored message,
        // which reconnects only if the client reports it is disconnected.
        for (int i = 0; i < MAX_CONNECTION_ATTEMPTS; i++)
        {
            try
            {
                wasSent = TwitchChatClient.instance.SendChatMessage(message);
                if (wasSent) yield break;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            yield return Yielders.Get(RECONNECT_WAIT);
        }

        if (!wasSent)
        {
            ReconnectAfterDisconnect();
        }
    }

    public void Disconnect()
    {
        TwitchChatClient.instance.Disconnect();
        TwitchChatClient.instance.onChatMessageReceived = null;
        TwitchChatClient.instance.onChatCommandReceived = null;
    }

    private void MessageReceived(TwitchChatMessage chatMessage)
    {
        // Every chat line is passed on as a vote after it is lower-cased and trimmed, a leading
        // "vote" word is dropped and every '#' is removed. Example: "Vote #2" becomes "2".
        string msg = chatMessage.Message.ToLower().Trim();
        if (msg.StartsWith("vote"))
        {
            msg = msg.Substring(4).Trim();
        }
        msg = msg.Replace("#", "").Trim();
        
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.OnTwitchChatVote(chatMessage.User, msg);
    }

    private void CommandReceived(TwitchChatCommand chatCommand)
    {
        string msg = chatCommand.Message.ToLower().Trim();
        // Only !vote commands count; for example "!Vote 3" yields "3" after the five-character
        // prefix is removed.
        if (!msg.StartsWith("!vote"))
        {
            return;
        }

        string vote = msg.Substring(5).Trim();
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.OnTwitchChatVote(chatCommand.User, vote);
    }

    public delegate void OnRetrieveTwitchUser(TwitchUserInfo userData);
    public void GetChannelForToken(string token, OnRetrieveTwitchUser callback)
    {
        StartCoroutine(GetChannelForTokenRoutine(token, callback));
    }
    
    private IEnumerator GetChannelForTokenRoutine(string token, OnRetrieveTwitchUser callback)
    {
        // A blank token or a request error reports null to the callback. Otherwise the first user
        // in the response is passed on, and an empty array or a parse failure also ends in null
        // through the catch.
        if (string.IsNullOrWhiteSpace(token))
        {
            callback(null);
            yield break;
        }
        
        Hashtable headers = new Hashtable();
        headers.Add("Authorization", "Bearer " + token.ToLower());
        headers.Add("Client-Id", WtdConstants.TWITCH_CLIENT_ID);
        WWW www = new WWW("https://api.twitch.tv/helix/users/", null, headers);
        yield return www;

        if (www.error != null)
        {
            callback(null);
            yield break;
        }

        try
        {
            TwitchUserData responseData = JsonUtility.FromJson<TwitchUserData>(www.text);
            callback(responseData.data[0]);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            callback(null);
        }
    }
    
    private IEnumerator FollowChannel(string channelName)
    {
        Hashtable headers = new Hashtable();
        // Uses the config asset's token, not the saved one, for both the lookup and the follow
        // request.
        headers.Add("Authorization", "Bearer " + _initTwitchConnectData.TwitchConnectConfig.UserToken);
        headers.Add("Client-Id", WtdConstants.TWITCH_CLIENT_ID);
        WWW www = new WWW("https://api.twitch.tv/helix/users/?login=" + Uri.EscapeDataString(channelName), null, headers);
        yield return www;

        if (www.error != null)
        {
            yield break;
        }
        
        TwitchUserData responseData = JsonUtility.FromJson<TwitchUserData>(www.text);
        // An empty data array means no matching user was found, so no follow is sent.
        if (responseData.data.Length == 0)
        {
            yield break;
        }

        FollowRequest request = new FollowRequest()
        {
            to_id = responseData.data[0].id,
            from_id = "YOUR_TWITCH_USER_ID", //This is WTD's user ID
        };

        using UnityWebRequest uwr = new UnityWebRequest("https://api.twitch.tv/helix/users/follows", "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(JsonUtility.ToJson(request));
        uwr.uploadHandler = new UploadHandlerRaw(bodyRaw);
        uwr.downloadHandler = new DownloadHandlerBuffer();
        uwr.SetRequestHeader("Content-Type", "application/json");
        uwr.SetRequestHeader("Authorization", "Bearer " + _initTwitchConnectData.TwitchConnectConfig.UserToken);
        uwr.SetRequestHeader("Client-Id", WtdConstants.TWITCH_CLIENT_ID);
        
        // The response is not inspected; the coroutine ends once the request finishes.
        yield return uwr.SendWebRequest();
    }
}
