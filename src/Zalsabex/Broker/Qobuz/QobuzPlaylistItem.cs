/*
 * Pairs one track with its zero-based position in a Qobuz playlist, exposing both through the
 * PlaylistItem and PlaylistItemBase interfaces by forwarding explicit members to the properties
 * below.
 */
using System;

using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Qobuz
{
	public class QobuzPlaylistItem : PlaylistItem, PlaylistItemBase
	{
		TrackBase PlaylistItemBase.Track
		{
			get { return Track; }
		}

		Playlist PlaylistItemBase.Playlist
		{
			get { return Playlist; }
		}

		int PlaylistItem.Index
		{
			get { return Index; }
		}

		public long PlaylistItemId
		{
			get; private set;
		}
		
		public TrackLite Track
		{
			get; private set;
		}

		internal QobuzPlaylist Playlist
		{
			get; private set;
		}

		internal int Index
		{
			get;
			private set;
		}
		
		public QobuzPlaylistItem (QobuzPlaylist playlist, int index, TrackLite track)
		{
			Playlist = playlist;
			Track = track;
			// The id is one-based, so index 0 gives id 1.
			PlaylistItemId = index + 1;
			Index = index;
		}

		public event Action<PlaylistItem> Changed
		{
			// Handlers are dropped, so Changed can never reach a subscriber.
			add { } remove { }
		}
	}
}
