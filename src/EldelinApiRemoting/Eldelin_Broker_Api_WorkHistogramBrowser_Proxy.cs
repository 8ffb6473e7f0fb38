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


public class Eldelin_Broker_Api_WorkHistogramBrowser_Proxy : SharedObject<Eldelin_Broker_Api_WorkHistogramBrowser_Proxy, RemotingThread>, IReferenceTypeProxy, WorkHistogramBrowser {

	private readonly IRemotingContext _cx;
	private readonly long _oid;

	private DataList<HistogramBrowserItem<WorkLite>> _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____items;

	/// <summary>
	/// Static, so every proxy of this class registers Changed handlers on the same Event object.
	/// </summary>
	private static Event<Action<WorkHistogramBrowser>> Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____ChangedEvent = new Event<Action<WorkHistogramBrowser>>();

	internal Eldelin_Broker_Api_WorkHistogramBrowser_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

#region SharedObject

	/// <summary>
	/// The shallow MemberwiseClone copy shares the context and the items list reference with the
	/// original.
	/// </summary>
	protected override Eldelin_Broker_Api_WorkHistogramBrowser_Proxy Copy() {
		var mc = (Eldelin_Broker_Api_WorkHistogramBrowser_Proxy)MemberwiseClone();

		return mc;
	}

#endregion

#region IReferenceTypeProxy

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	internal void Reset() {
		_backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____items = null;
	}

	/// <summary>
	/// Consumes id/value pairs until a zero id, advancing pos; on non-initial calls it clears the
	/// cached list, decodes the pairs, then notifies handlers.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier();

			Reset();
		}

		// Example: the ids 1, items, 0 assign the list and stop; a message holding only 0 leaves
		// items null after a reset.
		for (int id; (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
			var p = props[id];

			switch (p.LocalId) {
			// Skip advances pos past a value this proxy does not keep, so the loop stays in sync.
			default: p.Skip(r, ref pos); break;
				case 1:
					_backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____items = (DataList<HistogramBrowserItem<WorkLite>>)_cx.GetObject(r, ref pos);
					break;
			}
		}

		// Raised only after decoding finishes, and never for the initial population.
		if (!initial) {
			FireEvent(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____ChangedEvent, h => h((WorkHistogramBrowser)this));
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
			// No event ids are handled here, so every id throws.
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

#endregion

#region WorkHistogramBrowser

	DataList<HistogramBrowserItem<WorkLite>> Browser<WorkHistogramBrowser,HistogramBrowserItem<WorkLite>>.Items { get { return Read(self => self._backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____items); } }

	event Action<WorkHistogramBrowser> Browser<WorkHistogramBrowser,HistogramBrowserItem<WorkLite>>.Changed { add { AddHandler(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_WorkHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____ChangedEvent, value); }
	}

	/// <summary>
	/// The work is posted rather than run directly; the remote reply arrives through the
	/// ResultCallback.
	/// </summary>
	void Browser<WorkHistogramBrowser,HistogramBrowserItem<WorkLite>>.Load(int offset, int count, ResultCallback cb_result) { Post(clientcx => {
		using (var payload = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, payload);
			RemotingUtils.WriteInteger(count, payload);
			_cx.CallMethod(_oid, 1148, payload.ToArray(), new ResultCallback<byte[]>(result => {
				// When cb_result is null the reply is ignored; otherwise the wrapped Result is
				// delivered through clientcx.
				if (cb_result != null) clientcx.Post(new Action(() => cb_result(new Result((Result)result))));
			}));
		}
	} ); }

	void Browser<WorkHistogramBrowser,HistogramBrowserItem<WorkLite>>.Discard() { Post(clientcx => {
		using (var payload = new MemoryStream()) {
			// An empty payload is sent and no result callback is attached.
			_cx.CallMethod(_oid, 1149, payload.ToArray());
		}
	} ); }
#endregion

}
