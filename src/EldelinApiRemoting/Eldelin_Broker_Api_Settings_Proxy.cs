/*
 * Mirrors a remote settings object on the client side: private fields cache property values
 * decoded from a byte message, the getters read that cache, and the setters encode their arguments
 * and send a numbered method call to the remote object. Populate is the only code that writes the
 * cache. A non-initial Populate takes a write barrier, clears every field, decodes the id/value
 * pairs and then raises Changed. The setters never touch the cache, so a setter's value shows up
 * in a getter only after a later Populate carries it back. _cx and _oid identify the remote object
 * for every outgoing call.
 */
using System;
using System.IO;

using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

using Util = Base;

using ISettings = Zalsabex.Broker.Api.Settings;
using MessageCodec = Zalsabex.Broker.Remoting.RemotingUtils;

/// <summary>
/// Explicit interface implementations keep most members reachable only through ISettings, not
/// through the proxy type itself. Every getter goes through the inherited Read rather than
/// returning its field directly.
/// </summary>
public class Eldelin_Broker_Api_Settings_Proxy : SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, ISettings { 
   /// <summary>
   /// Remoting context used for every outgoing CallMethod; it is also exposed through
   /// IReferenceTypeProxy.Context.
   /// </summary>
   readonly IRemotingContext _cx;
   /// <summary>
   /// Identifier of the remote object; it is passed as the target of every CallMethod and exposed
   /// through IReferenceTypeProxy.ObjectId.
   /// </summary>
   readonly Int64 _oid;

   /// <summary>
   /// Each backing field caches one remote property and is assigned only in Populate and Reset.
   /// Several settings come as a Supported, Default and current trio of fields.
   /// </summary>
   private bool _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreamingsupported;
   private bool _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreamingdefault;
   private bool _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreaming;
   private bool _backing__Eldelin_Broker_Api_Settings_enablesqueezeboxsupported;
   private bool _backing__Eldelin_Broker_Api_Settings_enablesqueezeboxdefault;
   private bool _backing__Eldelin_Broker_Api_Settings_enablesqueezebox;
   private bool _backing__Eldelin_Broker_Api_Settings_networkhassqueezeboxactivity;
   private bool _backing__Eldelin_Broker_Api_Settings_enableserversupported;
   private bool _backing__Eldelin_Broker_Api_Settings_enableserverdefault;
   private bool _backing__Eldelin_Broker_Api_Settings_enableserver;
   private bool _backing__Eldelin_Broker_Api_Settings_updatessupported;
   private Zalsabex.Broker.Api.UpdateMode _backing__Eldelin_Broker_Api_Settings_updatemodedefault;
   private Zalsabex.Broker.Api.UpdateMode _backing__Eldelin_Broker_Api_Settings_updatemode;
   private bool _backing__Eldelin_Broker_Api_Settings_analysissupported;
   private Zalsabex.Broker.Api.AnalysisSpeed _backing__Eldelin_Broker_Api_Settings_analysisspeeddefault;
   private Zalsabex.Broker.Api.AnalysisSpeed _backing__Eldelin_Broker_Api_Settings_analysisspeed;
   private bool _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeedsupported;
   private Zalsabex.Broker.Api.AnalysisSpeed _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeeddefault;
   private Zalsabex.Broker.Api.AnalysisSpeed _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeed;
   private bool _backing__Eldelin_Broker_Api_Settings_parallelanalysissupported;
   /// <summary>
   /// The parallel-analysis counts are stored exactly as received; nothing here relates the current
   /// value to the default or the max value.
   /// </summary>
   private Int32 _backing__Eldelin_Broker_Api_Settings_parallelanalysisdefault;
   private Int32 _backing__Eldelin_Broker_Api_Settings_parallelanalysis;
   private Int32 _backing__Eldelin_Broker_Api_Settings_parallelanalysiseffective;
   private Int32 _backing__Eldelin_Broker_Api_Settings_parallelanalysismaxvalue;
   /// <summary>
   /// The schedule bounds are raw integers from the message; no range or ordering check is applied
   /// when they are stored.
   /// </summary>
   private Int32 _backing__Eldelin_Broker_Api_Settings_backgroundworkscheduledstartsecondsaftermidnight;
   private Int32 _backing__Eldelin_Broker_Api_Settings_backgroundworkscheduledendsecondsaftermidnight;
   private bool _backing__Eldelin_Broker_Api_Settings_backgroundworkschedulingdisabled;
   /// <summary>
   /// The string fields hold null after Reset and before the first Populate that carries them.
   /// </summary>
   private String _backing__Eldelin_Broker_Api_Settings_machinename;
   private String _backing__Eldelin_Broker_Api_Settings_machinenamedefault;
   private String _backing__Eldelin_Broker_Api_Settings_machinenamebase;
   private Zalsabex.Broker.Api.DeviceClass _backing__Eldelin_Broker_Api_Settings_deviceclass;
   private Zalsabex.Broker.Api.DeviceType _backing__Eldelin_Broker_Api_Settings_devicetype;
   private bool _backing__Eldelin_Broker_Api_Settings_bitseditorallowed;
   private bool _backing__Eldelin_Broker_Api_Settings_bitseditorenabled;
   private int _backing__Eldelin_Broker_Api_Settings_bitsoverridecount;

   /// <summary>
   /// Stores only the identity; every cached value stays at its type default until Populate runs.
   /// </summary>
   internal Eldelin_Broker_Api_Settings_Proxy(IRemotingContext cx, Int64 oid) {
      _cx = cx;
      _oid = oid;
   }

   /// <summary>
   /// MemberwiseClone makes a shallow copy. Because every cached field is a bool, int, enum or
   /// immutable string, the copy's values cannot change through the original, while _cx refers to
   /// the same context object.
   /// </summary>
   protected override Eldelin_Broker_Api_Settings_Proxy Copy() {
      var r = (Eldelin_Broker_Api_Settings_Proxy) MemberwiseClone();
      return r;
   }

   IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
   Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }

   /// <summary>
   /// Returns every cached field to its type default: false, 0, null, or the enum value backed by
   /// 0. Populate calls this before a non-initial update, so the message acts as a full snapshot
   /// rather than a delta. For example, if an update carries only MachineName, EnableServer reads
   /// false afterwards.
   /// </summary>
   internal void Reset() {
      _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreamingsupported = default(bool);
      _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreamingdefault = default(bool);
      _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreaming = default(bool);
      _backing__Eldelin_Broker_Api_Settings_enablesqueezeboxsupported = default(bool);
      _backing__Eldelin_Broker_Api_Settings_enablesqueezeboxdefault = default(bool);
      _backing__Eldelin_Broker_Api_Settings_enablesqueezebox = default(bool);
      _backing__Eldelin_Broker_Api_Settings_networkhassqueezeboxactivity = default(bool);
      _backing__Eldelin_Broker_Api_Settings_enableserversupported = default(bool);
      _backing__Eldelin_Broker_Api_Settings_enableserverdefault = default(bool);
      _backing__Eldelin_Broker_Api_Settings_enableserver = default(bool);
      _backing__Eldelin_Broker_Api_Settings_updatessupported = default(bool);
      _backing__Eldelin_Broker_Api_Settings_updatemodedefault = default(Zalsabex.Broker.Api.UpdateMode);
      _backing__Eldelin_Broker_Api_Settings_updatemode = default(Zalsabex.Broker.Api.UpdateMode);
      _backing__Eldelin_Broker_Api_Settings_analysissupported = default(bool);
      _backing__Eldelin_Broker_Api_Settings_analysisspeeddefault = default(Zalsabex.Broker.Api.AnalysisSpeed);
      _backing__Eldelin_Broker_Api_Settings_analysisspeed = default(Zalsabex.Broker.Api.AnalysisSpeed);
      _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeedsupported = default(bool);
      _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeeddefault = default(Zalsabex.Broker.Api.AnalysisSpeed);
      _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeed = default(Zalsabex.Broker.Api.AnalysisSpeed);
      _backing__Eldelin_Broker_Api_Settings_parallelanalysissupported = default(bool);
      _backing__Eldelin_Broker_Api_Settings_parallelanalysisdefault = default(Int32);
      _backing__Eldelin_Broker_Api_Settings_parallelanalysis = default(Int32);
      _backing__Eldelin_Broker_Api_Settings_parallelanalysiseffective = default(Int32);
      _backing__Eldelin_Broker_Api_Settings_parallelanalysismaxvalue = default(Int32);
      _backing__Eldelin_Broker_Api_Settings_backgroundworkscheduledstartsecondsaftermidnight = default(Int32);
      _backing__Eldelin_Broker_Api_Settings_backgroundworkscheduledendsecondsaftermidnight = default(Int32);
      _backing__Eldelin_Broker_Api_Settings_backgroundworkschedulingdisabled = default(bool);
      _backing__Eldelin_Broker_Api_Settings_machinename = default(String);
      _backing__Eldelin_Broker_Api_Settings_machinenamedefault = default(String);
      _backing__Eldelin_Broker_Api_Settings_machinenamebase = default(String);
      _backing__Eldelin_Broker_Api_Settings_deviceclass = default(Zalsabex.Broker.Api.DeviceClass);
      _backing__Eldelin_Broker_Api_Settings_devicetype = default(Zalsabex.Broker.Api.DeviceType);
      // The untyped default literal takes its type from the field, which gives the same result as
      // the typed default(...) calls above.
      _backing__Eldelin_Broker_Api_Settings_bitseditorallowed = default;
      _backing__Eldelin_Broker_Api_Settings_bitseditorenabled = default;
      _backing__Eldelin_Broker_Api_Settings_bitsoverridecount = default;
   }

   /// <summary>
   /// Decodes a property message starting at pos and leaves pos just past the terminating zero id.
   /// props translates each wire id into a PropertyMapping. With initial true the fields are filled
   /// without a barrier, a reset or an event.
   /// </summary>
   internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos) {
      // The barrier is taken before Reset, so it precedes every field write of this update.
      if ( !initial ) {
         this.WriteBarrier(false);
         this.Reset();
      }

      int localid;
      // The message is a run of (flex-encoded id, value) pairs ended by id 0. An id at or beyond
      // props.Length throws IndexOutOfRangeException before anything else in that pair is read.
      while ( (localid = MessageCodec.ReadFlexInt(r, ref pos)) != 0 ) {
         PropertyMapping p = props[localid];
         // The switch uses the mapping's LocalId, not the raw wire id. A wire id of 5 whose
         // mapping has LocalId 28 therefore fills the machine name field.
         switch ( p.LocalId ) { 
         case 1: // EnableValbedorStreamingSupported
            _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreamingsupported = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 2: // EnableValbedorStreamingDefault
            _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreamingdefault = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 3: // EnableValbedorStreaming
            _backing__Eldelin_Broker_Api_Settings_enablevalbedorstreaming = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 4: // EnableSqueezeboxSupported
            _backing__Eldelin_Broker_Api_Settings_enablesqueezeboxsupported = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 5: // EnableSqueezeboxDefault
            _backing__Eldelin_Broker_Api_Settings_enablesqueezeboxdefault = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 6: // EnableSqueezebox
            _backing__Eldelin_Broker_Api_Settings_enablesqueezebox = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 7: // NetworkHasSqueezeboxActivity
            _backing__Eldelin_Broker_Api_Settings_networkhassqueezeboxactivity = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 8: // EnableServerSupported
            _backing__Eldelin_Broker_Api_Settings_enableserversupported = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 9: // EnableServerDefault
            _backing__Eldelin_Broker_Api_Settings_enableserverdefault = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 10: // EnableServer
            _backing__Eldelin_Broker_Api_Settings_enableserver = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 11: // UpdatesSupported
            _backing__Eldelin_Broker_Api_Settings_updatessupported = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 12: // UpdateModeDefault
            // Enum values arrive as plain integers and are cast without validation. An integer
            // with no named member is stored as that number.
            _backing__Eldelin_Broker_Api_Settings_updatemodedefault = ((Zalsabex.Broker.Api.UpdateMode) MessageCodec.ReadInteger(r, ref pos));
            break;
         case 13: // UpdateMode
            _backing__Eldelin_Broker_Api_Settings_updatemode = ((Zalsabex.Broker.Api.UpdateMode) MessageCodec.ReadInteger(r, ref pos));
            break;
         case 14: // AnalysisSupported
            _backing__Eldelin_Broker_Api_Settings_analysissupported = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 15: // AnalysisSpeedDefault
            _backing__Eldelin_Broker_Api_Settings_analysisspeeddefault = ((Zalsabex.Broker.Api.AnalysisSpeed) MessageCodec.ReadInteger(r, ref pos));
            break;
         case 16: // AnalysisSpeed
            _backing__Eldelin_Broker_Api_Settings_analysisspeed = ((Zalsabex.Broker.Api.AnalysisSpeed) MessageCodec.ReadInteger(r, ref pos));
            break;
         case 17: // OnDemandAnalysisSpeedSupported
            _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeedsupported = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 18: // OnDemandAnalysisSpeedDefault
            _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeeddefault = ((Zalsabex.Broker.Api.AnalysisSpeed) MessageCodec.ReadInteger(r, ref pos));
            break;
         case 19: // OnDemandAnalysisSpeed
            _backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeed = ((Zalsabex.Broker.Api.AnalysisSpeed) MessageCodec.ReadInteger(r, ref pos));
            break;
         case 20: // ParallelAnalysisSupported
            _backing__Eldelin_Broker_Api_Settings_parallelanalysissupported = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 21: // ParallelAnalysisDefault
            _backing__Eldelin_Broker_Api_Settings_parallelanalysisdefault = MessageCodec.ReadInteger(r, ref pos);
            break;
         case 22: // ParallelAnalysis
            _backing__Eldelin_Broker_Api_Settings_parallelanalysis = MessageCodec.ReadInteger(r, ref pos);
            break;
         case 23: // ParallelAnalysisEffective
            _backing__Eldelin_Broker_Api_Settings_parallelanalysiseffective = MessageCodec.ReadInteger(r, ref pos);
            break;
         case 24: // ParallelAnalysisMaxValue
            _backing__Eldelin_Broker_Api_Settings_parallelanalysismaxvalue = MessageCodec.ReadInteger(r, ref pos);
            break;
         case 25: // BackgroundWorkScheduledStartSecondsAfterMidnight
            _backing__Eldelin_Broker_Api_Settings_backgroundworkscheduledstartsecondsaftermidnight = MessageCodec.ReadInteger(r, ref pos);
            break;
         case 26: // BackgroundWorkScheduledEndSecondsAfterMidnight
            _backing__Eldelin_Broker_Api_Settings_backgroundworkscheduledendsecondsaftermidnight = MessageCodec.ReadInteger(r, ref pos);
            break;
         case 27: // BackgroundWorkSchedulingDisabled
            _backing__Eldelin_Broker_Api_Settings_backgroundworkschedulingdisabled = MessageCodec.ReadBoolean(r, ref pos);
            break;
         case 28: // MachineName
            _backing__Eldelin_Broker_Api_Settings_machinename = MessageCodec.ReadString(r, ref pos);
            break;
         case 29: // MachineNameDefault
            _backing__Eldelin_Broker_Api_Settings_machinenamedefault = MessageCodec.ReadString(r, ref pos);
            break;
         case 30: // MachineNameBase
            _backing__Eldelin_Broker_Api_Settings_machinenamebase = MessageCodec.ReadString(r, ref pos);
            break;
         case 31: // DeviceClass
            _backing__Eldelin_Broker_Api_Settings_deviceclass = ((Zalsabex.Broker.Api.DeviceClass) MessageCodec.ReadInteger(r, ref pos));
            break;
         case 32: // DeviceType
            _backing__Eldelin_Broker_Api_Settings_devicetype = ((Zalsabex.Broker.Api.DeviceType) MessageCodec.ReadInteger(r, ref pos));
            break;
         // RemotingUtils is the same class that MessageCodec aliases, so these reads decode
         // exactly like the cases above.
         case 33:
            _backing__Eldelin_Broker_Api_Settings_bitseditorallowed = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 34:
            _backing__Eldelin_Broker_Api_Settings_bitseditorenabled = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 35:
            _backing__Eldelin_Broker_Api_Settings_bitsoverridecount = RemotingUtils.ReadInteger(r, ref pos);
            break;
         // For a local id this switch does not know, Skip moves pos past that property's value.
         // This keeps the next ReadFlexInt on an id boundary; without it the value bytes would be
         // read as the next id.
         default: 
            p.Skip(r, ref pos);
            break;
         }
      }

      // Handlers run only after every field of the update is written, so a handler reads a
      // complete snapshot. The initial population raises no event.
      if ( !initial ) {
         this.FireEvent<Action<ISettings>>(Eldelin_Broker_Api_Settings_ChangedEvent, h => h((ISettings)this));
      }
   }

   /// <summary>
   /// No remote events are defined for this object, so any event id throws MissingEventException.
   /// Changed is raised from Populate, not from here.
   /// </summary>
   void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos) {
      switch ( eid ) {
      default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
      }
   }

   /// <summary>
   /// Subscriptions go through the inherited AddHandler and RemoveHandler, keyed by the static
   /// event object below.
   /// </summary>
   event System.Action<ISettings> ISettings.Changed { 
      add { AddHandler(Eldelin_Broker_Api_Settings_ChangedEvent, value); } 
      remove { RemoveHandler(Eldelin_Broker_Api_Settings_ChangedEvent, value); }
   }
   /// <summary>
   /// Static field, so every proxy instance passes the same key object to AddHandler, RemoveHandler
   /// and FireEvent.
   /// </summary>
   static Eldelin.Concurrency.Event<Action<ISettings>> Eldelin_Broker_Api_Settings_ChangedEvent = new Eldelin.Concurrency.Event<Action<ISettings>>();

   /// <summary>
   /// Queues the call with Post and returns at once. On the remoting thread the value is written to
   /// a buffer and sent as method 21. The cached EnableValbedorStreaming keeps its old value until
   /// a later Populate delivers the new one.
   /// </summary>
   void ISettings.SetEnableValbedorStreaming(Boolean value) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteBoolean(value, ms);
            _cx.CallMethod(_oid, 21, ms.ToArray());
         }
      });
   }

   /// <summary>
   /// Same pattern as the other fire-and-forget setters, sent as method 22; no reply is awaited or
   /// reported.
   /// </summary>
   void ISettings.SetEnableSqueezebox(Boolean value) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteBoolean(value, ms);
            _cx.CallMethod(_oid, 22, ms.ToArray());
         }
      });
   }

   /// <summary>
   /// Sent as method 23; EnableServerSupported is not checked before the call is queued.
   /// </summary>
   void ISettings.SetEnableServer(Boolean value) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteBoolean(value, ms);
            _cx.CallMethod(_oid, 23, ms.ToArray());
         }
      });
   }

   /// <summary>
   /// The enum goes over the wire as its Int32 value. The reply reaches cb_result through
   /// clientcx.Post, so the callback runs in the caller's context rather than on the remoting
   /// thread. A null cb_result means the reply is dropped.
   /// </summary>
   void ISettings.SetUpdateMode(Zalsabex.Broker.Api.UpdateMode mode, Util.ResultCallback cb_result) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteInteger(((Int32)mode), ms);
            _cx.CallMethod(_oid, 24, ms.ToArray(), result => {
               if ( cb_result != null ) clientcx.Post(() => cb_result(new Util.Result(result)));
            });
         }
      });
   }

   /// <summary>
   /// The speed is written as its Int32 value and sent as method 25 without a reply.
   /// </summary>
   void ISettings.SetAnalysisSpeed(Zalsabex.Broker.Api.AnalysisSpeed speed) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteInteger(((Int32)speed), ms);
            _cx.CallMethod(_oid, 25, ms.ToArray());
         }
      });
   }

   /// <summary>
   /// Encoded like SetAnalysisSpeed, but sent as method 26 so the remote side can tell the two
   /// speeds apart.
   /// </summary>
   void ISettings.SetOnDemandAnalysisSpeed(Zalsabex.Broker.Api.AnalysisSpeed speed) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteInteger(((Int32)speed), ms);
            _cx.CallMethod(_oid, 26, ms.ToArray());
         }
      });
   }

   /// <summary>
   /// x is sent unchanged as method 27; ParallelAnalysisMaxValue is not consulted here.
   /// </summary>
   void ISettings.SetParallelAnalysis(Int32 x) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteInteger(x, ms);
            _cx.CallMethod(_oid, 27, ms.ToArray());
         }
      });
   }

   /// <summary>
   /// Both integers go into one buffer, start first and then end, and that order must match what
   /// method 28 reads. For example, 3600 and 7200 describe the span from 01:00 to 02:00. Start is
   /// not required to be less than end.
   /// </summary>
   void ISettings.SetBackgroundWorkSchedule(Int32 startSecondsAfterMidnight, Int32 endSecondsAfterMidnight) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteInteger(startSecondsAfterMidnight, ms);
            MessageCodec.WriteInteger(endSecondsAfterMidnight, ms);
            _cx.CallMethod(_oid, 28, ms.ToArray());
         }
      });
   }

   /// <summary>
   /// Sent as method 29; the cached BackgroundWorkSchedulingDisabled changes only when a Populate
   /// reports it.
   /// </summary>
   void ISettings.SetBackgroundWorkSchedulingDisabled(Boolean disabled) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteBoolean(disabled, ms);
            _cx.CallMethod(_oid, 29, ms.ToArray());
         }
      });
   }

   /// <summary>
   /// Works like SetUpdateMode: the name is written as a string and sent as method 30. The reply is
   /// wrapped in Util.Result and posted back to the caller's context only when cb_result is not
   /// null.
   /// </summary>
   void ISettings.SetMachineName(String machinename, Util.ResultCallback cb_result) {
      Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Settings_Proxy, Zalsabex.Broker.RemotingThread>.Post(clientcx => {
         using ( var ms = new MemoryStream() ) {
            MessageCodec.WriteString(machinename, ms);
            _cx.CallMethod(_oid, 30, ms.ToArray(), result => {
               if ( cb_result != null ) clientcx.Post(() => cb_result(new Util.Result(result)));
            });
         }
      });
   }

   /// <summary>
   /// Each getter returns whatever the last Populate stored, or the type default if none has set
   /// the field yet.
   /// </summary>
   Boolean ISettings.EnableValbedorStreamingSupported {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enablevalbedorstreamingsupported); }
   }
   Boolean ISettings.EnableValbedorStreamingDefault {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enablevalbedorstreamingdefault); }
   }
   Boolean ISettings.EnableValbedorStreaming {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enablevalbedorstreaming); }
   }
   Boolean ISettings.EnableSqueezeboxSupported {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enablesqueezeboxsupported); }
   }
   Boolean ISettings.EnableSqueezeboxDefault {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enablesqueezeboxdefault); }
   }
   Boolean ISettings.EnableSqueezebox {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enablesqueezebox); }
   }
   Boolean ISettings.NetworkHasSqueezeboxActivity {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_networkhassqueezeboxactivity); }
   }
   Boolean ISettings.EnableServerSupported {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enableserversupported); }
   }
   Boolean ISettings.EnableServerDefault {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enableserverdefault); }
   }
   Boolean ISettings.EnableServer {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_enableserver); }
   }
   Boolean ISettings.UpdatesSupported {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_updatessupported); }
   }
   Zalsabex.Broker.Api.UpdateMode ISettings.UpdateModeDefault {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_updatemodedefault); }
   }
   Zalsabex.Broker.Api.UpdateMode ISettings.UpdateMode {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_updatemode); }
   }
   Boolean ISettings.AnalysisSupported {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_analysissupported); }
   }
   Zalsabex.Broker.Api.AnalysisSpeed ISettings.AnalysisSpeedDefault {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_analysisspeeddefault); }
   }
   Zalsabex.Broker.Api.AnalysisSpeed ISettings.AnalysisSpeed {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_analysisspeed); }
   }
   Boolean ISettings.OnDemandAnalysisSpeedSupported {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeedsupported); }
   }
   Zalsabex.Broker.Api.AnalysisSpeed ISettings.OnDemandAnalysisSpeedDefault {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeeddefault); }
   }
   Zalsabex.Broker.Api.AnalysisSpeed ISettings.OnDemandAnalysisSpeed {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_ondemandanalysisspeed); }
   }
   Boolean ISettings.ParallelAnalysisSupported {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_parallelanalysissupported); }
   }
   Int32 ISettings.ParallelAnalysisDefault {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_parallelanalysisdefault); }
   }
   Int32 ISettings.ParallelAnalysis {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_parallelanalysis); }
   }
   /// <summary>
   /// Declared public instead of as an explicit ISettings member, so it can be read through the
   /// proxy type directly.
   /// </summary>
   public Int32 ParallelAnalysisEffective {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_parallelanalysiseffective); }
   }
   Int32 ISettings.ParallelAnalysisMaxValue {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_parallelanalysismaxvalue); }
   }
   Int32 ISettings.BackgroundWorkScheduledStartSecondsAfterMidnight {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_backgroundworkscheduledstartsecondsaftermidnight); }
   }
   Int32 ISettings.BackgroundWorkScheduledEndSecondsAfterMidnight {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_backgroundworkscheduledendsecondsaftermidnight); }
   }
   Boolean ISettings.BackgroundWorkSchedulingDisabled {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_backgroundworkschedulingdisabled); }
   }
   /// <summary>
   /// Can return null when no Populate has supplied a machine name since the last reset.
   /// </summary>
   String ISettings.MachineName {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_machinename); }
   }
   String ISettings.MachineNameDefault {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_machinenamedefault); }
   }
   String ISettings.MachineNameBase {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_machinenamebase); }
   }
   Zalsabex.Broker.Api.DeviceClass ISettings.DeviceClass {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_deviceclass); }
   }
   Zalsabex.Broker.Api.DeviceType ISettings.DeviceType {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_devicetype); }
   }

   /// <summary>
   /// Zalsabex.Broker.Api.Settings is the same interface as the ISettings alias; these three
   /// properties are filled by cases 33 to 35 of Populate.
   /// </summary>
   bool Zalsabex.Broker.Api.Settings.BitsEditorAllowed
   {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_bitseditorallowed); }
   }

   bool Zalsabex.Broker.Api.Settings.BitsEditorEnabled
   {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_bitseditorenabled); }
   }

   /// <summary>
   /// The count is stored as received, with no bounds applied.
   /// </summary>
   int Zalsabex.Broker.Api.Settings.BitsOverrideCount
   {
      get { return Read(v => v._backing__Eldelin_Broker_Api_Settings_bitsoverridecount); }
   }
}
