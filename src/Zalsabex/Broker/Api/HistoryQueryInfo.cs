using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Disposable: dispose it to release the remote query and stop its change events.
    /// </summary>
    [ByRef]
    public interface HistoryQueryInfo : IDisposable, IChanged<HistoryQueryInfo>
    {
        /// <summary>
        /// histogram of when songs were played
        /// </summary>
        DataList<HistogramItem<NullDate>>     PlayDate         { get; }
    }
}
