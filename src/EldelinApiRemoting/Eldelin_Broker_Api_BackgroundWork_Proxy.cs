/*
 * Keeps a client-side copy of one remote background-work object: seventeen status values, tied to
 * a remoting context and an object id. Populate decodes a byte buffer of descriptor/value pairs
 * into the backing fields. Every call after the first one clears all fields with Reset, refills
 * them, and then raises the Changed event. The interface getters only return these cached fields
 * through Read. SnoozeAlert is the one outgoing call, and it posts a method invocation with an
 * empty argument buffer. NotifyEvent handles no event ids, so any remote event id is rejected.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Every BackgroundWork member is implemented explicitly, so callers reach them only through the
/// interface type, and reach context and id only through IReferenceTypeProxy.
/// </summary>
public class Eldelin_Broker_Api_BackgroundWork_Proxy : SharedObject<Eldelin_Broker_Api_BackgroundWork_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.BackgroundWork {

          readonly IRemotingContext _cx;
          readonly long             _oid;

          /// <summary>
          /// Because the field is static, every proxy instance shares one event object. A handler
          /// added through any instance's Changed is invoked whenever any instance fires, and it
          /// receives the instance that fired.
          /// </summary>
          static Event<Action<Zalsabex.Broker.Api.BackgroundWork>> Eldelin_Broker_Api_BackgroundWork_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.BackgroundWork>>();
        /// <summary>
        /// Backing fields hold the last decoded values; only Populate and Reset write them, and the
        /// getters only read them.
        /// </summary>
        Zalsabex.Broker.Api.ImportStatus _backing__Eldelin_Broker_Api_BackgroundWork_import;
        Zalsabex.Broker.Api.MetadataImprovementStatus _backing__Eldelin_Broker_Api_BackgroundWork_metadataimprovement;
        Zalsabex.Broker.Api.MetadataUpdateStatus _backing__Eldelin_Broker_Api_BackgroundWork_metadataupdate;
        Zalsabex.Broker.Api.AdditionalImageRetrievalStatus _backing__Eldelin_Broker_Api_BackgroundWork_additionalimageretrieval;
        Zalsabex.Broker.Api.AudioAnalysisStatus _backing__Eldelin_Broker_Api_BackgroundWork_audioanalysis;
        Zalsabex.Broker.Api.ReTagExtractStatus _backing__Eldelin_Broker_Api_BackgroundWork_retagextract;
        Zalsabex.Broker.Api.ReIdentifyStatus _backing__Eldelin_Broker_Api_BackgroundWork_reidentify;
        Zalsabex.Broker.Api.ServiceLibrarySyncStatus _backing__Eldelin_Broker_Api_BackgroundWork_tidallibrarysync;
        Zalsabex.Broker.Api.ServiceLibrarySyncStatus _backing__Eldelin_Broker_Api_BackgroundWork_qobuzlibrarysync;
        Zalsabex.Broker.Api.ServiceLibrarySyncStatus _backing__Eldelin_Broker_Api_BackgroundWork_kkboxlibrarysync;
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BackgroundOperation> _backing__Eldelin_Broker_Api_BackgroundWork_backgroundoperations;
        bool _backing__Eldelin_Broker_Api_BackgroundWork_backgroundworkschedulingenabled;
        bool _backing__Eldelin_Broker_Api_BackgroundWork_iswithinmaintenancewindow;
        System.DateTime? _backing__Eldelin_Broker_Api_BackgroundWork_lastsuccessfulmaintenancerun;
        System.DateTime? _backing__Eldelin_Broker_Api_BackgroundWork_lastsuccessfulmaintenancerunutc;
        bool _backing__Eldelin_Broker_Api_BackgroundWork_isalertsnoozed;
        System.DateTime? _backing__Eldelin_Broker_Api_BackgroundWork_snoozeuntil;

          /// <summary>
          /// Stores context and id only; all status fields stay at their defaults until Populate
          /// runs.
          /// </summary>
          internal Eldelin_Broker_Api_BackgroundWork_Proxy(IRemotingContext cx, long oid) {
              _cx  = cx;
              _oid = oid;
          }

          /// <summary>
          /// MemberwiseClone makes a shallow copy. The clone shares _cx, _oid and the same status
          /// objects and operations list, while the bool and DateTime? values are copied.
          /// </summary>
          protected override Eldelin_Broker_Api_BackgroundWork_Proxy Copy() {
              var h = (Eldelin_Broker_Api_BackgroundWork_Proxy)MemberwiseClone();
              return h;
          }

          IRemotingContext IReferenceTypeProxy.Context {
              get {
                  return _cx;
              }
          }

          long IReferenceTypeProxy.ObjectId {
              get {
                  return _oid;
              }
          }

          /// <summary>
          /// Clearing everything here means that after a non-initial Populate, any property missing
          /// from the buffer reads as null or false instead of keeping its old value.
          /// </summary>
          internal void Reset() {
            
            _backing__Eldelin_Broker_Api_BackgroundWork_import = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_metadataimprovement = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_metadataupdate = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_additionalimageretrieval = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_audioanalysis = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_retagextract = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_reidentify = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_tidallibrarysync = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_qobuzlibrarysync = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_kkboxlibrarysync = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_backgroundoperations = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_backgroundworkschedulingenabled = false;
            _backing__Eldelin_Broker_Api_BackgroundWork_iswithinmaintenancewindow = false;
            _backing__Eldelin_Broker_Api_BackgroundWork_lastsuccessfulmaintenancerun = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_lastsuccessfulmaintenancerunutc = null;
            _backing__Eldelin_Broker_Api_BackgroundWork_isalertsnoozed = false;
            _backing__Eldelin_Broker_Api_BackgroundWork_snoozeuntil = null;
            
          }

          internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {

              // The first load skips the barrier, the reset and the event; later loads call
              // WriteBarrier(false) before the fields are cleared.
              if (!initial) {
                  WriteBarrier(false);
                  Reset();  
              }

              int desc;
              // Each pass reads one descriptor and advances pos, and a descriptor of zero ends the
              // loop, so props[0] is never used as a mapping. Example: suppose the buffer holds
              // descriptor d, whose mapping has LocalId 16, then a boolean true, then 0. The first
              // pass sets the snoozed flag to true, and the second read returns 0 and exits.
              while ((desc=RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
                  // The descriptor indexes props directly; a descriptor outside the array bounds
                  // throws IndexOutOfRangeException.
                  PropertyMapping p = props[desc];
                  // The switch uses the mapping's LocalId, not the descriptor itself, so wire
                  // descriptor numbers and local field numbers need not match.
                  switch ( p.LocalId ) {

// Cases 1 to 11 decode object references through _cx.GetObject and cast them; a non-null result of
// another type throws InvalidCastException.
case 1: {
 _backing__Eldelin_Broker_Api_BackgroundWork_import =(Zalsabex.Broker.Api.ImportStatus)_cx.GetObject(r,ref pos);
} break;
case 2: {
 _backing__Eldelin_Broker_Api_BackgroundWork_metadataimprovement =(Zalsabex.Broker.Api.MetadataImprovementStatus)_cx.GetObject(r,ref pos);
} break;
case 3: {
 _backing__Eldelin_Broker_Api_BackgroundWork_metadataupdate =(Zalsabex.Broker.Api.MetadataUpdateStatus)_cx.GetObject(r,ref pos);
} break;
case 4: {
 _backing__Eldelin_Broker_Api_BackgroundWork_additionalimageretrieval =(Zalsabex.Broker.Api.AdditionalImageRetrievalStatus)_cx.GetObject(r,ref pos);
} break;
case 5: {
 _backing__Eldelin_Broker_Api_BackgroundWork_audioanalysis =(Zalsabex.Broker.Api.AudioAnalysisStatus)_cx.GetObject(r,ref pos);
} break;
case 6: {
 _backing__Eldelin_Broker_Api_BackgroundWork_retagextract =(Zalsabex.Broker.Api.ReTagExtractStatus)_cx.GetObject(r,ref pos);
} break;
case 7: {
 _backing__Eldelin_Broker_Api_BackgroundWork_reidentify =(Zalsabex.Broker.Api.ReIdentifyStatus)_cx.GetObject(r,ref pos);
} break;
case 8: {
 _backing__Eldelin_Broker_Api_BackgroundWork_tidallibrarysync =(Zalsabex.Broker.Api.ServiceLibrarySyncStatus)_cx.GetObject(r,ref pos);
} break;
case 9: {
 _backing__Eldelin_Broker_Api_BackgroundWork_qobuzlibrarysync =(Zalsabex.Broker.Api.ServiceLibrarySyncStatus)_cx.GetObject(r,ref pos);
} break;
case 10: {
 _backing__Eldelin_Broker_Api_BackgroundWork_kkboxlibrarysync =(Zalsabex.Broker.Api.ServiceLibrarySyncStatus)_cx.GetObject(r,ref pos);
} break;
case 11: {
 _backing__Eldelin_Broker_Api_BackgroundWork_backgroundoperations =(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BackgroundOperation>)_cx.GetObject(r,ref pos);
} break;
// Cases 12 to 17 read booleans and optional DateTimes straight from the buffer with RemotingUtils.
case 12: {
 _backing__Eldelin_Broker_Api_BackgroundWork_backgroundworkschedulingenabled =RemotingUtils.ReadBoolean(r,ref pos);
} break;
case 13: {
 _backing__Eldelin_Broker_Api_BackgroundWork_iswithinmaintenancewindow =RemotingUtils.ReadBoolean(r,ref pos);
} break;
case 14: {
 _backing__Eldelin_Broker_Api_BackgroundWork_lastsuccessfulmaintenancerun =RemotingUtils.ReadOptionalDateTime(r,ref pos);
} break;
case 15: {
 _backing__Eldelin_Broker_Api_BackgroundWork_lastsuccessfulmaintenancerunutc =RemotingUtils.ReadOptionalDateTime(r,ref pos);
} break;
case 16: {
 _backing__Eldelin_Broker_Api_BackgroundWork_isalertsnoozed =RemotingUtils.ReadBoolean(r,ref pos);
} break;
case 17: {
 _backing__Eldelin_Broker_Api_BackgroundWork_snoozeuntil =RemotingUtils.ReadOptionalDateTime(r,ref pos);
} break;
// For an unknown LocalId, Skip consumes that value's bytes so the next descriptor is read from the
// right position.
default:
p.Skip(r, ref pos);
    break;
}
}

              // The event fires once, after the loop, so handlers see every field of the update
              // already decoded.
              if (!initial) {
                 FireEvent(Eldelin_Broker_Api_BackgroundWork_ChangedEvent, h => h((Zalsabex.Broker.Api.BackgroundWork)this));
              }
          }

          /// <summary>
          /// No event ids are handled; every eid throws MissingEventException with the id in its
          /// message.
          /// </summary>
          void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
              switch (eid) {
                  default: throw new MissingEventException("unknown event id: "+eid);
              }
          }

          /// <summary>
          /// Add and remove go to the shared static event, so subscriptions are not tied to this
          /// particular instance.
          /// </summary>
          event Action<Zalsabex.Broker.Api.BackgroundWork> Zalsabex.Broker.Api.BackgroundWork.Changed {
              add    { AddHandler(   Eldelin_Broker_Api_BackgroundWork_ChangedEvent, value); }
              remove { RemoveHandler(Eldelin_Broker_Api_BackgroundWork_ChangedEvent, value); }
          }

          
                  /// <summary>
                  /// The argument buffer is an empty MemoryStream, so method 31 on _oid is invoked
                  /// with a zero-length byte array inside Post, and no result is returned.
                  /// IsAlertSnoozed and SnoozeUntil do not change here; they change only when a
                  /// later Populate decodes them.
                  /// </summary>
                  void Zalsabex.Broker.Api.BackgroundWork.SnoozeAlert() {
                      Post(clientcx => {
                          using (MemoryStream w = new MemoryStream()) {
                              _cx.CallMethod(_oid, 31, w.ToArray());                              
                          }
                      });
                  }
              

          /// <summary>
          /// Each getter returns a cached field through Read with a lambda over the instance and
          /// makes no remote call. This one stays null until Populate decodes LocalId 1.
          /// </summary>
          Zalsabex.Broker.Api.ImportStatus Zalsabex.Broker.Api.BackgroundWork.Import {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_import);
                  }
          }
        

          Zalsabex.Broker.Api.MetadataImprovementStatus Zalsabex.Broker.Api.BackgroundWork.MetadataImprovement {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_metadataimprovement);
                  }
          }
        

          Zalsabex.Broker.Api.MetadataUpdateStatus Zalsabex.Broker.Api.BackgroundWork.MetadataUpdate {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_metadataupdate);
                  }
          }
        

          Zalsabex.Broker.Api.AdditionalImageRetrievalStatus Zalsabex.Broker.Api.BackgroundWork.AdditionalImageRetrieval {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_additionalimageretrieval);
                  }
          }
        

          Zalsabex.Broker.Api.AudioAnalysisStatus Zalsabex.Broker.Api.BackgroundWork.AudioAnalysis {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_audioanalysis);
                  }
          }
        

          Zalsabex.Broker.Api.ReTagExtractStatus Zalsabex.Broker.Api.BackgroundWork.ReTagExtract {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_retagextract);
                  }
          }
        

          Zalsabex.Broker.Api.ReIdentifyStatus Zalsabex.Broker.Api.BackgroundWork.ReIdentify {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_reidentify);
                  }
          }
        

          /// <summary>
          /// These three properties share one status type and differ only by their field, filled by
          /// LocalId 8, 9 and 10 in that order.
          /// </summary>
          Zalsabex.Broker.Api.ServiceLibrarySyncStatus Zalsabex.Broker.Api.BackgroundWork.TidalLibrarySync {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_tidallibrarysync);
                  }
          }
        

          Zalsabex.Broker.Api.ServiceLibrarySyncStatus Zalsabex.Broker.Api.BackgroundWork.QobuzLibrarySync {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_qobuzlibrarysync);
                  }
          }
        

          Zalsabex.Broker.Api.ServiceLibrarySyncStatus Zalsabex.Broker.Api.BackgroundWork.KKBoxLibrarySync {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_kkboxlibrarysync);
                  }
          }
        

          /// <summary>
          /// The operations list arrives as a whole object reference under LocalId 11, so an update
          /// swaps in a new list rather than editing the cached one.
          /// </summary>
          Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BackgroundOperation> Zalsabex.Broker.Api.BackgroundWork.BackgroundOperations {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_backgroundoperations);
                  }
          }
        

          /// <summary>
          /// Boolean getters read false until their LocalId (12, 13 or 16) is decoded, and again
          /// after any Reset.
          /// </summary>
          bool Zalsabex.Broker.Api.BackgroundWork.BackgroundWorkSchedulingEnabled {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_backgroundworkschedulingenabled);
                  }
          }
        

          bool Zalsabex.Broker.Api.BackgroundWork.IsWithinMaintenanceWindow {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_iswithinmaintenancewindow);
                  }
          }
        

          /// <summary>
          /// This value and its Utc counterpart are filled independently by LocalId 14 and 15;
          /// either can be null while the other is set.
          /// </summary>
          System.DateTime? Zalsabex.Broker.Api.BackgroundWork.LastSuccessfulMaintenanceRun {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_lastsuccessfulmaintenancerun);
                  }
          }
        

          System.DateTime? Zalsabex.Broker.Api.BackgroundWork.LastSuccessfulMaintenanceRunUtc {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_lastsuccessfulmaintenancerunutc);
                  }
          }
        

          bool Zalsabex.Broker.Api.BackgroundWork.IsAlertSnoozed {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_isalertsnoozed);
                  }
          }
        

          /// <summary>
          /// Filled by LocalId 17; it reads null whenever the latest update did not include it.
          /// </summary>
          System.DateTime? Zalsabex.Broker.Api.BackgroundWork.SnoozeUntil {
                  get {
                      return Read(self => self._backing__Eldelin_Broker_Api_BackgroundWork_snoozeuntil);
                  }
          }

}
#pragma warning restore 1591
