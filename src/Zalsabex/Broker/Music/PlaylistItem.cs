/*
 * Wraps one playlist entry as a shared object tied to the media thread. It stores the track it
 * points to either as a track id with a broker or as a storage backend plus a file key, and
 * resolves that reference to a live track through the library. Each constructor fills the stored
 * reference from a different source and then looks the track up. Moving the item between playlists
 * or swapping its track keeps the old and new library tracks' playlist associations in step. Index
 * and track changes fire the Changed event, and items are written to data messages and compared by
 * id.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin;
using Eldelin.Broker.Api;
using api = Zalsabex.Broker.Api;
namespace Zalsabex.Broker.Music
{
	public class PlaylistItem : SharedObject<PlaylistItem, MediaThread>, api.PlaylistItem, api.PlaylistItemBase
	{
		/// <summary>
		/// One static event key used by every item; subscription and firing both go through the
		/// base class helpers with this key.
		/// </summary>
		private static Event<Action<api.PlaylistItem>> ChangedEvent = new Event<Action<api.PlaylistItem>>();

		private readonly long _itemid;
		private api.TrackLite _track;
		private readonly long? _trackid;
		private readonly Guid? _storagebackendid;
		private readonly long? _filekey;
		private readonly Guid? _brokerid;
		private Playlist _playlist;
		private int _index;

		internal int QueryIndex = -1;

		public event Action<api.PlaylistItem> Changed
		{
			add
			{
				AddHandler<Action<api.PlaylistItem>>(ChangedEvent, value);
			}
			remove
			{
				RemoveHandler<Action<api.PlaylistItem>>(ChangedEvent, value);
			}
		}

		public long PlaylistItemId
		{
			get { return _itemid; }
		}

		/// <summary>
		/// True only when a track lookup returned a track; an item whose ids the library cannot
		/// resolve stays invalid until TryLoad or UpdateTrack supplies one.
		/// </summary>
		public bool IsValid
		{
			get { return _track != null; }
		}

		public long? TrackId
		{
			get { return _trackid; }
		}

		public Guid? BrokerId
		{
			get { return _brokerid; }
		}

		public Guid? StorageBackendId
		{
			get { return _storagebackendid; }
		}

		public long? FileKey
		{
			get { return _filekey; }
		}

		public api.TrackLite Track
		{
			get { return _track; }
		}

		api.TrackBase api.PlaylistItemBase.Track
		{
			get { return _track; }
		}

		/// <summary>
		/// When the track has an id, the caller's track is replaced by the library's own TrackLite
		/// for that broker and id.
		/// </summary>
		public PlaylistItem(LibraryMutationEnv env, api.TrackLite track, Sooid? itemid = default(Sooid?))
		{
			if (track == null)
				throw new InvalidOperationException();
			if (((api.TrackBase)track).Broker == null)
				throw new InvalidOperationException("track.Broker null");
			// A caller-supplied id is kept; otherwise a new one is built from a fresh GUID, then
			// turned into its long form by TinySooid.Get.
			_itemid = TinySooid.Get(itemid ?? new Sooid(81, Guid.NewGuid()));
			_track = track;
			_trackid = ((api.TrackBase)track).TrackId;
			_brokerid = ((api.TrackBase)track).Broker.BrokerId;
			if (_trackid.HasValue)
				_track = env.Library.GetTrackLite(_brokerid, _trackid.Value);
		}

		/// <summary>
		/// Shallow copy for the shared-object base, so the track and playlist references point to
		/// the same objects as the source.
		/// </summary>
		protected override PlaylistItem Copy()
		{
			return (PlaylistItem)MemberwiseClone();
		}

		/// <summary>
		/// Addresses the item by file: the track comes from the library index by backend and key,
		/// and stays null, leaving the item invalid, when the index has no match.
		/// </summary>
		public PlaylistItem(LibraryMutationEnv env, Guid storagebackendid, long filekey, Sooid? itemid = default(Sooid?))
		{
			_itemid = TinySooid.Get(itemid ?? new Sooid(81, Guid.NewGuid()));
			_filekey = filekey;
			_storagebackendid = storagebackendid;
			if (_filekey.HasValue && _storagebackendid.HasValue)
				_track = env.Library.Index.GetTrackByFileKey(_storagebackendid.Value, _filekey.Value);
		}

		public PlaylistItem(LibraryMutationEnv env, long trackid, Sooid? itemid = default(Sooid?))
		{
			_itemid = TinySooid.Get(itemid ?? new Sooid(81, Guid.NewGuid()));
			_trackid = trackid;
			_track = env.Library.GetTrackLite(_brokerid, _trackid.Value);
		}

		/// <summary>
		/// Gives the copy a new id. When the source has both a file key and a backend, the file
		/// lookup runs last and its result replaces the track-id lookup.
		/// </summary>
		public PlaylistItem(LibraryMutationEnv env, PlaylistItem item)
		{
			_itemid = TinySooid.Get(new Sooid(81, Guid.NewGuid()));
			_trackid = item._trackid;
			_filekey = item._filekey;
			_storagebackendid = item._storagebackendid;
			_brokerid = item.BrokerId;
			if (_trackid.HasValue)
				_track = env.Library.GetTrackLite(_brokerid, _trackid.Value);
			if (_filekey.HasValue && _storagebackendid.HasValue)
				_track = env.Library.Index.GetTrackByFileKey(_storagebackendid.Value, _filekey.Value);
		}

		/// <summary>
		/// Retries only the file-key lookup. Items lacking a backend or key return false and keep
		/// their current track.
		/// </summary>
		public bool TryLoad(LibraryMutationEnv env)
		{
			if (_filekey.HasValue && _storagebackendid.HasValue)
			{
				_track = env.Library.Index.GetTrackByFileKey(_storagebackendid.Value, _filekey.Value);
				return _track != null;
			}
			return false;
		}

		/// <summary>
		/// Keeps the stored id. The track id is tried first, and the file-key lookup is only a
		/// fallback when that finds no track.
		/// </summary>
		public PlaylistItem(LibraryMutationEnv env, LoadPlaylistItem item)
		{
			_itemid = item.PlaylistItemId;
			_trackid = item.TrackId;
			_filekey = item.FileKey;
			_storagebackendid = item.StorageBackendId;
			_brokerid = item.BrokerId;
			if (_trackid.HasValue)
				_track = env.Library.GetTrackLite(_brokerid, _trackid.Value);
			if (_track == null && _filekey.HasValue && _storagebackendid.HasValue)
				_track = env.Library.Index.GetTrackByFileKey(_storagebackendid.Value, _filekey.Value);
		}

		internal MusicDb.PlaylistItem ToDataMessage()
		{
			// A backend without a file key cannot be written out.
			if (_storagebackendid.HasValue && !_filekey.HasValue)
				throw new InvalidOperationException();
			return new MusicDb.PlaylistItem
			{
				PlaylistItemId = TinySooid.Get(_itemid),
				TrackId = _trackid,
				StorageBackendId = _storagebackendid,
				FileKey = _filekey
			};
		}

		internal Playlist Playlist
		{
			get { return _playlist; }
		}

		/// <summary>
		/// Passing the current playlist does nothing. Only library tracks take part: the old
		/// playlist is disassociated before the new one is associated, and passing null just
		/// detaches.
		/// </summary>
		internal void SetPlaylist(LibraryMutationEnv env, Playlist value)
		{
			if (ReferenceEquals(_playlist, value))
				return;
			if (_playlist != null && _track is LibraryTrack oldTrack)
				oldTrack.Disassociate(env, _playlist);
			_playlist = value;
			if (_playlist != null && _track is LibraryTrack newTrack)
				newTrack.Associate(env, _playlist);
		}

		internal void UpdateTrack(LibraryMutationEnv env, api.TrackLite track)
		{
			// The same reference returns early, so no Changed event fires.
			if (ReferenceEquals(track, _track))
				return;
			// The write barrier runs before any field changes. The playlist stays the same while
			// the association moves from the old track to the new.
			WriteBarrier(false);
			Eldelin.Debug.WriteDebug("[playlist] updating playlistitem track from {0} to {1}", _track, track);
			if (_playlist != null && _track is LibraryTrack oldTrack)
				oldTrack.Disassociate(env, _playlist);
			_track = track;
			if (_playlist != null && _track is LibraryTrack newTrack)
				newTrack.Associate(env, _playlist);
			OnChanged();
		}

		private void OnChanged()
		{
			WriteBarrier(false);
			FireEvent<Action<api.PlaylistItem>>(ChangedEvent, h => h(this));
		}

		internal int Index
		{
			get { return _index; }
			set
			{
				// Assigning the same index does nothing and fires no Changed event.
				if (_index != value)
				{
					WriteBarrier(false);
					_index = value;
					OnChanged();
				}
			}
		}

		int api.PlaylistItem.Index
		{
			get { return Read<int>(self => self._index); }
		}

		api.Playlist api.PlaylistItemBase.Playlist
		{
			get { return Read<Playlist>(self => self._playlist); }
		}

		public override string ToString()
		{
			// The placeholders are numbered so that the id prints before the track, even though
			// the track is passed first.
			return string.Format("PlaylistItem[Index={0},PlaylistItemId:{2},Track={1}]", Index, Track, PlaylistItemId);
		}
	}
	public class PlaylistItemIdComparer : IEqualityComparer<PlaylistItem>
	{
		/// <summary>
		/// A null never equals anything, not even another null. Otherwise only the id counts, so
		/// two items with the same id are equal even when they point to different tracks.
		/// </summary>
		public bool Equals(PlaylistItem a, PlaylistItem b)
		{
			if (a == null || b == null)
				return false;
			return a.PlaylistItemId == b.PlaylistItemId;
		}
		public int GetHashCode(PlaylistItem obj)
		{
			return obj.PlaylistItemId.GetHashCode();
		}
	}
}
