using System;
using System.IO;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

using base_ResultCallback = Base.ResultCallback;
using string_t = System.String;
using byte_array_t = System.Byte[];
using bool_t = System.Boolean;
using Eldelin_Broker_Api_JalvonoAudioDevice_interface_t = Zalsabex.Broker.Api.JalvonoAudioDevice;
using Eldelin_Broker_Api_AudioDevice_interface_t = Zalsabex.Broker.Api.AudioDevice;
using Eldelin_Broker_Api_Endpoint_interface_t = Zalsabex.Broker.Api.Endpoint;
using Eldelin_Broker_Api_AudioDeviceCommonConfig_interface_t = Zalsabex.Broker.Api.AudioDeviceCommonConfig;
using Eldelin_Broker_Api_Product_interface_t = Zalsabex.Broker.Api.Product;
using Eldelin_Broker_Api_AudioDeviceSetup_interface_t = Zalsabex.Broker.Api.AudioDeviceSetup;
using Eldelin_Broker_Api_BeginSetupParameters_interface_t = Zalsabex.Broker.Api.BeginSetupParameters;
using Eldelin_Broker_Api_EndpointType_enum_t = Zalsabex.Broker.Api.EndpointType;

/// <summary>
/// Implements both the Jalvono-specific and the general audio device interfaces on one object, so a
/// single Populate stream fills fields for both interfaces.
/// </summary>
public class Eldelin_Broker_Api_JalvonoAudioDevice_Proxy : SharedObject<Eldelin_Broker_Api_JalvonoAudioDevice_Proxy, RemotingThread>, IReferenceTypeProxy, Eldelin_Broker_Api_JalvonoAudioDevice_interface_t, Eldelin_Broker_Api_AudioDevice_interface_t {
   /// <summary>
   /// Remoting context used to decode object references, encode arguments and send method calls; it
   /// is shared, never replaced, by copies made in Copy.
   /// </summary>
   readonly IRemotingContext _cx;
   /// <summary>
   /// Remote object id sent with every CallMethod so the other side knows which device the call
   /// targets.
   /// </summary>
   readonly long _oid;
   
   /// <summary>
   /// Internal, so instances are only created within this assembly; no fields are populated until
   /// Populate runs with initial set to true.
   /// </summary>
   internal Eldelin_Broker_Api_JalvonoAudioDevice_Proxy (IRemotingContext cx, long oid) {
      _cx = cx;
      _oid = oid;
   }
   
   /// <summary>
   /// MemberwiseClone makes a shallow copy: the context, the id and every cached object reference
   /// are shared with the original, and only the field slots themselves are duplicated.
   /// </summary>
   protected override Eldelin_Broker_Api_JalvonoAudioDevice_Proxy Copy () {
      var copy = (Eldelin_Broker_Api_JalvonoAudioDevice_Proxy) MemberwiseClone();
      return copy;
   }
   
   // IReferenceTypeProxy {
   IRemotingContext IReferenceTypeProxy.Context {
      get { return _cx; }
   }
   long IReferenceTypeProxy.ObjectId {
      get { return _oid; }
   }
   // } IReferenceTypeProxy
   
   internal void Reset () {
      // Clears every cached value so that a later update stream which omits a property leaves it
      // null, false or the enum's zero value rather than keeping the old value.
      _backing__Eldelin_Broker_Api_JalvonoAudioDevice_description = null;
      _backing__Eldelin_Broker_Api_JalvonoAudioDevice_endpoint = null;
      _backing__Eldelin_Broker_Api_JalvonoAudioDevice_isenabled = default(bool_t);
      _backing__Eldelin_Broker_Api_JalvonoAudioDevice_commonconfig = null;
      _backing__Eldelin_Broker_Api_AudioDevice_product = null;
      _backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
      _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
      _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
      _backing__Eldelin_Broker_Api_AudioDevice_name = null;
      _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
      _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = default(Eldelin_Broker_Api_EndpointType_enum_t);
   }
   
   /// <summary>
   /// Reads (key, value) pairs from r starting at pos and leaves pos just after the terminating
   /// zero key. Each key indexes props, and that entry's LocalId picks the field. For example, a
   /// key k with props[k].LocalId 9 reads a string into the Name field, and a LocalId with no
   /// matching case is passed over with Skip so that pos stays aligned.
   /// </summary>
   internal void Populate (PropertyMapping[] props, bool_t initial, byte_array_t r, ref int pos) {
      
      // The first population starts from freshly constructed fields and so skips clearing and the
      // event; every later call replaces the whole property set.
      if (!initial) {
         // Runs before Reset, so the barrier comes ahead of any field being cleared.
         WriteBarrier (initial);
         Reset ();
      }
      
      int k;
      
      // A key of zero ends the stream, so props[0] is never reached through this loop.
      while ((k = RemotingUtils.ReadFlexInt (r, ref pos)) != (int) 0) {
         var p = props[k];
         
         switch (p.LocalId) {
            case (int) 1:
               _backing__Eldelin_Broker_Api_JalvonoAudioDevice_description = RemotingUtils.ReadString (r, ref pos);
               break;
            case (int) 2:
               // Object-valued properties are decoded by the context, which turns the encoded
               // reference into a typed object; the cast throws if it returns some other type.
               _backing__Eldelin_Broker_Api_JalvonoAudioDevice_endpoint = (Eldelin_Broker_Api_Endpoint_interface_t) _cx.GetObject (r, ref pos);
               break;
            case (int) 3:
               _backing__Eldelin_Broker_Api_JalvonoAudioDevice_isenabled = RemotingUtils.ReadBoolean (r, ref pos);
               break;
            case (int) 4:
               _backing__Eldelin_Broker_Api_JalvonoAudioDevice_commonconfig = (Eldelin_Broker_Api_AudioDeviceCommonConfig_interface_t) _cx.GetObject (r, ref pos);
               break;
            case (int) 5:
               _backing__Eldelin_Broker_Api_AudioDevice_product = (Eldelin_Broker_Api_Product_interface_t) _cx.GetObject (r, ref pos);
               break;
            case (int) 6:
               _backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString (r, ref pos);
               break;
            case (int) 7:
               _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Eldelin_Broker_Api_Product_interface_t) _cx.GetObject (r, ref pos);
               break;
            case (int) 8:
               _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString (r, ref pos);
               break;
            case (int) 9:
               _backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString (r, ref pos);
               break;
            case (int) 10:
               _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString (r, ref pos);
               break;
            case (int) 11:
               // The enum travels as a plain integer and is cast without a range check, so an
               // unknown number is stored as is.
               _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (Eldelin_Broker_Api_EndpointType_enum_t) RemotingUtils.ReadInteger (r, ref pos);
               break;
            default:
               p.Skip (r, ref pos);
               break;
      }
   }
   
   if (!initial) {
      // Raised only after all fields of an update are written, and each handler receives this
      // proxy so it can read the new values.
      FireEvent <Action <Eldelin_Broker_Api_JalvonoAudioDevice_interface_t>> (Eldelin_Broker_Api_JalvonoAudioDevice_ChangedEvent, (h => h (this)));
   }
}

// IReferenceTypeProxy {
   void IReferenceTypeProxy.NotifyEvent (int eid, byte_array_t r, ref int pos) {
      // No event ids are handled here, so every notification the remote side sends for this object
      // ends in MissingEventException carrying the id.
      var key = eid;
      
      switch (key) {
      default:
      {
      throw new MissingEventException (("unknown event id: " + eid));
      }
      }
   }
   // } IReferenceTypeProxy
   
#region // IEventIFace: Changed
static Event <Action <Eldelin_Broker_Api_JalvonoAudioDevice_interface_t>> Eldelin_Broker_Api_JalvonoAudioDevice_ChangedEvent = new Event <Action <Eldelin_Broker_Api_JalvonoAudioDevice_interface_t>>();

/// <summary>
/// The static event object, shared by all instances, is the key passed to AddHandler, RemoveHandler
/// and FireEvent for Changed.
/// </summary>
event Action <Eldelin_Broker_Api_JalvonoAudioDevice_interface_t> Eldelin_Broker_Api_JalvonoAudioDevice_interface_t.Changed {
   add {
      AddHandler <Action <Eldelin_Broker_Api_JalvonoAudioDevice_interface_t>> (Eldelin_Broker_Api_JalvonoAudioDevice_ChangedEvent, value);
   }
   remove {
      RemoveHandler <Action <Eldelin_Broker_Api_JalvonoAudioDevice_interface_t>> (Eldelin_Broker_Api_JalvonoAudioDevice_ChangedEvent, value);
   }
}
#endregion // IEventIFace: Changed

#region // IMethodIFace 'Enable'
/// <summary>
/// Sends method id 436 with no arguments. A successful reply holds one encoded Endpoint reference,
/// and the callback receives either that endpoint or the failed result.
/// </summary>
void Eldelin_Broker_Api_JalvonoAudioDevice_interface_t.Enable (Base.ResultCallback <Eldelin_Broker_Api_Endpoint_interface_t> cb_result) {
   Post (clientcx => {
      using (var stm = new MemoryStream()) {
         // Nothing is written to stm, so ToArray yields a zero-length argument array.
         _cx.CallMethod (_oid, 436, stm.ToArray(), result => {
            if (result.IsSuccess) {
               var pos = 0;
               // Decoding starts at offset 0 of the reply bytes, which hold only the returned
               // reference.
               byte_array_t rm0 = result.Value;
               var ret = (Eldelin_Broker_Api_Endpoint_interface_t) _cx.GetObject (rm0, ref pos);
               // The callback is optional. When present it is posted through clientcx instead of
               // being called on the thread that delivered the reply.
               if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result <Eldelin_Broker_Api_Endpoint_interface_t> (ret)));
            } else {
               // On failure no bytes are read, and the failed result is wrapped so that its error
               // reaches the caller unchanged.
               if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result <Eldelin_Broker_Api_Endpoint_interface_t> (result)));
            }
         });
      }
   });
}
#endregion // IMethodIFace 'Enable'

#region // IMethodIFace 'Disable'
/// <summary>
/// Sends method id 437 with no arguments and forwards only the result's status, whether success or
/// failure, because there is no return value to decode.
/// </summary>
void Eldelin_Broker_Api_JalvonoAudioDevice_interface_t.Disable (base_ResultCallback cb_result) {
   Post (clientcx => {
      using (var stm = new MemoryStream()) {
         _cx.CallMethod (_oid, 437, stm.ToArray(), result => {
            if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result (result)));
         });
      }
   });
}
#endregion // IMethodIFace 'Disable'

#region // IMethodIFace 'BeginSetup'
/// <summary>
/// BeginSetup without parameters uses method id 438, while the overload below uses 439, so the
/// remote side tells the overloads apart by id rather than by argument contents.
/// </summary>
void Eldelin_Broker_Api_AudioDevice_interface_t.BeginSetup (Base.ResultCallback <Eldelin_Broker_Api_AudioDeviceSetup_interface_t> cb_result) {
   Post (clientcx => {
      using (var stm = new MemoryStream()) {
         _cx.CallMethod (_oid, 438, stm.ToArray(), result => {
            if (result.IsSuccess) {
               var pos = 0;
               byte_array_t rm0 = result.Value;
               var ret = (Eldelin_Broker_Api_AudioDeviceSetup_interface_t) _cx.GetObject (rm0, ref pos);
               if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result <Eldelin_Broker_Api_AudioDeviceSetup_interface_t> (ret)));
            } else {
               if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result <Eldelin_Broker_Api_AudioDeviceSetup_interface_t> (result)));
            }
         });
      }
   });
}
#endregion // IMethodIFace 'BeginSetup'

#region // IMethodIFace 'BeginSetup'
/// <summary>
/// Same reply handling as the parameterless overload, but the setup parameters object is encoded
/// into the argument bytes first.
/// </summary>
void Eldelin_Broker_Api_AudioDevice_interface_t.BeginSetup (Eldelin_Broker_Api_BeginSetupParameters_interface_t ps, Base.ResultCallback <Eldelin_Broker_Api_AudioDeviceSetup_interface_t> cb_result) {
   Post (clientcx => {
      using (var stm = new MemoryStream()) {
         // The parameters must be written into stm before ToArray is called, since the array is a
         // snapshot of the stream at that moment.
         _cx.PutObject (ps, stm, false);
         _cx.CallMethod (_oid, 439, stm.ToArray(), result => {
            if (result.IsSuccess) {
               var pos = 0;
               byte_array_t rm0 = result.Value;
               var ret = (Eldelin_Broker_Api_AudioDeviceSetup_interface_t) _cx.GetObject (rm0, ref pos);
               if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result <Eldelin_Broker_Api_AudioDeviceSetup_interface_t> (ret)));
            } else {
               if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result <Eldelin_Broker_Api_AudioDeviceSetup_interface_t> (result)));
            }
         });
      }
   });
}
#endregion // IMethodIFace 'BeginSetup'

#region // IPropertyIFace: 'Description'
/// <summary>
/// Each backing field below is written only by Populate and cleared only by Reset. Its getter
/// returns whatever the most recent stream left there, which is null or default for any property
/// the stream did not include.
/// </summary>
string_t _backing__Eldelin_Broker_Api_JalvonoAudioDevice_description;
string_t Eldelin_Broker_Api_JalvonoAudioDevice_interface_t.Description {
   get { return Read (self => self._backing__Eldelin_Broker_Api_JalvonoAudioDevice_description); }
}
#endregion // IPropertyIFace: 'Description'

#region // IPropertyIFace: 'Endpoint'
Eldelin_Broker_Api_Endpoint_interface_t _backing__Eldelin_Broker_Api_JalvonoAudioDevice_endpoint;
Eldelin_Broker_Api_Endpoint_interface_t Eldelin_Broker_Api_JalvonoAudioDevice_interface_t.Endpoint {
   get { return Read (self => self._backing__Eldelin_Broker_Api_JalvonoAudioDevice_endpoint); }
}
#endregion // IPropertyIFace: 'Endpoint'

#region // IPropertyIFace: 'IsEnabled'
bool_t _backing__Eldelin_Broker_Api_JalvonoAudioDevice_isenabled;
bool_t Eldelin_Broker_Api_JalvonoAudioDevice_interface_t.IsEnabled {
   get { return Read (self => self._backing__Eldelin_Broker_Api_JalvonoAudioDevice_isenabled); }
}
#endregion // IPropertyIFace: 'IsEnabled'

#region // IPropertyIFace: 'CommonConfig'
Eldelin_Broker_Api_AudioDeviceCommonConfig_interface_t _backing__Eldelin_Broker_Api_JalvonoAudioDevice_commonconfig;
Eldelin_Broker_Api_AudioDeviceCommonConfig_interface_t Eldelin_Broker_Api_JalvonoAudioDevice_interface_t.CommonConfig {
   get { return Read (self => self._backing__Eldelin_Broker_Api_JalvonoAudioDevice_commonconfig); }
}
#endregion // IPropertyIFace: 'CommonConfig'

#region // IPropertyIFace: 'Product'
Eldelin_Broker_Api_Product_interface_t _backing__Eldelin_Broker_Api_AudioDevice_product;
Eldelin_Broker_Api_Product_interface_t Eldelin_Broker_Api_AudioDevice_interface_t.Product {
   get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_product); }
}
#endregion // IPropertyIFace: 'Product'

#region // IPropertyIFace: 'ProductState'
string_t _backing__Eldelin_Broker_Api_AudioDevice_productstate;
string_t Eldelin_Broker_Api_AudioDevice_interface_t.ProductState {
   get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_productstate); }
}
#endregion // IPropertyIFace: 'ProductState'

#region // IPropertyIFace: 'BridgedProduct'
Eldelin_Broker_Api_Product_interface_t _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
Eldelin_Broker_Api_Product_interface_t Eldelin_Broker_Api_AudioDevice_interface_t.BridgedProduct {
   get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); }
}
#endregion // IPropertyIFace: 'BridgedProduct'

#region // IPropertyIFace: 'BridgedProductState'
string_t _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
string_t Eldelin_Broker_Api_AudioDevice_interface_t.BridgedProductState {
   get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); }
}
#endregion // IPropertyIFace: 'BridgedProductState'

#region // IPropertyIFace: 'Name'
string_t _backing__Eldelin_Broker_Api_AudioDevice_name;
string_t Eldelin_Broker_Api_AudioDevice_interface_t.Name {
   get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_name); }
}
#endregion // IPropertyIFace: 'Name'

#region // IPropertyIFace: 'BridgedDeviceName'
string_t _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
string_t Eldelin_Broker_Api_AudioDevice_interface_t.BridgedDeviceName {
   get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); }
}
#endregion // IPropertyIFace: 'BridgedDeviceName'

#region // IPropertyIFace: 'EndpointType'
/// <summary>
/// As with the other properties, this value can be stale between updates because the getter never
/// queries the remote object.
/// </summary>
Eldelin_Broker_Api_EndpointType_enum_t _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;
Eldelin_Broker_Api_EndpointType_enum_t Eldelin_Broker_Api_AudioDevice_interface_t.EndpointType {
   get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); }
}
#endregion // IPropertyIFace: 'EndpointType'

}
