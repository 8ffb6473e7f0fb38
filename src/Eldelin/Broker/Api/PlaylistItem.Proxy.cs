/*
 * Keeps a local copy of a remote playlist item's properties and serves them through both the
 * PlaylistItem and PlaylistItemBase interfaces. Populate fills the backing fields from a byte
 * buffer of index/value pairs ended by zero. On any fill other than the initial one it clears them
 * first and raises Changed afterwards. Getters return the fields through the base class's Read,
 * and NotifyEvent throws for any event id.
 */
#pragma warning disable 628, 1998, 109, 114
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
namespace Eldelin.Broker.Api
{
	using global::System;
	using global::System.Linq;
	using global::System.Threading;
	using global::System.Threading.Tasks;
	using global::Eldelin.Concurrency;
	using global::Eldelin.Broker;
	using global::Zalsabex.Broker.Remoting;

    public class Eldelin_Broker_Api_PlaylistItem_Proxy : SharedObject<Eldelin_Broker_Api_PlaylistItem_Proxy, RemotingThread>
		, IReferenceTypeProxy
		, PlaylistItem
		, PlaylistItemBase
	{
		readonly IRemotingContext _cx;
		readonly long _oid;

		/// <summary>
		/// Both interfaces declare Track, so there are two separate track fields: the TrackLite one
		/// behind PlaylistItem.Track, at local id 2, and the TrackBase one behind
		/// PlaylistItemBase.Track, at local id 4. Each is filled only by its own id, so an update
		/// that carries just one leaves the other at its default.
		/// </summary>
		System.Int32 _backing__Eldelin_Broker_Api_PlaylistItem_index;
		global::Zalsabex.Broker.Api.TrackLite _backing__Eldelin_Broker_Api_PlaylistItem_track;
		System.Int64 _backing__Eldelin_Broker_Api_PlaylistItemBase_playlistitemid;
		global::Zalsabex.Broker.Api.TrackBase _backing__Eldelin_Broker_Api_PlaylistItemBase_track;
		global::Zalsabex.Broker.Api.Playlist _backing__Eldelin_Broker_Api_PlaylistItemBase_playlist;

		internal Eldelin_Broker_Api_PlaylistItem_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		protected override Eldelin_Broker_Api_PlaylistItem_Proxy Copy()
		{
			var c = (Eldelin_Broker_Api_PlaylistItem_Proxy) MemberwiseClone();
			return c;
		}

		IRemotingContext IReferenceTypeProxy.Context => _cx;
		long IReferenceTypeProxy.ObjectId => _oid;

		internal void Reset()
		{
			_backing__Eldelin_Broker_Api_PlaylistItem_index =  default(System.Int32);
			_backing__Eldelin_Broker_Api_PlaylistItem_track =  default(global::Zalsabex.Broker.Api.TrackLite);
			_backing__Eldelin_Broker_Api_PlaylistItemBase_playlistitemid =  default(System.Int64);
			_backing__Eldelin_Broker_Api_PlaylistItemBase_track =  default(global::Zalsabex.Broker.Api.TrackBase);
			_backing__Eldelin_Broker_Api_PlaylistItemBase_playlist =  default(global::Zalsabex.Broker.Api.Playlist);
		}

		/// <summary>
		/// Advances pos past the terminating zero. Example: a non-initial buffer whose only entry
		/// maps to local id 1 with value 5 sets Index to 5; because Reset ran first, the item id,
		/// both tracks and the playlist are left at their defaults when Changed fires.
		/// </summary>
		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
		    if (!initial)
			{
				WriteBarrier(false);
				Reset();
			}
			int x;
			while ((x = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				var p = props[x];
				switch (p.LocalId)
				{
					case 1:
						_backing__Eldelin_Broker_Api_PlaylistItem_index = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 2:
						_backing__Eldelin_Broker_Api_PlaylistItem_track = (global::Zalsabex.Broker.Api.TrackLite) _cx.GetObject(r, ref pos);
						break;
					case 3:
						// The item id is read as a 64-bit long, unlike the 32-bit Index read for
						// local id 1.
						_backing__Eldelin_Broker_Api_PlaylistItemBase_playlistitemid = RemotingUtils.ReadLong(r, ref pos);
						break;
					case 4:
						_backing__Eldelin_Broker_Api_PlaylistItemBase_track = (global::Zalsabex.Broker.Api.TrackBase) _cx.GetObject(r, ref pos);
						break;
					case 5:
						_backing__Eldelin_Broker_Api_PlaylistItemBase_playlist = (global::Zalsabex.Broker.Api.Playlist) _cx.GetObject(r, ref pos);
						break;
					default:
						// Skip consumes an unmapped property's value so the next read starts at
						// the following index.
						p.Skip(r, ref pos);
						break;
				}
			}
			if (!initial)
			{
				FireEvent
				(
					Eldelin_Broker_Api_PlaylistItem_ChangedEvent,
					h => h.Invoke((PlaylistItem) this)
				);
			}
		}

		/// <summary>
		/// With no cases, any event id that reaches this proxy raises MissingEventException.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			int k;
			switch (k = eid)
			{
					default:
						throw new MissingEventException("unknown event id: " + eid);
			}
		}

		static Event<global::System.Action<PlaylistItem>> Eldelin_Broker_Api_PlaylistItem_ChangedEvent = new Event<global::System.Action<PlaylistItem>>();

		event global::System.Action<PlaylistItem> PlaylistItem.Changed
		{
			add { AddHandler(Eldelin_Broker_Api_PlaylistItem_ChangedEvent, value); }
			remove { RemoveHandler(Eldelin_Broker_Api_PlaylistItem_ChangedEvent, value); }
		}

		System.Int32 PlaylistItem.Index
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistItem_index); }
		}

		global::Zalsabex.Broker.Api.TrackLite PlaylistItem.Track
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistItem_track); }
		}

		System.Int64 PlaylistItemBase.PlaylistItemId
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistItemBase_playlistitemid); }
		}

		/// <summary>
		/// Returns the TrackBase field, which is independent of the TrackLite field behind
		/// PlaylistItem.Track, so the value a caller gets depends on which interface it uses.
		/// </summary>
		global::Zalsabex.Broker.Api.TrackBase PlaylistItemBase.Track
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistItemBase_track); }
		}

		global::Zalsabex.Broker.Api.Playlist PlaylistItemBase.Playlist
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistItemBase_playlist); }
		}
	}
}


#pragma warning restore 628, 1998, 109, 114
