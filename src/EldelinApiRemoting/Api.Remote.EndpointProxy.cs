/*
 * Mirrors a remote endpoint object on the client. Populate decodes a tagged property stream into
 * private backing fields, the explicit interface getters read those fields back through the base
 * class's Read helper, and the command methods serialize their arguments and send them through the
 * remoting context with this object's id. A non-initial Populate first calls WriteBarrier(false)
 * and Reset, so each update replaces the whole snapshot, and then raises Changed. Commands never
 * write the backing fields; they are queued with Post, and any change they cause reaches the cache
 * only through a later Populate.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Implements the endpoint interface explicitly, so its properties, commands and Changed event are
/// reachable only through an Endpoint-typed reference; it also exposes Context and ObjectId through
/// IReferenceTypeProxy.
/// </summary>
public class Eldelin_Broker_Api_Endpoint_Proxy : SharedObject<Eldelin_Broker_Api_Endpoint_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Endpoint
{
    /// <summary>
    /// Remoting context used both to resolve object references inside property data (GetObject) and
    /// to send commands (CallMethod); set once in the constructor.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Id of the remote object; every CallMethod from this proxy passes it first, so commands are
    /// addressed to this object.
    /// </summary>
    readonly long _oid;

    /// <summary>
    /// Backing store for the interface properties: one field per case in Populate, one line in
    /// Reset and one getter. They hold defaults (null, false, 0, default enum) until a message
    /// carries them, and a non-initial Populate resets all of them first, so a property absent from
    /// an update reads as its default afterwards.
    /// </summary>
    Sooid _backing__Eldelin_Broker_Api_Endpoint_endpointid;
    Zalsabex.Broker.Api.AudioDevice _backing__Eldelin_Broker_Api_Endpoint_device;
    Zalsabex.Broker.Api.SignalPath _backing__Eldelin_Broker_Api_Endpoint_signalpath;
    Zalsabex.Broker.Api.EndpointType _backing__Eldelin_Broker_Api_Endpoint_type;
    Guid? _backing__Eldelin_Broker_Api_Endpoint_privatetomachineid;
    bool _backing__Eldelin_Broker_Api_Endpoint_isavailable;
    Zalsabex.Broker.Api.Zone _backing__Eldelin_Broker_Api_Endpoint_zone;
    /// <summary>
    /// Object-typed fields such as this list are filled through _cx.GetObject, so they hold
    /// whatever object the context returns for the encoded reference, cast to the declared type.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint> _backing__Eldelin_Broker_Api_Endpoint_linkcandidates;
    Zalsabex.Broker.Api.VolumeControlType _backing__Eldelin_Broker_Api_Endpoint_volumecontroltype;
    bool _backing__Eldelin_Broker_Api_Endpoint_ismuted;
    bool _backing__Eldelin_Broker_Api_Endpoint_supportsvolumedouble;
    /// <summary>
    /// The double-valued volume fields and the int-valued ones further down come from separate
    /// property ids; nothing in this class converts between them, so each set is only as current as
    /// the last message that carried it.
    /// </summary>
    double _backing__Eldelin_Broker_Api_Endpoint_minvolumedouble;
    double _backing__Eldelin_Broker_Api_Endpoint_maxvolumedouble;
    double _backing__Eldelin_Broker_Api_Endpoint_volumedouble;
    double _backing__Eldelin_Broker_Api_Endpoint_volumestepdouble;
    string _backing__Eldelin_Broker_Api_Endpoint_iconkey;
    bool _backing__Eldelin_Broker_Api_Endpoint_supportsvolumelimits;
    double _backing__Eldelin_Broker_Api_Endpoint_volumehardlimitmin;
    double _backing__Eldelin_Broker_Api_Endpoint_volumehardlimitmax;
    double _backing__Eldelin_Broker_Api_Endpoint_volumesoftlimit;
    bool _backing__Eldelin_Broker_Api_Endpoint_supportsautosleep;
    bool _backing__Eldelin_Broker_Api_Endpoint_isautosleepenabled;
    bool _backing__Eldelin_Broker_Api_Endpoint_supportssourcecontrols;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SourceControl> _backing__Eldelin_Broker_Api_Endpoint_sourcecontrols;
    string _backing__Eldelin_Broker_Api_Endpoint_name;
    string _backing__Eldelin_Broker_Api_Endpoint_descriptivename;
    string _backing__Eldelin_Broker_Api_Endpoint_manufacturerkey;
    string _backing__Eldelin_Broker_Api_Endpoint_modelkey;
    string _backing__Eldelin_Broker_Api_Endpoint_bridgemanufacturerkey;
    string _backing__Eldelin_Broker_Api_Endpoint_bridgemodelkey;
    string _backing__Eldelin_Broker_Api_Endpoint_transducermanufacturerkey;
    string _backing__Eldelin_Broker_Api_Endpoint_transducermodelkey;
    Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_Endpoint_product;
    Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_Endpoint_bridgeproduct;
    Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_Endpoint_transducerproduct;
    int _backing__Eldelin_Broker_Api_Endpoint_minvolume;
    int _backing__Eldelin_Broker_Api_Endpoint_maxvolume;
    int _backing__Eldelin_Broker_Api_Endpoint_volume;
    bool _backing__Eldelin_Broker_Api_Endpoint_supportsstandby;
    bool _backing__Eldelin_Broker_Api_Endpoint_isstandby;
    bool _backing__Eldelin_Broker_Api_Endpoint_supportssourceselection;

    /// <summary>
    /// Internal constructor: only code in this assembly creates proxies. Every backing field stays
    /// at its default until Populate runs with initial set.
    /// </summary>
    internal Eldelin_Broker_Api_Endpoint_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: value fields are duplicated, while reference fields,
    /// including _cx and the device, zone, list and product objects, point to the same instances as
    /// the source.
    /// </summary>
    protected override Eldelin_Broker_Api_Endpoint_Proxy Copy()
    {
        var c = (Eldelin_Broker_Api_Endpoint_Proxy)MemberwiseClone();

        return c;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Returns every backing field to its type's default. Populate calls this before decoding a
    /// non-initial update, which is what makes each update a full replacement; a backing field left
    /// out of this list would keep its old value when a later update omits it.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Endpoint_endpointid = default(Sooid);
        _backing__Eldelin_Broker_Api_Endpoint_device = null;
        _backing__Eldelin_Broker_Api_Endpoint_signalpath = null;
        _backing__Eldelin_Broker_Api_Endpoint_type = default(Zalsabex.Broker.Api.EndpointType);
        _backing__Eldelin_Broker_Api_Endpoint_privatetomachineid = default(Guid?);
        _backing__Eldelin_Broker_Api_Endpoint_isavailable = false;
        _backing__Eldelin_Broker_Api_Endpoint_zone = null;
        _backing__Eldelin_Broker_Api_Endpoint_linkcandidates = null;
        _backing__Eldelin_Broker_Api_Endpoint_volumecontroltype = default(Zalsabex.Broker.Api.VolumeControlType);
        _backing__Eldelin_Broker_Api_Endpoint_ismuted = false;
        _backing__Eldelin_Broker_Api_Endpoint_supportsvolumedouble = false;
        _backing__Eldelin_Broker_Api_Endpoint_minvolumedouble = 0.0;
        _backing__Eldelin_Broker_Api_Endpoint_maxvolumedouble = 0.0;
        _backing__Eldelin_Broker_Api_Endpoint_volumedouble = 0.0;
        _backing__Eldelin_Broker_Api_Endpoint_volumestepdouble = 0.0;
        _backing__Eldelin_Broker_Api_Endpoint_iconkey = null;
        _backing__Eldelin_Broker_Api_Endpoint_supportsvolumelimits = false;
        _backing__Eldelin_Broker_Api_Endpoint_volumehardlimitmin = 0.0;
        _backing__Eldelin_Broker_Api_Endpoint_volumehardlimitmax = 0.0;
        _backing__Eldelin_Broker_Api_Endpoint_volumesoftlimit = 0.0;
        _backing__Eldelin_Broker_Api_Endpoint_supportsautosleep = false;
        _backing__Eldelin_Broker_Api_Endpoint_isautosleepenabled = false;
        _backing__Eldelin_Broker_Api_Endpoint_supportssourcecontrols = false;
        _backing__Eldelin_Broker_Api_Endpoint_sourcecontrols = null;
        _backing__Eldelin_Broker_Api_Endpoint_name = null;
        _backing__Eldelin_Broker_Api_Endpoint_descriptivename = null;
        _backing__Eldelin_Broker_Api_Endpoint_manufacturerkey = null;
        _backing__Eldelin_Broker_Api_Endpoint_modelkey = null;
        _backing__Eldelin_Broker_Api_Endpoint_bridgemanufacturerkey = null;
        _backing__Eldelin_Broker_Api_Endpoint_bridgemodelkey = null;
        _backing__Eldelin_Broker_Api_Endpoint_transducermanufacturerkey = null;
        _backing__Eldelin_Broker_Api_Endpoint_transducermodelkey = null;
        _backing__Eldelin_Broker_Api_Endpoint_product = null;
        _backing__Eldelin_Broker_Api_Endpoint_bridgeproduct = null;
        _backing__Eldelin_Broker_Api_Endpoint_transducerproduct = null;
        _backing__Eldelin_Broker_Api_Endpoint_minvolume = 0;
        _backing__Eldelin_Broker_Api_Endpoint_maxvolume = 0;
        _backing__Eldelin_Broker_Api_Endpoint_volume = 0;
        _backing__Eldelin_Broker_Api_Endpoint_supportsstandby = false;
        _backing__Eldelin_Broker_Api_Endpoint_isstandby = false;
        _backing__Eldelin_Broker_Api_Endpoint_supportssourceselection = false;
    }

    /// <summary>
    /// Decodes a property stream starting at pos and advances pos past it. The stream is a sequence
    /// of entries, each a flex-encoded property id followed by that property's value, ended by an
    /// id of 0; props maps each wire id to a PropertyMapping whose LocalId picks the field. For
    /// example, if props[3].LocalId is 14, the entries 3, a double, 0 set only the volume-double
    /// field, and the loop stops on the 0.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Updates (initial false) call WriteBarrier(false) before any field changes and then clear
        // all fields; the first fill skips both because the fields still hold their defaults.
        if(!initial)
        {
            this.WriteBarrier(false);

            this.Reset();
        }

        int propId;
        // 0 is the terminator, so props[0] is never consulted; every nonzero id read must be a
        // valid index into props.
        while((propId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var prop = props[propId];

            // Switching on LocalId rather than the wire id lets the stream use its own numbering;
            // each case reads exactly one value of the field's type so pos lands on the next id.
            switch(prop.LocalId)
            {
            case 1:
            {
                _backing__Eldelin_Broker_Api_Endpoint_endpointid = RemotingUtils.ReadSooid(r, ref pos);
            }
            break;
            case 2:
            {
                // Object references are decoded by the context, which takes pos by ref and
                // advances it past the encoded reference.
                _backing__Eldelin_Broker_Api_Endpoint_device = (Zalsabex.Broker.Api.AudioDevice)_cx.GetObject(r, ref pos);
            }
            break;
            case 3:
            {
                _backing__Eldelin_Broker_Api_Endpoint_signalpath = (Zalsabex.Broker.Api.SignalPath)_cx.GetObject(r, ref pos);
            }
            break;
            case 4:
            {
                // The cast does not check that the integer names a defined member of the enum; any
                // int read is stored.
                _backing__Eldelin_Broker_Api_Endpoint_type = (Zalsabex.Broker.Api.EndpointType)RemotingUtils.ReadInteger(r, ref pos);
            }
            break;
            case 5:
            {
                _backing__Eldelin_Broker_Api_Endpoint_privatetomachineid = RemotingUtils.ReadOptionalGuid(r, ref pos);
            }
            break;
            case 6:
            {
                _backing__Eldelin_Broker_Api_Endpoint_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 7:
            {
                _backing__Eldelin_Broker_Api_Endpoint_zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
            }
            break;
            case 8:
            {
                _backing__Eldelin_Broker_Api_Endpoint_linkcandidates = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint>)_cx.GetObject(r, ref pos);
            }
            break;
            case 9:
            {
                _backing__Eldelin_Broker_Api_Endpoint_volumecontroltype = (Zalsabex.Broker.Api.VolumeControlType)RemotingUtils.ReadInteger(r, ref pos);
            }
            break;
            case 10:
            {
                _backing__Eldelin_Broker_Api_Endpoint_ismuted = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 11:
            {
                _backing__Eldelin_Broker_Api_Endpoint_supportsvolumedouble = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 12:
            {
                _backing__Eldelin_Broker_Api_Endpoint_minvolumedouble = RemotingUtils.ReadDouble(r, ref pos);
            }
            break;
            case 13:
            {
                _backing__Eldelin_Broker_Api_Endpoint_maxvolumedouble = RemotingUtils.ReadDouble(r, ref pos);
            }
            break;
            case 14:
            {
                _backing__Eldelin_Broker_Api_Endpoint_volumedouble = RemotingUtils.ReadDouble(r, ref pos);
            }
            break;
            case 15:
            {
                _backing__Eldelin_Broker_Api_Endpoint_volumestepdouble = RemotingUtils.ReadDouble(r, ref pos);
            }
            break;
            case 16:
            {
                _backing__Eldelin_Broker_Api_Endpoint_iconkey = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 17:
            {
                _backing__Eldelin_Broker_Api_Endpoint_supportsvolumelimits = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 18:
            {
                _backing__Eldelin_Broker_Api_Endpoint_volumehardlimitmin = RemotingUtils.ReadDouble(r, ref pos);
            }
            break;
            case 19:
            {
                _backing__Eldelin_Broker_Api_Endpoint_volumehardlimitmax = RemotingUtils.ReadDouble(r, ref pos);
            }
            break;
            case 20:
            {
                _backing__Eldelin_Broker_Api_Endpoint_volumesoftlimit = RemotingUtils.ReadDouble(r, ref pos);
            }
            break;
            case 21:
            {
                _backing__Eldelin_Broker_Api_Endpoint_supportsautosleep = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 22:
            {
                _backing__Eldelin_Broker_Api_Endpoint_isautosleepenabled = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 23:
            {
                _backing__Eldelin_Broker_Api_Endpoint_supportssourcecontrols = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 24:
            {
                _backing__Eldelin_Broker_Api_Endpoint_sourcecontrols = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SourceControl>)_cx.GetObject(r, ref pos);
            }
            break;
            case 25:
            {
                _backing__Eldelin_Broker_Api_Endpoint_name = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 26:
            {
                _backing__Eldelin_Broker_Api_Endpoint_descriptivename = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 27:
            {
                _backing__Eldelin_Broker_Api_Endpoint_manufacturerkey = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 28:
            {
                _backing__Eldelin_Broker_Api_Endpoint_modelkey = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 29:
            {
                _backing__Eldelin_Broker_Api_Endpoint_bridgemanufacturerkey = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 30:
            {
                _backing__Eldelin_Broker_Api_Endpoint_bridgemodelkey = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 31:
            {
                _backing__Eldelin_Broker_Api_Endpoint_transducermanufacturerkey = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 32:
            {
                _backing__Eldelin_Broker_Api_Endpoint_transducermodelkey = RemotingUtils.ReadString(r, ref pos);
            }
            break;
            case 33:
            {
                _backing__Eldelin_Broker_Api_Endpoint_product = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
            }
            break;
            case 34:
            {
                _backing__Eldelin_Broker_Api_Endpoint_bridgeproduct = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
            }
            break;
            case 35:
            {
                _backing__Eldelin_Broker_Api_Endpoint_transducerproduct = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
            }
            break;
            case 36:
            {
                _backing__Eldelin_Broker_Api_Endpoint_minvolume = RemotingUtils.ReadInteger(r, ref pos);
            }
            break;
            case 37:
            {
                _backing__Eldelin_Broker_Api_Endpoint_maxvolume = RemotingUtils.ReadInteger(r, ref pos);
            }
            break;
            case 38:
            {
                _backing__Eldelin_Broker_Api_Endpoint_volume = RemotingUtils.ReadInteger(r, ref pos);
            }
            break;
            case 39:
            {
                _backing__Eldelin_Broker_Api_Endpoint_supportsstandby = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 40:
            {
                _backing__Eldelin_Broker_Api_Endpoint_isstandby = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;
            case 41:
            {
                _backing__Eldelin_Broker_Api_Endpoint_supportssourceselection = RemotingUtils.ReadBoolean(r, ref pos);
            }
            break;

            // Properties with no matching case are still consumed through prop.Skip; without it
            // the unread value bytes would be taken as the next property id and the rest of the
            // stream would be misread.
            default:
            {
                prop.Skip(r, ref pos);
            }
            break;
            }
        }

        // Changed is raised only for updates, after every entry has been decoded, so handlers see
        // the complete new snapshot; the initial fill raises nothing.
        if(!initial)
        {
            FireEvent(Eldelin_Broker_Api_Endpoint_ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// The switch has no cases, so every event id lands in the default branch and throws
    /// MissingEventException; Changed is raised by Populate, not through this method.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid)
        {
        default:

            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// A single static Event instance is shared by every proxy of this class and passed to
    /// AddHandler, RemoveHandler and FireEvent as the key for Changed.
    /// </summary>
    static Event<System.Action<Zalsabex.Broker.Api.Endpoint>> Eldelin_Broker_Api_Endpoint_ChangedEvent = new Event<System.Action<Zalsabex.Broker.Api.Endpoint>>();
    event System.Action<Zalsabex.Broker.Api.Endpoint> Zalsabex.Broker.Api.Endpoint.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_Endpoint_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_Endpoint_ChangedEvent, value); }
    }
    /// <summary>
    /// Writes the volume as a double and sends it with constant 108 once the posted closure runs,
    /// so this method returns before the call is made. The reply is wrapped in Base.Result and
    /// delivered by posting to clientcx, the context handed to the closure, rather than by invoking
    /// cb_result directly; a null cb_result still sends the call and drops the reply.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.SetVolumeDouble(double volume, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            // A fresh stream per call; ToArray copies its bytes out, so the array handed to
            // CallMethod stays valid after the using block disposes the stream.
            using(var _re_buf = new MemoryStream())
            {
                RemotingUtils.WriteDouble(volume, _re_buf);
                _cx.CallMethod(_oid, 108, _re_buf.ToArray(), result =>
                {
                    // The reply handler can run after the using block has ended; it uses only
                    // result, cb_result and clientcx, none of which depend on the stream.
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    /// <summary>
    /// Same shape as SetVolumeDouble with constant 109; the increment is written as given, and this
    /// proxy does not clamp it against the cached min, max or limit fields.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.IncrementVolumeDouble(double volume_increment, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                RemotingUtils.WriteDouble(volume_increment, _re_buf);
                _cx.CallMethod(_oid, 109, _re_buf.ToArray(), result =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    /// <summary>
    /// No result handler is passed to CallMethod, so the caller gets no reply; the cached IsMuted
    /// changes only when a later Populate carries it.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.SetMute(bool mute)
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                RemotingUtils.WriteBoolean(mute, _re_buf);
                _cx.CallMethod(_oid, 110, _re_buf.ToArray());
            }
        });
    }
    /// <summary>
    /// Sends an empty payload; the stream is still created so every command takes the same
    /// byte-array path.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.ToggleMute()
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                _cx.CallMethod(_oid, 111, _re_buf.ToArray());
            }
        });
    }
    /// <summary>
    /// The three optional doubles are written in parameter order, min, max, soft; the payload
    /// carries no names, so the order of these writes is the only thing that tells the values
    /// apart.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.SetVolumeLimits(double? hard_limit_min, double? hard_limit_max, double? soft_limit, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                RemotingUtils.WriteOptionalDouble(hard_limit_min, _re_buf);
                RemotingUtils.WriteOptionalDouble(hard_limit_max, _re_buf);
                RemotingUtils.WriteOptionalDouble(soft_limit, _re_buf);
                _cx.CallMethod(_oid, 112, _re_buf.ToArray(), result =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    /// <summary>
    /// Empty payload with constant 113 and no result handler.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.Standby()
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                _cx.CallMethod(_oid, 113, _re_buf.ToArray());
            }
        });
    }
    /// <summary>
    /// Empty payload with constant 114; the reply reaches cb_result through clientcx like the other
    /// callback methods.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.ConvenienceSwitch(Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                _cx.CallMethod(_oid, 114, _re_buf.ToArray(), result =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }
    /// <summary>
    /// The name is not checked here; whatever WriteString produces for it is sent with constant
    /// 115.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.SetName(string name)
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                RemotingUtils.WriteString(name, _re_buf);
                _cx.CallMethod(_oid, 115, _re_buf.ToArray());
            }
        });
    }
    /// <summary>
    /// Integer counterpart of SetVolumeDouble with constant 116 and no result handler; the value is
    /// not checked against the cached MinVolume or MaxVolume.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.SetVolume(int volume)
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                RemotingUtils.WriteInteger(volume, _re_buf);
                _cx.CallMethod(_oid, 116, _re_buf.ToArray());
            }
        });
    }
    /// <summary>
    /// Sends the signed increment unchanged with constant 117; the proxy does not add it to the
    /// cached Volume.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.IncrementVolume(int volume_increment)
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                RemotingUtils.WriteInteger(volume_increment, _re_buf);
                _cx.CallMethod(_oid, 117, _re_buf.ToArray());
            }
        });
    }
    /// <summary>
    /// Empty payload with constant 118; the cached IsStandby is not flipped here.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.ToggleStandby()
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                _cx.CallMethod(_oid, 118, _re_buf.ToArray());
            }
        });
    }
    /// <summary>
    /// The two SelectSource overloads use distinct constants, 119 without a result handler and 120
    /// with one, so choosing an overload chooses which call is sent.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.SelectSource()
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                _cx.CallMethod(_oid, 119, _re_buf.ToArray());
            }
        });
    }
    /// <summary>
    /// Replies go through clientcx.Post and a null cb_result drops them, as in the other callback
    /// methods.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.SelectSource(Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var _re_buf = new MemoryStream())
            {
                _cx.CallMethod(_oid, 120, _re_buf.ToArray(), result =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Each getter passes a selector over the instance to the base class's Read and casts the
    /// returned value back to the property type; values are whatever the last Populate left, or
    /// defaults before the first one.
    /// </summary>
    Sooid Zalsabex.Broker.Api.Endpoint.EndpointId
    {
        get { return (Sooid)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_endpointid); }
    }

    Zalsabex.Broker.Api.AudioDevice Zalsabex.Broker.Api.Endpoint.Device
    {
        get { return (Zalsabex.Broker.Api.AudioDevice)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_device); }
    }

    Zalsabex.Broker.Api.SignalPath Zalsabex.Broker.Api.Endpoint.SignalPath
    {
        get { return (Zalsabex.Broker.Api.SignalPath)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_signalpath); }
    }

    Zalsabex.Broker.Api.EndpointType Zalsabex.Broker.Api.Endpoint.Type
    {
        get { return (Zalsabex.Broker.Api.EndpointType)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_type); }
    }

    /// <summary>
    /// Null when the field was reset or has not been sent yet.
    /// </summary>
    Nullable<Guid> Zalsabex.Broker.Api.Endpoint.PrivateToMachineId
    {
        get { return (Nullable<Guid>)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_privatetomachineid); }
    }

    bool Zalsabex.Broker.Api.Endpoint.IsAvailable
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_isavailable); }
    }

    Zalsabex.Broker.Api.Zone Zalsabex.Broker.Api.Endpoint.Zone
    {
        get { return (Zalsabex.Broker.Api.Zone)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_zone); }
    }

    /// <summary>
    /// Can be null: Reset clears it, and it is set only when an entry for it arrives.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint> Zalsabex.Broker.Api.Endpoint.LinkCandidates
    {
        get { return (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint>)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_linkcandidates); }
    }

    Zalsabex.Broker.Api.VolumeControlType Zalsabex.Broker.Api.Endpoint.VolumeControlType
    {
        get { return (Zalsabex.Broker.Api.VolumeControlType)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_volumecontroltype); }
    }

    bool Zalsabex.Broker.Api.Endpoint.IsMuted
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_ismuted); }
    }

    bool Zalsabex.Broker.Api.Endpoint.SupportsVolumeDouble
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_supportsvolumedouble); }
    }

    double Zalsabex.Broker.Api.Endpoint.MinVolumeDouble
    {
        get { return (double)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_minvolumedouble); }
    }

    double Zalsabex.Broker.Api.Endpoint.MaxVolumeDouble
    {
        get { return (double)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_maxvolumedouble); }
    }

    double Zalsabex.Broker.Api.Endpoint.VolumeDouble
    {
        get { return (double)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_volumedouble); }
    }

    double Zalsabex.Broker.Api.Endpoint.VolumeStepDouble
    {
        get { return (double)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_volumestepdouble); }
    }

    /// <summary>
    /// String properties read null, not empty, when absent, since both the field defaults and Reset
    /// use null.
    /// </summary>
    string Zalsabex.Broker.Api.Endpoint.IconKey
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_iconkey); }
    }

    bool Zalsabex.Broker.Api.Endpoint.SupportsVolumeLimits
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_supportsvolumelimits); }
    }

    double Zalsabex.Broker.Api.Endpoint.VolumeHardLimitMin
    {
        get { return (double)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_volumehardlimitmin); }
    }

    double Zalsabex.Broker.Api.Endpoint.VolumeHardLimitMax
    {
        get { return (double)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_volumehardlimitmax); }
    }

    double Zalsabex.Broker.Api.Endpoint.VolumeSoftLimit
    {
        get { return (double)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_volumesoftlimit); }
    }

    bool Zalsabex.Broker.Api.Endpoint.SupportsAutoSleep
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_supportsautosleep); }
    }

    bool Zalsabex.Broker.Api.Endpoint.IsAutoSleepEnabled
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_isautosleepenabled); }
    }

    bool Zalsabex.Broker.Api.Endpoint.SupportsSourceControls
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_supportssourcecontrols); }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SourceControl> Zalsabex.Broker.Api.Endpoint.SourceControls
    {
        get { return (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SourceControl>)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_sourcecontrols); }
    }

    string Zalsabex.Broker.Api.Endpoint.Name
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_name); }
    }

    string Zalsabex.Broker.Api.Endpoint.DescriptiveName
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_descriptivename); }
    }

    string Zalsabex.Broker.Api.Endpoint.ManufacturerKey
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_manufacturerkey); }
    }

    string Zalsabex.Broker.Api.Endpoint.ModelKey
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_modelkey); }
    }

    string Zalsabex.Broker.Api.Endpoint.BridgeManufacturerKey
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_bridgemanufacturerkey); }
    }

    string Zalsabex.Broker.Api.Endpoint.BridgeModelKey
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_bridgemodelkey); }
    }

    string Zalsabex.Broker.Api.Endpoint.TransducerManufacturerKey
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_transducermanufacturerkey); }
    }

    string Zalsabex.Broker.Api.Endpoint.TransducerModelKey
    {
        get { return (string)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_transducermodelkey); }
    }

    /// <summary>
    /// The three product references are filled from separate entries, so any of them can be null
    /// while the others are set.
    /// </summary>
    Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.Endpoint.Product
    {
        get { return (Zalsabex.Broker.Api.Product)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_product); }
    }

    Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.Endpoint.BridgeProduct
    {
        get { return (Zalsabex.Broker.Api.Product)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_bridgeproduct); }
    }

    Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.Endpoint.TransducerProduct
    {
        get { return (Zalsabex.Broker.Api.Product)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_transducerproduct); }
    }

    int Zalsabex.Broker.Api.Endpoint.MinVolume
    {
        get { return (int)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_minvolume); }
    }

    int Zalsabex.Broker.Api.Endpoint.MaxVolume
    {
        get { return (int)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_maxvolume); }
    }

    /// <summary>
    /// Read from its own field, independent of VolumeDouble; the two can disagree when an update
    /// carries only one of them.
    /// </summary>
    int Zalsabex.Broker.Api.Endpoint.Volume
    {
        get { return (int)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_volume); }
    }

    bool Zalsabex.Broker.Api.Endpoint.SupportsStandby
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_supportsstandby); }
    }

    bool Zalsabex.Broker.Api.Endpoint.IsStandby
    {
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_isstandby); }
    }

    bool Zalsabex.Broker.Api.Endpoint.SupportsSourceSelection
    {
        // To add a property, give it a backing field, a case in Populate, a line in Reset and a
        // getter like these so all four stay in step.
        get { return (bool)Read(self => self._backing__Eldelin_Broker_Api_Endpoint_supportssourceselection); }
    }
}
