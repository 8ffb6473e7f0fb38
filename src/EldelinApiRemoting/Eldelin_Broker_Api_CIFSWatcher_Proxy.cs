/*
 * Mirrors a remote CIFS watcher object: Populate decodes the server list and scan status from a
 * property stream into cached fields, and the interface properties return them through Read.
 * Updates after the first population clear the fields first and then raise Changed. Scan posts a
 * call with an empty payload and no reply callback.
 */
using System;
using System.IO;
using Base;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_CIFSWatcher_Proxy: SharedObject<Eldelin_Broker_Api_CIFSWatcher_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.CIFSWatcher {
    readonly IRemotingContext _cx;
    readonly long _oid;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSServer> _backing__Eldelin_Broker_Api_CIFSWatcher_servers = null;
    Zalsabex.Broker.Api.ScanStatus _backing__Eldelin_Broker_Api_CIFSWatcher_status = default(Zalsabex.Broker.Api.ScanStatus);
    
    internal Eldelin_Broker_Api_CIFSWatcher_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    
    /// <summary>
    /// The shallow copy shares the same context and the same server list instance.
    /// </summary>
    protected override Eldelin_Broker_Api_CIFSWatcher_Proxy Copy() {
        var cx = (Eldelin_Broker_Api_CIFSWatcher_Proxy)MemberwiseClone();
        return cx;
    }
    
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    
    internal void Reset() {
        _backing__Eldelin_Broker_Api_CIFSWatcher_servers = null;
        _backing__Eldelin_Broker_Api_CIFSWatcher_status = default(Zalsabex.Broker.Api.ScanStatus);
    }
    
    /// <summary>
    /// Reads index and value pairs until an index of 0. On a non-initial call the fields are reset
    /// first, so a stream that carries only status leaves the server list null.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
         
        int index;
        while ((index = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var map = props[index];
            switch (map.LocalId) {
                case 1: {
                    // The list comes back from the context's object decoding and is cast to a
                    // DataList of CIFSServer.
                    _backing__Eldelin_Broker_Api_CIFSWatcher_servers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSServer>)_cx.GetObject(r, ref pos);
                    break;
                }
                case 2: {
                    _backing__Eldelin_Broker_Api_CIFSWatcher_status = (Zalsabex.Broker.Api.ScanStatus) RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                default: {                    
                    // Skipping through the mapping keeps pos aligned for properties this proxy
                    // does not store.
                    map.Skip(r, ref pos);
                    break;
                }
            }
        }
        // if this is an initial population we haven't been published so don't fire events
        if (!initial) {
            FireEvent<Action<Zalsabex.Broker.Api.CIFSWatcher>>(Eldelin_Broker_Api_CIFSWatcher_ChangedEvent, h => h.Invoke(this));
        }
    }
    
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            default: {
                // No event ids are handled, so any notification throws.
                throw new MissingEventException("unknown event id: " + eid);
            }
        }
    }
    
    event Action<Zalsabex.Broker.Api.CIFSWatcher> Zalsabex.Broker.Api.CIFSWatcher.Changed {
        add {
            AddHandler(Eldelin_Broker_Api_CIFSWatcher_ChangedEvent, value);
        }
        remove {
            RemoveHandler(Eldelin_Broker_Api_CIFSWatcher_ChangedEvent, value);
        }
    }
    
    /// <summary>
    /// Shared by all instances as the key for handler registration and firing.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.CIFSWatcher>> Eldelin_Broker_Api_CIFSWatcher_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.CIFSWatcher>>();
    
    void Zalsabex.Broker.Api.CIFSWatcher.Scan() {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx) { 
            using (var msg = new MemoryStream()) {
                    // This CallMethod overload takes no result callback, so the caller gets no
                    // success or failure report for the scan.
                    _cx.CallMethod(_oid, 1113, msg.ToArray());
            }
        }); 
    }
     
    /// <summary>
    /// Returns the last decoded list, or null before any population has supplied one.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSServer> Zalsabex.Broker.Api.CIFSWatcher.Servers { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSServer>>(self => self._backing__Eldelin_Broker_Api_CIFSWatcher_servers); } } 
    Zalsabex.Broker.Api.ScanStatus Zalsabex.Broker.Api.CIFSWatcher.Status { get { return Read<Zalsabex.Broker.Api.ScanStatus>(self => self._backing__Eldelin_Broker_Api_CIFSWatcher_status); } } 
}
