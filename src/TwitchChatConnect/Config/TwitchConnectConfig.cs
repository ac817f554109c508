/*
 * Serializable chat connection settings (username, token and channel) that can be edited in the
 * inspector and read through getters.
 */
using UnityEngine;

namespace TwitchChatConnect.Config
{
    [System.Serializable]
    public class TwitchConnectConfig
    {
        [SerializeField]
        private string username;

        [SerializeField]
        private string userToken;

        [SerializeField]
        private string channelName;

        public string Username => username;
        public string UserToken => userToken;
        public string ChannelName => channelName;

        public TwitchConnectConfig(string username, string userToken, string channelName)
        {
            this.username = username;
            this.userToken = userToken;
            this.channelName = channelName;
        }

        public bool IsValid()
        {
            // True only when all three values are non-empty; a blank token alone makes this false.
            return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(UserToken) && !string.IsNullOrEmpty(ChannelName);
        }
    }
}
