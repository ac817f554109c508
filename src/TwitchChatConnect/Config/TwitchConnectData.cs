/*
 * ScriptableObject asset, creatable from the TwitchChatConnect asset menu, that stores one
 * connection config so the settings live in a project asset.
 */
using UnityEngine;
using TwitchChatConnect.Config;

namespace TwitchChatConnect.Config
{
    [CreateAssetMenu(fileName = "TwitchConnectData", menuName = "TwitchChatConnect/TwitchConnectData", order = 1)]
    public class TwitchConnectData : ScriptableObject
    {
        [SerializeField] private TwitchConnectConfig twitchConnectConfig;

        public TwitchConnectConfig TwitchConnectConfig => twitchConnectConfig;
    }
}
