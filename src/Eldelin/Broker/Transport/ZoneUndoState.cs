/*
 * Bundles the queue, swim and history undo states with the zone's state, mode, current channel,
 * optional seek position, auto-swim, loop and shuffle, all as mutable fields.
 */
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Core.Social;

namespace Eldelin.Broker.Transport
{
  internal class ZoneUndoState
  {
    internal QueueUndoState Queue;
    internal SwimUndoState Swim;
    internal HistoryUndoState History;

    internal ZoneState ZoneState;
    internal ZoneMode ZoneMode;
    internal TransportChannel CurrentChannel;
    internal int? SeekPosition;
    internal bool AutoSwim;
    internal LoopMode Loop;
    internal bool Shuffle;
  }
}
