namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Describes the service from which a channel is derived
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Values are implicit, so reordering or inserting members changes them.
        /// </summary>
        Rhapsody,
        Deezer,
        Local,
    }
}
