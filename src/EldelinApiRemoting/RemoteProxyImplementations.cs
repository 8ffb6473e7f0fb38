/*
 * Keeps local mirrors of remote signal path element objects, each proxy naming its remote object
 * by an IRemotingContext and a long object id. Values arrive as a byte buffer that Populate
 * decodes from a shared read position: a run of wire property ids, each followed by its value,
 * ended by a zero id. Each wire id indexes a PropertyMapping table whose LocalId picks the backing
 * field to fill, and entries with other LocalIds are passed to Skip. On a non-initial Populate the
 * fields are first cleared by Reset, so each update replaces the whole state instead of merging
 * into it. Interface getters read the backing fields through Read, and every NotifyEvent here
 * throws for any event id.
 */
using System.Linq;
using Eldelin;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;


public class Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, WiredTransmissionSignalPathElement
{
	/// <summary>
	/// Set once by the internal constructor and only returned by the explicit
	/// IReferenceTypeProxy.Context and ObjectId members; Copy's shallow clone carries the same
	/// pair, so a copy still names the same remote object.
	/// </summary>
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	/// <summary>
	/// Cached remote values, written only by Populate and Reset and read only through the interface
	/// getters; until a Populate supplies them they hold the type defaults 0 and false.
	/// </summary>
	private int _backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_samplerate;
	private int _backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_bitspersample;
	private bool _backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_ismqa;

	internal Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone makes a field-by-field copy, so the clone starts with the same context, id
	/// and cached property values as this instance.
	/// </summary>
	protected override Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy Copy()
	{
		Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy result = (Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy)MemberwiseClone();
		return result;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Returns every cached property to its default, which lets a refresh start from a blank state
	/// rather than keeping values the new record leaves out.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_samplerate = default(int);
		_backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_bitspersample = default(int);
		_backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_ismqa = default(bool);
	}

	/// <summary>
	/// Reads one property record starting at pos and leaves pos just after the record's zero
	/// terminator, so the caller can go on decoding whatever follows in the same buffer.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// For an update, WriteBarrier(false) is called first and Reset second, both before any
		// value is decoded; for example, a refresh whose record holds only the sample rate entry
		// leaves BitsPerSample at 0 and IsMqa false, not at their previous values.
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int propId;
		// A wire id of zero ends the record, so zero is never looked up in props; an empty record
		// is just the zero id and changes nothing after the optional reset.
		while ((propId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			// The wire id is used directly as an array index, so an id at or beyond props.Length
			// raises IndexOutOfRangeException and stops decoding midway.
			PropertyMapping prop = props[propId];
			// The switch is on the mapping's LocalId rather than the wire id, so the remote side
			// may number properties differently as long as the table maps them to 1, 2 and 3.
			switch (prop.LocalId) {
				case 1:
					// Each Read call takes pos by reference and moves it past the value it
					// consumed, which is what puts the next wire id under the loop condition.
					_backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_samplerate = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_bitspersample = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_ismqa = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				// Any LocalId without a case, including properties this proxy does not store, has
				// its value consumed by prop.Skip so decoding stays aligned with the next wire id.
				default:
					prop.Skip(r, ref pos); break;
			}
		}
	}

	/// <summary>
	/// No event ids are handled, so every notification for this object ends in
	/// MissingEventException carrying the id.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid) {
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

	/// <summary>
	/// Each getter passes a lambda that selects one backing field to Read instead of returning the
	/// field directly.
	/// </summary>
	int WiredTransmissionSignalPathElement.SampleRate {get { return Read(self => self._backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_samplerate); }}
	int WiredTransmissionSignalPathElement.BitsPerSample {get { return Read(self => self._backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_bitspersample); }}
	bool WiredTransmissionSignalPathElement.IsMqa {get { return Read(self => self._backing__Eldelin_Broker_Api_WiredTransmissionSignalPathElement_ismqa); }}
}

/// <summary>
/// Same layout and decoding as the wired proxy: LocalId 1 fills the sample rate, 2 the bits per
/// sample and 3 the MQA flag, each cleared by Reset on refresh.
/// </summary>
public class Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, WirelessTransmissionSignalPathElement
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	private int _backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_samplerate;
	private int _backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_bitspersample;
	private bool _backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_ismqa;

	internal Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy Copy()
	{
		Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy result = (Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy)MemberwiseClone();
		return result;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_samplerate = default(int);
		_backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_bitspersample = default(int);
		_backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_ismqa = default(bool);
	}

	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int propId;
		while ((propId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping prop = props[propId];
			switch (prop.LocalId) {
				case 1:
					// ReadInteger advances pos past the sample rate value before the loop reads
					// the next wire id.
					_backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_samplerate = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_bitspersample = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_ismqa = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				default:
					prop.Skip(r, ref pos); break;
			}
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid) {
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

	int WirelessTransmissionSignalPathElement.SampleRate {get { return Read(self => self._backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_samplerate); }}
	int WirelessTransmissionSignalPathElement.BitsPerSample {get { return Read(self => self._backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_bitspersample); }}
	bool WirelessTransmissionSignalPathElement.IsMqa {get { return Read(self => self._backing__Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_ismqa); }}
}

public class Eldelin_Broker_Api_WisaSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_WisaSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, WisaSignalPathElement
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	/// <summary>
	/// String fields start null and Reset sets them back to null, so after a refresh that omits
	/// either one, its getter returns null.
	/// </summary>
	private string _backing__Eldelin_Broker_Api_WisaSignalPathElement_subtype;
	private string _backing__Eldelin_Broker_Api_WisaSignalPathElement_wisadevicename;

	internal Eldelin_Broker_Api_WisaSignalPathElement_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_WisaSignalPathElement_Proxy Copy()
	{
		Eldelin_Broker_Api_WisaSignalPathElement_Proxy result = (Eldelin_Broker_Api_WisaSignalPathElement_Proxy)MemberwiseClone();
		return result;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_WisaSignalPathElement_subtype = default(string);
		_backing__Eldelin_Broker_Api_WisaSignalPathElement_wisadevicename = default(string);
	}

	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int propId;
		while ((propId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping prop = props[propId];
			switch (prop.LocalId) {
				case 1:
					// LocalId 1 fills SubType and LocalId 2 WisaDeviceName, each decoded with
					// ReadString, which also advances pos.
					_backing__Eldelin_Broker_Api_WisaSignalPathElement_subtype = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_WisaSignalPathElement_wisadevicename = RemotingUtils.ReadString(r, ref pos);
					break;
				default:
					prop.Skip(r, ref pos); break;
			}
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid) {
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

	string WisaSignalPathElement.SubType {get { return Read(self => self._backing__Eldelin_Broker_Api_WisaSignalPathElement_subtype); }}
	string WisaSignalPathElement.WisaDeviceName {get { return Read(self => self._backing__Eldelin_Broker_Api_WisaSignalPathElement_wisadevicename); }}
}

/// <summary>
/// Stores no properties, yet it keeps the same Populate and NotifyEvent shape as the other proxies.
/// </summary>
public class Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, MonoToStereoSignalPathElement
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	internal Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy Copy()
	{
		Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy result = (Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy)MemberwiseClone();
		return result;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Has nothing to clear, but Populate still calls it on refresh like the other proxies do.
	/// </summary>
	internal void Reset()
	{
	}

	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int propId;
		// The loop still has to run to the zero terminator, handing every entry to Skip, so pos
		// ends after this object's record just as it does for the proxies that keep values.
		while ((propId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping prop = props[propId];
			switch (prop.LocalId) {
				default: prop.Skip(r, ref pos); break;
			}
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid) {
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}
}

public class Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, DsdToPcmSignalPathElement
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	/// <summary>
	/// LocalId 1 fills the source rate and 2 the target rate; both stay 0 until decoded and return
	/// to 0 on each refresh.
	/// </summary>
	private int _backing__Eldelin_Broker_Api_DsdToPcmSignalPathElement_fromsamplerate;
	private int _backing__Eldelin_Broker_Api_DsdToPcmSignalPathElement_tosamplerate;

	internal Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy Copy()
	{
		Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy result = (Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy)MemberwiseClone();
		return result;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_DsdToPcmSignalPathElement_fromsamplerate = default(int);
		_backing__Eldelin_Broker_Api_DsdToPcmSignalPathElement_tosamplerate = default(int);
	}

	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int propId;
		while ((propId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping prop = props[propId];
			switch (prop.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_DsdToPcmSignalPathElement_fromsamplerate = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_DsdToPcmSignalPathElement_tosamplerate = RemotingUtils.ReadInteger(r, ref pos);
					break;
				default:
					prop.Skip(r, ref pos); break;
			}
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid) {
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

	int DsdToPcmSignalPathElement.FromSampleRate {get { return Read(self => self._backing__Eldelin_Broker_Api_DsdToPcmSignalPathElement_fromsamplerate); }}
	int DsdToPcmSignalPathElement.ToSampleRate {get { return Read(self => self._backing__Eldelin_Broker_Api_DsdToPcmSignalPathElement_tosamplerate); }}
}

public class Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, PcmToDsdSignalPathElement
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	/// <summary>
	/// LocalIds 1 and 2 fill the two rates as integers and LocalId 3 the modulator as a string,
	/// which Reset sets back to null.
	/// </summary>
	private int _backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_fromsamplerate;
	private int _backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_tosamplerate;
	private string _backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_modulator;

	internal Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy Copy()
	{
		Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy result = (Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy)MemberwiseClone();
		return result;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_fromsamplerate = default(int);
		_backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_tosamplerate = default(int);
		_backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_modulator = default(string);
	}

	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int propId;
		while ((propId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping prop = props[propId];
			switch (prop.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_fromsamplerate = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_tosamplerate = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 3:
					// ReadString consumes the modulator value and moves pos to the next wire id.
					_backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_modulator = RemotingUtils.ReadString(r, ref pos);
					break;
				default:
					prop.Skip(r, ref pos); break;
			}
		}
	}

	/// <summary>
	/// As with the other proxies, any event id for this object ends in MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid) {
			default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

	int PcmToDsdSignalPathElement.FromSampleRate {get { return Read(self => self._backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_fromsamplerate); }}
	int PcmToDsdSignalPathElement.ToSampleRate {get { return Read(self => self._backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_tosamplerate); }}
	/// <summary>
	/// Returns null when no record has supplied a modulator since creation or since the last reset.
	/// </summary>
	string PcmToDsdSignalPathElement.Modulator {get { return Read(self => self._backing__Eldelin_Broker_Api_PcmToDsdSignalPathElement_modulator); }}
}
