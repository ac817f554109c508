/*
 * Splits a chat message on spaces into a command word and lower-cased parameters with every @
 * removed.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace TwitchChatConnect.Data
{
    public class TwitchChatCommand : TwitchChatMessage
    {
        public string Command { get; }
        public string[] Parameters { get; }

        
        public TwitchChatCommand(TwitchUser user, string message, int bits) : base(user, message, bits)
        {
            // For "!vote @Bob", Command is "!vote" and Parameters is ["bob"]; the command keeps
            // its case.
            string[] split = message.Split(' ');
            this.Parameters = new string[split.Length - 1];
            this.Command = split[0];
            for (var i = 1; i < split.Length; i++)
            {
                Parameters[i - 1] = Regex.Replace(split[i].ToLower(), "@", "");
            }
        }  
    }
}
