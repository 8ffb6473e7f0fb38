/*
 * Keeps a local copy of a remote audio device's state and sends commands for that device through
 * an IRemotingContext. Populate decodes a tagged byte buffer into the private backing fields. On
 * every update after the first, it clears them with Reset before reading and raises Changed
 * afterwards, and the interface getters hand the fields out through Read. Each command method
 * posts work that writes its arguments into a MemoryStream and calls the context with this proxy's
 * object id and a fixed method number. Commands with a callback decode the reply and post the
 * outcome back on the caller's ClientContext.
 */
#pragma warning disable 108
#pragma warning disable 109
#pragma warning disable 162

using System;
using System.IO;

using Eldelin.Concurrency;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

using Base;

using Zalsabex.Broker.Api;

/// <summary>
/// Every interface member below is implemented explicitly, so properties, commands and the Changed
/// event can only be reached through a RaatAudioDevice, AudioDevice or IReferenceTypeProxy
/// reference, never through the proxy's own type.
/// </summary>
public class Eldelin_Broker_Api_RaatAudioDevice_Proxy : SharedObject<Eldelin_Broker_Api_RaatAudioDevice_Proxy, RemotingThread>,
			IReferenceTypeProxy,
			RaatAudioDevice,
			AudioDevice {
  /// <summary>
  /// The context that decodes object references in Populate and replies, and that carries every
  /// outgoing CallMethod; it is readonly, so a proxy stays bound to one context.
  /// </summary>
  private readonly IRemotingContext _cx;
  /// <summary>
  /// Identifies the remote object on every CallMethod; it is fixed at construction and copied
  /// unchanged into any MemberwiseClone.
  /// </summary>
  private readonly long _oid;

  /// <summary>
  /// One backing field per interface property. Only Populate writes them and only Reset clears
  /// them, so between updates they hold the last decoded values or the type defaults.
  /// </summary>
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_raatuniqueid;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_ipaddress;
  private int _backing__Eldelin_Broker_Api_RaatAudioDevice_port;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_vendor;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_model;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_outputname;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_serial;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_vendormodel;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_raatversion;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_version;
  private string _backing__Eldelin_Broker_Api_RaatAudioDevice_configurl;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_isenabled;
  private Endpoint _backing__Eldelin_Broker_Api_RaatAudioDevice_endpoint;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_isnotcertified;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsforceexit;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsresyncdelay;
  private double _backing__Eldelin_Broker_Api_RaatAudioDevice_resyncdelay;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsdisablevolume;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_disablevolume;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxbitspersample;
  private DataList<int> _backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxbitspersample;
  /// <summary>
  /// The nullable ints use null for "no value". Reset and a missing tag both leave them null rather
  /// than zero.
  /// </summary>
  private int? _backing__Eldelin_Broker_Api_RaatAudioDevice_maxbitspersample;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxsampleratemultiplier;
  private DataList<int> _backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxsampleratemultipliers;
  private int? _backing__Eldelin_Broker_Api_RaatAudioDevice_maxsampleratemultiplier;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxdsdsampleratemultiplier;
  private DataList<int> _backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxdsdsampleratemultipliers;
  private int? _backing__Eldelin_Broker_Api_RaatAudioDevice_maxdsdsampleratemultiplier;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_supportssyncadjustment;
  private double _backing__Eldelin_Broker_Api_RaatAudioDevice_syncadjustment;
  private bool _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsclockmasterpriority;
  private int? _backing__Eldelin_Broker_Api_RaatAudioDevice_clockmasterpriority;
  private AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_RaatAudioDevice_commonconfig;
  private Product _backing__Eldelin_Broker_Api_AudioDevice_product;
  private string _backing__Eldelin_Broker_Api_AudioDevice_productstate;
  private Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
  private string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
  private string _backing__Eldelin_Broker_Api_AudioDevice_name;
  private string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
  private EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;
  
  /// <summary>
  /// Only stores the context and id; every backing field keeps its default until the first Populate
  /// call fills it.
  /// </summary>
  internal Eldelin_Broker_Api_RaatAudioDevice_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

  /// <summary>
  /// MemberwiseClone gives a shallow copy: value fields are duplicated, but reference fields such
  /// as the DataList, Endpoint, Product and config objects are shared between the clone and this
  /// instance.
  /// </summary>
  protected override Eldelin_Broker_Api_RaatAudioDevice_Proxy Copy()
    { return (Eldelin_Broker_Api_RaatAudioDevice_Proxy) MemberwiseClone(); }
  
  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; }}
  long IReferenceTypeProxy.ObjectId { get { return _oid; } }
  
  /// <summary>
  /// Static, so one event object serves the whole proxy type; it is the same instance passed to
  /// AddHandler, RemoveHandler and FireEvent below.
  /// </summary>
  private static Event<Action<RaatAudioDevice>> Eldelin_Broker_Api_RaatAudioDevice_ChangedEvent = new Event<Action<RaatAudioDevice>>();
  
  /// <summary>
  /// Returns every backing field to its type default: strings and object references to null,
  /// numbers and enum to zero, bools to false, nullable ints to null. Any field added above must
  /// also be cleared here, or it would survive an update that omits it.
  /// </summary>
  internal void Reset() {
    _backing__Eldelin_Broker_Api_RaatAudioDevice_raatuniqueid = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_ipaddress = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_port = (int)0;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_vendor = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_model = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_outputname = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_serial = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_vendormodel = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_raatversion = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_version = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_configurl = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_isenabled = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_endpoint = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_isnotcertified = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsforceexit = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsresyncdelay = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_resyncdelay = (double)0;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsdisablevolume = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_disablevolume = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxbitspersample = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxbitspersample = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_maxbitspersample = default(int ? );
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxsampleratemultiplier = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxsampleratemultipliers = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_maxsampleratemultiplier = default(int ? );
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxdsdsampleratemultiplier = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxdsdsampleratemultipliers = null;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_maxdsdsampleratemultiplier = default(int ? );
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportssyncadjustment = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_syncadjustment = (double)0;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_supportsclockmasterpriority = (bool)false;
    _backing__Eldelin_Broker_Api_RaatAudioDevice_clockmasterpriority = default(int ? );
    _backing__Eldelin_Broker_Api_RaatAudioDevice_commonconfig = null;
    _backing__Eldelin_Broker_Api_AudioDevice_product = null;
    _backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
    _backing__Eldelin_Broker_Api_AudioDevice_name = null;
    _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
    _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (EndpointType)0;
  }
  
  /// <summary>
  /// Reads field records from r starting at pos until a zero tag and leaves pos just past that
  /// terminator, so the caller can keep reading the same buffer. With initial false the fields are
  /// cleared first, so an update replaces the whole state. For example, an update carrying only a
  /// name record leaves port at 0 and isenabled false afterwards.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    if(!initial) {
      // WriteBarrier comes ahead of Reset and every field write, so it runs before any state of an
      // update is changed; keep it first.
      WriteBarrier(false);
      Reset();
    }
    
    int f;
    // Zero is reserved as the end marker, so a tag value of 0 never reaches props and props[0] is
    // never looked up here.
    while((f = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      // The wire tag is an index into the caller's mapping table, not the field number itself; if
      // props[5].LocalId is 38, a record tagged 5 sets name. A tag past the array end throws
      // IndexOutOfRangeException.
      PropertyMapping p = props[f];
      // Each case must consume exactly its value's bytes with the matching reader, or every later
      // record would be read from the wrong offset.
      switch(p.LocalId) {
      case 1:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_raatuniqueid =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 2:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_ipaddress =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 3:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_port =
	  RemotingUtils.ReadInteger(r, ref pos);
	break;
      case 4:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_vendor =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 5:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_model =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 6:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_outputname =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 7:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_serial =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 8:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_vendormodel =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 9:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_raatversion =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 10:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_version =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 11:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_configurl =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 12:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_isenabled =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 13:
	// Object-valued fields are decoded by the context rather than RemotingUtils; a decoded object
	// of another type makes the cast throw InvalidCastException.
	_backing__Eldelin_Broker_Api_RaatAudioDevice_endpoint =
	  (Endpoint) _cx.GetObject(r, ref pos);
	break;
      case 14:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_isnotcertified =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 15:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportsforceexit =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 16:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportsresyncdelay =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 17:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_resyncdelay =
	  RemotingUtils.ReadDouble(r, ref pos);
	break;
      case 18:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportsdisablevolume =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 19:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_disablevolume =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 20:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxbitspersample =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 21:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxbitspersample =
	  (DataList<int>) _cx.GetObject(r, ref pos);
	break;
      case 22:
	// Maybe-int fields use ReadOptionalInteger so the sender can carry null; plain ints such as
	// port use ReadInteger instead.
	_backing__Eldelin_Broker_Api_RaatAudioDevice_maxbitspersample =
	  RemotingUtils.ReadOptionalInteger(r, ref pos);
	break;
      case 23:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxsampleratemultiplier =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 24:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxsampleratemultipliers =
	  (DataList<int>) _cx.GetObject(r, ref pos);
	break;
      case 25:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_maxsampleratemultiplier =
	  RemotingUtils.ReadOptionalInteger(r, ref pos);
	break;
      case 26:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxdsdsampleratemultiplier =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 27:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxdsdsampleratemultipliers =
	  (DataList<int>) _cx.GetObject(r, ref pos);
	break;
      case 28:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_maxdsdsampleratemultiplier =
	  RemotingUtils.ReadOptionalInteger(r, ref pos);
	break;
      case 29:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportssyncadjustment =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 30:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_syncadjustment =
	  RemotingUtils.ReadDouble(r, ref pos);
	break;
      case 31:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_supportsclockmasterpriority =
	  RemotingUtils.ReadBoolean(r, ref pos);
	break;
      case 32:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_clockmasterpriority =
	  RemotingUtils.ReadOptionalInteger(r, ref pos);
	break;
      case 33:
	_backing__Eldelin_Broker_Api_RaatAudioDevice_commonconfig =
	  (AudioDeviceCommonConfig) _cx.GetObject(r, ref pos);
	break;
      case 34:
	_backing__Eldelin_Broker_Api_AudioDevice_product =
	  (Product) _cx.GetObject(r, ref pos);
	break;
      case 35:
	_backing__Eldelin_Broker_Api_AudioDevice_productstate =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 36:
	_backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct =
	  (Product) _cx.GetObject(r, ref pos);
	break;
      case 37:
	_backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 38:
	_backing__Eldelin_Broker_Api_AudioDevice_name =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 39:
	_backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename =
	  RemotingUtils.ReadString(r, ref pos);
	break;
      case 40:
	// The integer is cast straight to the enum, so a value with no named EndpointType member is
	// stored unchanged rather than rejected.
	_backing__Eldelin_Broker_Api_AudioDevice_endpointtype =
	  (EndpointType) RemotingUtils.ReadInteger(r, ref pos);
	break;
      default:
	// Local ids with no case here are passed over with the mapping's Skip, which advances pos past
	// their value so the records after them still parse.
	p.Skip(r, ref pos);
	break;
      }
    }
    
    // Changed fires only after the whole buffer is applied and only on updates, never on the
    // initial fill; handlers receive this proxy as a RaatAudioDevice.
    if(!initial)
      FireEvent(Eldelin_Broker_Api_RaatAudioDevice_ChangedEvent, h => h((RaatAudioDevice) this));
  }

  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    switch(eid) {
    // This type handles no remote events, so any event id, including ones valid for other proxies,
    // ends in MissingEventException with the id in its message.
    default: throw new MissingEventException("unknown event id: " + eid);
    }
  }
  
  /// <summary>
  /// Subscribing and unsubscribing go through the base handlers with the shared static event, the
  /// same one Populate fires.
  /// </summary>
  event Action<RaatAudioDevice> RaatAudioDevice.Changed {
    add    { AddHandler(Eldelin_Broker_Api_RaatAudioDevice_ChangedEvent, value); }
    remove { RemoveHandler(Eldelin_Broker_Api_RaatAudioDevice_ChangedEvent, value); }
  }
  
  /// <summary>
  /// Method 313 takes no arguments, so the stream stays empty and an empty array is sent. No
  /// callback is passed, so the outcome is not reported back.
  /// </summary>
  void RaatAudioDevice.ForceExit() {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	_cx.CallMethod(_oid, 313, ps.ToArray());
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// Method 314 with no arguments. On success the reply buffer is decoded from offset 0 as one
  /// Endpoint. On failure the failed byte result is wrapped as Result&lt;Endpoint&gt; so its error
  /// reaches the caller.
  /// </summary>
  void RaatAudioDevice.Enable(ResultCallback<Endpoint> cb_result) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	_cx.CallMethod(_oid, 314, ps.ToArray(),
	  delegate(Result<byte[]> result) {
	    if(result.IsSuccess) {
	      int rpos = 0;
	      var r = result.Value;
	      
	      // The reply is decoded even when cb_result is null, so any object registration the
	      // context does while decoding still takes place.
	      Endpoint ret = (Endpoint) _cx.GetObject(r, ref rpos);
	      // The callback is posted to the ClientContext handed to the Post delegate rather than
	      // called inline in the reply delegate.
	      if(cb_result != null) clientcx.Post(() => cb_result(new Result<Endpoint>(ret)));
	    }
	    else {
	      if(cb_result != null) clientcx.Post(() => cb_result(new Result<Endpoint>(result)));
	    }
	  }
	);	// CallMethod()
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// Method 315 returns no value, so success and failure alike are wrapped as a plain Result and
  /// passed on; nothing is decoded from the reply.
  /// </summary>
  void RaatAudioDevice.Disable(ResultCallback cb_result) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	_cx.CallMethod(_oid, 315, ps.ToArray(),
	  delegate(Result<byte[]> result) {
	    if(cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
	  }
	);	// CallMethod()
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// Writes the double as the only argument of method 316. The ResyncDelay property keeps its old
  /// value until a later Populate delivers the new one.
  /// </summary>
  void RaatAudioDevice.SetResyncDelay(double delay) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	RemotingUtils.WriteDouble(delay, ps);
	
	_cx.CallMethod(_oid, 316, ps.ToArray());
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// The bool, named enabled here, is written as given as the only argument of method 317.
  /// </summary>
  void RaatAudioDevice.SetDisableVolume(bool enabled) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	RemotingUtils.WriteBoolean(enabled, ps);
	
	_cx.CallMethod(_oid, 317, ps.ToArray());
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// The optional int, named mult here, is passed to WriteOptionalInteger as given, null included,
  /// as the only argument of method 318.
  /// </summary>
  void RaatAudioDevice.SetMaxBitsPerSample(int? mult) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	RemotingUtils.WriteOptionalInteger(mult, ps);
	
	_cx.CallMethod(_oid, 318, ps.ToArray());
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// Same encoding as SetMaxBitsPerSample, sent as method 319.
  /// </summary>
  void RaatAudioDevice.SetMaxSampleRateMultiplier(int? mult) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	RemotingUtils.WriteOptionalInteger(mult, ps);
	
	_cx.CallMethod(_oid, 319, ps.ToArray());
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// Same encoding again, sent as method 320.
  /// </summary>
  void RaatAudioDevice.SetMaxDsdSampleRateMultiplier(int? mult) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	RemotingUtils.WriteOptionalInteger(mult, ps);
	
	_cx.CallMethod(_oid, 320, ps.ToArray());
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// One double argument, sent as method 321; like the other setters it passes no callback.
  /// </summary>
  void RaatAudioDevice.SetSyncAdjustment(double value) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	RemotingUtils.WriteDouble(value, ps);
	
	_cx.CallMethod(_oid, 321, ps.ToArray());
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// One optional int argument, null allowed, sent as method 322.
  /// </summary>
  void RaatAudioDevice.SetClockMasterPriority(int? value) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	RemotingUtils.WriteOptionalInteger(value, ps);
	
	_cx.CallMethod(_oid, 322, ps.ToArray());
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// Method 323 with no arguments; the reply is decoded as one AudioDeviceSetup, and the result is
  /// passed on in the same way as Enable.
  /// </summary>
  void AudioDevice.BeginSetup(ResultCallback<AudioDeviceSetup> cb_result) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps = new MemoryStream()) {
	_cx.CallMethod(_oid, 323, ps.ToArray(),
	  delegate(Result<byte[]> result) {
	    if(result.IsSuccess) {
	      int rpos = 0;
	      var r = result.Value;
	      
	      AudioDeviceSetup ret = (AudioDeviceSetup) _cx.GetObject(r, ref rpos);
	      if(cb_result != null) clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(ret)));
	    }
	    else {
	      if(cb_result != null) clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(result)));
	    }
	  }
	);	// CallMethod()
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// Method 324 is the overload that carries parameters. The stream is named ps2 because ps is
  /// already the parameter object.
  /// </summary>
  void AudioDevice.BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result) {
    Post(delegate(ClientContext clientcx) {
      using(MemoryStream ps2 = new MemoryStream()) {
	// The parameter object is serialized into the stream through the context before the call, so
	// its encoding must be complete before ToArray snapshots the bytes.
	_cx.PutObject(ps, ps2, false);
      
	// The reply is handled exactly as in the argument-less BeginSetup: decoded at offset 0 on
	// success, or wrapped as a failure otherwise.
	_cx.CallMethod(_oid, 324, ps2.ToArray(),
	  delegate(Result<byte[]> result) {
	    if(result.IsSuccess) {
	      int rpos = 0;
	      var r = result.Value;
	      
	      AudioDeviceSetup ret = (AudioDeviceSetup) _cx.GetObject(r, ref rpos);
	      if(cb_result != null) clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(ret)));
	    }
	    else {
	      if(cb_result != null) clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(result)));
	    }
	  }
	);	// CallMethod()
      } // using MemoryStream
    });	// Post
  }

  /// <summary>
  /// Every getter passes a lambda to Read, which is given the instance, instead of returning the
  /// field directly. Values reflect the last Populate and read as defaults right after a Reset.
  /// </summary>
  string RaatAudioDevice.RaatUniqueId {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_raatuniqueid); }
  }
  
  string RaatAudioDevice.IPAddress {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_ipaddress); }
  }
  
  int RaatAudioDevice.Port {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_port); }
  }
  
  string RaatAudioDevice.Vendor {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_vendor); }
  }
  
  string RaatAudioDevice.Model {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_model); }
  }
  
  string RaatAudioDevice.OutputName {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_outputname); }
  }
  
  string RaatAudioDevice.Serial {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_serial); }
  }
  
  string RaatAudioDevice.VendorModel {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_vendormodel); }
  }
  
  string RaatAudioDevice.RaatVersion {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_raatversion); }
  }
  
  string RaatAudioDevice.Version {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_version); }
  }
  
  string RaatAudioDevice.ConfigUrl {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_configurl); }
  }
  
  /// <summary>
  /// IsEnabled changes only through Populate. Calling Enable or Disable leaves it as it is until an
  /// update arrives.
  /// </summary>
  bool RaatAudioDevice.IsEnabled {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_isenabled); }
  }
  
  Endpoint RaatAudioDevice.Endpoint {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_endpoint); }
  }
  
  bool RaatAudioDevice.IsNotCertified {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_isnotcertified); }
  }
  
  bool RaatAudioDevice.SupportsForceExit {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportsforceexit); }
  }
  
  bool RaatAudioDevice.SupportsResyncDelay {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportsresyncdelay); }
  }
  
  double RaatAudioDevice.ResyncDelay {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_resyncdelay); }
  }
  
  bool RaatAudioDevice.SupportsDisableVolume {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportsdisablevolume); }
  }
  
  bool RaatAudioDevice.DisableVolume {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_disablevolume); }
  }
  
  bool RaatAudioDevice.SupportsMaxBitsPerSample {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxbitspersample); }
  }
  
  /// <summary>
  /// The three Supported lists are object references decoded by the context and shared with any
  /// clone; they are null until an update carries them.
  /// </summary>
  DataList<int> RaatAudioDevice.SupportedMaxBitsPerSample {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxbitspersample); }
  }
  
  /// <summary>
  /// Null here means no value was delivered or the field was cleared, not zero.
  /// </summary>
  int? RaatAudioDevice.MaxBitsPerSample {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_maxbitspersample); }
  }
  
  bool RaatAudioDevice.SupportsMaxSampleRateMultiplier {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxsampleratemultiplier); }
  }
  
  DataList<int> RaatAudioDevice.SupportedMaxSampleRateMultipliers {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxsampleratemultipliers); }
  }
  
  int? RaatAudioDevice.MaxSampleRateMultiplier {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_maxsampleratemultiplier); }
  }
  
  bool RaatAudioDevice.SupportsMaxDsdSampleRateMultiplier {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportsmaxdsdsampleratemultiplier); }
  }
  
  DataList<int> RaatAudioDevice.SupportedMaxDsdSampleRateMultipliers {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportedmaxdsdsampleratemultipliers); }
  }
  
  int? RaatAudioDevice.MaxDsdSampleRateMultiplier {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_maxdsdsampleratemultiplier); }
  }
  
  bool RaatAudioDevice.SupportsSyncAdjustment {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportssyncadjustment); }
  }
  
  double RaatAudioDevice.SyncAdjustment {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_syncadjustment); }
  }
  
  bool RaatAudioDevice.SupportsClockMasterPriority {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_supportsclockmasterpriority); }
  }
  
  int? RaatAudioDevice.ClockMasterPriority {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_clockmasterpriority); }
  }
  
  AudioDeviceCommonConfig RaatAudioDevice.CommonConfig {
    get { return Read(v => v._backing__Eldelin_Broker_Api_RaatAudioDevice_commonconfig); }
  }
  
  /// <summary>
  /// The AudioDevice members read their own backing fields, filled by local ids 34 to 40 in
  /// Populate.
  /// </summary>
  Product AudioDevice.Product {
    get { return Read(v => v._backing__Eldelin_Broker_Api_AudioDevice_product); }
  }
  
  string AudioDevice.ProductState {
    get { return Read(v => v._backing__Eldelin_Broker_Api_AudioDevice_productstate); }
  }
  
  Product AudioDevice.BridgedProduct {
    get { return Read(v => v._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); }
  }
  
  string AudioDevice.BridgedProductState {
    get { return Read(v => v._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); }
  }
  
  string AudioDevice.Name {
    get { return Read(v => v._backing__Eldelin_Broker_Api_AudioDevice_name); }
  }
  
  string AudioDevice.BridgedDeviceName {
    get { return Read(v => v._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); }
  }
  
  /// <summary>
  /// Reads as the zero enum value until an update supplies local id 40, because Reset casts 0 to
  /// EndpointType.
  /// </summary>
  EndpointType AudioDevice.EndpointType {
    get { return Read(v => v._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); }
  }
}
