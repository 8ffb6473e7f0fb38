/// <summary>
/// Mirrors one remote audio device on the client: its state lives in private fields filled from a
/// binary property stream, and its operations become numbered remote calls. Built from a remoting
/// context and an object id, the proxy gets its fields from Populate, which reads tag and value
/// pairs from a byte buffer. On every update after the first, Populate clears all fields with Reset
/// first and raises the Changed event afterwards. Getters return the fields through Read. Each
/// operation posts work that encodes its arguments into a MemoryStream and passes them to
/// CallMethod with the object id; decoded results go back through the caller's context.
/// </summary>
public class Eldelin_Broker_Api_GalvelinAudioDevice_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, Zalsabex.Broker.RemotingThread>,
	Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.GalvelinAudioDevice, Zalsabex.Broker.Api.AudioDevice
{
	/// <summary>
	/// Static, so one event store is shared by every instance of this type. Handlers are registered
	/// against it through AddHandler on a specific proxy, and Populate fires it with that proxy as
	/// the argument.
	/// </summary>
	private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.GalvelinAudioDevice>> Eldelin_Broker_Api_GalvelinAudioDevice_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.GalvelinAudioDevice>>();
	/// <summary>
	/// Context used both to decode nested objects in Populate and results, and to send every remote
	/// call; it is also exposed through IReferenceTypeProxy.Context.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	/// <summary>
	/// Identifies the remote object; every CallMethod in this class passes it as the target so
	/// calls reach the matching remote instance.
	/// </summary>
	private readonly long _oid;
	/// <summary>
	/// Only stores the context and id; every backing field keeps its default until Populate runs
	/// with initial set to true.
	/// </summary>
	internal Eldelin_Broker_Api_GalvelinAudioDevice_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
		this._cx = cx;
		this._oid = oid;
	}
	/// <summary>
	/// MemberwiseClone copies fields one by one, so reference values such as the DataList, Product,
	/// Endpoint and context objects are shared between the copy and the original, not duplicated.
	/// </summary>
	protected override Eldelin_Broker_Api_GalvelinAudioDevice_Proxy Copy() {
		var h = (Eldelin_Broker_Api_GalvelinAudioDevice_Proxy) base.MemberwiseClone();
		return h;
	}
	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
	{
		get {
			return this._cx;
		}
	}
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
	{
		get {
			return this._oid;
		}
	}
	/// <summary>
	/// Each backing field below holds the last value Populate decoded for one property, is cleared
	/// by Reset, and is returned by the matching explicit interface getter.
	/// </summary>
	private string _backing__Eldelin_Broker_Api_GalvelinAudioDevice_kefdeviceid;

	private string _backing__Eldelin_Broker_Api_GalvelinAudioDevice_ipaddress;

	private string _backing__Eldelin_Broker_Api_GalvelinAudioDevice_model;

	private string _backing__Eldelin_Broker_Api_GalvelinAudioDevice_version;

	private string _backing__Eldelin_Broker_Api_GalvelinAudioDevice_serial;

	private bool _backing__Eldelin_Broker_Api_GalvelinAudioDevice_isenabled;

	private Zalsabex.Broker.Api.Endpoint _backing__Eldelin_Broker_Api_GalvelinAudioDevice_endpoint;

	private Zalsabex.Broker.Api.AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_GalvelinAudioDevice_commonconfig;

	private bool _backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsdisablevolume;

	private bool _backing__Eldelin_Broker_Api_GalvelinAudioDevice_disablevolume;

	private bool _backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsmaxsampleratemultiplier;

	private Zalsabex.Broker.Api.DataList<int> _backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportedmaxsampleratemultipliers;

	/// <summary>
	/// Null when the stream carried no value for it, or after Reset before an update sets it again.
	/// </summary>
	private System.Nullable<int> _backing__Eldelin_Broker_Api_GalvelinAudioDevice_maxsampleratemultiplier;

	private bool _backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsmaxbitspersample;

	private Zalsabex.Broker.Api.DataList<int> _backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportedmaxbitspersample;

	private System.Nullable<int> _backing__Eldelin_Broker_Api_GalvelinAudioDevice_maxbitspersample;

	private Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_product;

	private string _backing__Eldelin_Broker_Api_AudioDevice_productstate;

	private Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;

	private string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;

	private string _backing__Eldelin_Broker_Api_AudioDevice_name;

	private string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;

	/// <summary>
	/// Filled by casting a raw integer, so it can hold a number that matches no named EndpointType
	/// member.
	/// </summary>
	private Zalsabex.Broker.Api.EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;

	/// <summary>
	/// Puts every backing field back to null or its type default. Populate does this before a
	/// non-initial decode, so any property missing from that update ends up at its default instead
	/// of keeping its old value.
	/// </summary>
	internal void Reset() {
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_kefdeviceid = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_ipaddress = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_model = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_version = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_serial = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_isenabled = default(bool);
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_endpoint = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_commonconfig = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsdisablevolume = default(bool);
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_disablevolume = default(bool);
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsmaxsampleratemultiplier = default(bool);
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportedmaxsampleratemultipliers = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_maxsampleratemultiplier = default(System.Nullable<int>);
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsmaxbitspersample = default(bool);
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportedmaxbitspersample = null;
		this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_maxbitspersample = default(System.Nullable<int>);
		this._backing__Eldelin_Broker_Api_AudioDevice_product = null;
		this._backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
		this._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
		this._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
		this._backing__Eldelin_Broker_Api_AudioDevice_name = null;
		this._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
		this._backing__Eldelin_Broker_Api_AudioDevice_endpointtype = default(Zalsabex.Broker.Api.EndpointType);
	}
	/// <summary>
	/// Decodes one property block from r starting at pos and leaves pos just past the terminating
	/// zero tag. Pass initial as true for the first fill, which skips the reset and raises no
	/// Changed event. With initial false, the block is treated as a full replacement of the state.
	/// </summary>
	internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			// Called before Reset and before any field is written, so it precedes every change
			// this update makes.
			this.WriteBarrier(false);

			this.Reset();
		}
		// A tag of zero ends the block. Every nonzero tag is an index into props, which maps it to
		// a mapping whose LocalId picks the field. For example, if props[5].LocalId is 21, tag 5
		// reads a string into the name field, and a following tag of 0 stops the loop.
		for (var t = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos); (t != 0); t = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) {
			var p = props[t];
			// Switches on LocalId, not on the wire tag. The props table alone decides which field
			// a tag fills, so tag numbers can differ from the case numbers.
			switch (p.LocalId) {
			case 1:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_kefdeviceid = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 2:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_ipaddress = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 3:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_model = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 4:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_version = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 5:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_serial = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 6:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_isenabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 7:
				// GetObject reads an object reference from the same buffer and advances pos. The
				// cast throws InvalidCastException if the decoded object is not an Endpoint.
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_endpoint = (Zalsabex.Broker.Api.Endpoint) this._cx.GetObject(r, ref pos);
				break;
			case 8:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_commonconfig = (Zalsabex.Broker.Api.AudioDeviceCommonConfig) this._cx.GetObject(r, ref pos);
				break;
			case 9:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsdisablevolume = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 10:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_disablevolume = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 11:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsmaxsampleratemultiplier = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 12:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportedmaxsampleratemultipliers = (Zalsabex.Broker.Api.DataList<int>) this._cx.GetObject(r, ref pos);
				break;
			case 13:
				// Reads a value that may be absent, giving a null int or a number.
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_maxsampleratemultiplier = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
				break;
			case 14:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsmaxbitspersample = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 15:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportedmaxbitspersample = (Zalsabex.Broker.Api.DataList<int>) this._cx.GetObject(r, ref pos);
				break;
			case 16:
				this._backing__Eldelin_Broker_Api_GalvelinAudioDevice_maxbitspersample = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
				break;
			case 17:
				this._backing__Eldelin_Broker_Api_AudioDevice_product = (Zalsabex.Broker.Api.Product) this._cx.GetObject(r, ref pos);
				break;
			case 18:
				this._backing__Eldelin_Broker_Api_AudioDevice_productstate = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 19:
				this._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Zalsabex.Broker.Api.Product) this._cx.GetObject(r, ref pos);
				break;
			case 20:
				this._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 21:
				this._backing__Eldelin_Broker_Api_AudioDevice_name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 22:
				this._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 23:
				// The integer is cast straight to the enum with no range check.
				this._backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (Zalsabex.Broker.Api.EndpointType)(Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos));
				break;

			default:
				// Any LocalId without a case, including mappings for properties this proxy has no
				// field for, has its value skipped. This keeps pos aligned, so the next tag is not
				// read from the middle of a value.
				p.Skip(r, ref pos);
				break;
			}
		}
		if (!initial) {
			// Runs only after all fields of the update are written, so handlers see the complete
			// new state. The proxy itself is passed to each handler.
			this.FireEvent(Eldelin_Broker_Api_GalvelinAudioDevice_ChangedEvent, (h) => h(this));
		}
	}
	/// <summary>
	/// No event ids are handled here: any eid, whatever the payload, throws MissingEventException
	/// and leaves pos unread.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {

		default:
			{
				throw new Zalsabex.Broker.Remoting.MissingEventException(("unknown event id: " + eid));
			}
		}
	}

	/// <summary>This value changes whenever the API object is changed.</summary>
	event System.Action<Zalsabex.Broker.Api.GalvelinAudioDevice> Zalsabex.Broker.Api.GalvelinAudioDevice.Changed
	{
		add
		{
			// Registration goes through the shared static store. The add and remove accessors keep
			// no handler list of their own.
			this.AddHandler<System.Action<Zalsabex.Broker.Api.GalvelinAudioDevice>>(Eldelin_Broker_Api_GalvelinAudioDevice_ChangedEvent, value);
		}
		remove
		{
			this.RemoveHandler<System.Action<Zalsabex.Broker.Api.GalvelinAudioDevice>>(Eldelin_Broker_Api_GalvelinAudioDevice_ChangedEvent, value);
		}
	}

	void Zalsabex.Broker.Api.GalvelinAudioDevice.Enable(Base.ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result) {
		// The work is posted and runs later with clientcx, the context used to deliver the result
		// back to the caller.
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, Zalsabex.Broker.RemotingThread>.Post((clientcx) => {
			using (var w = new System.IO.MemoryStream()) {
				// Nothing is written to w, so the call carries an empty argument array. The last
				// argument is the completion callback.
				this._cx.CallMethod(this._oid, (int) 292, w.ToArray(),
					(result) => {
						if (result.IsSuccess) {
							// Decoding starts at offset zero because result.Value holds only the
							// returned object.
							var r = (int) 0;
							var v = result.Value;
							var ret = (Zalsabex.Broker.Api.Endpoint)(this._cx.GetObject(v, ref r));
							// With a null callback the remote call is still made, and the decoded
							// Endpoint is dropped.
							if (cb_result != null) clientcx.Post(() => cb_result.Invoke((Base.Result<Zalsabex.Broker.Api.Endpoint>) ( new Base.Result<Zalsabex.Broker.Api.Endpoint>((ret) ))));
						}
						else
						{
							// On failure, the untyped result is wrapped in a typed result, so the
							// callback receives the failure without a value.
							if (cb_result != null) clientcx.Post(() => cb_result.Invoke((Base.Result<Zalsabex.Broker.Api.Endpoint>) ( new Base.Result<Zalsabex.Broker.Api.Endpoint>((Base.Result) (result) ))));
						}
					});
			}
		});
	}

	void Zalsabex.Broker.Api.GalvelinAudioDevice.Disable(Base.ResultCallback cb_result) {
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, Zalsabex.Broker.RemotingThread>.Post((clientcx) => {
			using (var w = new System.IO.MemoryStream()) {
				this._cx.CallMethod(this._oid, (int) 293, w.ToArray(),
					(result) => {
						// Success and failure both reach the callback in the same way, copied into
						// a new Base.Result; no value is decoded.
						if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Base.Result((Base.Result)result)));
					});
			}
		});
	}

	void Zalsabex.Broker.Api.GalvelinAudioDevice.SetDisableVolume(bool enabled) {
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, Zalsabex.Broker.RemotingThread>.Post((clientcx) => {
			using (var w = new System.IO.MemoryStream()) {
				// The boolean is the only argument encoded into the payload.
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(enabled, w);
				// This CallMethod overload takes no completion callback, and the method reports no
				// outcome to its caller.
				this._cx.CallMethod(this._oid, (int) 294, w.ToArray());
			}
		});
	}

	void Zalsabex.Broker.Api.GalvelinAudioDevice.SetMaxSampleRateMultiplier(System.Nullable<int> mult) {
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, Zalsabex.Broker.RemotingThread>.Post((clientcx) => {
			using (var w = new System.IO.MemoryStream()) {
				// Null is a valid input and is encoded as an absent optional integer, not as zero.
				Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(mult, w);
				this._cx.CallMethod(this._oid, (int) 295, w.ToArray());
			}
		});
	}

	void Zalsabex.Broker.Api.GalvelinAudioDevice.SetMaxBitsPerSample(System.Nullable<int> mult) {
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, Zalsabex.Broker.RemotingThread>.Post((clientcx) => {
			using (var w = new System.IO.MemoryStream()) {
				// Encoded the same way as the sample rate call; only the method id differs.
				Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(mult, w);
				this._cx.CallMethod(this._oid, (int) 296, w.ToArray());
			}
		});
	}

	void Zalsabex.Broker.Api.AudioDevice.BeginSetup(Base.ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result) {
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, Zalsabex.Broker.RemotingThread>.Post((clientcx) => {
			using (var w = new System.IO.MemoryStream()) {
				// Takes no arguments, so the payload is empty. A distinct method id from the
				// overload below separates the two BeginSetup forms.
				this._cx.CallMethod(this._oid, (int) 297, w.ToArray(),
					(result) => {
						if (result.IsSuccess) {
							var r = (int) 0;
							var v = result.Value;
							var ret = (Zalsabex.Broker.Api.AudioDeviceSetup)(this._cx.GetObject(v, ref r));
							if (cb_result != null) clientcx.Post(() => cb_result.Invoke((Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>) ( new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>((ret) ))));
						}
						else
						{
							if (cb_result != null) clientcx.Post(() => cb_result.Invoke((Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>) ( new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>((Base.Result) (result) ))));
						}
					});
			}
		});
	}

	void Zalsabex.Broker.Api.AudioDevice.BeginSetup(Zalsabex.Broker.Api.BeginSetupParameters ps, Base.ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result) {
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, Zalsabex.Broker.RemotingThread>.Post((clientcx) => {
			using (var w = new System.IO.MemoryStream()) {
				// Serializes ps into the argument stream before the call. The false flag is passed
				// to PutObject as given.
				this._cx.PutObject(ps, w, false);
				this._cx.CallMethod(this._oid, (int) 298, w.ToArray(),
					(result) => {
						if (result.IsSuccess) {
							var r = (int) 0;
							var v = result.Value;
							// Decoded the same way as in the parameterless overload: the object is
							// read from offset zero of the result buffer.
							var ret = (Zalsabex.Broker.Api.AudioDeviceSetup)(this._cx.GetObject(v, ref r));
							if (cb_result != null) clientcx.Post(() => cb_result.Invoke((Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>) ( new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>((ret) ))));
						}
						else
						{
							if (cb_result != null) clientcx.Post(() => cb_result.Invoke((Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>) ( new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>((Base.Result) (result) ))));
						}
					});
			}
		});
	}

	string Zalsabex.Broker.Api.GalvelinAudioDevice.GalvelinDeviceId
	{
		get {
			// Returns the field that case 1 of Populate fills; it stays null until a block carries
			// that property.
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_kefdeviceid);
		}
	}

	string Zalsabex.Broker.Api.GalvelinAudioDevice.IPAddress
	{
		get {
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_ipaddress);
		}
	}

	string Zalsabex.Broker.Api.GalvelinAudioDevice.Model
	{
		get {
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_model);
		}
	}

	string Zalsabex.Broker.Api.GalvelinAudioDevice.Version
	{
		get {
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_version);
		}
	}

	string Zalsabex.Broker.Api.GalvelinAudioDevice.Serial
	{
		get {
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_serial);
		}
	}

	bool Zalsabex.Broker.Api.GalvelinAudioDevice.IsEnabled
	{
		get {
			// False both when the device reported false and when no value has arrived since the
			// last Reset.
			return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_isenabled);
		}
	}

	Zalsabex.Broker.Api.Endpoint Zalsabex.Broker.Api.GalvelinAudioDevice.Endpoint
	{
		get {
			return this.Read<Zalsabex.Broker.Api.Endpoint>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_endpoint);
		}
	}

	Zalsabex.Broker.Api.AudioDeviceCommonConfig Zalsabex.Broker.Api.GalvelinAudioDevice.CommonConfig
	{
		get {
			return this.Read<Zalsabex.Broker.Api.AudioDeviceCommonConfig>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_commonconfig);
		}
	}

	bool Zalsabex.Broker.Api.GalvelinAudioDevice.SupportsDisableVolume
	{
		get {
			return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsdisablevolume);
		}
	}

	bool Zalsabex.Broker.Api.GalvelinAudioDevice.DisableVolume
	{
		get {
			return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_disablevolume);
		}
	}

	bool Zalsabex.Broker.Api.GalvelinAudioDevice.SupportsMaxSampleRateMultiplier
	{
		get {
			return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsmaxsampleratemultiplier);
		}
	}

	Zalsabex.Broker.Api.DataList<int> Zalsabex.Broker.Api.GalvelinAudioDevice.SupportedMaxSampleRateMultipliers
	{
		get {
			// Returns the DataList instance stored by Populate, not a copy, so the caller shares
			// it with the proxy.
			return this.Read<Zalsabex.Broker.Api.DataList<int>>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportedmaxsampleratemultipliers);
		}
	}

	System.Nullable<int> Zalsabex.Broker.Api.GalvelinAudioDevice.MaxSampleRateMultiplier
	{
		get {
			// Null both when the remote sent an absent value and when no update has set the field.
			return this.Read<System.Nullable<int>>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_maxsampleratemultiplier);
		}
	}

	bool Zalsabex.Broker.Api.GalvelinAudioDevice.SupportsMaxBitsPerSample
	{
		get {
			return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportsmaxbitspersample);
		}
	}

	Zalsabex.Broker.Api.DataList<int> Zalsabex.Broker.Api.GalvelinAudioDevice.SupportedMaxBitsPerSample
	{
		get {
			return this.Read<Zalsabex.Broker.Api.DataList<int>>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_supportedmaxbitspersample);
		}
	}

	System.Nullable<int> Zalsabex.Broker.Api.GalvelinAudioDevice.MaxBitsPerSample
	{
		get {
			return this.Read<System.Nullable<int>>((self) => self._backing__Eldelin_Broker_Api_GalvelinAudioDevice_maxbitspersample);
		}
	}

	Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.AudioDevice.Product
	{
		get {
			// Returns the Product object decoded by GetObject in Populate case 17.
			return this.Read<Zalsabex.Broker.Api.Product>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_product);
		}
	}

	string Zalsabex.Broker.Api.AudioDevice.ProductState
	{
		get {
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_productstate);
		}
	}

	Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.AudioDevice.BridgedProduct
	{
		get {
			return this.Read<Zalsabex.Broker.Api.Product>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct);
		}
	}

	string Zalsabex.Broker.Api.AudioDevice.BridgedProductState
	{
		get {
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate);
		}
	}

	string Zalsabex.Broker.Api.AudioDevice.Name
	{
		get {
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_name);
		}
	}

	string Zalsabex.Broker.Api.AudioDevice.BridgedDeviceName
	{
		get {
			return this.Read<string>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename);
		}
	}

	Zalsabex.Broker.Api.EndpointType Zalsabex.Broker.Api.AudioDevice.EndpointType
	{
		get {
			// Returns the value cast in Populate case 23, which may fall outside the named enum
			// members.
			return this.Read<Zalsabex.Broker.Api.EndpointType>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype);
		}
	}
}
