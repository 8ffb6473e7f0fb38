using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex;
using Base;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_Locations_Proxy : SharedObject<Zalsabex_Broker_Api_Locations_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Locations {
    /// <summary>
    /// Remoting context used to decode objects from incoming bytes, serialize outgoing arguments
    /// and issue calls; Populate, NotifyEvent and every API method depend on it.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Object id of the remote object this proxy mirrors; every CallMethod passes it along with the
    /// method number.
    /// </summary>
    readonly long _oid;
    /// <summary>
    /// The seven backing fields below are written only by Populate and cleared by Reset; the
    /// interface getters read them and never change them.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location> _backing__Zalsabex_Broker_Api_Locations_locations;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location> _backing__Zalsabex_Broker_Api_Locations_importlocations;
    bool _backing__Zalsabex_Broker_Api_Locations_isitunessupported;
    string _backing__Zalsabex_Broker_Api_Locations_itunesdefaultlibrarypath;
    Zalsabex.Broker.Api.Location _backing__Zalsabex_Broker_Api_Locations_importlocation;
    IList<string> _backing__Zalsabex_Broker_Api_Locations_defaultignorepatterns;
    IList<Zalsabex.Broker.Api.StorageIssue> _backing__Zalsabex_Broker_Api_Locations_storageissues;
    
    /// <summary>
    /// Internal, so proxies are created inside this assembly with a context and an object id; the
    /// cached properties start out at their defaults until Populate runs.
    /// </summary>
    internal Zalsabex_Broker_Api_Locations_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy shares the same context, id, lists and
    /// Location references as the original instead of duplicating them.
    /// </summary>
    protected override Zalsabex_Broker_Api_Locations_Proxy Copy() {
        var h = (Zalsabex_Broker_Api_Locations_Proxy)base.MemberwiseClone();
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
    /// Returns every cached property to its default (null, or false for the flag), so any property
    /// missing from the next update record reads as unset and keeps no stale value.
    /// </summary>
    internal void Reset() {
        _backing__Zalsabex_Broker_Api_Locations_locations = null;
        _backing__Zalsabex_Broker_Api_Locations_importlocations = null;
        _backing__Zalsabex_Broker_Api_Locations_isitunessupported = false;
        _backing__Zalsabex_Broker_Api_Locations_itunesdefaultlibrarypath = null;
        _backing__Zalsabex_Broker_Api_Locations_importlocation = null;
        _backing__Zalsabex_Broker_Api_Locations_defaultignorepatterns = null;
        _backing__Zalsabex_Broker_Api_Locations_storageissues = null;
    }
    
    /// <summary>
    /// Decodes a record of (property index, value) pairs that ends with index 0, starting at pos
    /// and moving pos past everything it reads. With initial set it only fills fields; otherwise it
    /// calls WriteBarrier and Reset first, then raises Changed afterwards. For example, a later
    /// update that carries only index k where props[k].LocalId is 3 sets the flag and leaves the
    /// other six fields null.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int k;
        // Index 0 ends the record, so props[0] is never looked up; any other index must lie within
        // props or the lookup throws.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[k];
            // The switch uses the mapped LocalId rather than the raw index k, so the index numbers
            // in the record can differ from the local numbering as long as props maps them.
            switch (p.LocalId) {
                case 1:
                    _backing__Zalsabex_Broker_Api_Locations_locations = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location>)_cx.GetObject(r, ref pos);
                break;
                case 2:
                    _backing__Zalsabex_Broker_Api_Locations_importlocations = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location>)_cx.GetObject(r, ref pos);
                break;
                case 3:
                    _backing__Zalsabex_Broker_Api_Locations_isitunessupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
                case 4:
                    _backing__Zalsabex_Broker_Api_Locations_itunesdefaultlibrarypath = RemotingUtils.ReadString(r, ref pos);
                break;
                case 5:
                    _backing__Zalsabex_Broker_Api_Locations_importlocation = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
                break;
                case 6:
                    // Reads one integer ahead of the list length and discards it; it has to be
                    // consumed so that the next read gets the length.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var as_len = RemotingUtils.ReadInteger(r, ref pos);
                    // A length of zero gives an empty list rather than null, so after this case an
                    // update with no patterns still reads as a list.
                    _backing__Zalsabex_Broker_Api_Locations_defaultignorepatterns = new List<string>(as_len);
                    for (int by=0; by<as_len; by++) {
                        var cb = RemotingUtils.ReadString(r, ref pos);
                        _backing__Zalsabex_Broker_Api_Locations_defaultignorepatterns.Add(cb);
                    }
                break;
                case 7:
                    // Same layout as the pattern list: a discarded integer, the count, then that
                    // many encoded StorageIssue objects.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var db_len = RemotingUtils.ReadInteger(r, ref pos);
                    _backing__Zalsabex_Broker_Api_Locations_storageissues = new List<Zalsabex.Broker.Api.StorageIssue>(db_len);
                    for (int @do=0; @do<db_len; @do++) {
                        var dcb = (Zalsabex.Broker.Api.StorageIssue)_cx.GetObject(r, ref pos);
                        _backing__Zalsabex_Broker_Api_Locations_storageissues.Add(dcb);
                    }
                break;
                default:
                    // Properties with no local case are skipped, so pos still lands on the next
                    // index and unknown properties do not break decoding.
                    p.Skip(r, ref pos);
                    break;
            }
        }
        // Raised only after every field is decoded, so handlers read a complete new state; an
        // initial population raises nothing.
        if (!initial) {
            FireEvent<System.Action<Zalsabex.Broker.Api.Locations>>(Zalsabex_Broker_Api_Locations_ChangedEvent, h => h((Zalsabex.Broker.Api.Locations)this));
        }
    }

    /// <summary>
    /// Dispatches a remote notification by event id; both known events carry one encoded Location,
    /// read from r at pos.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            case 26:
                var arg_arg2 = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
                FireEvent<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>(Zalsabex_Broker_Api_Locations_LocationAddedEvent, h => h((Zalsabex.Broker.Api.Locations)this, arg_arg2));
            break;
            case 27:
                var arg_arg21 = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
                FireEvent<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>(Zalsabex_Broker_Api_Locations_LocationRemovedEvent, h => h((Zalsabex.Broker.Api.Locations)this, arg_arg21));
            break;
            // An unrecognised event id throws instead of being skipped, because without its
            // argument layout the bytes after pos cannot be read past.
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }
    
    event System.Action<Zalsabex.Broker.Api.Locations> Zalsabex.Broker.Api.Locations.Changed {
         add {
            AddHandler<System.Action<Zalsabex.Broker.Api.Locations>>(Zalsabex_Broker_Api_Locations_ChangedEvent, value);
        }
         remove {
            RemoveHandler<System.Action<Zalsabex.Broker.Api.Locations>>(Zalsabex_Broker_Api_Locations_ChangedEvent, value);
        }
    }
    
    /// <summary>
    /// The event keys are static, so one key object is shared by every proxy instance; the handlers
    /// are attached through AddHandler and removed through RemoveHandler with that key.
    /// </summary>
    private static readonly Event<System.Action<Zalsabex.Broker.Api.Locations>> Zalsabex_Broker_Api_Locations_ChangedEvent = new Event<System.Action<Zalsabex.Broker.Api.Locations>>();
    
    event System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location> Zalsabex.Broker.Api.Locations.LocationAdded {
         add {
            AddHandler<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>(Zalsabex_Broker_Api_Locations_LocationAddedEvent, value);
        }
         remove {
            RemoveHandler<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>(Zalsabex_Broker_Api_Locations_LocationAddedEvent, value);
        }
    }
    
    private static readonly Event<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>> Zalsabex_Broker_Api_Locations_LocationAddedEvent = new Event<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>();
    
    event System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location> Zalsabex.Broker.Api.Locations.LocationRemoved {
         add {
            AddHandler<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>(Zalsabex_Broker_Api_Locations_LocationRemovedEvent, value);
        }
         remove {
            RemoveHandler<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>(Zalsabex_Broker_Api_Locations_LocationRemovedEvent, value);
        }
    }
    
    private static readonly Event<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>> Zalsabex_Broker_Api_Locations_LocationRemovedEvent = new Event<System.Action<Zalsabex.Broker.Api.Locations, Zalsabex.Broker.Api.Location>>();

    /// <summary>
    /// Fire-and-forget: the location is serialized and sent as remote method 52, with no callback
    /// and no reply handling.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.SetImportLocation(Zalsabex.Broker.Api.Location location) {
        Post(clientcx => {
            using (var memstm = new System.IO.MemoryStream()) {
                // Serialized into a fresh MemoryStream whose bytes are copied out with ToArray
                // before the stream is disposed at the end of the using block.
                _cx.PutObject(location, memstm, false);
                _cx.CallMethod(_oid, 52, memstm.ToArray());
            }
        });
    }

    /// <summary>
    /// Remote method 53. On success the reply bytes are decoded from offset 0 as one Location and
    /// passed to the callback; on failure the failed result is wrapped and passed on instead.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.GetStorage(Zalsabex.Broker.Api.FileSystemEntry location, ResultCallback<Zalsabex.Broker.Api.Location> cb_result) {
        Post(clientcx => {
            using (var memstm = new System.IO.MemoryStream()) {
                _cx.PutObject(location, memstm, false);
                _cx.CallMethod(_oid, 53, memstm.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var b = result.Value;
                        var ret = (Zalsabex.Broker.Api.Location)_cx.GetObject(b, ref r);
                        // The callback is posted to the client context captured by Post, not
                        // called on the thread that received the reply; a null callback drops the
                        // result, though the remote call is still made.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Location>(ret)));
                    }
                    else {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Location>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Remote method 54 with a StorageCreate spec; the reply handling matches GetStorage, decoding
    /// one Location on success.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.AddOrUpdateStorage(Zalsabex.Broker.Api.StorageCreate spec, ResultCallback<Zalsabex.Broker.Api.Location> cb_result) {
        Post(clientcx => {
            using (var memstm = new System.IO.MemoryStream()) {
                _cx.PutObject(spec, memstm, false);
                _cx.CallMethod(_oid, 54, memstm.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var b = result.Value;
                        var ret = (Zalsabex.Broker.Api.Location)_cx.GetObject(b, ref r);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Location>(ret)));
                    }
                    else {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Location>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Remote method 55. No value is decoded from the reply; success or failure is wrapped in a
    /// plain Result for the callback.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.EditStorage(Zalsabex.Broker.Api.StorageEdit spec, ResultCallback cb_result) {
        Post(clientcx => {
            using (var memstm = new System.IO.MemoryStream()) {
                _cx.PutObject(spec, memstm, false);
                _cx.CallMethod(_oid, 55, memstm.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Remote method 56; the reply is handled as in EditStorage, with only success or failure
    /// reported.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.RemoveStorage(Zalsabex.Broker.Api.Location location, ResultCallback cb_result) {
        Post(clientcx => {
            using (var memstm = new System.IO.MemoryStream()) {
                _cx.PutObject(location, memstm, false);
                _cx.CallMethod(_oid, 56, memstm.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Remote method 57, reporting only success or failure.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.DisableStorage(Zalsabex.Broker.Api.Location location, ResultCallback cb_result) {
        Post(clientcx => {
            using (var memstm = new System.IO.MemoryStream()) {
                _cx.PutObject(location, memstm, false);
                _cx.CallMethod(_oid, 57, memstm.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Remote method 58, reporting only success or failure.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.EnableStorage(Zalsabex.Broker.Api.Location location, ResultCallback cb_result) {
        Post(clientcx => {
            using (var memstm = new System.IO.MemoryStream()) {
                _cx.PutObject(location, memstm, false);
                _cx.CallMethod(_oid, 58, memstm.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Remote method 59, reporting only success or failure.
    /// </summary>
    void Zalsabex.Broker.Api.Locations.ForceScan(Zalsabex.Broker.Api.Location location, ResultCallback cb_result) {
        Post(clientcx => {
            using (var memstm = new System.IO.MemoryStream()) {
                _cx.PutObject(location, memstm, false);
                _cx.CallMethod(_oid, 59, memstm.ToArray(), result => {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Each getter passes Read a lambda that reads the field from the instance Read supplies as
    /// self, not from this; before any Populate the result is the field's default.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location> Zalsabex.Broker.Api.Locations.Locations {
        get {
            return Read(self => self._backing__Zalsabex_Broker_Api_Locations_locations);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Location> Zalsabex.Broker.Api.Locations.ImportLocations {
        get {
            return Read(self => self._backing__Zalsabex_Broker_Api_Locations_importlocations);
        }
    }
    
    bool Zalsabex.Broker.Api.Locations.IsITunesSupported {
        get {
            return Read(self => self._backing__Zalsabex_Broker_Api_Locations_isitunessupported);
        }
    }
    
    string Zalsabex.Broker.Api.Locations.ITunesDefaultLibraryPath {
        get {
            return Read(self => self._backing__Zalsabex_Broker_Api_Locations_itunesdefaultlibrarypath);
        }
    }
    
    Zalsabex.Broker.Api.Location Zalsabex.Broker.Api.Locations.ImportLocation {
        get {
            return Read(self => self._backing__Zalsabex_Broker_Api_Locations_importlocation);
        }
    }
    
    /// <summary>
    /// Returns the cached list itself, not a copy, so a caller that changes it changes the cached
    /// value until the next update replaces it.
    /// </summary>
    IList<string> Zalsabex.Broker.Api.Locations.DefaultIgnorePatterns {
        get {
            return Read(self => self._backing__Zalsabex_Broker_Api_Locations_defaultignorepatterns);
        }
    }
    
    /// <summary>
    /// Like DefaultIgnorePatterns, this is null until a record containing it is decoded and again
    /// after any update that leaves it out.
    /// </summary>
    IList<Zalsabex.Broker.Api.StorageIssue> Zalsabex.Broker.Api.Locations.StorageIssues {
        get {
            return Read(self => self._backing__Zalsabex_Broker_Api_Locations_storageissues);
        }
    }
}
