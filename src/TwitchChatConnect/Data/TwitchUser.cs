/*
 * Chat user identified by name, whose id, display name and subscriber flag stay unset until
 * SetData fills them in.
 */
namespace TwitchChatConnect.Data
{
    public class TwitchUser
    {
        public string Username { get; private set; }
        public string Id { get; private set; }
        public bool IsSub { get; private set; }

        private string _displayName;

        public string DisplayName
        {
            get
            {
                // Falls back to the username while no display name, or a null one, has been set.
                return _displayName ?? Username;
            }
        }

        public TwitchUser(string username)
        {
            this.Username = username;
        }

        public void SetData(string id, string displayName, bool isSub)
        {
            _displayName = displayName;
            IsSub = isSub;
            Id = id;
        }        
    }    
}
