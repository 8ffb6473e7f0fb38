/*
 * Mirrors a remote CIFS server object on the client: state pushed from the other end is decoded
 * into cached fields, and method calls become serialized messages sent through the remoting
 * context. Populate fills the fields from a property stream and raises Changed on updates, and the
 * interface properties return those fields through Read. Login, GetCIFSConfigForShare and Refresh
 * each post work that writes the arguments to a buffer, calls CallMethod with this object's id and
 * posts the optional callback to the caller's client context.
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

public class Eldelin_Broker_Api_CIFSServer_Proxy: SharedObject<Eldelin_Broker_Api_CIFSServer_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.CIFSServer {
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// The cached values stay null or default until Populate supplies them.
    /// </summary>
    string _backing__Eldelin_Broker_Api_CIFSServer_servername = null;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSShare> _backing__Eldelin_Broker_Api_CIFSServer_sharelist = null;
    Zalsabex.Broker.Api.CIFSLoginStatus _backing__Eldelin_Broker_Api_CIFSServer_loginstatus = default(Zalsabex.Broker.Api.CIFSLoginStatus);
    Zalsabex.Broker.Api.ShareListStatus _backing__Eldelin_Broker_Api_CIFSServer_liststatus = default(Zalsabex.Broker.Api.ShareListStatus);
    
    internal Eldelin_Broker_Api_CIFSServer_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    
    protected override Eldelin_Broker_Api_CIFSServer_Proxy Copy() {
        // MemberwiseClone is shallow, so the copy shares the same context and the same share list
        // instance.
        var cx = (Eldelin_Broker_Api_CIFSServer_Proxy)MemberwiseClone();
        return cx;
    }
    
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    
    /// <summary>
    /// Clears every cached value, so a later Populate leaves any property missing from its stream
    /// at null or default.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_CIFSServer_servername = null;
        _backing__Eldelin_Broker_Api_CIFSServer_sharelist = null;
        _backing__Eldelin_Broker_Api_CIFSServer_loginstatus = default(Zalsabex.Broker.Api.CIFSLoginStatus);
        _backing__Eldelin_Broker_Api_CIFSServer_liststatus = default(Zalsabex.Broker.Api.ShareListStatus);
    }
    
    /// <summary>
    /// Reads property index and value pairs from r, advancing pos past each one, until it reads an
    /// index of 0. The index selects an entry of props, and that entry's LocalId picks the field:
    /// for example, LocalId 3 reads an integer and casts it to CIFSLoginStatus.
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
                    _backing__Eldelin_Broker_Api_CIFSServer_servername = RemotingUtils.ReadString(r, ref pos);
                    break;
                }
                case 2: {
                    _backing__Eldelin_Broker_Api_CIFSServer_sharelist = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSShare>)_cx.GetObject(r, ref pos);
                    break;
                }
                case 3: {
                    _backing__Eldelin_Broker_Api_CIFSServer_loginstatus = (Zalsabex.Broker.Api.CIFSLoginStatus) RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                case 4: {
                    _backing__Eldelin_Broker_Api_CIFSServer_liststatus = (Zalsabex.Broker.Api.ShareListStatus) RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                default: {                    
                    // Unknown properties are still consumed so that pos lands on the next index;
                    // otherwise the rest of the stream would be misread.
                    map.Skip(r, ref pos);
                    break;
                }
            }
        }
        // if this is an initial population we haven't been published so don't fire events
        if (!initial) {
            FireEvent<Action<Zalsabex.Broker.Api.CIFSServer>>(Eldelin_Broker_Api_CIFSServer_ChangedEvent, h => h.Invoke(this));
        }
    }
    
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            default: {
                // No remote events are handled here, so every id reaches this default and throws.
                throw new MissingEventException("unknown event id: " + eid);
            }
        }
    }
    
    event Action<Zalsabex.Broker.Api.CIFSServer> Zalsabex.Broker.Api.CIFSServer.Changed {
        add {
            AddHandler(Eldelin_Broker_Api_CIFSServer_ChangedEvent, value);
        }
        remove {
            RemoveHandler(Eldelin_Broker_Api_CIFSServer_ChangedEvent, value);
        }
    }
    
    /// <summary>
    /// One static Event object is the key for the AddHandler, RemoveHandler and FireEvent calls of
    /// every instance.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.CIFSServer>> Eldelin_Broker_Api_CIFSServer_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.CIFSServer>>();
    
    void Zalsabex.Broker.Api.CIFSServer.Login(String username, String password, String workgroup, ResultCallback cb_result) {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx) { 
            using (var msg = new MemoryStream()) {
                    // The payload is positional, so reordering these three writes changes which
                    // value arrives as which argument.
                    RemotingUtils.WriteString(username, msg);
                
                    RemotingUtils.WriteString(password, msg);
                
                    RemotingUtils.WriteString(workgroup, msg);
                // With a null cb_result the reply is dropped; otherwise it is wrapped in Result
                // and the callback is posted to clientcx rather than invoked directly.
                _cx.CallMethod(_oid, 1114, msg.ToArray(), result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); });
            }
        }); 
    }
    
    void Zalsabex.Broker.Api.CIFSServer.GetCIFSConfigForShare(Zalsabex.Broker.Api.CIFSShare share, ResultCallback<Zalsabex.Broker.Api.CIFSConfig> cb_result) {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx) { 
            using (MemoryStream msg = new MemoryStream()) {
                _cx.PutObject(share, msg, false);
                _cx.CallMethod(_oid, 1115, msg.ToArray(), result => {
                    if (result.IsSuccess) { 
                        // On success the reply bytes are decoded from position 0 as one
                        // CIFSConfig; a failed result is passed on as Result<CIFSConfig> without
                        // decoding.
                        int pos = 0;
                        byte[] bytes = result.Value;
                        var ret = (Zalsabex.Broker.Api.CIFSConfig)_cx.GetObject(bytes, ref pos);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.CIFSConfig>(ret))); 
                    } else { 
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.CIFSConfig>(result))); 
                    }
                });
            }
        }); 
    }
    
    void Zalsabex.Broker.Api.CIFSServer.Refresh(ResultCallback cb_result) {
        Post(delegate(Eldelin.Concurrency.ClientContext clientcx) { 
            using (var msg = new MemoryStream()) {
                // The payload is empty, so the object id and method id alone identify the call.
                _cx.CallMethod(_oid, 1116, msg.ToArray(), result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); });
            }
        }); 
    }
     
    /// <summary>
    /// Each getter returns whatever the last Populate or Reset left, for example null before any
    /// server name has arrived.
    /// </summary>
    string Zalsabex.Broker.Api.CIFSServer.ServerName { get { return Read<string>(self => self._backing__Eldelin_Broker_Api_CIFSServer_servername); } } 
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSShare> Zalsabex.Broker.Api.CIFSServer.ShareList { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSShare>>(self => self._backing__Eldelin_Broker_Api_CIFSServer_sharelist); } } 
    Zalsabex.Broker.Api.CIFSLoginStatus Zalsabex.Broker.Api.CIFSServer.LoginStatus { get { return Read<Zalsabex.Broker.Api.CIFSLoginStatus>(self => self._backing__Eldelin_Broker_Api_CIFSServer_loginstatus); } } 
    Zalsabex.Broker.Api.ShareListStatus Zalsabex.Broker.Api.CIFSServer.ListStatus { get { return Read<Zalsabex.Broker.Api.ShareListStatus>(self => self._backing__Eldelin_Broker_Api_CIFSServer_liststatus); } } 
}
