/*
 * Wraps a track at a zero-based playlist position as a broker playlist item and exposes it through
 * both item interfaces.
 */
using Zalsabex.Broker.Api;

using System;

namespace Zalsabex.Broker.KKBox
{
	public class KKBoxPlaylistItem : PlaylistItem, PlaylistItemBase
	{
		public long PlaylistItemId { get; private set; }

		public TrackLite Track { get; private set; }

		public Playlist Playlist { get; private set; }

		internal int Index { get; private set; }

		TrackBase PlaylistItemBase.Track => Track;

		int PlaylistItem.Index => Index;

		public KKBoxPlaylistItem(KKBoxPlaylist playlist, int index, TrackLite track)
		{
			Playlist = playlist;
			Track = track;

			// Ids are one-based, so index 0 gives id 1.
			PlaylistItemId = index + 1;

			Index = index;
		}

		public event Action<PlaylistItem> Changed
		{
			// Handlers are not stored, so subscribers are never notified.
			add { }

			remove { }
		}
	}
}
