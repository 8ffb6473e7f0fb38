//------------------------------------------------------------------------
// WARNING: Generated code. Modifications to this file may cause
// incorrect behavior and will be lost if the code is regenerated.
//------------------------------------------------------------------------
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

using System;


public class Eldelin_Broker_Api_PEQSOS_Proxy
	: SharedObject<Eldelin_Broker_Api_PEQSOS_Proxy, RemotingThread>
	, IReferenceTypeProxy
	, Zalsabex.Broker.Api.PEQSOS
{
	readonly IRemotingContext _cx;
	readonly long _oid;
	private  double _backing__Eldelin_Broker_Api_PEQSOS_a1;
	private  double _backing__Eldelin_Broker_Api_PEQSOS_a2;
	private  double _backing__Eldelin_Broker_Api_PEQSOS_b0;
	private  double _backing__Eldelin_Broker_Api_PEQSOS_b1;
	private  double _backing__Eldelin_Broker_Api_PEQSOS_b2;
	/// <summary>
	/// Filled through _cx.GetObject from an encoded reference; Reset sets it back to null.
	/// </summary>
	private  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> _backing__Eldelin_Broker_Api_PEQSOS_channels;

	internal Eldelin_Broker_Api_PEQSOS_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone copies fields shallowly: the doubles are copied, while the channel list and
	/// context stay shared with the original.
	/// </summary>
	protected override Eldelin_Broker_Api_PEQSOS_Proxy Copy()
	{
		Eldelin_Broker_Api_PEQSOS_Proxy copy = (Eldelin_Broker_Api_PEQSOS_Proxy) this.MemberwiseClone();
		return copy;
	}

	IRemotingContext IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	/// <summary>
	/// Zeroes all five coefficients and nulls the channel list; Populate calls this before applying
	/// an update.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_PEQSOS_a1 = 0;
		_backing__Eldelin_Broker_Api_PEQSOS_a2 = 0;
		_backing__Eldelin_Broker_Api_PEQSOS_b0 = 0;
		_backing__Eldelin_Broker_Api_PEQSOS_b1 = 0;
		_backing__Eldelin_Broker_Api_PEQSOS_b2 = 0;
		_backing__Eldelin_Broker_Api_PEQSOS_channels = null;
	}

	/// <summary>
	/// Consumes entries from r at pos until a zero index; props maps each wire index to a LocalId,
	/// and LocalIds 1 to 6 choose the field. For example, an index whose mapping has LocalId 4 is
	/// followed by a double read into b1, and one with LocalId 6 by an object reference resolved
	/// into the channel list.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// Because of the reset below, an update carrying only b0 leaves a1, a2, b1 and b2 at 0 and
		// the channel list null, so each update acts as a full replacement.
		if (!initial)
		{
			WriteBarrier(false);
			Reset();
		}

		int flexint;
		while ((flexint = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			// Index 0 can never address a property because it ends the loop, and an index past the
			// end of props throws.
			PropertyMapping m = props[flexint];
			switch (m.LocalId) {
			case 1:
				_backing__Eldelin_Broker_Api_PEQSOS_a1 = RemotingUtils.ReadDouble(r, ref pos);
				break;
			case 2:
				_backing__Eldelin_Broker_Api_PEQSOS_a2 = RemotingUtils.ReadDouble(r, ref pos);
				break;
			case 3:
				_backing__Eldelin_Broker_Api_PEQSOS_b0 = RemotingUtils.ReadDouble(r, ref pos);
				break;
			case 4:
				_backing__Eldelin_Broker_Api_PEQSOS_b1 = RemotingUtils.ReadDouble(r, ref pos);
				break;
			case 5:
				_backing__Eldelin_Broker_Api_PEQSOS_b2 = RemotingUtils.ReadDouble(r, ref pos);
				break;
			case 6:
				_backing__Eldelin_Broker_Api_PEQSOS_channels = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel>) _cx.GetObject(r, ref pos);
				break;
			// Skipping keeps pos in step with the stream for properties this proxy does not store.
			default:
				m.Skip(r, ref pos);
				break;
			}
		}

		// FireEvent is called once per update, after every field is set, and not on the initial
		// fill.
		if (!initial) {
			FireEvent(Eldelin_Broker_Api_PEQSOS_ChangedEvent, (h) => h((Zalsabex.Broker.Api.PEQSOS) this));
		}
	}

	/// <summary>
	/// This type maps no event ids; any incoming notification throws MissingEventException with the
	/// id in its message.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(Int32 eid, byte[] r, ref int pos)
	{
		switch (eid) {
		default:
			throw new MissingEventException("unknown event id: " + eid.ToString());
		}
	}

	/// <summary>
	/// Static, so a single Event instance serves every proxy of this class and is passed to
	/// AddHandler, RemoveHandler and FireEvent.
	/// </summary>
	static Event<Action<Zalsabex.Broker.Api.PEQSOS>> Eldelin_Broker_Api_PEQSOS_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PEQSOS>>();

	event Action<Zalsabex.Broker.Api.PEQSOS> Zalsabex.Broker.Api.PEQSOS.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_PEQSOS_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_PEQSOS_ChangedEvent, value); }
	}

	/// <summary>
	/// Set a1.
	/// </summary>
	void Zalsabex.Broker.Api.PEQSOS.SetA1(Double value, Base.ResultCallback cb_result)
	{
		// The payload is a single double written into a fresh stream; its bytes go to CallMethod,
		// and the reply is posted back to clientcx, or dropped when cb_result is null.
		SharedObject<Eldelin_Broker_Api_PEQSOS_Proxy, RemotingThread>.Post((clientcx) => {
			using (var _wstream = new System.IO.MemoryStream()) {
				RemotingUtils.WriteDouble((Double) value, _wstream);
				// The ids 409 to 413 pick the a1, a2, b0, b1 and b2 setters on the remote side, so
				// each id must match its property.
				_cx.CallMethod(_oid, 409, _wstream.ToArray(), (result) => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Set a2.
	/// </summary>
	void Zalsabex.Broker.Api.PEQSOS.SetA2(Double value, Base.ResultCallback cb_result)
	{
		// Same pattern as SetA1, with id 410 for a2.
		SharedObject<Eldelin_Broker_Api_PEQSOS_Proxy, RemotingThread>.Post((clientcx) => {
			using (var _wstream = new System.IO.MemoryStream()) {
				RemotingUtils.WriteDouble((Double) value, _wstream);
				_cx.CallMethod(_oid, 410, _wstream.ToArray(), (result) => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Set b0.
	/// </summary>
	void Zalsabex.Broker.Api.PEQSOS.SetB0(Double value, Base.ResultCallback cb_result)
	{
		// Id 411 targets b0; the cached B0 keeps its old value until a later Populate.
		SharedObject<Eldelin_Broker_Api_PEQSOS_Proxy, RemotingThread>.Post((clientcx) => {
			using (var _wstream = new System.IO.MemoryStream()) {
				RemotingUtils.WriteDouble((Double) value, _wstream);
				_cx.CallMethod(_oid, 411, _wstream.ToArray(), (result) => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Set b1.
	/// </summary>
	void Zalsabex.Broker.Api.PEQSOS.SetB1(Double value, Base.ResultCallback cb_result)
	{
		SharedObject<Eldelin_Broker_Api_PEQSOS_Proxy, RemotingThread>.Post((clientcx) => {
			using (var _wstream = new System.IO.MemoryStream()) {
				RemotingUtils.WriteDouble((Double) value, _wstream);
				_cx.CallMethod(_oid, 412, _wstream.ToArray(), (result) => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Set b2.
	/// </summary>
	void Zalsabex.Broker.Api.PEQSOS.SetB2(Double value, Base.ResultCallback cb_result)
	{
		SharedObject<Eldelin_Broker_Api_PEQSOS_Proxy, RemotingThread>.Post((clientcx) => {
			using (var _wstream = new System.IO.MemoryStream()) {
				RemotingUtils.WriteDouble((Double) value, _wstream);
				_cx.CallMethod(_oid, 413, _wstream.ToArray(), (result) => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Each getter returns the cached value through Read, so right after SetA1 it still reports the
	/// old a1 until the remote side pushes an update.
	/// </summary>
	Double Zalsabex.Broker.Api.PEQSOS.A1
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQSOS_a1);	}
	}

	Double Zalsabex.Broker.Api.PEQSOS.A2
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQSOS_a2);	}
	}

	Double Zalsabex.Broker.Api.PEQSOS.B0
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQSOS_b0);	}
	}

	Double Zalsabex.Broker.Api.PEQSOS.B1
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQSOS_b1);	}
	}

	Double Zalsabex.Broker.Api.PEQSOS.B2
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQSOS_b2);	}
	}

	/// <summary>
	/// Null until an entry with LocalId 6 arrives, and null again after any update that omits it.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> Zalsabex.Broker.Api.PEQSOS.Channels
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQSOS_channels);	}
	}
}
