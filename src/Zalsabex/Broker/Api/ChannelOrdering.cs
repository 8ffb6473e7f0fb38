/*
 * Sort orders for channel lists, including None for no specific ordering.
 */
namespace Zalsabex.Broker.Api
{
    public enum ChannelOrdering : int
    {
        Name = 0,
        MostPlayed = 1,
        ImportDate = 2,
        LastPlayed = 3,
        None = 4,
    }
}
