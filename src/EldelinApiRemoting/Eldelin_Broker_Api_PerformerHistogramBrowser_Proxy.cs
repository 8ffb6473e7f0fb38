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


public class Eldelin_Broker_Api_PerformerHistogramBrowser_Proxy : SharedObject<Eldelin_Broker_Api_PerformerHistogramBrowser_Proxy, RemotingThread>, IReferenceTypeProxy, PerformerHistogramBrowser {

	private readonly IRemotingContext _cx;
	private readonly long _oid;

	private DataList<HistogramBrowserItem<PerformerLite>> _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____items;

	/// <summary>
	/// One static Event object serves every instance; the Changed accessors and Populate both use
	/// it.
	/// </summary>
	private static Event<Action<PerformerHistogramBrowser>> Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____ChangedEvent = new Event<Action<PerformerHistogramBrowser>>();

	internal Eldelin_Broker_Api_PerformerHistogramBrowser_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

#region SharedObject

	protected override Eldelin_Broker_Api_PerformerHistogramBrowser_Proxy Copy() {
		var mc = (Eldelin_Broker_Api_PerformerHistogramBrowser_Proxy)MemberwiseClone();

		return mc;
	}

#endregion

#region IReferenceTypeProxy

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	internal void Reset() {
		_backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____items = null;
	}

	/// <summary>
	/// Decoding consumes bytes from r at pos and stops at a zero id, so pos ends just after the
	/// terminator.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier();

			// Resetting before reading means an update that omits the items property leaves Items
			// null.
			Reset();
		}

		// props is indexed by the id from the wire, and the switch uses that entry's LocalId, so
		// wire ids and local ids can differ.
		for (int id; (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
			var p = props[id];

			switch (p.LocalId) {
			// Unknown properties are skipped rather than rejected so that the next id is read from
			// the right offset.
			default: p.Skip(r, ref pos); break;
				case 1:
					_backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____items = (DataList<HistogramBrowserItem<PerformerLite>>)_cx.GetObject(r, ref pos);
					break;
			}
		}

		// The initial population stays silent, and every later population raises Changed once,
		// after all fields are set.
		if (!initial) {
			FireEvent(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____ChangedEvent, h => h((PerformerHistogramBrowser)this));
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
			// This proxy has no event cases, so any id reaching it throws MissingEventException.
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

#endregion

#region PerformerHistogramBrowser

	DataList<HistogramBrowserItem<PerformerLite>> Browser<PerformerHistogramBrowser,HistogramBrowserItem<PerformerLite>>.Items { get { return Read(self => self._backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____items); } }

	event Action<PerformerHistogramBrowser> Browser<PerformerHistogramBrowser,HistogramBrowserItem<PerformerLite>>.Changed { add { AddHandler(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerHistogramBrowser__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____ChangedEvent, value); }
	}

	void Browser<PerformerHistogramBrowser,HistogramBrowserItem<PerformerLite>>.Load(int offset, int count, ResultCallback cb_result) { Post(clientcx => {
		using (var payload = new MemoryStream()) {
			// Offset is written before count, which fixes the payload layout; for example,
			// Load(20, 10, cb) writes 20 then 10.
			RemotingUtils.WriteInteger(offset, payload);
			RemotingUtils.WriteInteger(count, payload);
			_cx.CallMethod(_oid, 1146, payload.ToArray(), new ResultCallback<byte[]>(result => {
				// A null cb_result drops the reply; otherwise the callback runs through
				// clientcx.Post with a new Result built from the reply.
				if (cb_result != null) clientcx.Post(new Action(() => cb_result(new Result((Result)result))));
			}));
		}
	} ); }

	void Browser<PerformerHistogramBrowser,HistogramBrowserItem<PerformerLite>>.Discard() { Post(clientcx => {
		using (var payload = new MemoryStream()) {
			// The payload is empty and no callback is passed, so Discard gives the caller no
			// completion signal.
			_cx.CallMethod(_oid, 1147, payload.ToArray());
		}
	} ); }
#endregion

}
