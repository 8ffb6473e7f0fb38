/*
 * Holds a playlist's queued sync operations and a list of service state ids, and reads or writes
 * them as a nested record inside a playlist record. The layout is a version byte, an item count
 * with the items, then a count with the Sooids.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MusicDb;
using Base;

namespace Zalsabex.Broker.Music
{
    public class LoadPlaylistSyncQueue
    {
        public const int Version = 1;

        public IList<LoadPlaylistSyncQueueItem> Items = new List<LoadPlaylistSyncQueueItem>();

        public IList<Sooid> ServiceState = new List<Sooid>();

        /// <summary>
        /// Copies only the items; ServiceState stays the empty list from its initializer.
        /// </summary>
        public LoadPlaylistSyncQueue(MusicDb.PlaylistSyncQueue syncqueue)
        {
            foreach (var item in syncqueue.Items)
            {
                Items.Add(new LoadPlaylistSyncQueueItem(item));
            }
        }

        /// <summary>
        /// Reads from pos and leaves it just past the queue, so the enclosing playlist can keep
        /// reading its later fields.
        /// </summary>
        public LoadPlaylistSyncQueue(byte[] r, ref int pos)
        {
            Items = new List<LoadPlaylistSyncQueueItem>();
            ServiceState = new List<Sooid>();

            // Only version 1 is accepted; the queue items carry no version byte of their own and
            // rely on this check.
            if (BinaryHelper.ReadByte(r, ref pos) != Version)
            {
                throw new Base.InvalidVersionException();
            }

            for (int i = BinaryHelper.ReadInteger(r, ref pos); i > 0; i--)
            {
                Items.Add(new LoadPlaylistSyncQueueItem(r, ref pos));
            }

            for (int i = BinaryHelper.ReadInteger(r, ref pos); i > 0; i--)
            {
                ServiceState.Add(BinaryHelper.ReadSooid(r,ref pos));
            }
        }

        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteByte(Version, s);
            BinaryHelper.WriteInteger(Items.Count, s);
            foreach (var i in Items)
            {
                i.WriteTo(s);
            }

            BinaryHelper.WriteInteger(ServiceState.Count,s);
            foreach (var state in ServiceState)
            {
                BinaryHelper.WriteSooid(state,s);
            }
        }
    }
}
