// 
// WARNING WARNING WARNING
// This file is generator output.
// 
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;

/// <summary>
/// Client-side proxy for a remote Transport object, which the remoting context addresses by _oid.
/// Properties are read-only mirrors refreshed by Populate. Commands are posted and serialized in
/// argument order, then sent as method calls, and results come back on the caller's context.
/// </summary>
public class Eldelin_Broker_Api_Transport_Proxy : SharedObject<Eldelin_Broker_Api_Transport_Proxy,Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Transport {
    
    /// <summary>
    /// The remoting context used to encode arguments, decode replies and send the calls for this
    /// object.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// The server-side object id. Every CallMethod passes it with the method number.
    /// </summary>
    readonly long _oid;

    /// <summary>
    /// Internal, so only code in this assembly can build a proxy. Only the context and the id are
    /// kept, and no call goes to the server here. Every mirrored property keeps its default (null,
    /// false or no value) until the first Populate fills it.
    /// </summary>
    internal Eldelin_Broker_Api_Transport_Proxy(IRemotingContext cx,long oid) {
        // The context is stored once and never replaced. Every call below and every object decoded
        // in Populate for this proxy goes through this same IRemotingContext.
        _cx=cx;
        // _oid is readonly, so one proxy always addresses the same server object. Every CallMethod
        // in this class sends exactly this value.
        _oid=oid;
    }

    /// <summary>
    /// The copy is shallow. It shares _cx, _oid and the same DataList and DeviceDb references as
    /// the source, and only the field slots themselves are separate.
    /// </summary>
    protected override Eldelin_Broker_Api_Transport_Proxy Copy() {
        // MemberwiseClone is protected on object and returns object. The call therefore has to be
        // made from inside this class, and the result cast back to the proxy type.
        var res=(Eldelin_Broker_Api_Transport_Proxy)base.MemberwiseClone();
        // Nothing is adjusted after cloning. A call made through the copy reaches the same server
        // object, with the same method numbers and the same context, as a call through the source.
        return res;
    }

    /// <summary>
    /// This is an explicit implementation, so Context can only be reached through an
    /// IReferenceTypeProxy reference. It does not appear on the Transport surface that callers of
    /// this proxy use.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context {
        get {
            // Returns the stored context exactly as the constructor received it. There is no check
            // or substitution here.
            return _cx;
        }
    }
    /// <summary>
    /// Also explicit. The id returned is the same one every CallMethod below sends, and it cannot
    /// change after construction.
    /// </summary>
    long IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }
    
    /// <summary>
    /// Puts every mirrored property back to its default. The object reference fields become null,
    /// the capability flags become false, and LastPlaybackActivity becomes no value. Populate
    /// relies on this so that a property missing from an update does not keep a stale value. A new
    /// backing field has to be cleared here as well.
    /// </summary>
    internal void Reset() {
        // The collection references are dropped, not emptied. A caller that kept the old DataList
        // from a getter still holds its contents, and only this proxy stops pointing at it.
        _backing__Eldelin_Broker_Api_Transport_zones = null;
        _backing__Eldelin_Broker_Api_Transport_endpoints = null;
        _backing__Eldelin_Broker_Api_Transport_zonedisplays = null;
        // After an update, a capability flag reads true only if that update carried a true value
        // for it. Leaving the flag out of an update gives the same false as sending false.
        _backing__Eldelin_Broker_Api_Transport_supportszonedisplays = false;
        // default(DateTime?) is a nullable with no value. HasValue stays false until case 5 of
        // Populate stores a value again.
        _backing__Eldelin_Broker_Api_Transport_lastplaybackactivity = default(DateTime?);
        _backing__Eldelin_Broker_Api_Transport_externalvolumecontrols = null;
        _backing__Eldelin_Broker_Api_Transport_externalsourcecontrols = null;
        // These list fields are set by cases 6 to 16, 18 and 20 to 22 of Populate. Nulling them
        // here means a list the server stops sending reads as null, not as an empty list, so
        // callers have to handle null.
        _backing__Eldelin_Broker_Api_Transport_valbedoraudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_sonosaudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_kefaudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_raataudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_raatservers = null;
        _backing__Eldelin_Broker_Api_Transport_squeezeboxaudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_hqplayeraudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_airplayaudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_songcastdirectaudiodevices = null;
        // This is the flag set by case 17. It sits among the list fields because the lines here
        // follow the LocalId numbering.
        _backing__Eldelin_Broker_Api_Transport_supportssongcastdirectsubnet = false;
        // Case 18's list and case 19's string are cleared separately, because Populate handles
        // each one only when its own number appears in an update.
        _backing__Eldelin_Broker_Api_Transport_songcastdirectsubnets = null;
        // After an update without case 19, this string reads null again, even if the method-71
        // setter was called earlier, because that setter never writes the field.
        _backing__Eldelin_Broker_Api_Transport_songcastdirectsubnet = null;
        _backing__Eldelin_Broker_Api_Transport_telnorexaudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_castaudiodevices = null;
        _backing__Eldelin_Broker_Api_Transport_jalvonoaudiodevices = null;
        // These are the flags for cases 23 and 24. The calls with method numbers 72 and 73 below
        // never read them.
        _backing__Eldelin_Broker_Api_Transport_supportsrefresh = false;
        _backing__Eldelin_Broker_Api_Transport_supportsaddhqplayeraudiodevice = false;
        // DeviceDb is a single object rather than a list. Only the reference is cleared here, and
        // the old instance is left as it was.
        _backing__Eldelin_Broker_Api_Transport_devicedb = null;
        _backing__Eldelin_Broker_Api_Transport_supportssqueezeboxsniffer = false;
        _backing__Eldelin_Broker_Api_Transport_supportsmlswim = false;
        // This is the last field, case 28. Reset reads nothing and calls nothing, so it cannot
        // stop part way. It has one line per backing field, 28 in all.
        _backing__Eldelin_Broker_Api_Transport_radiancemeasurement = null;
    }

    /// <summary>
    /// Applies one property update from the server to this proxy. The bytes at r, starting at pos,
    /// hold a run of property numbers, each followed by its value, and a 0 ends the run. On return
    /// pos points just past that 0, so the caller can keep reading from the same buffer. When
    /// initial is true the fields are filled for the first time and no event fires. When it is
    /// false the update replaces the whole state and Changed fires once at the end.
    /// </summary>
    internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos) {
        
        // On an update, WriteBarrier(false) runs before Reset. Reset then clears every field, so
        // any property the server leaves out of this update reads back as null, false or an empty
        // DateTime? rather than keeping its old value. If the server sends only zones and
        // endpoints, for example, all the capability flags read false afterwards.
        if (!initial) {
            // This runs only for updates. An initial fill skips both this and Reset, so any
            // property absent from it keeps whatever its field already held. On a freshly
            // constructed proxy those values are the defaults.
            WriteBarrier(false);
            Reset();
        }
        
        // pno is declared outside the loop so that the while condition can read the next number
        // and compare it with 0 in a single expression.
        int pno;
        // A property number of 0 ends the list. Any other number indexes props, so it has to lie
        // within the bounds of the mapping array the caller passes in.
        while ((pno=r.ReadFlexInt(ref pos))!=0) {
            // props is indexed directly with the wire number. A number outside its bounds throws
            // IndexOutOfRangeException. The fields decoded before that point are already stored,
            // the rest stay at their Reset defaults on an update, and Changed is not raised.
            var p=props[pno];
            // The switch uses the mapping's LocalId, not the wire number. The server's numbering
            // can therefore differ from the order of the cases here, and only the props table ties
            // the two together.
            switch (p.LocalId) {
                // Object-valued properties are decoded by the remoting context, which moves pos
                // forward. The cast must match the type the server sends for that LocalId, or it
                // throws InvalidCastException and the rest of the update is left unread.
                case 1:
                    // Worked example: if props[3].LocalId is 1, wire number 3 lands here and the
                    // next object in r becomes the zones list. If GetObject returns null, the cast
                    // still succeeds and null is stored.
                    _backing__Eldelin_Broker_Api_Transport_zones=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone>)_cx.GetObject(r,ref pos);
                    // Each case ends with break, because C# does not allow falling through into
                    // the next case. So one property number writes exactly one field.
                    break;
                case 2:
                    // LocalId 2 holds the same element type that LinkEndpoints and UnlinkEndpoints
                    // below send one element at a time.
                    _backing__Eldelin_Broker_Api_Transport_endpoints=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint>)_cx.GetObject(r,ref pos);
                    break;
                case 3:
                    // LocalId 3 is stored independently of case 4. The zone display list and its
                    // support flag can therefore change in different updates.
                    _backing__Eldelin_Broker_Api_Transport_zonedisplays=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZoneDisplay>)_cx.GetObject(r,ref pos);
                    break;
                // Boolean properties are read as raw values straight from r. They are not decoded
                // as objects through _cx.
                case 4:
                    // Each value reader moves pos past exactly the bytes it consumed. A case that
                    // read too many or too few bytes would shift every property decoded after it.
                    _backing__Eldelin_Broker_Api_Transport_supportszonedisplays=r.ReadBoolean(ref pos);
                    // After break, control returns to the while condition, which reads the next
                    // property number from the new pos.
                    break;
                case 5:
                    // This value may be absent, in which case the field stays null.
                    _backing__Eldelin_Broker_Api_Transport_lastplaybackactivity=r.ReadOptionalDateTime(ref pos);
                    // LocalId 5 stores a DateTime? directly. After an update, an absent value sent
                    // by the server and a property left out entirely both end as no value.
                    break;
                case 6:
                    // LocalId 6. Case 7 below is the matching list of source controls. Each has
                    // its own field, and either one may arrive without the other.
                    _backing__Eldelin_Broker_Api_Transport_externalvolumecontrols=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ExternalVolumeControl>)_cx.GetObject(r,ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_Transport_externalsourcecontrols=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ExternalSourceControl>)_cx.GetObject(r,ref pos);
                    break;
                case 8:
                    // Cases 8 to 16 each decode one list. The LocalId, not the position in the
                    // update, chooses the field, so the server may send these properties in any
                    // order.
                    _backing__Eldelin_Broker_Api_Transport_valbedoraudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ValbedorAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 9:
                    // LocalId 9. The WelratraAudioDevices getter is the one that returns this
                    // field.
                    _backing__Eldelin_Broker_Api_Transport_sonosaudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WelratraAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 10:
                    // LocalId 10. The GalvelinAudioDevices getter is the one that returns this
                    // field.
                    _backing__Eldelin_Broker_Api_Transport_kefaudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GalvelinAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_Transport_raataudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 12:
                    // LocalId 12 holds servers rather than devices, but it is decoded in the same
                    // way as the lists around it.
                    _backing__Eldelin_Broker_Api_Transport_raatservers=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServer>)_cx.GetObject(r,ref pos);
                    break;
                case 13:
                    _backing__Eldelin_Broker_Api_Transport_squeezeboxaudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SqueezeboxAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_Transport_hqplayeraudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HQPlayerAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_Transport_airplayaudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AirPlayAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 16:
                    _backing__Eldelin_Broker_Api_Transport_songcastdirectaudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SongcastDirectAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 17:
                    // LocalId 17 is the flag that belongs with cases 18 and 19. All three are read
                    // independently, so any one can change without the others.
                    _backing__Eldelin_Broker_Api_Transport_supportssongcastdirectsubnet=r.ReadBoolean(ref pos);
                    break;
                case 18:
                    // A DataList of strings still goes through GetObject, unlike the single string
                    // of case 19, which is read as a plain value.
                    _backing__Eldelin_Broker_Api_Transport_songcastdirectsubnets=(Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r,ref pos);
                    break;
                case 19:
                    // ReadString moves pos forward by itself. The value is stored exactly as read
                    // and is not checked against the list from case 18.
                    _backing__Eldelin_Broker_Api_Transport_songcastdirectsubnet=r.ReadString(ref pos);
                    break;
                case 20:
                    _backing__Eldelin_Broker_Api_Transport_telnorexaudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TelnorexAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 21:
                    _backing__Eldelin_Broker_Api_Transport_castaudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CastAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 22:
                    _backing__Eldelin_Broker_Api_Transport_jalvonoaudiodevices=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.JalvonoAudioDevice>)_cx.GetObject(r,ref pos);
                    break;
                case 23:
                    // LocalId 23. The call with method number 72 below is sent whatever this flag
                    // holds, so callers that care must check it first.
                    _backing__Eldelin_Broker_Api_Transport_supportsrefresh=r.ReadBoolean(ref pos);
                    break;
                case 24:
                    // LocalId 24. Likewise, the call with method number 73 is sent without reading
                    // this flag.
                    _backing__Eldelin_Broker_Api_Transport_supportsaddhqplayeraudiodevice=r.ReadBoolean(ref pos);
                    break;
                case 25:
                    // LocalId 25 is one of two single-object cases, with 28. It decodes one
                    // DeviceDb rather than a list.
                    _backing__Eldelin_Broker_Api_Transport_devicedb=(Zalsabex.Broker.Api.DeviceDb)_cx.GetObject(r,ref pos);
                    break;
                case 26:
                    // LocalIds 26 and 27 are flags. The call with method number 104 is also sent
                    // without reading case 26.
                    _backing__Eldelin_Broker_Api_Transport_supportssqueezeboxsniffer=r.ReadBoolean(ref pos);
                    break;
                case 27:
                    _backing__Eldelin_Broker_Api_Transport_supportsmlswim=r.ReadBoolean(ref pos);
                    break;
                case 28:
                    // LocalId 28 is the highest one handled here. Any larger LocalId falls to
                    // default.
                    _backing__Eldelin_Broker_Api_Transport_radiancemeasurement=(Zalsabex.Broker.Api.RadianceMeasurement)_cx.GetObject(r,ref pos);
                    break;
                // LocalId 0 and any negative LocalId also reach this branch, since only 1 to 28
                // have cases.
                default:
                    // A LocalId this proxy does not know is skipped by its mapping, which keeps
                    // pos in step. Newer properties from the server are therefore ignored instead
                    // of breaking the decode.
                    p.Skip(r,ref pos);
                    // Skip has already moved pos, so the loop goes on to the next property number
                    // just as it does after a handled case.
                    break;
            }
        }

        // Changed fires only after every field of the update has been written, so handlers always
        // see the complete new state. It never fires for the initial fill.
        if (!initial) {
            
            // Handlers receive this proxy as the Transport argument.
            FireEvent(Eldelin_Broker_Api_Transport_ChangedEvent,h => h(this));
        }
    }

    /// <summary>
    /// This type declares no server-pushed events, so every event id is rejected with
    /// MissingEventException. A new event has to be given its own case here.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos) {
        // Every event id, including 0 and negative ones, takes the default branch. Nothing is read
        // from r, so pos stays where the caller left it.
        switch (eid) {
            default:
                // The message carries the id, for example "unknown event id: 3", and that is the
                // only detail the exception gives.
                throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
        }
    }
    
    /// <summary>
    /// The Event holder is a single static shared by all instances. Handlers are added and removed
    /// through this proxy's AddHandler and RemoveHandler, and FireEvent passes this proxy to them.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.Transport>> Eldelin_Broker_Api_Transport_ChangedEvent=new Event<Action<Zalsabex.Broker.Api.Transport>>();
    /// <summary>
    /// Changed is raised only from Populate when a non-initial update arrives.
    /// </summary>
    event Action<Zalsabex.Broker.Api.Transport> Zalsabex.Broker.Api.Transport.Changed {
        // Adding a handler uses the shared object's AddHandler on the static holder. Populate
        // later calls FireEvent on that same holder.
        add {
            AddHandler(Eldelin_Broker_Api_Transport_ChangedEvent,value);
        }
        // Both accessors can only be reached through a Transport reference, because the event is
        // implemented explicitly.
        remove {
            // Removal goes through the same static holder that AddHandler used, so adding and
            // removing always act on one list of handlers.
            RemoveHandler(Eldelin_Broker_Api_Transport_ChangedEvent,value);
        }
    }
    
    /// <summary>
    /// Serializes the zone first and then a length-prefixed block that holds the endpoint count
    /// followed by each endpoint. The server reads the fields in this same order, so they must not
    /// be reordered. Method number 64.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.LinkEndpoints(Zalsabex.Broker.Api.Zone zone,IEnumerable<Zalsabex.Broker.Api.Endpoint> endpoints,ResultCallback cb_result) {
        // The work runs through Post. clientcx is the caller's context, and the reply callback is
        // sent back to it.
        Post(clientcx => {
                // The body is built inside the posted lambda. zone and endpoints are captured by
                // the closure and read only when Post runs the work, not at the moment
                // LinkEndpoints is called. Any change made to the sequence in between is what gets
                // sent.
                using (var bodystm=new MemoryStream()) {
                    
                    // The zone sits outside the length prefix. Only the endpoint list is framed.
                    _cx.PutObject(zone,bodystm,false);
                    // The prefix covers the count and every element written up to EndLengthPrefix.
                    // For example, a count of 3 plus three encoded endpoints all fall inside one
                    // frame.
                    var plen=bodystm.BeginLengthPrefix();
                    // Count() enumerates the sequence, and the foreach below enumerates it again.
                    // A lazy sequence that yields a different number of items the second time
                    // would make the count disagree with the elements written.
                    RemotingUtils.WriteInteger(endpoints.Count(),bodystm);
                    // Elements are written in enumeration order, so the server receives them in
                    // the order the sequence yields them.
                    foreach (var e in endpoints) {

                        // Each element goes through the same PutObject as the zone. Elements are
                        // encoded as objects, not as raw values.
                        _cx.PutObject(e,bodystm,false);
                    }
                    // plen must be the value BeginLengthPrefix returned. The call has to come
                    // after the loop, or the recorded length would leave out the later elements.
                    bodystm.EndLengthPrefix(plen);
                    // The whole body is copied out with ToArray before it is sent. The using block
                    // disposes the stream once CallMethod returns.
                    _cx.CallMethod(_oid,64,bodystm.ToArray(),result => {
                        
                        // The callback is optional. When it is given, the raw result, success or
                        // error, is wrapped in Base.Result and posted to the caller's context, not
                        // to the remoting thread.
                        if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result(result)));
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends only a length-prefixed list, a count followed by the endpoints, with no zone. Method
    /// number 65. An empty sequence sends a count of 0.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.UnlinkEndpoints(IEnumerable<Zalsabex.Broker.Api.Endpoint> endpoints,ResultCallback cb_result) {
        // This uses the same Post pattern as LinkEndpoints. The body starts directly with the
        // length prefix, because no zone is written first.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    // plen is the position of the prefix, and EndLengthPrefix needs it to patch
                    // the correct bytes once the list is written.
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(endpoints.Count(),bodystm);
                    foreach (var e in endpoints) {

                        // The loop and its PutObject calls are the same as in LinkEndpoints, so
                        // both calls encode endpoints identically.
                        _cx.PutObject(e,bodystm,false);
                    }
                    bodystm.EndLengthPrefix(plen);
                    // Method 65 returns nothing to decode. The reply is handed on whole, success
                    // or error, as a Base.Result.
                    _cx.CallMethod(_oid,65,bodystm.ToArray(),result => {
                        
                        // When cb_result is null, the reply is dropped, and the caller cannot
                        // learn whether the unlink succeeded.
                        if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result(result)));
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the from zone and then the to zone. Swapping the two writes would reverse the transfer
    /// on the server. Method number 66.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.Transfer(Zalsabex.Broker.Api.Zone from,Zalsabex.Broker.Api.Zone to,ResultCallback cb_result) {
        // The arguments are read when the posted work runs, as in the other calls.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    // Both zones go through PutObject with no frame and no count, so the body
                    // holds exactly two objects, from first and then to.
                    _cx.PutObject(from,bodystm,false);
                    _cx.PutObject(to,bodystm,false);
                    // Method 66 has nothing to decode. Only success or error reaches cb_result.
                    _cx.CallMethod(_oid,66,bodystm.ToArray(),result => {
                        
                        if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result(result)));
                    });
                }
            });
    }
    
    /// <summary>
    /// Fire-and-forget call with an empty body and no result callback, so the caller gets no
    /// indication of success or failure. Method number 67.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.SuspendZones() {
        // This lambda never uses clientcx, because there is no callback to post back to the
        // caller.
        Post(clientcx => {
                // An empty MemoryStream is created only to produce the body array.
                using (var bodystm=new MemoryStream()) {
                    // ToArray on an empty MemoryStream returns a zero-length array, so method 67
                    // gets an empty body. This CallMethod overload takes no reply callback.
                    _cx.CallMethod(_oid,67,bodystm.ToArray());
                }
            });
    }
    
    /// <summary>
    /// Fire-and-forget call with an empty body. Method number 68.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.ShutdownZones() {
        // This has the same shape as SuspendZones. Only the method number, 68, differs.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    // There is no callback, so a failure on the server is not reported to the
                    // caller of this method.
                    _cx.CallMethod(_oid,68,bodystm.ToArray());
                }
            });
    }
    
    /// <summary>
    /// Fire-and-forget call with an empty body. Method number 69.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PauseZones() {
        // Pausing and resuming use two separate method numbers, 69 and 70, rather than one call
        // with a flag.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    // The body is empty, as in the other calls that take no arguments.
                    _cx.CallMethod(_oid,69,bodystm.ToArray());
                }
            });
    }
    
    /// <summary>
    /// Fire-and-forget call with an empty body. Method number 70.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.UnpauseZones() {
        // This is the counterpart of PauseZones and has the same empty-body shape.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    // Method 70 is sent with no callback, like 69.
                    _cx.CallMethod(_oid,70,bodystm.ToArray());
                }
            });
    }
    
    /// <summary>
    /// Sends a single string. The mirrored SongcastDirectSubnet only changes when a later Populate
    /// arrives, not when this call completes. Method number 71.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.SetSongcastDirectSubnet(string value,ResultCallback cb_result) {
        // The string argument is captured by the closure and written when the posted work runs.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    // The value is written as a plain string, not through PutObject.
                    RemotingUtils.WriteString(value,bodystm);
                    // Method 71 returns no value. cb_result receives the Base.Result unchanged.
                    _cx.CallMethod(_oid,71,bodystm.ToArray(),result => {
                        
                        if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result(result)));
                    });
                }
            });
    }
    
    /// <summary>
    /// Fire-and-forget call with an empty body. Method number 72.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.Refresh() {
        // The body is empty and there is no callback. Nothing here checks SupportsRefresh before
        // sending.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    // This is method 72. Any later change on the server reaches this proxy only
                    // through a Populate update.
                    _cx.CallMethod(_oid,72,bodystm.ToArray());
                }
            });
    }
    
    /// <summary>
    /// Sends the host name as a single string. Method number 73.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.AddHQPlayerAudioDevice(string hostname,ResultCallback cb_result) {
        // The host name is captured and written when the posted work runs.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    // The host name is written as a plain string, the only content of this body.
                    RemotingUtils.WriteString(hostname,bodystm);
                    // Method 73 returns no value to decode. Success or error is passed on whole.
                    _cx.CallMethod(_oid,73,bodystm.ToArray(),result => {
                        
                        if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result(result)));
                    });
                }
            });
    }
    
    /// <summary>
    /// Play calls share one layout: zone, then profile id, then parameters, then the call-specific
    /// arguments. Here those are opt and then the id to play. Method number 74.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlaySooid(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.PlaySooidOptionalParameters opt,System.Sooid sooidtoplay,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        // The arguments carry no names on the wire and are told apart only by position. Each play
        // call therefore writes its prefix in exactly this order.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    // profileid is a Sooid written as a value with WriteSooid, not through
                    // PutObject like zone and parameters.
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // opt is written as an object, and sooidtoplay follows it as a plain value.
                    // The order follows the parameter list.
                    _cx.PutObject(opt,bodystm,false);
                    RemotingUtils.WriteSooid(sooidtoplay,bodystm);
                    _cx.CallMethod(_oid,74,bodystm.ToArray(),result => {
                        
                        // On success the reply bytes hold one PlayFeedback object, which is
                        // decoded from position 0.
                        if (result.IsSuccess) {
                            // result.Value is the reply's byte array, and it is read only inside
                            // the success branch.
                            var prd=result.Value;
                            // Decoding starts at 0 because the reply holds the returned object
                            // directly, with nothing in front of it.
                            int prdpos=0;
                            // GetObject runs even when cb_result is null, so the reply is decoded
                            // whether or not anyone receives it. If the decoded object is not a
                            // PlayFeedback, the cast throws inside this callback before anything
                            // is posted.
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            // The decode runs on the remoting side. Only the ready result is
                            // posted to the caller's context.
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            // On failure the original result, with its error, is passed through
                            // and no decode is attempted.
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// The track follows the common zone, profile and parameters prefix. Method number 75.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayTrack(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.TrackBase track,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        // The body is the zone, the profile id, the parameters and the track: four writes, with no
        // frame and no count.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The track is written through PutObject. Its declared type TrackBase does not
                    // change how it is written here.
                    _cx.PutObject(track,bodystm,false);
                    _cx.CallMethod(_oid,75,bodystm.ToArray(),result => {
                        
                        // This has the same split as PlaySooid: decode the reply on success, and
                        // pass the error through otherwise.
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// The tracks go in one length-prefixed block, a count followed by each track, after the common
    /// prefix. Method number 76.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayTracks(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        // The arguments, including the tracks sequence, are read when the posted work runs.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The frame opens only after the common prefix, so the zone, the profile id
                    // and the parameters lie outside it.
                    var plen=bodystm.BeginLengthPrefix();
                    // As with the other list calls, the sequence is enumerated twice, once by
                    // Count() and once by the loop.
                    RemotingUtils.WriteInteger(tracks.Count(),bodystm);
                    // Worked example: for two tracks the body is the zone, the profile id, the
                    // parameters, then the prefix, the count 2, the first track and the second
                    // track.
                    foreach (var e in tracks) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    // The frame closes after the last track, and nothing else is written before
                    // the call.
                    bodystm.EndLengthPrefix(plen);
                    _cx.CallMethod(_oid,76,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// After the album come favoritesonly and then includehidden, as two booleans in that order.
    /// Method number 77.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayAlbum(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.AlbumBase album,bool favoritesonly,bool includehidden,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        // The album and the two booleans follow the common prefix, with no frame.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    _cx.PutObject(album,bodystm,false);
                    // Worked example: favoritesonly true and includehidden false are written as
                    // true and then false after the album. The two are told apart only by their
                    // order.
                    RemotingUtils.WriteBoolean(favoritesonly,bodystm);
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    _cx.CallMethod(_oid,77,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// The booleans come after the length-prefixed album list, outside the frame. Method number 78.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayAlbums(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.AlbumBase> album,bool favoritesonly,bool includehidden,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // Unlike PlayAlbum, here the albums sit in a frame with a count.
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(album.Count(),bodystm);
                    foreach (var e in album) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    bodystm.EndLengthPrefix(plen);
                    // These two writes are the same as in PlayAlbum, so both calls end with
                    // favoritesonly and then includehidden.
                    RemotingUtils.WriteBoolean(favoritesonly,bodystm);
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    _cx.CallMethod(_oid,78,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the playlist and then the item to start from. Method number 79.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPlaylist(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.Playlist playlist,Zalsabex.Broker.Api.PlaylistItem from_playlist_item,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        // The playlist and the start item are captured and written when the posted work runs.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The playlist and the start item are two objects written back to back.
                    // Nothing on this side links the item to the playlist.
                    _cx.PutObject(playlist,bodystm,false);
                    _cx.PutObject(from_playlist_item,bodystm,false);
                    _cx.CallMethod(_oid,79,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends a length-prefixed list of playlist items. Method number 80.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPlaylistItems(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // This uses the same frame layout as PlayTracks, with playlist item elements
                    // and method number 80.
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(items.Count(),bodystm);
                    foreach (var e in items) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    bodystm.EndLengthPrefix(plen);
                    // Method 80 decodes a PlayFeedback on success, like every play call.
                    _cx.CallMethod(_oid,80,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Same layout as PlayPlaylistItems, but with PlaylistItemBase elements. Method number 81.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPlaylistItemBases(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.PlaylistItemBase> items,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The frame layout is the same as for method 80.
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(items.Count(),bodystm);
                    foreach (var e in items) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    bodystm.EndLengthPrefix(plen);
                    // Method 81 differs from 80 in its declared element type and in this number.
                    // The writes themselves are the same PutObject calls.
                    _cx.CallMethod(_oid,81,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends a length-prefixed list of playlists. Method number 82.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPlaylists(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.Playlist> playlists,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The playlists go in a frame after the common prefix, and nothing follows the
                    // frame.
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(playlists.Count(),bodystm);
                    foreach (var e in playlists) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    bodystm.EndLengthPrefix(plen);
                    _cx.CallMethod(_oid,82,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the mix and then from_index as an integer. Method number 83.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayMix(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.Mix mix,int from_index,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The mix is one object written before the start index.
                    _cx.PutObject(mix,bodystm,false);
                    // from_index is written even when it is 0. Method arguments here are never
                    // skipped for holding a default value, unlike the fields in the adapters'
                    // Serialize.
                    RemotingUtils.WriteInteger(from_index,bodystm);
                    _cx.CallMethod(_oid,83,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends a length-prefixed list of mix items. Method number 84.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayMixItems(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.MixItem> items,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // This uses the same frame layout as the other list calls, with mix item
                    // elements.
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(items.Count(),bodystm);
                    foreach (var e in items) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    bodystm.EndLengthPrefix(plen);
                    _cx.CallMethod(_oid,84,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends a length-prefixed list of mixes. Method number 85.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayMixes(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.Mix> mixes,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The mixes go in a frame with a count, and nothing follows it.
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(mixes.Count(),bodystm);
                    foreach (var e in mixes) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    bodystm.EndLengthPrefix(plen);
                    _cx.CallMethod(_oid,85,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the performer and then includehidden. Method number 86.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPerformer(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.PerformerBase performer,bool includehidden,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The performer is one object, followed by a single boolean.
                    _cx.PutObject(performer,bodystm,false);
                    // includehidden is the last write, so the body ends with one boolean.
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    _cx.CallMethod(_oid,86,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends a length-prefixed list of performers and then includehidden, which sits outside the
    /// frame. Method number 87.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPerformers(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.PerformerBase> performers,bool includehidden,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    var plen=bodystm.BeginLengthPrefix();
                    // The count of performers is written first inside the frame, before any
                    // element.
                    RemotingUtils.WriteInteger(performers.Count(),bodystm);
                    foreach (var e in performers) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    bodystm.EndLengthPrefix(plen);
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    _cx.CallMethod(_oid,87,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the work and then includehidden followed by includeallperformances. Method number 88.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayWork(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.WorkBase work,bool includehidden,bool includeallperformances,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    _cx.PutObject(work,bodystm,false);
                    // includehidden comes first, then includeallperformances.
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    // Worked example: includehidden false and includeallperformances true are
                    // written as false and then true.
                    RemotingUtils.WriteBoolean(includeallperformances,bodystm);
                    _cx.CallMethod(_oid,88,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends a framed list of works followed by the two booleans. Method number 89.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayWorks(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.WorkBase> works,bool includehidden,bool includeallperformances,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(works.Count(),bodystm);
                    foreach (var e in works) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    // The frame closes before the two booleans, which follow in the same order as
                    // in PlayWork.
                    bodystm.EndLengthPrefix(plen);
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    RemotingUtils.WriteBoolean(includeallperformances,bodystm);
                    _cx.CallMethod(_oid,89,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the performance and then includehidden. Method number 90.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPerformance(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.PerformanceBase performance,bool includehidden,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The performance is one object, followed by includehidden.
                    _cx.PutObject(performance,bodystm,false);
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    _cx.CallMethod(_oid,90,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends a framed list of performances followed by includehidden. Method number 91.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPerformances(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.PerformanceBase> performances,bool includehidden,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(performances.Count(),bodystm);
                    foreach (var e in performances) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    // includehidden follows this EndLengthPrefix, outside the frame.
                    bodystm.EndLengthPrefix(plen);
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    _cx.CallMethod(_oid,91,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// The composer is sent as a PerformerBase, followed by two booleans in the same order as in
    /// PlayWork. Method number 92.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayComposer(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.PerformerBase composer,bool includehidden,bool includeallperformances,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // PlayPerformer sends the same declared type. The method number, 92, is what
                    // marks this call as the composer one.
                    _cx.PutObject(composer,bodystm,false);
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    RemotingUtils.WriteBoolean(includeallperformances,bodystm);
                    _cx.CallMethod(_oid,92,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends a framed list of composers followed by the two booleans. Method number 93.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayComposers(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,IEnumerable<Zalsabex.Broker.Api.PerformerBase> composers,bool includehidden,bool includeallperformances,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    var plen=bodystm.BeginLengthPrefix();
                    RemotingUtils.WriteInteger(composers.Count(),bodystm);
                    foreach (var e in composers) {

                        _cx.PutObject(e,bodystm,false);
                    }
                    // The frame closes before the two booleans, in the same order as in
                    // PlayComposer.
                    bodystm.EndLengthPrefix(plen);
                    RemotingUtils.WriteBoolean(includehidden,bodystm);
                    RemotingUtils.WriteBoolean(includeallperformances,bodystm);
                    _cx.CallMethod(_oid,93,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the criteria object after the common prefix. Method number 94.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayAlbumQuery(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.AlbumQueryCriteria criteria,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The criteria object is the last write. No list and no booleans are sent.
                    _cx.PutObject(criteria,bodystm,false);
                    _cx.CallMethod(_oid,94,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Method number 95. PlayComposerQuery takes the same criteria type but uses a different method
    /// number.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPerformerQuery(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.PerformerQueryCriteria criteria,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The criteria object follows the common prefix and ends the body.
                    _cx.PutObject(criteria,bodystm,false);
                    _cx.CallMethod(_oid,95,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Same body as PlayPerformerQuery. Only the method number, 96, selects composer handling.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayComposerQuery(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.PerformerQueryCriteria criteria,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // Given the same arguments, this body is byte for byte the same as method
                    // 95's. Only the number passed to CallMethod differs.
                    _cx.PutObject(criteria,bodystm,false);
                    _cx.CallMethod(_oid,96,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Method number 97.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayTrackQuery(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.TrackQueryCriteria criteria,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The TrackQueryCriteria object follows the common prefix, with no list and no
                    // booleans.
                    _cx.PutObject(criteria,bodystm,false);
                    _cx.CallMethod(_oid,97,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Method number 98.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayWorkQuery(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.WorkQueryCriteria criteria,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The WorkQueryCriteria object is the only write after the common prefix.
                    _cx.PutObject(criteria,bodystm,false);
                    _cx.CallMethod(_oid,98,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the folder and then the criteria. Method number 99.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayFolderItemQuery(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.Folder folder,Zalsabex.Broker.Api.FolderItemQueryCriteria criteria,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The folder comes before the criteria, and both are objects written back to
                    // back.
                    _cx.PutObject(folder,bodystm,false);
                    _cx.PutObject(criteria,bodystm,false);
                    _cx.CallMethod(_oid,99,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Sends the playlist and then the criteria. Method number 100.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayPlaylistItemQuery(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.PlayParameters parameters,Zalsabex.Broker.Api.Playlist playlist,Zalsabex.Broker.Api.PlaylistItemQueryCriteria criteria,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(parameters,bodystm,false);
                    // The playlist comes before the criteria, mirroring the folder query above.
                    _cx.PutObject(playlist,bodystm,false);
                    _cx.PutObject(criteria,bodystm,false);
                    _cx.CallMethod(_oid,100,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Takes no PlayParameters. The body is the zone, the profile id and the channel. Method number
    /// 101.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayChannel(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.Channel channel,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    // There is no parameters object, so the channel comes right after the profile
                    // id. This body is one object shorter than the other play calls.
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(channel,bodystm,false);
                    _cx.CallMethod(_oid,101,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// This overload adds a stream after the channel and uses its own method number, 102.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlayChannel(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.Channel channel,Zalsabex.Broker.Api.ChannelStream stream,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    _cx.PutObject(channel,bodystm,false);
                    // This stream argument is a ChannelStream object written after the channel. It
                    // is not bodystm, the MemoryStream that holds the body.
                    _cx.PutObject(stream,bodystm,false);
                    // Both overloads begin their bodies the same way, so this number, 102 rather
                    // than 101, is what separates them.
                    _cx.CallMethod(_oid,102,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Uses SwimParameters in place of PlayParameters, with nothing after them. Method number 103.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.PlaySwim(Zalsabex.Broker.Api.Zone zone,System.Sooid profileid,Zalsabex.Broker.Api.SwimParameters parameters,ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result) {
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    
                    _cx.PutObject(zone,bodystm,false);
                    RemotingUtils.WriteSooid(profileid,bodystm);
                    // These parameters are SwimParameters, written with the same PutObject call
                    // used for PlayParameters elsewhere. Nothing follows them.
                    _cx.PutObject(parameters,bodystm,false);
                    _cx.CallMethod(_oid,103,bodystm.ToArray(),result => {
                        
                        if (result.IsSuccess) {
                            var prd=result.Value;
                            int prdpos=0;
                            var ret=(Zalsabex.Broker.Api.PlayFeedback)_cx.GetObject(prd,ref prdpos);
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(ret)));
                        } else {
                            
                            
                            if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.PlayFeedback>(result)));
                        }
                    });
                }
            });
    }
    
    /// <summary>
    /// Fire-and-forget call with an empty body. Method number 104.
    /// </summary>
    void Zalsabex.Broker.Api.Transport.StartSqueezeboxSniffer() {
        // The body is empty and there is no callback. SupportsSqueezeboxSniffer is not checked
        // here.
        Post(clientcx => {
                using (var bodystm=new MemoryStream()) {
                    // 104 is the last number used. The methods in this class use every number from
                    // 64 to 104, once each.
                    _cx.CallMethod(_oid,104,bodystm.ToArray());
                }
            });
    }
    
    /// <summary>
    /// Property getters go through Read on the shared object, not straight to the field. Values
    /// reflect the last Populate and can be null before the first one or after a Reset.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone> Zalsabex.Broker.Api.Transport.Zones {
        // Read takes a selector rather than a value, so the field is read from the instance Read
        // passes in as m, not directly from this.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone>>(m => m._backing__Eldelin_Broker_Api_Transport_zones);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint> Zalsabex.Broker.Api.Transport.Endpoints {
        // Returns the list stored by case 2 of Populate, or null if the latest update left it out.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint>>(m => m._backing__Eldelin_Broker_Api_Transport_endpoints);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZoneDisplay> Zalsabex.Broker.Api.Transport.ZoneDisplays {
        // Returns case 3. It can be non-null while SupportsZoneDisplays is false, because the two
        // arrive independently.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZoneDisplay>>(m => m._backing__Eldelin_Broker_Api_Transport_zonedisplays);
        }
    }
    
    /// <summary>
    /// This is false until the server sends the flag, and also after any update that leaves it out.
    /// </summary>
    bool Zalsabex.Broker.Api.Transport.SupportsZoneDisplays {
        get {
            return Read<bool>(m => m._backing__Eldelin_Broker_Api_Transport_supportszonedisplays);
        }
    }
    
    /// <summary>
    /// This has no value when the server omits it or sends it as absent.
    /// </summary>
    DateTime? Zalsabex.Broker.Api.Transport.LastPlaybackActivity {
        get {
            return Read<DateTime?>(m => m._backing__Eldelin_Broker_Api_Transport_lastplaybackactivity);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ExternalVolumeControl> Zalsabex.Broker.Api.Transport.ExternalVolumeControls {
        // Returns the list from case 6, or null after an update that omitted it.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ExternalVolumeControl>>(m => m._backing__Eldelin_Broker_Api_Transport_externalvolumecontrols);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ExternalSourceControl> Zalsabex.Broker.Api.Transport.ExternalSourceControls {
        // Returns the list from case 7, independent of case 6.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ExternalSourceControl>>(m => m._backing__Eldelin_Broker_Api_Transport_externalsourcecontrols);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ValbedorAudioDevice> Zalsabex.Broker.Api.Transport.ValbedorAudioDevices {
        // Returns the list from case 8.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ValbedorAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_valbedoraudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WelratraAudioDevice> Zalsabex.Broker.Api.Transport.WelratraAudioDevices {
        // Returns the field filled by case 9.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WelratraAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_sonosaudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GalvelinAudioDevice> Zalsabex.Broker.Api.Transport.GalvelinAudioDevices {
        // Returns the field filled by case 10.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GalvelinAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_kefaudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatAudioDevice> Zalsabex.Broker.Api.Transport.RaatAudioDevices {
        // Returns the list from case 11.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_raataudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServer> Zalsabex.Broker.Api.Transport.RaatServers {
        // Returns the server list from case 12.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServer>>(m => m._backing__Eldelin_Broker_Api_Transport_raatservers);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SqueezeboxAudioDevice> Zalsabex.Broker.Api.Transport.SqueezeboxAudioDevices {
        // Returns the list from case 13.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SqueezeboxAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_squeezeboxaudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HQPlayerAudioDevice> Zalsabex.Broker.Api.Transport.HQPlayerAudioDevices {
        // Returns the list from case 14. Method 73 can add to it on the server, but this value
        // changes only through Populate.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HQPlayerAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_hqplayeraudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AirPlayAudioDevice> Zalsabex.Broker.Api.Transport.AirPlayAudioDevices {
        // Returns the list from case 15.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AirPlayAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_airplayaudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SongcastDirectAudioDevice> Zalsabex.Broker.Api.Transport.SongcastDirectAudioDevices {
        // Returns the list from case 16.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SongcastDirectAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_songcastdirectaudiodevices);
        }
    }
    
    bool Zalsabex.Broker.Api.Transport.SupportsSongcastDirectSubnet {
        // Returns the flag from case 17, which is false unless the latest update sent true.
        get {
            return Read<bool>(m => m._backing__Eldelin_Broker_Api_Transport_supportssongcastdirectsubnet);
        }
    }
    
    Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.Transport.SongcastDirectSubnets {
        // Returns the list of strings from case 18.
        get {
            return Read<Zalsabex.Broker.Api.DataList<string>>(m => m._backing__Eldelin_Broker_Api_Transport_songcastdirectsubnets);
        }
    }
    
    /// <summary>
    /// This mirrors the server value, which SetSongcastDirectSubnet changes only by way of a later
    /// update.
    /// </summary>
    string Zalsabex.Broker.Api.Transport.SongcastDirectSubnet {
        get {
            return Read<string>(m => m._backing__Eldelin_Broker_Api_Transport_songcastdirectsubnet);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TelnorexAudioDevice> Zalsabex.Broker.Api.Transport.TelnorexAudioDevices {
        // Returns the list from case 20.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TelnorexAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_telnorexaudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CastAudioDevice> Zalsabex.Broker.Api.Transport.CastAudioDevices {
        // Returns the list from case 21.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CastAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_castaudiodevices);
        }
    }
    
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.JalvonoAudioDevice> Zalsabex.Broker.Api.Transport.JalvonoAudioDevices {
        // Returns the list from case 22.
        get {
            return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.JalvonoAudioDevice>>(m => m._backing__Eldelin_Broker_Api_Transport_jalvonoaudiodevices);
        }
    }
    
    bool Zalsabex.Broker.Api.Transport.SupportsRefresh {
        // Returns the flag from case 23. Refresh does not consult it.
        get {
            return Read<bool>(m => m._backing__Eldelin_Broker_Api_Transport_supportsrefresh);
        }
    }
    
    bool Zalsabex.Broker.Api.Transport.SupportsAddHQPlayerAudioDevice {
        // Returns the flag from case 24.
        get {
            return Read<bool>(m => m._backing__Eldelin_Broker_Api_Transport_supportsaddhqplayeraudiodevice);
        }
    }
    
    Zalsabex.Broker.Api.DeviceDb Zalsabex.Broker.Api.Transport.DeviceDb {
        // Returns the single object from case 25.
        get {
            return Read<Zalsabex.Broker.Api.DeviceDb>(m => m._backing__Eldelin_Broker_Api_Transport_devicedb);
        }
    }
    
    bool Zalsabex.Broker.Api.Transport.SupportsSqueezeboxSniffer {
        // Returns the flag from case 26.
        get {
            return Read<bool>(m => m._backing__Eldelin_Broker_Api_Transport_supportssqueezeboxsniffer);
        }
    }
    
    bool Zalsabex.Broker.Api.Transport.SupportsMLSwim {
        // Returns the flag from case 27.
        get {
            return Read<bool>(m => m._backing__Eldelin_Broker_Api_Transport_supportsmlswim);
        }
    }
    
    Zalsabex.Broker.Api.RadianceMeasurement Zalsabex.Broker.Api.Transport.RadianceMeasurement {
        // Returns the single object from case 28, the highest LocalId handled.
        get {
            return Read<Zalsabex.Broker.Api.RadianceMeasurement>(m => m._backing__Eldelin_Broker_Api_Transport_radiancemeasurement);
        }
    }
    
    /// <summary>
    /// Backing fields are written only by Populate and Reset, and are read through Read in the
    /// getters. Every field added here needs a matching case in Populate and a line in Reset.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone> _backing__Eldelin_Broker_Api_Transport_zones;
    /// <summary>
    /// Filled by case 2.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint> _backing__Eldelin_Broker_Api_Transport_endpoints;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZoneDisplay> _backing__Eldelin_Broker_Api_Transport_zonedisplays;
    /// <summary>
    /// A plain bool has no "unknown" state, so a flag that was not sent and a flag sent as false
    /// look the same.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_Transport_supportszonedisplays;
    /// <summary>
    /// Nullable, so unlike the bool fields it can tell an absent value apart from every real
    /// timestamp.
    /// </summary>
    DateTime? _backing__Eldelin_Broker_Api_Transport_lastplaybackactivity;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ExternalVolumeControl> _backing__Eldelin_Broker_Api_Transport_externalvolumecontrols;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ExternalSourceControl> _backing__Eldelin_Broker_Api_Transport_externalsourcecontrols;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ValbedorAudioDevice> _backing__Eldelin_Broker_Api_Transport_valbedoraudiodevices;
    /// <summary>
    /// Filled by case 9 and returned by the WelratraAudioDevices getter.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WelratraAudioDevice> _backing__Eldelin_Broker_Api_Transport_sonosaudiodevices;
    /// <summary>
    /// Filled by case 10 and returned by the GalvelinAudioDevices getter.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GalvelinAudioDevice> _backing__Eldelin_Broker_Api_Transport_kefaudiodevices;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatAudioDevice> _backing__Eldelin_Broker_Api_Transport_raataudiodevices;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServer> _backing__Eldelin_Broker_Api_Transport_raatservers;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SqueezeboxAudioDevice> _backing__Eldelin_Broker_Api_Transport_squeezeboxaudiodevices;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HQPlayerAudioDevice> _backing__Eldelin_Broker_Api_Transport_hqplayeraudiodevices;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AirPlayAudioDevice> _backing__Eldelin_Broker_Api_Transport_airplayaudiodevices;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SongcastDirectAudioDevice> _backing__Eldelin_Broker_Api_Transport_songcastdirectaudiodevices;
    bool _backing__Eldelin_Broker_Api_Transport_supportssongcastdirectsubnet;
    Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_Transport_songcastdirectsubnets;
    /// <summary>
    /// Written only by case 19 and by Reset. The method-71 setter never touches it.
    /// </summary>
    string _backing__Eldelin_Broker_Api_Transport_songcastdirectsubnet;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TelnorexAudioDevice> _backing__Eldelin_Broker_Api_Transport_telnorexaudiodevices;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CastAudioDevice> _backing__Eldelin_Broker_Api_Transport_castaudiodevices;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.JalvonoAudioDevice> _backing__Eldelin_Broker_Api_Transport_jalvonoaudiodevices;
    bool _backing__Eldelin_Broker_Api_Transport_supportsrefresh;
    bool _backing__Eldelin_Broker_Api_Transport_supportsaddhqplayeraudiodevice;
    /// <summary>
    /// The single object from case 25. A Copy of this proxy shares it by reference.
    /// </summary>
    Zalsabex.Broker.Api.DeviceDb _backing__Eldelin_Broker_Api_Transport_devicedb;
    bool _backing__Eldelin_Broker_Api_Transport_supportssqueezeboxsniffer;
    bool _backing__Eldelin_Broker_Api_Transport_supportsmlswim;
    /// <summary>
    /// This is the last of the 28 fields. Case numbers 1 to 28 in Populate are all taken, so a new
    /// field needs a new LocalId.
    /// </summary>
    Zalsabex.Broker.Api.RadianceMeasurement _backing__Eldelin_Broker_Api_Transport_radiancemeasurement;
}
