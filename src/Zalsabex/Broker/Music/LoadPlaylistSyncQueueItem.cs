/*
 * Represents one queued playlist edit: an operation code, an optional insert index, the Sooids to
 * insert, the indices to remove and the item Sooids before the operation. It is read and written
 * as an unversioned sequence inside a sync queue record. Its layout can therefore change only
 * together with the queue's Version.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Base;

namespace Zalsabex.Broker.Music
{
    public class LoadPlaylistSyncQueueItem
    {

        public IList<Sooid> InsertItems = new List<Sooid>();
        public IList<int> RemoveIndices = new List<int>();
        public IList<Sooid> ItemsBeforeOp = new List<Sooid>();

        public LoadPlaylistSyncQueueOp Op {get;set;}
        public int? InsertIndex { get; set; }

        /// <summary>
        /// Reads fields in the same order WriteTo writes them and advances pos past the item. Each
        /// list is a count followed by that many values, and a count of zero or below leaves the
        /// list empty.
        /// </summary>
        public LoadPlaylistSyncQueueItem(byte[] r, ref int pos)
        {
            Op = (LoadPlaylistSyncQueueOp)BinaryHelper.ReadByte(r, ref pos);
            InsertIndex = BinaryHelper.ReadOptionalInteger(r, ref pos);

            for (int i = BinaryHelper.ReadInteger(r, ref pos); i > 0; i--)
            {
                InsertItems.Add(BinaryHelper.ReadSooid(r,ref pos));
            }
            for (int i = BinaryHelper.ReadInteger(r, ref pos); i > 0; i--)
            {
                RemoveIndices.Add(BinaryHelper.ReadInteger(r,ref pos));
            }
            for (int i = BinaryHelper.ReadInteger(r, ref pos); i > 0; i--)
            {
                ItemsBeforeOp.Add(BinaryHelper.ReadSooid(r,ref pos));
            }
        }

        /// <summary>
        /// Op is converted through Utils.Parse, and the three lists are copied element by element
        /// into this item's own lists.
        /// </summary>
        public LoadPlaylistSyncQueueItem(MusicDb.PlaylistSyncQueueItem item)
        {
            Op =  Base.Utils.Parse<LoadPlaylistSyncQueueOp>(item.Op);
            InsertIndex = item.InsertIndex;

            foreach (var p in item.InsertItems)
            {
                InsertItems.Add(p);
            }

            foreach (var r in item.RemoveIndices)
            {
                RemoveIndices.Add(r);
            }

            foreach (var i in item.ItemsBeforeOp)
            {
                ItemsBeforeOp.Add(i);
            }
        }

        public void WriteTo(Stream s)
        {
            // Op is narrowed to one byte here and cast back to the enum on read.
            BinaryHelper.WriteByte((byte)Op,s);
            BinaryHelper.WriteOptionalInteger(InsertIndex, s);

            BinaryHelper.WriteInteger(InsertItems.Count, s);
            foreach (var i in InsertItems)
            {
                BinaryHelper.WriteSooid(i, s);
            }

            BinaryHelper.WriteInteger(RemoveIndices.Count, s);
            foreach (var i in RemoveIndices)
            {
                BinaryHelper.WriteInteger(i, s);
            }

            BinaryHelper.WriteInteger(ItemsBeforeOp.Count, s);
            foreach (var i in ItemsBeforeOp)
            {
                BinaryHelper.WriteSooid(i, s);
            }
        }
    }
}
