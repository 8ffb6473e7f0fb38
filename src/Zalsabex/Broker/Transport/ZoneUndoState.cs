/*
 * Snapshot of a zone's queue, swim and history undo states plus its transport settings, in plain
 * internal fields.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport;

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
