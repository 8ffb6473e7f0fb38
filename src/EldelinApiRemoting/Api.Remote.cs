/*
 * Client-side proxies for four remote audio-processing objects: a gain stage, a delay rule, a
 * delay list and a parametric equalizer. Each proxy keeps a local copy of the remote object's
 * properties in private backing fields. Populate decodes a property stream into those fields. The
 * getters read the fields through the SharedObject Read helper. Setter-style methods post a call
 * onto the remoting thread, send a serialized payload with _cx.CallMethod, and route the result
 * back to the caller's context. Populate with initial false first clears the state, then refills
 * it, then raises the class's Changed event.
 */
using System;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using System.IO;
using Eldelin.Concurrency;
// Class Eldelin_Broker_Api_PEQGain_Proxy is a client-side proxy for interface PEQGain.
public class Eldelin_Broker_Api_PEQGain_Proxy :
	Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQGain_Proxy, Zalsabex.Broker.RemotingThread>,
	Zalsabex.Broker.Remoting.IReferenceTypeProxy,
	Zalsabex.Broker.Api.PEQGain
{
	#region IReferenceTypeProxy Implementation
	/// <summary>
	/// Remoting context shared by every call on this proxy: Populate decodes nested objects through
	/// it and each remote method is sent through it.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	/// <summary>
	/// Identifier of the remote object; every CallMethod passes it so the remote side knows which
	/// instance to act on.
	/// </summary>
	private readonly long _oid;
	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	/// <summary>
	/// Internal, so proxies are only built inside this assembly with a context and id that stay
	/// fixed for the proxy's lifetime.
	/// </summary>
	internal Eldelin_Broker_Api_PEQGain_Proxy(
		Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	#endregion // IReferenceTypeProxy Implementation
	// Create a field for each remote property of type PEQGain declared in interface PEQGain.
	private double _backing__Eldelin_Broker_Api_PEQGain_gaindb;
	/// <summary>
	/// Holds whatever object _cx.GetObject returned; it is replaced, not merged, on each update.
	/// </summary>
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> _backing__Eldelin_Broker_Api_PEQGain_channels;
	// Handle cloning property state.
	protected override Eldelin_Broker_Api_PEQGain_Proxy Copy()
	{
		// MemberwiseClone is shallow, so value fields such as the gain are copied but the copy and
		// the original share the same channel list object.
		var result = (Eldelin_Broker_Api_PEQGain_Proxy)MemberwiseClone();
		return result;
	}
	// Initialize state to a "null" state.
	internal void Reset()
	{
		// Puts every property back to its type default (0.0 for doubles, false for bools, null for
		// references). Populate calls this before an update so that properties missing from the
		// stream do not keep stale values.
		_backing__Eldelin_Broker_Api_PEQGain_gaindb = default(double);
		_backing__Eldelin_Broker_Api_PEQGain_channels = null;
	}
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// For updates (initial false), WriteBarrier runs before Reset so the clear happens within
		// the SharedObject write path. The first population skips both, since the fields already
		// hold defaults.
		if (!initial)
		{
			WriteBarrier();
			Reset();
		}
		int p;
		// The stream is a series of property ids, each followed by its value; an id of 0 ends it.
		// An empty update (just 0) therefore leaves every property at its Reset default.
		while ((p = RemotingUtils.ReadFlexInt(r, ref pos))!=0)
		{
			// Get the mapping for this property, giving us a local id.
			var res = props[p];
			// props maps the wire id p to a local id. For example, if props[7].LocalId is 1, the
			// value after id 7 is read as the gain. An id of p at or beyond props.Length throws
			// IndexOutOfRangeException.
			switch (res.LocalId)
			{
			case 1: // PEQGain.GainDb
				_backing__Eldelin_Broker_Api_PEQGain_gaindb = RemotingUtils.ReadDouble(r, ref pos);
				break;
			case 2: // PEQGain.Channels
				// The explicit cast passes null through but throws InvalidCastException if the
				// context returns a non-null object of another type.
				_backing__Eldelin_Broker_Api_PEQGain_channels = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel>) _cx.GetObject(r, ref pos);
				break;
			// Skipping still advances pos past the value, which keeps the following ids aligned;
			// without it the next ReadFlexInt would read value bytes as an id.
			default:
				// We don't recognize this property - skip it.
				res.Skip(r, ref pos);
				break;
			}
		}
		// The event fires only after all fields are written, so handlers see the complete new
		// state. It never fires on the initial population.
		if (!initial)
		{
			FireEvent(Eldelin_Broker_Api_PEQGain_ChangedEvent, (h) => h(this));
		}
	}
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(
		int eid, byte[] r, ref int pos)
	{
		// No remote events are declared for this type, so every event id ends in
		// MissingEventException.
		switch (eid)
		{
			default:
				throw new Zalsabex.Broker.Remoting.MissingEventException(
					"unknown event id: " + eid);
		}
	}
	// Implement feature members.
	private static readonly Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.PEQGain>> Eldelin_Broker_Api_PEQGain_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.PEQGain>>();
	/// <summary>
	/// The event descriptor is a static field, one per proxy class. Subscription goes through the
	/// SharedObject AddHandler/RemoveHandler helpers rather than a delegate field.
	/// </summary>
	event Action<Zalsabex.Broker.Api.PEQGain> Zalsabex.Broker.Api.PEQGain.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_PEQGain_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_PEQGain_ChangedEvent, value); }
	}
	void Zalsabex.Broker.Api.PEQGain.SetGainDb(double gain_db, Base.ResultCallback cb_result)
	{
		// The work runs inside Post. clientcx is the caller's context, captured so the result can
		// be delivered back there.
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQGain_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx =>
		{
			using (var stream = new MemoryStream())
			{
				// The payload is just the double. Method id 410 and this encoding must match what
				// the remote object expects.
				RemotingUtils.WriteDouble(gain_db, stream);
				// This does not touch the local gain field. GainDb only shows the new value once a
				// later Populate writes it.
				_cx.CallMethod(_oid, 410, stream.ToArray(), (Base.Result<byte[]> result) =>
				{
					// With a null callback the result is dropped; otherwise the raw byte result is
					// wrapped in Base.Result and posted to the caller's context.
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				}
	);
			}
		});
	}

	// Return the value of the remote property declared in interface PEQGain.
	double Zalsabex.Broker.Api.PEQGain.GainDb
	{
		// Reads go through the SharedObject Read helper instead of returning the field directly.
		get { return Read(s => s._backing__Eldelin_Broker_Api_PEQGain_gaindb); }
	}
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> Zalsabex.Broker.Api.PEQGain.Channels
	{
		get { return Read(s => s._backing__Eldelin_Broker_Api_PEQGain_channels); }
	}
}
// Class Eldelin_Broker_Api_PEQDelayRule_Proxy is a client-side proxy for interface PEQDelayRule.
public class Eldelin_Broker_Api_PEQDelayRule_Proxy :
	Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQDelayRule_Proxy, Zalsabex.Broker.RemotingThread>,
	Zalsabex.Broker.Remoting.IReferenceTypeProxy,
	Zalsabex.Broker.Api.PEQDelayRule
{
	#region IReferenceTypeProxy Implementation
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	private readonly long _oid;
	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	/// <summary>
	/// Same construction rule as the gain proxy: context and object id are fixed for the proxy's
	/// lifetime.
	/// </summary>
	internal Eldelin_Broker_Api_PEQDelayRule_Proxy(
		Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	#endregion // IReferenceTypeProxy Implementation
	// Create a field for each remote property of type PEQDelayRule declared in interface PEQDelayRule.
	private Zalsabex.Broker.Api.DspChannel _backing__Eldelin_Broker_Api_PEQDelayRule_channel;
	/// <summary>
	/// Filled by Populate from local id 2 and reset to false when an update omits it.
	/// </summary>
	private bool _backing__Eldelin_Broker_Api_PEQDelayRule_ishidden;
	private double _backing__Eldelin_Broker_Api_PEQDelayRule_delayms;
	// Handle cloning property state.
	protected override Eldelin_Broker_Api_PEQDelayRule_Proxy Copy()
	{
		var result = (Eldelin_Broker_Api_PEQDelayRule_Proxy)MemberwiseClone();
		return result;
	}
	// Initialize state to a "null" state.
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_PEQDelayRule_channel = null;
		_backing__Eldelin_Broker_Api_PEQDelayRule_ishidden = default(bool);
		_backing__Eldelin_Broker_Api_PEQDelayRule_delayms = default(double);
	}
	/// <summary>
	/// Same protocol as the gain proxy, with three local ids (1 to 3). Any other id is skipped.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial)
		{
			WriteBarrier();
			Reset();
		}
		int p;
		while ((p = RemotingUtils.ReadFlexInt(r, ref pos))!=0)
		{
			// Get the mapping for this property, giving us a local id.
			var res = props[p];
			switch (res.LocalId)
			{
			case 1: // PEQDelayRule.Channel
				_backing__Eldelin_Broker_Api_PEQDelayRule_channel = (Zalsabex.Broker.Api.DspChannel) _cx.GetObject(r, ref pos);
				break;
			case 2: // PEQDelayRule.IsHidden
				// Unlike the channel, which is decoded as an object through _cx, the flag and the
				// delay are read as primitives straight from the buffer.
				_backing__Eldelin_Broker_Api_PEQDelayRule_ishidden = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 3: // PEQDelayRule.DelayMs
				_backing__Eldelin_Broker_Api_PEQDelayRule_delayms = RemotingUtils.ReadDouble(r, ref pos);
				break;
			default:
				// We don't recognize this property - skip it.
				res.Skip(r, ref pos);
				break;
			}
		}
		if (!initial)
		{
			// Fires once per update, whichever of the three properties changed.
			FireEvent(Eldelin_Broker_Api_PEQDelayRule_ChangedEvent, (h) => h(this));
		}
	}
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(
		int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
			default:
				throw new Zalsabex.Broker.Remoting.MissingEventException(
					"unknown event id: " + eid);
		}
	}
	// Implement feature members.
	private static readonly Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.PEQDelayRule>> Eldelin_Broker_Api_PEQDelayRule_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.PEQDelayRule>>();
	event Action<Zalsabex.Broker.Api.PEQDelayRule> Zalsabex.Broker.Api.PEQDelayRule.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_PEQDelayRule_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_PEQDelayRule_ChangedEvent, value); }
	}
	/// <summary>
	/// Encodes the delay as a single double under method id 423. DelayMs only reflects the change
	/// after a later Populate.
	/// </summary>
	void Zalsabex.Broker.Api.PEQDelayRule.SetDelayMs(double value, Base.ResultCallback cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQDelayRule_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx =>
		{
			using (var stream = new MemoryStream())
			{
				RemotingUtils.WriteDouble(value, stream);
				_cx.CallMethod(_oid, 423, stream.ToArray(), (Base.Result<byte[]> result) =>
				{
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				}
	);
			}
		});
	}

	// Return the value of the remote property declared in interface PEQDelayRule.
	Zalsabex.Broker.Api.DspChannel Zalsabex.Broker.Api.PEQDelayRule.Channel
	{
		// May return null before the first population or after an update that omits the channel.
		get { return Read(s => s._backing__Eldelin_Broker_Api_PEQDelayRule_channel); }
	}
	bool Zalsabex.Broker.Api.PEQDelayRule.IsHidden
	{
		get { return Read(s => s._backing__Eldelin_Broker_Api_PEQDelayRule_ishidden); }
	}
	double Zalsabex.Broker.Api.PEQDelayRule.DelayMs
	{
		get { return Read(s => s._backing__Eldelin_Broker_Api_PEQDelayRule_delayms); }
	}
}
// Class Eldelin_Broker_Api_PEQDelay_Proxy is a client-side proxy for interface PEQDelay.
public class Eldelin_Broker_Api_PEQDelay_Proxy :
	Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQDelay_Proxy, Zalsabex.Broker.RemotingThread>,
	Zalsabex.Broker.Remoting.IReferenceTypeProxy,
	Zalsabex.Broker.Api.PEQDelay
{
	#region IReferenceTypeProxy Implementation
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	private readonly long _oid;
	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	internal Eldelin_Broker_Api_PEQDelay_Proxy(
		Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	#endregion // IReferenceTypeProxy Implementation
	// Create a field for each remote property of type PEQDelay declared in interface PEQDelay.
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQDelayRule> _backing__Eldelin_Broker_Api_PEQDelay_rules;
	// Handle cloning property state.
	protected override Eldelin_Broker_Api_PEQDelay_Proxy Copy()
	{
		var result = (Eldelin_Broker_Api_PEQDelay_Proxy)MemberwiseClone();
		return result;
	}
	// Initialize state to a "null" state.
	internal void Reset()
	{
		// The only property here, so an update without id 1 leaves Rules null.
		_backing__Eldelin_Broker_Api_PEQDelay_rules = null;
	}
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial)
		{
			WriteBarrier();
			Reset();
		}
		int p;
		while ((p = RemotingUtils.ReadFlexInt(r, ref pos))!=0)
		{
			// Get the mapping for this property, giving us a local id.
			var res = props[p];
			switch (res.LocalId)
			{
			case 1: // PEQDelay.Rules
				// The rule list arrives as one object from _cx.GetObject. Its elements are typed
				// as PEQDelayRule, which the delay rule proxy above implements.
				_backing__Eldelin_Broker_Api_PEQDelay_rules = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQDelayRule>) _cx.GetObject(r, ref pos);
				break;
			default:
				// We don't recognize this property - skip it.
				res.Skip(r, ref pos);
				break;
			}
		}
		// This Changed event belongs to the delay list proxy only; handlers on the individual
		// delay rules are not raised by it.
		if (!initial)
		{
			FireEvent(Eldelin_Broker_Api_PEQDelay_ChangedEvent, (h) => h(this));
		}
	}
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(
		int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
			default:
				throw new Zalsabex.Broker.Remoting.MissingEventException(
					"unknown event id: " + eid);
		}
	}
	// Implement feature members.
	private static readonly Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.PEQDelay>> Eldelin_Broker_Api_PEQDelay_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.PEQDelay>>();
	event Action<Zalsabex.Broker.Api.PEQDelay> Zalsabex.Broker.Api.PEQDelay.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_PEQDelay_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_PEQDelay_ChangedEvent, value); }
	}
	// Return the value of the remote property declared in interface PEQDelay.
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQDelayRule> Zalsabex.Broker.Api.PEQDelay.Rules
	{
		get { return Read(s => s._backing__Eldelin_Broker_Api_PEQDelay_rules); }
	}
}
// Class Eldelin_Broker_Api_PEQParametricEqualizer_Proxy is a client-side proxy for interface PEQParametricEqualizer.
public class Eldelin_Broker_Api_PEQParametricEqualizer_Proxy :
	Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQParametricEqualizer_Proxy, Zalsabex.Broker.RemotingThread>,
	Zalsabex.Broker.Remoting.IReferenceTypeProxy,
	Zalsabex.Broker.Api.PEQParametricEqualizer,
	Zalsabex.Broker.Api.ParametricEqualizerConfig
{
	#region IReferenceTypeProxy Implementation
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	private readonly long _oid;
	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	internal Eldelin_Broker_Api_PEQParametricEqualizer_Proxy(
		Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	#endregion // IReferenceTypeProxy Implementation
	// Create a field for each remote property of type PEQParametricEqualizer declared in interface PEQParametricEqualizer.
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> _backing__Eldelin_Broker_Api_PEQParametricEqualizer_channels;
	/// <summary>
	/// This field belongs to the second implemented interface, ParametricEqualizerConfig. Both
	/// interfaces' properties are decoded by the same Populate and announced by the same Changed
	/// event.
	/// </summary>
	private Zalsabex.Broker.Api.ParametricEqualizerSpec _backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec;
	// Handle cloning property state.
	protected override Eldelin_Broker_Api_PEQParametricEqualizer_Proxy Copy()
	{
		var result = (Eldelin_Broker_Api_PEQParametricEqualizer_Proxy)MemberwiseClone();
		return result;
	}
	// Initialize state to a "null" state.
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_PEQParametricEqualizer_channels = null;
		_backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec = null;
	}
	/// <summary>
	/// Local ids 1 and 2 come from two different interfaces, but the props mapping puts them in one
	/// id space.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial)
		{
			WriteBarrier();
			Reset();
		}
		int p;
		while ((p = RemotingUtils.ReadFlexInt(r, ref pos))!=0)
		{
			// Get the mapping for this property, giving us a local id.
			var res = props[p];
			switch (res.LocalId)
			{
			case 1: // PEQParametricEqualizer.Channels
				_backing__Eldelin_Broker_Api_PEQParametricEqualizer_channels = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel>) _cx.GetObject(r, ref pos);
				break;
			case 2: // ParametricEqualizerConfig.Spec
				// Spec is decoded as an object, so its contents come from whatever _cx.GetObject
				// builds from the stream.
				_backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec = (Zalsabex.Broker.Api.ParametricEqualizerSpec) _cx.GetObject(r, ref pos);
				break;
			default:
				// We don't recognize this property - skip it.
				res.Skip(r, ref pos);
				break;
			}
		}
		if (!initial)
		{
			FireEvent(Eldelin_Broker_Api_PEQParametricEqualizer_ChangedEvent, (h) => h(this));
		}
	}
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(
		int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
			default:
				throw new Zalsabex.Broker.Remoting.MissingEventException(
					"unknown event id: " + eid);
		}
	}
	// Implement feature members.
	private static readonly Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.PEQParametricEqualizer>> Eldelin_Broker_Api_PEQParametricEqualizer_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.PEQParametricEqualizer>>();
	event Action<Zalsabex.Broker.Api.PEQParametricEqualizer> Zalsabex.Broker.Api.PEQParametricEqualizer.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_PEQParametricEqualizer_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_PEQParametricEqualizer_ChangedEvent, value); }
	}
	/// <summary>
	/// The argument order in the payload is fixed: spec first, then the apply flag. The remote side
	/// has to read them in that same order.
	/// </summary>
	void Zalsabex.Broker.Api.ParametricEqualizerConfig.SetSpec(Zalsabex.Broker.Api.ParametricEqualizerSpec spec, bool apply, Base.ResultCallback cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQParametricEqualizer_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx =>
		{
			using (var stream = new MemoryStream())
			{
				// spec is serialized through the context, with the third argument set to false,
				// before the flag is appended.
				_cx.PutObject(spec, stream, false);
				RemotingUtils.WriteBoolean(apply, stream);
				_cx.CallMethod(_oid, 410, stream.ToArray(), (Base.Result<byte[]> result) =>
				{
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				}
	);
			}
		});
	}

	void Zalsabex.Broker.Api.ParametricEqualizerConfig.LoadPreset(Zalsabex.Broker.Api.ParametricEqualizerPreset preset, Base.ResultCallback cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQParametricEqualizer_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx =>
		{
			using (var stream = new MemoryStream())
			{
				// The preset object is the whole payload for method id 411.
				_cx.PutObject(preset, stream, false);
				_cx.CallMethod(_oid, 411, stream.ToArray(), (Base.Result<byte[]> result) =>
				{
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				}
	);
			}
		});
	}

	void Zalsabex.Broker.Api.ParametricEqualizerConfig.ResetToDefault(Base.ResultCallback cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQParametricEqualizer_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx =>
		{
			using (var stream = new MemoryStream())
			{
				// The payload is empty, so stream.ToArray() yields a zero-length array for method
				// id 412.
				_cx.CallMethod(_oid, 412, stream.ToArray(), (Base.Result<byte[]> result) =>
				{
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				}
	);
			}
		});
	}

	// Return the value of the remote property declared in interface PEQParametricEqualizer.
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> Zalsabex.Broker.Api.PEQParametricEqualizer.Channels
	{
		get { return Read(s => s._backing__Eldelin_Broker_Api_PEQParametricEqualizer_channels); }
	}
	Zalsabex.Broker.Api.ParametricEqualizerSpec Zalsabex.Broker.Api.ParametricEqualizerConfig.Spec
	{
		// Returns the cached spec, which is not updated by SetSpec, LoadPreset or ResetToDefault
		// until a later Populate arrives.
		get { return Read(s => s._backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec); }
	}
}
