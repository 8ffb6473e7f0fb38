/*
 * Pairs a playlist item with its proposed replacement and its position in the playlist. Equality
 * and hashing use only the old item's PlaylistItemId, so two instances for the same item match
 * whatever their index or new item.
 */
using System;
using System.Linq.Expressions;
using Eldelin.Concurrency;
using Broker;

namespace Eldelin.Broker.Music
{
    public class ImprovedItem : Broker.Api.ImprovedItem
    {
        public Int64 PlaylistItemId { get; }

        public Int32 Index { get; }

        public Broker.Api.PlaylistItem OldItem { get; }

        public Broker.Api.PlaylistItem NewItem { get; }


        /// <summary>
        /// oldItem is dereferenced at once and must not be null. newItem may be null, which the
        /// improvers use to mean "no replacement" or "remove".
        /// </summary>
        public ImprovedItem(Int32 index, Broker.Api.PlaylistItem oldItem, Broker.Api.PlaylistItem newItem)
        {
            PlaylistItemId = oldItem.PlaylistItemId;
            Index = index;
            OldItem = oldItem;
            NewItem = newItem;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ImprovedItem;

            return other != null && PlaylistItemId == other.PlaylistItemId;
        }

        public override int GetHashCode()
        {
            return PlaylistItemId.GetHashCode();
        }
    }
}
