/*
 * Remembers, for a bounded set of source albums, how many tracks moved to each destination, and
 * resolves a missing album to a surviving successor; NoteTrackMoved writes the shared maps, and
 * Follow only reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Zalsabex.Broker.Music
{
    // Remembers which albums tracks moved to, for a bounded number of source albums.
    internal sealed class AlbumSuccessors
    {
        // constructing
        //
        internal AlbumSuccessors(int capacity)
        {
            _capacity = capacity;
        }

        // public members
        //
        internal void NoteTrackMoved(long fromalbumid, long toalbumid)
        {
            if (fromalbumid == toalbumid) return;

            // A destination is receiving tracks again, so any moves recorded out of it are
            // dropped.
            if (_moves.Remove(toalbumid))
            {
                _order.Remove(toalbumid);
            }

            if (!_moves.TryGetValue(fromalbumid, out var targets))
            {
                // Evicts the oldest-noted sources first; later moves don't refresh a source's
                // place in the order, and a capacity of 0 or less still keeps the new source.
                while (_order.Count >= _capacity && _order.First != null)
                {
                    _moves.Remove(_order.First.Value);
                    _order.RemoveFirst();
                }
                _moves[fromalbumid] = targets = new Dictionary<long, int>();
                _order.AddLast(fromalbumid);
            }

            targets.TryGetValue(toalbumid, out var count);
            targets[toalbumid] = count + 1;
        }

        // Follows the most frequent move target until an existing album is reached.
        internal long Follow(long albumid, Func<long, bool> exists)
        {
            var visited = new HashSet<long>();
            long current = albumid;
            // Stops at an existing album, at a revisit (a cycle such as 1→2→1) or at an album with
            // no record, so the result may itself not exist.
            while (!exists(current) && visited.Add(current) && _moves.TryGetValue(current, out var targets))
            {
                // The highest count wins, with the lower id on ties: {7:2, 3:2} picks 3.
                current = targets.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key).First().Key;
            }
            return current;
        }

        // privates / protecteds
        //
        readonly int _capacity;
        readonly Dictionary<long, Dictionary<long, int>> _moves = new Dictionary<long, Dictionary<long, int>>();
        readonly LinkedList<long> _order = new LinkedList<long>();
    }
}
