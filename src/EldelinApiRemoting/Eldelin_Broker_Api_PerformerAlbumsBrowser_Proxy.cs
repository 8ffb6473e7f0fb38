using System;
using System.IO;
using Base;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Messaging;


public class Eldelin_Broker_Api_PerformerAlbumsBrowser_Proxy : SharedObject<Eldelin_Broker_Api_PerformerAlbumsBrowser_Proxy, RemotingThread>, IReferenceTypeProxy, PerformerAlbumsBrowser {

	/// <summary>
	/// Used both to decode embedded objects in Populate and to send calls from Discard; also
	/// exposed as IReferenceTypeProxy.Context.
	/// </summary>
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	private AlbumBrowserFilterInfo _backing__Eldelin_Broker_Api_PerformerAlbumsBrowser_filterinfo;
	private DataList<PerformerAlbumsGroup> _backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerAlbumsBrowser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___groups;

	/// <summary>
	/// Static, so a single Event object is shared by every proxy of this class; Changed add/remove
	/// and Populate's FireEvent all go through it.
	/// </summary>
	private static Event<Action<PerformerAlbumsBrowser>> Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerAlbumsBrowser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent = new Event<Action<PerformerAlbumsBrowser>>();

	internal Eldelin_Broker_Api_PerformerAlbumsBrowser_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

#region SharedObject

	protected override Eldelin_Broker_Api_PerformerAlbumsBrowser_Proxy Copy() {
		// MemberwiseClone is shallow, so the clone shares _cx and the same filter-info and
		// group-list references.
		var mc = (Eldelin_Broker_Api_PerformerAlbumsBrowser_Proxy)MemberwiseClone();

		return mc;
	}

#endregion

#region IReferenceTypeProxy

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	internal void Reset() {
		_backing__Eldelin_Broker_Api_PerformerAlbumsBrowser_filterinfo = null;
		_backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerAlbumsBrowser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___groups = null;
	}

	/// <summary>
	/// Reads id/value pairs from r starting at pos and leaves pos just past the terminating zero
	/// id.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier();

			// Clearing first means a property absent from an update message ends up null instead
			// of keeping its previous value.
			Reset();
		}

		// Example: the stream 2, groups, 1, filter, 0 sets groups, then filter info, then stops;
		// an id past the end of props throws IndexOutOfRangeException.
		for (int id; (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
			var p = props[id];

			switch (p.LocalId) {
			// Values this proxy does not store are still consumed by Skip, which keeps pos aligned
			// with the next id.
			default: p.Skip(r, ref pos); break;
				case 1:
					_backing__Eldelin_Broker_Api_PerformerAlbumsBrowser_filterinfo = (AlbumBrowserFilterInfo)_cx.GetObject(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerAlbumsBrowser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___groups = (DataList<PerformerAlbumsGroup>)_cx.GetObject(r, ref pos);
					break;
			}
		}

		// Firing only after the loop lets handlers see the complete new state, and the first
		// population raises no event.
		if (!initial) {
			FireEvent(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerAlbumsBrowser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, h => h((PerformerAlbumsBrowser)this));
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

#endregion

#region PerformerAlbumsBrowser

	AlbumBrowserFilterInfo PerformerAlbumsBrowser.FilterInfo { get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerAlbumsBrowser_filterinfo); } }
	DataList<PerformerAlbumsGroup> GroupedBrowser<PerformerAlbumsBrowser,PerformerAlbumsGroup,AlbumBrowserItem>.Groups { get { return Read(self => self._backing__Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerAlbumsBrowser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___groups); } }

	event Action<PerformerAlbumsBrowser> GroupedBrowser<PerformerAlbumsBrowser,PerformerAlbumsGroup,AlbumBrowserItem>.Changed { add { AddHandler(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerAlbumsBrowser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_GroupedBrowser__Eldelin_Broker_Api_PerformerAlbumsBrowser__Eldelin_Broker_Api_PerformerAlbumsGroup__Eldelin_Broker_Api_AlbumBrowserItem___ChangedEvent, value); }
	}

	void GroupedBrowser<PerformerAlbumsBrowser,PerformerAlbumsGroup,AlbumBrowserItem>.Discard() { Post(clientcx => {
		using (var payload = new MemoryStream()) {
			_cx.CallMethod(_oid, 1145, payload.ToArray());
		}
	} ); }
#endregion

}
