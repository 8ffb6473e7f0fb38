/*
 * Load progress of a BrowserItem, where Failed is a state separate from Unloaded.
 */
namespace Zalsabex.Broker.Api
{
    public enum BrowserItemLoadState : int
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }
}
