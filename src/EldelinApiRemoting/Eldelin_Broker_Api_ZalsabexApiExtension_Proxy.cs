using Base;
using System;
using System.IO;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using System.Runtime.CompilerServices;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Remote (proxy) implementation of interface ZalsabexApiExtension
/// </summary>
public class Eldelin_Broker_Api_ZalsabexApiExtension_Proxy : SharedObject<Eldelin_Broker_Api_ZalsabexApiExtension_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.ZalsabexApiExtension {
    /// <summary>
    /// The context decodes nested objects and carries remote calls, and the object id names the
    /// remote target in every call, so both must be set before any member is used.
    /// </summary>
    IRemotingContext _cx;
    long _oid;
    /// <summary>
    /// The backing fields hold the last decoded value of each property; null or false means either
    /// that nothing has been populated yet or that the latest update did not include that property.
    /// </summary>
    DataList<string> _backing__Eldelin_Broker_Api_ZalsabexApiExtension_unauthorizedservices;
    bool _backing__Eldelin_Broker_Api_ZalsabexApiExtension_isenabled;
    bool _backing__Eldelin_Broker_Api_ZalsabexApiExtension_isincompatible;
    DataList<string> _backing__Eldelin_Broker_Api_ZalsabexApiExtension_missingservices;
    DataList<string> _backing__Eldelin_Broker_Api_ZalsabexApiExtension_requiredservices;
    DataList<string> _backing__Eldelin_Broker_Api_ZalsabexApiExtension_optionalservices;
    DataList<string> _backing__Eldelin_Broker_Api_ZalsabexApiExtension_providedservices;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_extensionid;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_displayname;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_displayversion;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_publisher;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_email;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_website;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_ipaddress;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_token;
    bool _backing__Eldelin_Broker_Api_ZalsabexApiExtension_supportssettings;
    string _backing__Eldelin_Broker_Api_ZalsabexApiExtension_statusmessage;
    bool _backing__Eldelin_Broker_Api_ZalsabexApiExtension_statusiserror;
    bool _backing__Eldelin_Broker_Api_ZalsabexApiExtension_needspairing;
    bool _backing__Eldelin_Broker_Api_ZalsabexApiExtension_needsauthorization;

    /// <summary>
    /// Only the two identifiers are set here, so every property reads as null or false until
    /// Populate runs with initial set to true.
    /// </summary>
    internal Eldelin_Broker_Api_ZalsabexApiExtension_Proxy(IRemotingContext cx, long oid) {
        _cx = cx; _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone copies field slots only, so the clone shares the same context, object id,
    /// string instances and DataList references as the original.
    /// </summary>
    protected override Eldelin_Broker_Api_ZalsabexApiExtension_Proxy Copy() {
        Eldelin_Broker_Api_ZalsabexApiExtension_Proxy clone = (Eldelin_Broker_Api_ZalsabexApiExtension_Proxy) MemberwiseClone();
        return clone;
    }
    
    /// <summary>
    /// Exposed only through the explicit interface, so callers must cast to IReferenceTypeProxy to
    /// reach the context.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context {
        get { return _cx; }
    }
    
    long IReferenceTypeProxy.ObjectId {
        get { return _oid; }
    }

    /// <summary>
    /// Returning every field to its default ensures that a property left out of a later update
    /// reads as null or false rather than keeping a stale value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_unauthorizedservices = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_isenabled = false;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_isincompatible = false;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_missingservices = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_requiredservices = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_optionalservices = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_providedservices = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_extensionid = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_displayname = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_displayversion = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_publisher = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_email = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_website = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_ipaddress = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_token = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_supportssettings = false;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_statusmessage = null;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_statusiserror = false;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_needspairing = false;
        _backing__Eldelin_Broker_Api_ZalsabexApiExtension_needsauthorization = false;
    }
    
    /// <summary>
    /// The buffer r is read from pos onward, and pos is passed by ref so that the caller continues
    /// right after the zero terminator; props maps wire property ids to PropertyMapping entries.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            // On updates, the write barrier is taken before Reset so that clearing and refilling
            // happen under it, not while a reader could see half-cleared fields.
            this.WriteBarrier(false);
            Reset();
        }
        
        int pid;
        // Each iteration reads one property id; an id of 0 ends the list, so a buffer that starts
        // with 0 changes nothing beyond the Reset.
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // pid indexes props directly, so a pid outside the array's range throws
            // IndexOutOfRangeException and leaves the remaining data unread.
            PropertyMapping pdef = props[pid];
            // The switch uses the mapping's LocalId rather than the wire id, so the numbering may
            // differ; for example, if props[3].LocalId is 8, a pair with pid 3 fills the extension
            // id field.
            switch (pdef.LocalId) {
                case 1:
                // List-valued properties are decoded as objects by the context and then cast, so a
                // value of another type throws InvalidCastException.
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_unauthorizedservices = (DataList<string>) _cx.GetObject(r, ref pos);
                break;
                case 2:
                // Booleans and strings are read inline by RemotingUtils, and each read advances
                // pos past its own value.
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_isenabled = RemotingUtils.ReadBoolean(r, ref pos);
                break;
                case 3:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_isincompatible = RemotingUtils.ReadBoolean(r, ref pos);
                break;
                case 4:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_missingservices = (DataList<string>) _cx.GetObject(r, ref pos);
                break;
                case 5:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_requiredservices = (DataList<string>) _cx.GetObject(r, ref pos);
                break;
                case 6:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_optionalservices = (DataList<string>) _cx.GetObject(r, ref pos);
                break;
                case 7:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_providedservices = (DataList<string>) _cx.GetObject(r, ref pos);
                break;
                case 8:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_extensionid = RemotingUtils.ReadString(r, ref pos);
                break;
                case 9:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_displayname = RemotingUtils.ReadString(r, ref pos);
                break;
                case 10:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_displayversion = RemotingUtils.ReadString(r, ref pos);
                break;
                case 11:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_publisher = RemotingUtils.ReadString(r, ref pos);
                break;
                case 12:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_email = RemotingUtils.ReadString(r, ref pos);
                break;
                case 13:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_website = RemotingUtils.ReadString(r, ref pos);
                break;
                case 14:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_ipaddress = RemotingUtils.ReadString(r, ref pos);
                break;
                case 15:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_token = RemotingUtils.ReadString(r, ref pos);
                break;
                case 16:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_supportssettings = RemotingUtils.ReadBoolean(r, ref pos);
                break;
                case 17:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_statusmessage = RemotingUtils.ReadString(r, ref pos);
                break;
                case 18:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_statusiserror = RemotingUtils.ReadBoolean(r, ref pos);
                break;
                case 19:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_needspairing = RemotingUtils.ReadBoolean(r, ref pos);
                break;
                case 20:
                _backing__Eldelin_Broker_Api_ZalsabexApiExtension_needsauthorization = RemotingUtils.ReadBoolean(r, ref pos);
                break;
                default:
                // Unknown local ids are not stored but still skipped through their mapping, which
                // keeps pos aligned with the next property id.
                pdef.Skip(r, ref pos);
                break;
            }
        }
        
        // Changed fires only on updates, not on the initial fill, and only after the loop ends, so
        // handlers see the whole new set of values.
        if (!initial) {
            FireEvent(Eldelin_Broker_Api_ZalsabexApiExtension_ChangedEvent, h => h((ZalsabexApiExtension) this));
        }
    }
    
    /// <summary>
    /// No events are defined for this type, so every event id, including a valid-looking one,
    /// throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            default: throw new MissingEventException("unknown event id: " + eid);
        }
    }
    
    
    /// <summary>
    /// Being static, this is one Event object for the whole type; handlers are attached and
    /// detached through the base class's AddHandler and RemoveHandler, which receive this instance.
    /// </summary>
    private static Event<Action<ZalsabexApiExtension>> Eldelin_Broker_Api_ZalsabexApiExtension_ChangedEvent = new Event<Action<ZalsabexApiExtension>>();
    event Action<ZalsabexApiExtension> ZalsabexApiExtension.Changed {
        add { AddHandler(Eldelin_Broker_Api_ZalsabexApiExtension_ChangedEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_ZalsabexApiExtension_ChangedEvent, value); }
    }
    /// <summary>
    /// Remote method 10; on success the reply is decoded from offset 0 as one object and cast to
    /// ZalsabexApiSettings, and on failure the failed result is wrapped and passed on.
    /// </summary>
    void ZalsabexApiExtension.GetSettings(ResultCallback<ZalsabexApiSettings> cb_result) {
        SharedObject<Eldelin_Broker_Api_ZalsabexApiExtension_Proxy, RemotingThread>.Post(clientcx => {
            using (MemoryStream w = new MemoryStream()) {
                // Nothing is written to w, so ToArray yields a zero-length argument array; the
                // using block disposes the stream right after the call is issued, not after the
                // reply arrives.
                _cx.CallMethod(_oid, 10, w.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int p = 0; byte[] r = result.Value;
                        var ret = (ZalsabexApiSettings) _cx.GetObject(r, ref p);
                        // A null callback still sends the call, but the decoded settings are
                        // discarded; otherwise the callback runs on the caller's context rather
                        // than on the reply path.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<ZalsabexApiSettings>(ret)));
                    }
                    else {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<ZalsabexApiSettings>(result)));
                    }
                
                });
            }
        });
    }
    /// <summary>
    /// Remote method 11; the reply bytes are ignored and the outcome is wrapped in a plain Result
    /// for the callback.
    /// </summary>
    void ZalsabexApiExtension.Pair(ResultCallback cb_result) {
        SharedObject<Eldelin_Broker_Api_ZalsabexApiExtension_Proxy, RemotingThread>.Post(clientcx => {
            using (MemoryStream w = new MemoryStream()) {
                _cx.CallMethod(_oid, 11, w.ToArray(), delegate(Result<byte[]> result) {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                
                });
            }
        });
    }
    /// <summary>
    /// Remote method 12, handled the same way as Pair: empty arguments, reply content ignored, and
    /// a null callback makes it fire-and-forget.
    /// </summary>
    void ZalsabexApiExtension.Authorize(ResultCallback cb_result) {
        SharedObject<Eldelin_Broker_Api_ZalsabexApiExtension_Proxy, RemotingThread>.Post(clientcx => {
            using (MemoryStream w = new MemoryStream()) {
                _cx.CallMethod(_oid, 12, w.ToArray(), delegate(Result<byte[]> result) {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                
                });
            }
        });
    }
    /// <summary>
    /// Remote method 13, again with empty arguments; no cached property is changed locally, so new
    /// values arrive only through a later Populate.
    /// </summary>
    void ZalsabexApiExtension.Deauthorize(ResultCallback cb_result) {
        SharedObject<Eldelin_Broker_Api_ZalsabexApiExtension_Proxy, RemotingThread>.Post(clientcx => {
            using (MemoryStream w = new MemoryStream()) {
                _cx.CallMethod(_oid, 13, w.ToArray(), delegate(Result<byte[]> result) {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                
                });
            }
        });
    }
    
    /// <summary>
    /// Each getter passes a lambda over self to the base class's Read and returns the cached field,
    /// so the values are only as fresh as the last Populate.
    /// </summary>
    DataList<string> ZalsabexApiExtension.UnauthorizedServices {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_unauthorizedservices); }
    }
    bool ZalsabexApiExtension.IsEnabled {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_isenabled); }
    }
    bool ZalsabexApiExtension.IsIncompatible {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_isincompatible); }
    }
    DataList<string> ZalsabexApiExtension.MissingServices {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_missingservices); }
    }
    DataList<string> ZalsabexApiExtension.RequiredServices {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_requiredservices); }
    }
    DataList<string> ZalsabexApiExtension.OptionalServices {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_optionalservices); }
    }
    DataList<string> ZalsabexApiExtension.ProvidedServices {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_providedservices); }
    }
    /// <summary>
    /// String properties return null before the first Populate and after any update that omitted
    /// them.
    /// </summary>
    string ZalsabexApiExtension.ExtensionId {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_extensionid); }
    }
    string ZalsabexApiExtension.DisplayName {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_displayname); }
    }
    string ZalsabexApiExtension.DisplayVersion {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_displayversion); }
    }
    string ZalsabexApiExtension.Publisher {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_publisher); }
    }
    string ZalsabexApiExtension.Email {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_email); }
    }
    string ZalsabexApiExtension.Website {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_website); }
    }
    string ZalsabexApiExtension.IPAddress {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_ipaddress); }
    }
    string ZalsabexApiExtension.Token {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_token); }
    }
    /// <summary>
    /// Boolean properties cannot tell false apart from absent, because Reset and the initial state
    /// both leave them false.
    /// </summary>
    bool ZalsabexApiExtension.SupportsSettings {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_supportssettings); }
    }
    string ZalsabexApiExtension.StatusMessage {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_statusmessage); }
    }
    bool ZalsabexApiExtension.StatusIsError {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_statusiserror); }
    }
    bool ZalsabexApiExtension.NeedsPairing {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_needspairing); }
    }
    /// <summary>
    /// Like every getter here, this returns the cached field without a remote call and takes no
    /// part in Changed, which only Populate raises.
    /// </summary>
    bool ZalsabexApiExtension.NeedsAuthorization {
        get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiExtension_needsauthorization); }
    }
}
