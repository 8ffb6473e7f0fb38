/*
 * Keeps a client copy of a remote show browser item, holding two media source lists along with the
 * load flag, load state and sort key. The remoting context and object id are set once in the
 * constructor; Populate reads a property message from a byte buffer starting at pos, and the
 * explicit interface getters hand back the stored values via Read. Every message after the initial
 * one first wipes all fields, so the object reflects only that message, and then fires Changed.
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
	public class Eldelin_Broker_Api_ShowBrowserItem_Proxy : SharedObject<Eldelin_Broker_Api_ShowBrowserItem_Proxy, RemotingThread>, IReferenceTypeProxy, ShowBrowserItem, BrowserItem {
		Zalsabex.Broker.Remoting.IRemotingContext _cx;
		long _oid;
		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> _backing__Eldelin_Broker_Api_ShowBrowserItem_sources;
		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> _backing__Eldelin_Broker_Api_ShowBrowserItem_librarysources;
		bool _backing__Eldelin_Broker_Api_BrowserItem_isloaded;
		Zalsabex.Broker.Api.BrowserItemLoadState _backing__Eldelin_Broker_Api_BrowserItem_loadstate;
		string _backing__Eldelin_Broker_Api_BrowserItem_sortkey;
		/// <summary>
		/// One static Event holds the Changed handlers for all instances of this proxy class.
		/// </summary>
		static Event<Action<BrowserItem>> _Eldelin_Broker_Api_BrowserItem_ChangedEvent = new Event<Action<BrowserItem>>();
		internal Eldelin_Broker_Api_ShowBrowserItem_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
			_cx = cx;
			_oid = oid;
		}
		protected override Eldelin_Broker_Api_ShowBrowserItem_Proxy Copy() {
			// A shallow copy: both list fields in the clone point at the same objects as in the
			// source.
			var nxt = (Eldelin_Broker_Api_ShowBrowserItem_Proxy)MemberwiseClone();
			return nxt;
		}
		Zalsabex.Broker.Remoting.IRemotingContext IReferenceTypeProxy.Context => _cx;
		long IReferenceTypeProxy.ObjectId => _oid;
		internal void Reset() {
			_backing__Eldelin_Broker_Api_ShowBrowserItem_sources = default;
			_backing__Eldelin_Broker_Api_ShowBrowserItem_librarysources = default;
			_backing__Eldelin_Broker_Api_BrowserItem_isloaded = default;
			_backing__Eldelin_Broker_Api_BrowserItem_loadstate = default;
			_backing__Eldelin_Broker_Api_BrowserItem_sortkey = default;
		}
		internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
			// Without Reset a field left out of a later message would keep its old value; with it,
			// a message holding only the sort key leaves IsLoaded false and LoadState at its
			// default.
			if (!initial) { WriteBarrier(false); Reset(); }
			int _pack_id;
			// ReadFlexInt advances pos past each id; a zero id ends the loop, and a nonzero id
			// must be a valid index into props.
			while ((_pack_id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping p = props[_pack_id];
				switch (p.LocalId) {
					case 1:
						_backing__Eldelin_Broker_Api_ShowBrowserItem_sources = (DataList<MediaSource>)_cx.GetObject(r, ref pos); 
						break;
					case 2:
						// Both list fields are decoded by the context's GetObject, with pos passed
						// by reference so the next entry starts after this value.
						_backing__Eldelin_Broker_Api_ShowBrowserItem_librarysources = (DataList<MediaSource>)_cx.GetObject(r, ref pos); 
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
						// Skipping unknown properties keeps pos aligned for the entries that
						// follow.
						p.Skip(r, ref pos);
						break;
				}
			}
			if (!initial) FireEvent<Action<BrowserItem>>(_Eldelin_Broker_Api_BrowserItem_ChangedEvent, h => h((BrowserItem)this));
		}
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
			switch(eid) {
			}
			// The switch has no cases, so any event id reaches this throw.
			throw new MissingEventException("unknown event id: " + eid);
		}
		event Action<BrowserItem> BrowserItem.Changed { add { AddHandler<Action<BrowserItem>>(_Eldelin_Broker_Api_BrowserItem_ChangedEvent, value); } remove { RemoveHandler<Action<BrowserItem>>(_Eldelin_Broker_Api_BrowserItem_ChangedEvent, value); } }
		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> ShowBrowserItem.Sources => Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource>>(self => self._backing__Eldelin_Broker_Api_ShowBrowserItem_sources);
		Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> ShowBrowserItem.LibrarySources => Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource>>(self => self._backing__Eldelin_Broker_Api_ShowBrowserItem_librarysources);
		bool BrowserItem.IsLoaded => Read<bool>(self => self._backing__Eldelin_Broker_Api_BrowserItem_isloaded);
		Zalsabex.Broker.Api.BrowserItemLoadState BrowserItem.LoadState => Read<Zalsabex.Broker.Api.BrowserItemLoadState>(self => self._backing__Eldelin_Broker_Api_BrowserItem_loadstate);
		string BrowserItem.SortKey => Read<string>(self => self._backing__Eldelin_Broker_Api_BrowserItem_sortkey);
	}
}
