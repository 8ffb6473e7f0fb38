namespace Messaging
{
    /// <summary>
    /// What the message clients ask of a message before they log it.
    /// </summary>
    public static class MessageHelper
    {
        /// <summary>
        /// A muted message (Ping, Pong) is too frequent to be worth logging.
        /// </summary>
        public static bool IsMuted(IMessage m)
        {
            return m is IMutedMessage;
        }
    }
}
