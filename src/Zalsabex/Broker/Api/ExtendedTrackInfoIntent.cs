/*
 * Whether extended track info is wanted for display or as raw data.
 */
namespace Zalsabex.Broker.Api
{
    public enum ExtendedTrackInfoIntent : int
    {
        Display = 0,
        Raw = 1,
    }
}
