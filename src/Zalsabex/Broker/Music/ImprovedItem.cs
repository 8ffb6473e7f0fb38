/*
 * Pairs a playlist item's original entry with an optional replacement and its position. Equality
 * and hashing use only PlaylistItemId, so two instances with different replacements for the same
 * item compare equal.
 */
namespace Zalsabex.Broker.Music
{
	public class ImprovedItem : Broker.Api.ImprovedItem
	{
		public ImprovedItem(int index, Api.PlaylistItem oldItem, Api.PlaylistItem newItem)
		{
			this.PlaylistItemId = oldItem.PlaylistItemId;
			this.Index = index;
			this.OldItem = oldItem;
			this.NewItem = newItem;
		}

		public long PlaylistItemId { get; }

		public int Index { get; }

		public Api.PlaylistItem OldItem { get; }

		public Api.PlaylistItem NewItem { get; }

		public override bool Equals(object obj)
		{
			var item = obj as ImprovedItem;
			return item != null &&
			       PlaylistItemId == item.PlaylistItemId;
		}

		public override int GetHashCode()
		{
			return PlaylistItemId.GetHashCode();
		}
	}
}
