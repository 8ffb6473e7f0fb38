/*
 * Identifies a play by its broker Guid and long HistoryPlayId and links it to its Broker and
 * TrackBase.
 */
using System;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Api {
    public interface HistoryPlayBase {
        Guid        BrokerId              { get; }
        long        HistoryPlayId         { get; }
        Broker      Broker                { get; }
        TrackBase    TrackBase  { get; }
    }
}
