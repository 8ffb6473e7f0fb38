/*
 * Common shape of browsable entries: a load state, a sort key and a Changed event.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface BrowserItem
    {
        bool IsLoaded { get; }
        BrowserItemLoadState LoadState { get; }
        string SortKey { get; }
        event Action<BrowserItem> Changed;
    }
}
