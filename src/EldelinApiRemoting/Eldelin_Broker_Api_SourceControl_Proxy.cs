/// <summary>
/// Client-side proxy for a remote SourceControl object, identified by a remoting context and an
/// object id. Populate decodes a property record from a byte stream into four cached fields, and
/// the interface getters return those fields through the base class's Read. Each non-initial
/// Populate first clears every field, so values missing from the record fall back to defaults, and
/// then raises Changed. Each command is posted to the base class's queue and sends the object id, a
/// numeric method id and an empty argument buffer through the context. Only ConvenienceSwitch asks
/// for a result, which it hands back on the caller's client context.
/// </summary>
public class Eldelin_Broker_Api_SourceControl_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SourceControl_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.SourceControl
{
    /// <summary>
    /// Channel for every outgoing call; it is also returned as IReferenceTypeProxy.Context.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Id of the remote object; it is the first argument of every CallMethod and is returned as
    /// ObjectId.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Cached values, written only by Reset and Populate and read by the getters at the bottom.
    /// </summary>
    string _backing__Eldelin_Broker_Api_SourceControl_status;
    string _backing__Eldelin_Broker_Api_SourceControl_displayname;
    bool _backing__Eldelin_Broker_Api_SourceControl_supportsstandby;
    string _backing__Eldelin_Broker_Api_SourceControl_controlkey;

    internal Eldelin_Broker_Api_SourceControl_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares _cx, the object id and the same string
    /// references.
    /// </summary>
    protected override Eldelin_Broker_Api_SourceControl_Proxy Copy()
    {
        var __copy = base.MemberwiseClone();
        return ((Eldelin_Broker_Api_SourceControl_Proxy)(__copy));
    }
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Sets every cached value to its default, null or false, so a non-initial Populate starts
    /// blank.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_SourceControl_status = default(string);
        _backing__Eldelin_Broker_Api_SourceControl_displayname = default(string);
        _backing__Eldelin_Broker_Api_SourceControl_supportsstandby = default(bool);
        _backing__Eldelin_Broker_Api_SourceControl_controlkey = default(string);
    }
    /// <summary>
    /// Decodes one record starting at pos and leaves pos just past the terminating zero selector;
    /// when initial is true, no fields are cleared and no event is raised.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!(initial))
        {
            // Runs before Reset and before any field is read in, so no field changes ahead of this
            // base-class call.
            WriteBarrier(false);
            // Clearing first means absent values end as defaults: a record carrying only status
            // leaves DisplayName and ControlKey null and SupportsStandby false.
            Reset();
        }
        int sel;
        // A selector is an index into props, not a LocalId, and zero ends the record; a selector
        // outside props throws IndexOutOfRangeException.
        while (((sel = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0))
        {
            var __xprop = props[sel];
            switch (__xprop.LocalId)
            {
                case 1:
                {
                    _backing__Eldelin_Broker_Api_SourceControl_status = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                }
                case 2:
                {
                    _backing__Eldelin_Broker_Api_SourceControl_displayname = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                }
                case 3:
                {
                    _backing__Eldelin_Broker_Api_SourceControl_supportsstandby = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 4:
                {
                    _backing__Eldelin_Broker_Api_SourceControl_controlkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                }
                default:
                {
                    // Skip still advances pos past the unknown value, so the next selector is read
                    // at the right offset.
                    __xprop.Skip(r, ref pos);
                    break;
                }
            }
        }
        if (!(initial))
        {
            // Raised only after the whole record is decoded; each handler receives this proxy.
            FireEvent<System.Action<Zalsabex.Broker.Api.SourceControl>>(Eldelin_Broker_Api_SourceControl_ChangedEvent, ((h) => h(this)));
        }
    }

    /// <summary>
    /// No events are mapped for this type, so any id throws; for example, id 7 gives "unknown event
    /// id: 7".
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException(("unknown event id: " + eid.ToString()));
    }
    /// <summary>
    /// Handlers are kept under the static event object, which is shared by all instances of this
    /// class.
    /// </summary>
    event System.Action<Zalsabex.Broker.Api.SourceControl> Zalsabex.Broker.Api.SourceControl.Changed
    {
        add
        {
            AddHandler<System.Action<Zalsabex.Broker.Api.SourceControl>>(Eldelin_Broker_Api_SourceControl_ChangedEvent, value);
        }
        remove
        {
            RemoveHandler<System.Action<Zalsabex.Broker.Api.SourceControl>>(Eldelin_Broker_Api_SourceControl_ChangedEvent, value);
        }
    }
    /// <summary>
    /// There is no callback, so the caller never learns the outcome; ToggleStandby works the same
    /// way with id 126.
    /// </summary>
    void Zalsabex.Broker.Api.SourceControl.Standby()
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SourceControl_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    {
                        using (var __xs = new System.IO.MemoryStream())
                        {
                            _cx.CallMethod(_oid, 125, __xs.ToArray());
                        }
                    }
                }
        ));
    }
    void Zalsabex.Broker.Api.SourceControl.ToggleStandby()
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SourceControl_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    {
                        using (var __xs = new System.IO.MemoryStream())
                        {
                            _cx.CallMethod(_oid, 126, __xs.ToArray());
                        }
                    }
                }
        ));
    }
    void Zalsabex.Broker.Api.SourceControl.ConvenienceSwitch(Base.ResultCallback cb_result)
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SourceControl_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    using (var __xs = new System.IO.MemoryStream())
                    {
                        // The Result<byte[]> is narrowed to a plain Result, so any returned bytes
                        // are dropped. With a null cb_result the outcome is discarded.
                        _cx.CallMethod(_oid, 127, __xs.ToArray(), ((Base.Result<byte[]> result) => 
                                    {
                                        if (cb_result is not null)
                                        {
                                            clientcx.Post(() => cb_result(new Base.Result((Base.Result)result)));
                                        }
                                    }
                        ));
                    }
                }
        ));
    }

    /// <summary>
    /// Getters never call the remote side; before Populate has run, they return null or false.
    /// </summary>
    string Zalsabex.Broker.Api.SourceControl.Status { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_SourceControl_status); } }
    string Zalsabex.Broker.Api.SourceControl.DisplayName { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_SourceControl_displayname); } }
    bool Zalsabex.Broker.Api.SourceControl.SupportsStandby { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_SourceControl_supportsstandby); } }
    string Zalsabex.Broker.Api.SourceControl.ControlKey { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_SourceControl_controlkey); } }
    private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.SourceControl>> Eldelin_Broker_Api_SourceControl_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.SourceControl>>();
}
