/*
 * Mirrors a remote album browser item on the client: the remoting context and object id are fixed
 * at construction, Populate decodes a property message into private fields, and the interface
 * getters return those fields through Read. Every update after the first clears all fields,
 * refills them from the message and then raises Changed, so subscribers see the new state as a
 * whole. Any event id pushed for this object ends in an exception.
 */
using System;
using System.Runtime.CompilerServices;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
namespace Eldelin.Broker.Api {
	public class Eldelin_Broker_Api_AlbumBrowserItem_Proxy : SharedObject<Eldelin_Broker_Api_AlbumBrowserItem_Proxy, RemotingThread>, IReferenceTypeProxy, AlbumBrowserItem, BrowserItem {
		Zalsabex.Broker.Remoting.IRemotingContext _cx;
		long _oid;
		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> _backing__Eldelin_Broker_Api_AlbumBrowserItem_sources;
		Zalsabex.Broker.Api.AlbumLite _backing__Eldelin_Broker_Api_AlbumBrowserItem_album;
		bool _backing__Eldelin_Broker_Api_BrowserItem_isloaded;
		Zalsabex.Broker.Api.BrowserItemLoadState _backing__Eldelin_Broker_Api_BrowserItem_loadstate;
		string _backing__Eldelin_Broker_Api_BrowserItem_sortkey;
		/// <summary>
		/// Static, so a single Event object backs Changed for every proxy of this class.
		/// </summary>
		static Event<Action<BrowserItem>> _Eldelin_Broker_Api_BrowserItem_ChangedEvent = new Event<Action<BrowserItem>>();
		internal Eldelin_Broker_Api_AlbumBrowserItem_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
			_cx = cx;
			_oid = oid;
		}
		/// <summary>
		/// MemberwiseClone makes a shallow copy: the clone shares the context and the same list and
		/// album references.
		/// </summary>
		protected override Eldelin_Broker_Api_AlbumBrowserItem_Proxy Copy() {
			var nxt = (Eldelin_Broker_Api_AlbumBrowserItem_Proxy)MemberwiseClone();
			return nxt;
		}
		Zalsabex.Broker.Remoting.IRemotingContext IReferenceTypeProxy.Context => _cx;
		long IReferenceTypeProxy.ObjectId => _oid;
		internal void Reset() {
			_backing__Eldelin_Broker_Api_AlbumBrowserItem_sources = default;
			_backing__Eldelin_Broker_Api_AlbumBrowserItem_album = default;
			_backing__Eldelin_Broker_Api_BrowserItem_isloaded = default;
			_backing__Eldelin_Broker_Api_BrowserItem_loadstate = default;
			_backing__Eldelin_Broker_Api_BrowserItem_sortkey = default;
		}
		internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
			// On updates the fields are reset before reading, so a property absent from the
			// message ends at its default; for example an update carrying only the sort key leaves
			// IsLoaded false.
			if (!initial) { WriteBarrier(false); Reset(); }
			int _pack_id;
			// Entries are a packed id followed by its value, and a zero id ends the list; the id
			// indexes props, whose LocalId picks the field.
			while ((_pack_id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[_pack_id];
				switch (p.LocalId) {
					case 1:
						_backing__Eldelin_Broker_Api_AlbumBrowserItem_sources = (DataList<MediaSource>)_cx.GetObject(r, ref pos); 
						break;
					case 2:
						_backing__Eldelin_Broker_Api_AlbumBrowserItem_album = (AlbumLite)_cx.GetObject(r, ref pos); 
						break;
					case 3:
						_backing__Eldelin_Broker_Api_BrowserItem_isloaded = RemotingUtils.ReadBoolean(r, ref pos); 
						break;
					case 4:
						_backing__Eldelin_Broker_Api_BrowserItem_loadstate = (BrowserItemLoadState)RemotingUtils.ReadInteger(r, ref pos); 
						break;
					case 5:
						_backing__Eldelin_Broker_Api_BrowserItem_sortkey = RemotingUtils.ReadString(r, ref pos); 
						break;
					default:
						// An id with no local field still has its value skipped, so the read
						// position lands on the next entry.
						p.Skip(r, ref pos);
						break;
				}
			}
			// Changed fires only for updates, after every field has been read, never for the
			// initial fill.
			if (!initial) FireEvent<Action<BrowserItem>>(_Eldelin_Broker_Api_BrowserItem_ChangedEvent, h => h((BrowserItem)this));
		}
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
			switch(eid) {
			}
			throw new MissingEventException("unknown event id: " + eid);
		}
		event Action<BrowserItem> BrowserItem.Changed { add { AddHandler<Action<BrowserItem>>(_Eldelin_Broker_Api_BrowserItem_ChangedEvent, value); } remove { RemoveHandler<Action<BrowserItem>>(_Eldelin_Broker_Api_BrowserItem_ChangedEvent, value); } }
		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> AlbumBrowserItem.Sources => Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource>>(self => self._backing__Eldelin_Broker_Api_AlbumBrowserItem_sources);
		Zalsabex.Broker.Api.AlbumLite AlbumBrowserItem.Album => Read<Zalsabex.Broker.Api.AlbumLite>(self => self._backing__Eldelin_Broker_Api_AlbumBrowserItem_album);
		bool BrowserItem.IsLoaded => Read<bool>(self => self._backing__Eldelin_Broker_Api_BrowserItem_isloaded);
		Zalsabex.Broker.Api.BrowserItemLoadState BrowserItem.LoadState => Read<Zalsabex.Broker.Api.BrowserItemLoadState>(self => self._backing__Eldelin_Broker_Api_BrowserItem_loadstate);
		string BrowserItem.SortKey => Read<string>(self => self._backing__Eldelin_Broker_Api_BrowserItem_sortkey);
	}
}
