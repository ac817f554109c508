/*
 * Holds one chat message's sender and text, fixed at construction, plus a Bits count kept as a
 * writable public field.
 */
namespace TwitchChatConnect.Data
{
    public class TwitchChatMessage
    {
        public TwitchUser User { get; }
        public string Message { get; }
        public int Bits;

        public TwitchChatMessage(TwitchUser user,  string message, int bits)
        {
            this.Message = message;
            this.User = user;
            this.Bits = bits;
        }
    }
}
