/*
 * Client-side proxy for one remote settings object, identified by a remoting context and an object
 * id. Property values are held in private backing fields that Populate fills by decoding a byte
 * stream of key/value pairs. Each property getter reads its field through the base class's Read.
 * Each setter serializes its arguments into a MemoryStream and sends them through CallMethod with
 * a fixed method id. Setters never write the local fields, so a new value shows up only when a
 * later Populate runs. After a non-initial Populate, subscribers to Changed are notified with this
 * proxy.
 */
using System;
using System.IO;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Implements the settings interface explicitly, so callers reach these members only through that
/// interface or through IReferenceTypeProxy, never through the class type itself.
/// </summary>
public class Zalsabex_Broker_Api_Settings_Proxy : SharedObject<Zalsabex_Broker_Api_Settings_Proxy, RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Settings
{
	/// <summary>
	/// Remoting context that carries every outgoing CallMethod for this proxy. It is also returned
	/// as IReferenceTypeProxy.Context.
	/// </summary>
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	/// <summary>
	/// Object id passed as the first argument of every CallMethod, so the remote side knows which
	/// object a call targets. It is also exposed as IReferenceTypeProxy.ObjectId.
	/// </summary>
	readonly long _oid;

	/// <summary>
	/// Backing fields are declared in the same order as the LocalId cases 1 to 34 in Populate.
	/// Adding a property means adding a field here, a line in Reset, a case in Populate and a
	/// getter.
	/// </summary>
	private bool _backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreamingsupported;
	private bool _backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreamingdefault;
	private bool _backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreaming;
	private bool _backing__Zalsabex_Broker_Api_Settings_bitseditorallowed;
	private bool _backing__Zalsabex_Broker_Api_Settings_bitseditorenabled;
	private int _backing__Zalsabex_Broker_Api_Settings_bitsoverridecount;
	private bool _backing__Zalsabex_Broker_Api_Settings_enablesqueezeboxsupported;
	private bool _backing__Zalsabex_Broker_Api_Settings_enablesqueezeboxdefault;
	private bool _backing__Zalsabex_Broker_Api_Settings_enablesqueezebox;
	private bool _backing__Zalsabex_Broker_Api_Settings_networkhassqueezeboxactivity;
	private bool _backing__Zalsabex_Broker_Api_Settings_enableserversupported;
	private bool _backing__Zalsabex_Broker_Api_Settings_enableserverdefault;
	private bool _backing__Zalsabex_Broker_Api_Settings_enableserver;
	private bool _backing__Zalsabex_Broker_Api_Settings_updatessupported;
	/// <summary>
	/// Enum fields are filled by casting the integer read from the stream. A value with no named
	/// member is stored as is, because the cast does not check it.
	/// </summary>
	private Zalsabex.Broker.Api.UpdateMode _backing__Zalsabex_Broker_Api_Settings_updatemodedefault;
	private Zalsabex.Broker.Api.UpdateMode _backing__Zalsabex_Broker_Api_Settings_updatemode;
	private bool _backing__Zalsabex_Broker_Api_Settings_analysissupported;
	private Zalsabex.Broker.Api.AnalysisSpeed _backing__Zalsabex_Broker_Api_Settings_analysisspeeddefault;
	private Zalsabex.Broker.Api.AnalysisSpeed _backing__Zalsabex_Broker_Api_Settings_analysisspeed;
	private bool _backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeedsupported;
	private Zalsabex.Broker.Api.AnalysisSpeed _backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeeddefault;
	private Zalsabex.Broker.Api.AnalysisSpeed _backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeed;
	private bool _backing__Zalsabex_Broker_Api_Settings_parallelanalysissupported;
	private int _backing__Zalsabex_Broker_Api_Settings_parallelanalysisdefault;
	private int _backing__Zalsabex_Broker_Api_Settings_parallelanalysis;
	private int _backing__Zalsabex_Broker_Api_Settings_parallelanalysismaxvalue;
	/// <summary>
	/// Start and end are stored separately but are sent together by SetBackgroundWorkSchedule. That
	/// call writes start first, then end.
	/// </summary>
	private int _backing__Zalsabex_Broker_Api_Settings_backgroundworkscheduledstartsecondsaftermidnight;
	private int _backing__Zalsabex_Broker_Api_Settings_backgroundworkscheduledendsecondsaftermidnight;
	private bool _backing__Zalsabex_Broker_Api_Settings_backgroundworkschedulingdisabled;
	/// <summary>
	/// The three string fields stay null until Populate reads cases 30 to 32, and Reset sets them
	/// back to null.
	/// </summary>
	private string _backing__Zalsabex_Broker_Api_Settings_machinename;
	private string _backing__Zalsabex_Broker_Api_Settings_machinenamedefault;
	private string _backing__Zalsabex_Broker_Api_Settings_machinenamebase;
	private Zalsabex.Broker.Api.DeviceClass _backing__Zalsabex_Broker_Api_Settings_deviceclass;
	private Zalsabex.Broker.Api.DeviceType _backing__Zalsabex_Broker_Api_Settings_devicetype;

	/// <summary>
	/// Only stores the identity. Every backing field keeps its default value until Populate is
	/// called on the instance.
	/// </summary>
	internal Zalsabex_Broker_Api_Settings_Proxy (Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy. Value-type fields and enums are duplicated, while _cx
	/// and the strings are shared references. Strings cannot change, so sharing them is harmless.
	/// </summary>
	protected override Zalsabex_Broker_Api_Settings_Proxy Copy ()
	{
		var n = (Zalsabex_Broker_Api_Settings_Proxy) MemberwiseClone ();
		return n;
	}

	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// Static, so one Event object is shared by every proxy of this class. FireEvent passes this,
	/// so a handler receives the specific instance that changed.
	/// </summary>
	static Event<Action<Zalsabex.Broker.Api.Settings>> Zalsabex_Broker_Api_Settings_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Settings>> ();

	/// <summary>
	/// Sets every backing field to its default: false, 0, enum value 0 or null. Populate calls it
	/// before applying an update, so a property missing from that update reads as the default
	/// rather than keeping its previous value. For example, an update holding only key 30 leaves
	/// every other property false, 0 or null.
	/// </summary>
	internal void Reset ()
	{
		_backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreamingsupported = false;
		_backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreamingdefault = false;
		_backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreaming = false;
		_backing__Zalsabex_Broker_Api_Settings_bitseditorallowed = false;
		_backing__Zalsabex_Broker_Api_Settings_bitseditorenabled = false;
		_backing__Zalsabex_Broker_Api_Settings_bitsoverridecount = 0;
		_backing__Zalsabex_Broker_Api_Settings_enablesqueezeboxsupported = false;
		_backing__Zalsabex_Broker_Api_Settings_enablesqueezeboxdefault = false;
		_backing__Zalsabex_Broker_Api_Settings_enablesqueezebox = false;
		_backing__Zalsabex_Broker_Api_Settings_networkhassqueezeboxactivity = false;
		_backing__Zalsabex_Broker_Api_Settings_enableserversupported = false;
		_backing__Zalsabex_Broker_Api_Settings_enableserverdefault = false;
		_backing__Zalsabex_Broker_Api_Settings_enableserver = false;
		_backing__Zalsabex_Broker_Api_Settings_updatessupported = false;
		_backing__Zalsabex_Broker_Api_Settings_updatemodedefault = (Zalsabex.Broker.Api.UpdateMode)(0);
		_backing__Zalsabex_Broker_Api_Settings_updatemode = (Zalsabex.Broker.Api.UpdateMode)(0);
		_backing__Zalsabex_Broker_Api_Settings_analysissupported = false;
		_backing__Zalsabex_Broker_Api_Settings_analysisspeeddefault = (Zalsabex.Broker.Api.AnalysisSpeed)(0);
		_backing__Zalsabex_Broker_Api_Settings_analysisspeed = (Zalsabex.Broker.Api.AnalysisSpeed)(0);
		_backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeedsupported = false;
		_backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeeddefault = (Zalsabex.Broker.Api.AnalysisSpeed)(0);
		_backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeed = (Zalsabex.Broker.Api.AnalysisSpeed)(0);
		_backing__Zalsabex_Broker_Api_Settings_parallelanalysissupported = false;
		_backing__Zalsabex_Broker_Api_Settings_parallelanalysisdefault = 0;
		_backing__Zalsabex_Broker_Api_Settings_parallelanalysis = 0;
		_backing__Zalsabex_Broker_Api_Settings_parallelanalysismaxvalue = 0;
		_backing__Zalsabex_Broker_Api_Settings_backgroundworkscheduledstartsecondsaftermidnight = 0;
		_backing__Zalsabex_Broker_Api_Settings_backgroundworkscheduledendsecondsaftermidnight = 0;
		_backing__Zalsabex_Broker_Api_Settings_backgroundworkschedulingdisabled = false;
		_backing__Zalsabex_Broker_Api_Settings_machinename = null;
		_backing__Zalsabex_Broker_Api_Settings_machinenamedefault = null;
		_backing__Zalsabex_Broker_Api_Settings_machinenamebase = null;
		_backing__Zalsabex_Broker_Api_Settings_deviceclass = (Zalsabex.Broker.Api.DeviceClass)(0);
		_backing__Zalsabex_Broker_Api_Settings_devicetype = (Zalsabex.Broker.Api.DeviceType)(0);
	}

	/// <summary>
	/// Decodes a property stream starting at pos and advances pos past it. The stream is a run of
	/// flex-int keys, each followed by the value for that key, and a key of 0 ends it. Keys index
	/// props, and the mapping's LocalId picks the field. With initial set to true, fields are
	/// written directly and no event fires.
	/// </summary>
	internal void Populate (PropertyMapping [] props, bool initial, byte [] r, ref int pos)
	{
		// An update fully replaces the earlier state. WriteBarrier runs before Reset, so it comes
		// before any field is touched.
		if (!initial) {
			WriteBarrier (false);
			Reset ();
		}

		int k;
		// The loop exits when it reads key 0, so props[0] is never used as a mapping. A key at or
		// beyond props.Length throws IndexOutOfRangeException, and pos is left partway through the
		// stream.
		while ((k = RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
			var p = props [k];
			// The switch is on p.LocalId, not on k. The props table translates wire keys into the
			// local numbering, so the two numbering schemes may differ.
			switch (p.LocalId) {
			// Each case reads the value in the format matching the field type: ReadBoolean for
			// bool, ReadInteger for int and for enums, ReadString for string.
			case 1:
				_backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreamingsupported = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 2:
				_backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreamingdefault = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 3:
				_backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreaming = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 4:
				_backing__Zalsabex_Broker_Api_Settings_bitseditorallowed = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 5:
				_backing__Zalsabex_Broker_Api_Settings_bitseditorenabled = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 6:
				_backing__Zalsabex_Broker_Api_Settings_bitsoverridecount = RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 7:
				_backing__Zalsabex_Broker_Api_Settings_enablesqueezeboxsupported = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 8:
				_backing__Zalsabex_Broker_Api_Settings_enablesqueezeboxdefault = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 9:
				_backing__Zalsabex_Broker_Api_Settings_enablesqueezebox = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 10:
				_backing__Zalsabex_Broker_Api_Settings_networkhassqueezeboxactivity = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 11:
				_backing__Zalsabex_Broker_Api_Settings_enableserversupported = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 12:
				_backing__Zalsabex_Broker_Api_Settings_enableserverdefault = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 13:
				_backing__Zalsabex_Broker_Api_Settings_enableserver = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 14:
				_backing__Zalsabex_Broker_Api_Settings_updatessupported = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 15:
				_backing__Zalsabex_Broker_Api_Settings_updatemodedefault = (Zalsabex.Broker.Api.UpdateMode)RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 16:
				_backing__Zalsabex_Broker_Api_Settings_updatemode = (Zalsabex.Broker.Api.UpdateMode)RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 17:
				_backing__Zalsabex_Broker_Api_Settings_analysissupported = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 18:
				_backing__Zalsabex_Broker_Api_Settings_analysisspeeddefault = (Zalsabex.Broker.Api.AnalysisSpeed)RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 19:
				_backing__Zalsabex_Broker_Api_Settings_analysisspeed = (Zalsabex.Broker.Api.AnalysisSpeed)RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 20:
				_backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeedsupported = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 21:
				_backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeeddefault = (Zalsabex.Broker.Api.AnalysisSpeed)RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 22:
				_backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeed = (Zalsabex.Broker.Api.AnalysisSpeed)RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 23:
				_backing__Zalsabex_Broker_Api_Settings_parallelanalysissupported = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 24:
				_backing__Zalsabex_Broker_Api_Settings_parallelanalysisdefault = RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 25:
				_backing__Zalsabex_Broker_Api_Settings_parallelanalysis = RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 26:
				_backing__Zalsabex_Broker_Api_Settings_parallelanalysismaxvalue = RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 27:
				_backing__Zalsabex_Broker_Api_Settings_backgroundworkscheduledstartsecondsaftermidnight = RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 28:
				_backing__Zalsabex_Broker_Api_Settings_backgroundworkscheduledendsecondsaftermidnight = RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 29:
				_backing__Zalsabex_Broker_Api_Settings_backgroundworkschedulingdisabled = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 30:
				_backing__Zalsabex_Broker_Api_Settings_machinename = RemotingUtils.ReadString (r, ref pos);
				break;
			case 31:
				_backing__Zalsabex_Broker_Api_Settings_machinenamedefault = RemotingUtils.ReadString (r, ref pos);
				break;
			case 32:
				_backing__Zalsabex_Broker_Api_Settings_machinenamebase = RemotingUtils.ReadString (r, ref pos);
				break;
			case 33:
				_backing__Zalsabex_Broker_Api_Settings_deviceclass = (Zalsabex.Broker.Api.DeviceClass)RemotingUtils.ReadInteger (r, ref pos);
				break;
			case 34:
				_backing__Zalsabex_Broker_Api_Settings_devicetype = (Zalsabex.Broker.Api.DeviceType)RemotingUtils.ReadInteger (r, ref pos);
				break;
			// A LocalId with no case is still consumed through p.Skip. This advances pos past its
			// value, so the keys after it stay aligned and are decoded normally.
			default:
				p.Skip (r, ref pos);
				break;
			}
		}

		// Fires only for updates, after every field has been written, so handlers see the complete
		// new state.
		if (!initial)
			FireEvent (Zalsabex_Broker_Api_Settings_ChangedEvent, h => h (this));
	}

	/// <summary>
	/// No event ids are defined for this type, so every id throws MissingEventException, and r and
	/// pos are left unread.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent (int eid, byte [] r, ref int pos)
	{
		switch (eid) {
		default:
			throw new MissingEventException ("unknown event id: " + eid);
		}
	}

	/// <summary>
	/// Subscriptions go to the shared static event through the base AddHandler and RemoveHandler
	/// calls, and this proxy is passed to each handler.
	/// </summary>
	event Action<Zalsabex.Broker.Api.Settings> Zalsabex.Broker.Api.Settings.Changed { add { AddHandler (Zalsabex_Broker_Api_Settings_ChangedEvent, value); } remove { RemoveHandler (Zalsabex_Broker_Api_Settings_ChangedEvent, value); } }

	/// <summary>
	/// Sends remote method 30 with one boolean argument. The call is placed inside a delegate given
	/// to Post, and the ClientContext argument is not used. There is no callback, and the local
	/// field keeps its old value until a later Populate.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetEnableValbedorStreaming (bool value)
	{
		Post (delegate (ClientContext clientcx) {
			// The stream holds only the encoded arguments, in parameter order. Its bytes are
			// copied out with ToArray before the using block disposes it.
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteBoolean (value, mh);
				_cx.CallMethod (_oid, 30, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 31 with one boolean, sent the same way and with no result callback.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetBitsEditorEnabled (bool value)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteBoolean (value, mh);
				_cx.CallMethod (_oid, 31, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 32 with one boolean, with no result callback.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetEnableSqueezebox (bool value)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteBoolean (value, mh);
				_cx.CallMethod (_oid, 32, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 33 with one boolean, with no result callback.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetEnableServer (bool value)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteBoolean (value, mh);
				_cx.CallMethod (_oid, 33, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 34 sends the enum as its integer value. This overload of CallMethod takes a
	/// completion delegate, which lets the caller learn the outcome through cb_result.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetUpdateMode (Zalsabex.Broker.Api.UpdateMode mode, Base.ResultCallback cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteInteger ((int)mode, mh);
				// The raw byte result is wrapped in a Base.Result and posted to the ClientContext
				// captured by the outer delegate. When cb_result is null, the remote call is still
				// made and its result is dropped.
				_cx.CallMethod (_oid, 34, mh.ToArray (), delegate (Base.Result<byte []> result) {
					if (cb_result != null)
						clientcx.Post (delegate { cb_result(new Base.Result (result)); });
				});
			}
		});
	}

	/// <summary>
	/// Remote method 35 sends the speed enum as an integer, with no result callback.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetAnalysisSpeed (Zalsabex.Broker.Api.AnalysisSpeed speed)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteInteger ((int)speed, mh);
				_cx.CallMethod (_oid, 35, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 36 sends the speed enum as an integer, with no result callback.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetOnDemandAnalysisSpeed (Zalsabex.Broker.Api.AnalysisSpeed speed)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteInteger ((int)speed, mh);
				_cx.CallMethod (_oid, 36, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 37 sends x unchanged. The proxy does not compare it against
	/// ParallelAnalysisMaxValue or any other bound.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetParallelAnalysis (int x)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteInteger (x, mh);
				_cx.CallMethod (_oid, 37, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 38 carries two integers, start then end. The receiver depends on this order,
	/// so swapping the two WriteInteger lines would swap the schedule bounds. The proxy does not
	/// check their ranges or relative order.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetBackgroundWorkSchedule (int startSecondsAfterMidnight, int endSecondsAfterMidnight)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteInteger (startSecondsAfterMidnight, mh);
				RemotingUtils.WriteInteger (endSecondsAfterMidnight, mh);
				_cx.CallMethod (_oid, 38, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 39 with one boolean, with no result callback.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetBackgroundWorkSchedulingDisabled (bool disabled)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteBoolean (disabled, mh);
				_cx.CallMethod (_oid, 39, mh.ToArray ());
			}
		});
	}

	/// <summary>
	/// Remote method 40 sends the name as a string. The result is reported the same way as in
	/// SetUpdateMode, through the captured ClientContext and only when cb_result is not null.
	/// </summary>
	void Zalsabex.Broker.Api.Settings.SetMachineName (string machinename, Base.ResultCallback cb_result)
	{
		Post (delegate (ClientContext clientcx) {
			using (var mh = new MemoryStream ()) {
				RemotingUtils.WriteString (machinename, mh);
				_cx.CallMethod (_oid, 40, mh.ToArray (), delegate (Base.Result<byte []> result) {
					if (cb_result != null)
						clientcx.Post (delegate { cb_result(new Base.Result (result)); });
				});
			}
		});
	}

	/// <summary>
	/// Each getter passes Read a lambda that selects one backing field from the instance Read
	/// supplies. No getter makes a remote call, so the values are whatever the most recent Populate
	/// or Reset left.
	/// </summary>
	bool Zalsabex.Broker.Api.Settings.EnableValbedorStreamingSupported { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreamingsupported); } }
	bool Zalsabex.Broker.Api.Settings.EnableValbedorStreamingDefault { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreamingdefault); } }
	bool Zalsabex.Broker.Api.Settings.EnableValbedorStreaming { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enablevalbedorstreaming); } }
	bool Zalsabex.Broker.Api.Settings.BitsEditorAllowed { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_bitseditorallowed); } }
	bool Zalsabex.Broker.Api.Settings.BitsEditorEnabled { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_bitseditorenabled); } }
	/// <summary>
	/// An int getter returns 0 both before any Populate and after an update that did not include
	/// its key.
	/// </summary>
	int Zalsabex.Broker.Api.Settings.BitsOverrideCount { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_bitsoverridecount); } }
	bool Zalsabex.Broker.Api.Settings.EnableSqueezeboxSupported { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enablesqueezeboxsupported); } }
	bool Zalsabex.Broker.Api.Settings.EnableSqueezeboxDefault { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enablesqueezeboxdefault); } }
	bool Zalsabex.Broker.Api.Settings.EnableSqueezebox { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enablesqueezebox); } }
	bool Zalsabex.Broker.Api.Settings.NetworkHasSqueezeboxActivity { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_networkhassqueezeboxactivity); } }
	bool Zalsabex.Broker.Api.Settings.EnableServerSupported { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enableserversupported); } }
	bool Zalsabex.Broker.Api.Settings.EnableServerDefault { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enableserverdefault); } }
	bool Zalsabex.Broker.Api.Settings.EnableServer { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_enableserver); } }
	bool Zalsabex.Broker.Api.Settings.UpdatesSupported { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_updatessupported); } }
	/// <summary>
	/// An enum getter returns the value stored by Populate's cast, which can be a number with no
	/// named member.
	/// </summary>
	Zalsabex.Broker.Api.UpdateMode Zalsabex.Broker.Api.Settings.UpdateModeDefault { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_updatemodedefault); } }
	Zalsabex.Broker.Api.UpdateMode Zalsabex.Broker.Api.Settings.UpdateMode { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_updatemode); } }
	bool Zalsabex.Broker.Api.Settings.AnalysisSupported { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_analysissupported); } }
	Zalsabex.Broker.Api.AnalysisSpeed Zalsabex.Broker.Api.Settings.AnalysisSpeedDefault { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_analysisspeeddefault); } }
	Zalsabex.Broker.Api.AnalysisSpeed Zalsabex.Broker.Api.Settings.AnalysisSpeed { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_analysisspeed); } }
	bool Zalsabex.Broker.Api.Settings.OnDemandAnalysisSpeedSupported { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeedsupported); } }
	Zalsabex.Broker.Api.AnalysisSpeed Zalsabex.Broker.Api.Settings.OnDemandAnalysisSpeedDefault { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeeddefault); } }
	Zalsabex.Broker.Api.AnalysisSpeed Zalsabex.Broker.Api.Settings.OnDemandAnalysisSpeed { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_ondemandanalysisspeed); } }
	bool Zalsabex.Broker.Api.Settings.ParallelAnalysisSupported { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_parallelanalysissupported); } }
	int Zalsabex.Broker.Api.Settings.ParallelAnalysisDefault { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_parallelanalysisdefault); } }
	int Zalsabex.Broker.Api.Settings.ParallelAnalysis { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_parallelanalysis); } }
	int Zalsabex.Broker.Api.Settings.ParallelAnalysisMaxValue { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_parallelanalysismaxvalue); } }
	/// <summary>
	/// Both values are seconds counted from midnight and are returned exactly as received. No range
	/// is enforced here.
	/// </summary>
	int Zalsabex.Broker.Api.Settings.BackgroundWorkScheduledStartSecondsAfterMidnight { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_backgroundworkscheduledstartsecondsaftermidnight); } }
	int Zalsabex.Broker.Api.Settings.BackgroundWorkScheduledEndSecondsAfterMidnight { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_backgroundworkscheduledendsecondsaftermidnight); } }
	bool Zalsabex.Broker.Api.Settings.BackgroundWorkSchedulingDisabled { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_backgroundworkschedulingdisabled); } }
	/// <summary>
	/// Returns null if no Populate has set key 30 since the proxy was created or last reset.
	/// </summary>
	string Zalsabex.Broker.Api.Settings.MachineName { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_machinename); } }
	string Zalsabex.Broker.Api.Settings.MachineNameDefault { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_machinenamedefault); } }
	string Zalsabex.Broker.Api.Settings.MachineNameBase { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_machinenamebase); } }
	/// <summary>
	/// Returns enum value 0 until Populate reads case 33. DeviceType below behaves the same way
	/// with case 34.
	/// </summary>
	Zalsabex.Broker.Api.DeviceClass Zalsabex.Broker.Api.Settings.DeviceClass { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_deviceclass); } }
	Zalsabex.Broker.Api.DeviceType Zalsabex.Broker.Api.Settings.DeviceType { get { return Read (_ => _._backing__Zalsabex_Broker_Api_Settings_devicetype); } }
}
