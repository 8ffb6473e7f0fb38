/*
 * Mirrors a remote RaatServer object on the client. Nine property values arrive as encoded bytes,
 * are stored in private backing fields and are returned through the RaatServer interface getters.
 * Populate decodes a property stream into those fields. On every update after the first, it clears
 * all fields before reading and raises Changed afterwards, so a property missing from an update
 * reads as its default. Refresh sends a call with an empty argument payload through the remoting
 * context and hands the reply back through the posted context. State changes and reads go through
 * the SharedObject base helpers WriteBarrier, Read and Post.
 */
using System;
using System.IO;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Base;

public class Eldelin_Broker_Api_RaatServer_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_RaatServer_Proxy,Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.RaatServer
{
  /// <summary>
  /// The context and the object id together identify the remote object; both are passed to
  /// CallMethod in Refresh and exposed through IReferenceTypeProxy.
  /// </summary>
  readonly IRemotingContext _cx;
  readonly long _oid;
  string _backing__Eldelin_Broker_Api_RaatServer_ipaddress;
  string _backing__Eldelin_Broker_Api_RaatServer_machinename;
  string _backing__Eldelin_Broker_Api_RaatServer_osversion;
  string _backing__Eldelin_Broker_Api_RaatServer_vendor;
  string _backing__Eldelin_Broker_Api_RaatServer_model;
  System.Guid _backing__Eldelin_Broker_Api_RaatServer_machineid;
  int _backing__Eldelin_Broker_Api_RaatServer_configversion;
  string _backing__Eldelin_Broker_Api_RaatServer_raatversion;
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServerAudioDevice> _backing__Eldelin_Broker_Api_RaatServer_devices;
  
  internal Eldelin_Broker_Api_RaatServer_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
  
  /// <summary>
  /// MemberwiseClone makes a shallow copy, so the clone shares the context, the strings and the
  /// same Devices list reference.
  /// </summary>
  protected override Eldelin_Broker_Api_RaatServer_Proxy Copy() {
    Eldelin_Broker_Api_RaatServer_Proxy copy = (Eldelin_Broker_Api_RaatServer_Proxy)this.MemberwiseClone();
    return copy;
  }
  
  IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
  
  /// <summary>
  /// Because this field is static, one Event object serves every instance of this proxy; handlers
  /// are added, removed and fired through the base class helpers.
  /// </summary>
  static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.RaatServer>> Eldelin_Broker_Api_RaatServer_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.RaatServer>>();
  event Action<Zalsabex.Broker.Api.RaatServer> Zalsabex.Broker.Api.RaatServer.Changed {
    add {
      AddHandler<Action<Zalsabex.Broker.Api.RaatServer>>(Eldelin_Broker_Api_RaatServer_ChangedEvent, value);
    }
    remove {
      RemoveHandler<Action<Zalsabex.Broker.Api.RaatServer>>(Eldelin_Broker_Api_RaatServer_ChangedEvent, value);
    }
  }
  
  /// <summary>
  /// Returns all nine backing fields to their defaults: null for the strings and the list,
  /// Guid.Empty for the machine id and zero for the config version.
  /// </summary>
  internal void Reset() {
    _backing__Eldelin_Broker_Api_RaatServer_ipaddress = default(string);
    _backing__Eldelin_Broker_Api_RaatServer_machinename = default(string);
    _backing__Eldelin_Broker_Api_RaatServer_osversion = default(string);
    _backing__Eldelin_Broker_Api_RaatServer_vendor = default(string);
    _backing__Eldelin_Broker_Api_RaatServer_model = default(string);
    _backing__Eldelin_Broker_Api_RaatServer_machineid = default(System.Guid);
    _backing__Eldelin_Broker_Api_RaatServer_configversion = default(int);
    _backing__Eldelin_Broker_Api_RaatServer_raatversion = default(string);
    _backing__Eldelin_Broker_Api_RaatServer_devices = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServerAudioDevice>);
  }
  
  /// <summary>
  /// Reads index-and-value pairs from r, starting at pos, until it reads an index of 0, and maps
  /// each index through props to a local id; pos is left just after that terminator. For example,
  /// if props[3].LocalId is 2, an index of 3 reads a string into the machine name. Unknown local
  /// ids are passed over with the mapping's Skip, so the pairs after them stay aligned.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    // An initial populate fills a fresh proxy without clearing it or notifying anyone. Later
    // populates replace the whole state, so any field absent from the stream falls back to its
    // default.
    if (!initial) {
      WriteBarrier();
      Reset();
    }
    int pix;
    while ((pix = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      PropertyMapping p = props[pix];
      switch (p.LocalId) {
      case 1:
        _backing__Eldelin_Broker_Api_RaatServer_ipaddress = RemotingUtils.ReadString(r, ref pos);
        break;
      case 2:
        _backing__Eldelin_Broker_Api_RaatServer_machinename = RemotingUtils.ReadString(r, ref pos);
        break;
      case 3:
        _backing__Eldelin_Broker_Api_RaatServer_osversion = RemotingUtils.ReadString(r, ref pos);
        break;
      case 4:
        _backing__Eldelin_Broker_Api_RaatServer_vendor = RemotingUtils.ReadString(r, ref pos);
        break;
      case 5:
        _backing__Eldelin_Broker_Api_RaatServer_model = RemotingUtils.ReadString(r, ref pos);
        break;
      case 6:
        _backing__Eldelin_Broker_Api_RaatServer_machineid = RemotingUtils.ReadGuid(r, ref pos);
        break;
      case 7:
        _backing__Eldelin_Broker_Api_RaatServer_configversion = RemotingUtils.ReadInteger(r, ref pos);
        break;
      case 8:
        _backing__Eldelin_Broker_Api_RaatServer_raatversion = RemotingUtils.ReadString(r, ref pos);
        break;
      case 9:
        // The list is decoded by the context from the same buffer and position, and the cast
        // throws if the decoded object has another type.
        _backing__Eldelin_Broker_Api_RaatServer_devices = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServerAudioDevice>)_cx.GetObject(r, ref pos);
        break;
      default:
        p.Skip(r, ref pos);
        break;
      }
    }
    // Changed is raised only after the whole stream has been applied, so handlers run once every
    // new value is stored.
    if (!initial) {
      FireEvent<Action<Zalsabex.Broker.Api.RaatServer>>(Eldelin_Broker_Api_RaatServer_ChangedEvent, (h)=>h(this));
    }
  }
  
  /// <summary>
  /// No events are handled for this type, so every event id throws MissingEventException.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    switch(eid) {
    default: throw new MissingEventException("unknown event id: " + eid);
    }
  }
  void Zalsabex.Broker.Api.RaatServer.Refresh(ResultCallback cb_result) {
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_RaatServer_Proxy,Zalsabex.Broker.RemotingThread>.
      Post((clientcx)=>
        {
          using (MemoryStream w = new MemoryStream()) {
            const int __methodId = 308;
            // Sends an empty argument array under a fixed method id. The reply bytes are wrapped
            // in a Result and posted through clientcx, and the reply is dropped when cb_result is
            // null.
            _cx.CallMethod(_oid, __methodId, w.ToArray(), new ResultCallback<byte[]>((result) => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); }));
          }
        }
      );
  }
  /// <summary>
  /// Each getter picks its backing field inside a Read lambda instead of returning it directly, so
  /// every property read goes through the base class.
  /// </summary>
  string Zalsabex.Broker.Api.RaatServer.IPAddress {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_ipaddress; });
    }
  }
  string Zalsabex.Broker.Api.RaatServer.MachineName {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_machinename; });
    }
  }
  string Zalsabex.Broker.Api.RaatServer.OSVersion {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_osversion; });
    }
  }
  string Zalsabex.Broker.Api.RaatServer.Vendor {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_vendor; });
    }
  }
  string Zalsabex.Broker.Api.RaatServer.Model {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_model; });
    }
  }
  System.Guid Zalsabex.Broker.Api.RaatServer.MachineId {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_machineid; });
    }
  }
  int Zalsabex.Broker.Api.RaatServer.ConfigVersion {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_configversion; });
    }
  }
  string Zalsabex.Broker.Api.RaatServer.RaatVersion {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_raatversion; });
    }
  }
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServerAudioDevice> Zalsabex.Broker.Api.RaatServer.Devices {
    get {
      return Read((src) => { return src._backing__Eldelin_Broker_Api_RaatServer_devices; });
    }
  }
}
