/*
 * Keeps one shared TwitchUser per chat name, keyed case-insensitively by upper-casing names.
 * GetUser creates and registers a user on first lookup, so callers always get the same instance
 * for a name.
 */
using System.Collections.Generic;
using UnityEngine;
using TwitchChatConnect.Data;
using System.Linq;

namespace TwitchChatConnect.Manager
{
    public static class TwitchUserManager
    {
        private static Dictionary<string, TwitchUser> users = new Dictionary<string, TwitchUser>();
 
        /// <summary>
        /// Returns a new list on each call, so changing the list does not change the registry.
        /// </summary>
        public static List<TwitchUser> Users { get => users.Values.ToList(); }

       
        public static TwitchUser AddUser(string username)
        {
            TwitchUser user = new TwitchUser(username);

            // The key is the upper-cased name, while the stored user keeps its original casing. If
            // the key already exists, the new object is dropped and the existing user is returned.
            username = user.Username.ToUpper();

            if (HasUser(username))
            {
                return users[username];
            }         

            users.Add(username, user);
            return user;
        }

        public static void RemoveUser(string username)
        {
            username = username.ToUpper();

            if (!HasUser(username))
            {
                return;
            }

            users.Remove(username);                     
        }

        public static bool HasUser(string username)
        {
            username = username.ToUpper();

            return users.ContainsKey(username);
        }

        public static TwitchUser GetUser(string username)
        {
            if (!HasUser(username))
            {
                return AddUser(username);
            }

            username = username.ToUpper();

            return users[username];
        }        
    }
}
