/*
 * Pairs a value of type T with an integer Count for browsing.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface HistogramBrowserItem<T> : Api.BrowserItem {
        T       Value         { get; }
        int     Count         { get; }
    }
}
