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


public class Eldelin_Broker_Api_PEQChannel_Proxy
	: SharedObject<Eldelin_Broker_Api_PEQChannel_Proxy, RemotingThread>
	, IReferenceTypeProxy
	, Zalsabex.Broker.Api.PEQChannel
{
	readonly IRemotingContext _cx;
	readonly long _oid;
	private  Zalsabex.Broker.Api.DspChannel _backing__Eldelin_Broker_Api_PEQChannel_channel;
	private  bool _backing__Eldelin_Broker_Api_PEQChannel_isenabled;
	private  bool _backing__Eldelin_Broker_Api_PEQChannel_ishidden;

	internal Eldelin_Broker_Api_PEQChannel_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone copies fields shallowly, so the copy shares the same Channel reference and
	/// context.
	/// </summary>
	protected override Eldelin_Broker_Api_PEQChannel_Proxy Copy()
	{
		Eldelin_Broker_Api_PEQChannel_Proxy copy = (Eldelin_Broker_Api_PEQChannel_Proxy) this.MemberwiseClone();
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

	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_PEQChannel_channel = null;
		_backing__Eldelin_Broker_Api_PEQChannel_isenabled = false;
		_backing__Eldelin_Broker_Api_PEQChannel_ishidden = false;
	}

	/// <summary>
	/// Reads entries from r at pos until a zero index ends the list, advancing pos past all it
	/// reads. Each index is looked up in props, and that mapping's LocalId, not the index, picks
	/// the field; for example, an index whose mapping has LocalId 3 is followed by a boolean stored
	/// as IsHidden.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// On an update the fields are cleared first, so a property missing from this stream reads
		// as null or false afterwards instead of keeping its old value.
		if (!initial)
		{
			WriteBarrier(false);
			Reset();
		}

		int flexint;
		while ((flexint = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping m = props[flexint];
			switch (m.LocalId) {
			case 1:
				_backing__Eldelin_Broker_Api_PEQChannel_channel = (Zalsabex.Broker.Api.DspChannel) _cx.GetObject(r, ref pos);
				break;
			case 2:
				_backing__Eldelin_Broker_Api_PEQChannel_isenabled = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 3:
				_backing__Eldelin_Broker_Api_PEQChannel_ishidden = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			default:
				// The unstored value is still consumed, which keeps pos on the next entry.
				m.Skip(r, ref pos);
				break;
			}
		}

		// Listeners are told about updates only, not about the first fill.
		if (!initial) {
			FireEvent(Eldelin_Broker_Api_PEQChannel_ChangedEvent, (h) => h((Zalsabex.Broker.Api.PEQChannel) this));
		}
	}

	/// <summary>
	/// No event id is mapped for this type, so every call throws MissingEventException naming the
	/// id.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(Int32 eid, byte[] r, ref int pos)
	{
		switch (eid) {
		default:
			throw new MissingEventException("unknown event id: " + eid.ToString());
		}
	}

	static Event<Action<Zalsabex.Broker.Api.PEQChannel>> Eldelin_Broker_Api_PEQChannel_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PEQChannel>>();

	event Action<Zalsabex.Broker.Api.PEQChannel> Zalsabex.Broker.Api.PEQChannel.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_PEQChannel_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_PEQChannel_ChangedEvent, value); }
	}

	/// <summary>
	/// Set the enabled flag.
	/// </summary>
	void Zalsabex.Broker.Api.PEQChannel.SetEnabled(Boolean enabled, Base.ResultCallback cb_result)
	{
		// clientcx is captured so the result callback is posted back to the caller's context; a
		// null cb_result drops the result.
		SharedObject<Eldelin_Broker_Api_PEQChannel_Proxy, RemotingThread>.Post((clientcx) => {
			using (var _wstream = new System.IO.MemoryStream()) {
				RemotingUtils.WriteBoolean((Boolean) enabled, _wstream);
				// Method id 408 sets enabled on the remote side. IsEnabled changes only once the
				// server pushes a new state back.
				_cx.CallMethod(_oid, 408, _wstream.ToArray(), (result) => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Getters return what the last Populate stored, so they show remote state as of the latest
	/// push.
	/// </summary>
	Zalsabex.Broker.Api.DspChannel Zalsabex.Broker.Api.PEQChannel.Channel
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQChannel_channel);	}
	}

	Boolean Zalsabex.Broker.Api.PEQChannel.IsEnabled
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQChannel_isenabled);	}
	}

	Boolean Zalsabex.Broker.Api.PEQChannel.IsHidden
	{
		get {	return Read((self) => self._backing__Eldelin_Broker_Api_PEQChannel_ishidden);	}
	}
}
