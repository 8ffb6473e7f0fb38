/// <summary>
/// Client-side proxy for a remote ZoneDisplay object, identified by a remoting context and an
/// object id. Populate reads a property record of selector and value pairs into nine cached fields.
/// String and boolean values are read directly, while the zone list, active zone and product are
/// resolved by the context's GetObject. A non-initial Populate clears all fields first and raises
/// Changed at the end, and the interface getters only return the cached values through Read. Each
/// command is posted to the base class's queue and serialises its single argument, if any, into a
/// MemoryStream. It then calls CallMethod with the object id and its own numeric id from 124 to
/// 130. When a result comes back, it is passed to the caller's callback on the client context that
/// was captured when the command was posted.
/// </summary>
public class Eldelin_Broker_Api_ZoneDisplay_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZoneDisplay_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.ZoneDisplay
{
    /// <summary>
    /// Used both to send commands and to turn encoded object references into objects; it is
    /// returned as IReferenceTypeProxy.Context.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Identifies the remote object in every CallMethod and is returned as ObjectId.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Cached property values, written only by Reset and Populate and read by the getters at the
    /// bottom.
    /// </summary>
    string _backing__Eldelin_Broker_Api_ZoneDisplay_type;
    string _backing__Eldelin_Broker_Api_ZoneDisplay_name;
    /// <summary>
    /// The list, the active zone and the product hold whatever objects _cx.GetObject returned for
    /// the encoded references, not copies that this class makes.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone> _backing__Eldelin_Broker_Api_ZoneDisplay_automaticzones;
    Zalsabex.Broker.Api.Zone _backing__Eldelin_Broker_Api_ZoneDisplay_activezone;
    bool _backing__Eldelin_Broker_Api_ZoneDisplay_supportsisenabled;
    bool _backing__Eldelin_Broker_Api_ZoneDisplay_isenabled;
    bool _backing__Eldelin_Broker_Api_ZoneDisplay_supportsenablelyrics;
    bool _backing__Eldelin_Broker_Api_ZoneDisplay_enablelyrics;
    Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_ZoneDisplay_product;

    internal Eldelin_Broker_Api_ZoneDisplay_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares the context, the object id and the same list,
    /// zone and product objects.
    /// </summary>
    protected override Eldelin_Broker_Api_ZoneDisplay_Proxy Copy()
    {
        var __copy = base.MemberwiseClone();
        return ((Eldelin_Broker_Api_ZoneDisplay_Proxy)(__copy));
    }
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Sets every cached value to null or false, so a non-initial Populate keeps only what the new
    /// record carries.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_ZoneDisplay_type = default(string);
        _backing__Eldelin_Broker_Api_ZoneDisplay_name = default(string);
        _backing__Eldelin_Broker_Api_ZoneDisplay_automaticzones = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone>);
        _backing__Eldelin_Broker_Api_ZoneDisplay_activezone = default(Zalsabex.Broker.Api.Zone);
        _backing__Eldelin_Broker_Api_ZoneDisplay_supportsisenabled = default(bool);
        _backing__Eldelin_Broker_Api_ZoneDisplay_isenabled = default(bool);
        _backing__Eldelin_Broker_Api_ZoneDisplay_supportsenablelyrics = default(bool);
        _backing__Eldelin_Broker_Api_ZoneDisplay_enablelyrics = default(bool);
        _backing__Eldelin_Broker_Api_ZoneDisplay_product = default(Zalsabex.Broker.Api.Product);
    }
    /// <summary>
    /// Decodes one record starting at pos and leaves pos past its zero terminator. Passing initial
    /// as true fills the fields without clearing them first and without raising Changed.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!(initial))
        {
            // Kept ahead of Reset and the reads below, so the base-class barrier call comes before
            // any field changes.
            WriteBarrier(false);
            // For example, if an update carries only the isenabled selector set to true, then Name
            // becomes null, ActiveZone null, EnableLyrics false and IsEnabled true.
            Reset();
        }
        int sel;
        // The selector indexes props, and its mapping's LocalId picks the field; zero ends the
        // loop, and an index outside props throws IndexOutOfRangeException.
        while (((sel = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0))
        {
            var __xprop = props[sel];
            switch (__xprop.LocalId)
            {
                case 1:
                {
                    _backing__Eldelin_Broker_Api_ZoneDisplay_type = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                }
                case 2:
                {
                    _backing__Eldelin_Broker_Api_ZoneDisplay_name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                }
                case 3:
                {
                    // GetObject advances pos past the encoded reference; if the object it returns
                    // is not a DataList<Zone>, the cast throws InvalidCastException.
                    _backing__Eldelin_Broker_Api_ZoneDisplay_automaticzones = ((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone>)(_cx.GetObject(r, ref pos)));
                    break;
                }
                case 4:
                {
                    // Same as the list case, but the cast target is Zone; case 9 does the same
                    // with Product.
                    _backing__Eldelin_Broker_Api_ZoneDisplay_activezone = ((Zalsabex.Broker.Api.Zone)(_cx.GetObject(r, ref pos)));
                    break;
                }
                case 5:
                {
                    _backing__Eldelin_Broker_Api_ZoneDisplay_supportsisenabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 6:
                {
                    _backing__Eldelin_Broker_Api_ZoneDisplay_isenabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 7:
                {
                    _backing__Eldelin_Broker_Api_ZoneDisplay_supportsenablelyrics = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 8:
                {
                    _backing__Eldelin_Broker_Api_ZoneDisplay_enablelyrics = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 9:
                {
                    _backing__Eldelin_Broker_Api_ZoneDisplay_product = ((Zalsabex.Broker.Api.Product)(_cx.GetObject(r, ref pos)));
                    break;
                }
                default:
                {
                    // An unknown LocalId is skipped by its mapping, so pos stays aligned for the
                    // next selector instead of the read failing.
                    __xprop.Skip(r, ref pos);
                    break;
                }
            }
        }
        if (!(initial))
        {
            // Fires once per record after every field is decoded, passing this proxy to each
            // handler.
            FireEvent<System.Action<Zalsabex.Broker.Api.ZoneDisplay>>(Eldelin_Broker_Api_ZoneDisplay_ChangedEvent, ((h) => h(this)));
        }
    }

    /// <summary>
    /// No event ids are mapped for ZoneDisplay, so every notification throws with the id in the
    /// message.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException(("unknown event id: " + eid.ToString()));
    }
    /// <summary>
    /// Handlers are kept under the static event object, which is shared by all instances of this
    /// class; FireEvent in Populate uses the same object.
    /// </summary>
    event System.Action<Zalsabex.Broker.Api.ZoneDisplay> Zalsabex.Broker.Api.ZoneDisplay.Changed
    {
        add
        {
            AddHandler<System.Action<Zalsabex.Broker.Api.ZoneDisplay>>(Eldelin_Broker_Api_ZoneDisplay_ChangedEvent, value);
        }
        remove
        {
            RemoveHandler<System.Action<Zalsabex.Broker.Api.ZoneDisplay>>(Eldelin_Broker_Api_ZoneDisplay_ChangedEvent, value);
        }
    }
    /// <summary>
    /// The work is posted rather than done inline, and the name is serialised inside the posted
    /// lambda, not when SetName is called.
    /// </summary>
    void Zalsabex.Broker.Api.ZoneDisplay.SetName(string name, Base.ResultCallback cb_result)
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZoneDisplay_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    using (var __xs = new System.IO.MemoryStream())
                    {
                        // The argument buffer holds only the encoded name; ToArray copies the
                        // buffer before the stream is disposed.
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteString(name, __xs);
                        _cx.CallMethod(_oid, 124, __xs.ToArray(), ((Base.Result<byte[]> result) => 
                                    {
                                        if (cb_result is not null)
                                        {
                                            // The result is narrowed from Result<byte[]> to
                                            // Result, so any payload is dropped. The callback runs
                                            // through clientcx, and a null cb_result means the
                                            // outcome is ignored.
                                            clientcx.Post(() => cb_result(new Base.Result((Base.Result)result)));
                                        }
                                    }
                        ));
                    }
                }
        ));
    }
    /// <summary>
    /// The zone is encoded as an object reference with PutObject and a false third argument, and
    /// sent under id 125. RemoveAutomaticZone does the same under id 126.
    /// </summary>
    void Zalsabex.Broker.Api.ZoneDisplay.AddAutomaticZone(Zalsabex.Broker.Api.Zone zone, Base.ResultCallback cb_result)
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZoneDisplay_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    using (var __xs = new System.IO.MemoryStream())
                    {
                        // PutObject writes the reference into the same stream that becomes the
                        // argument buffer.
                        _cx.PutObject(zone, __xs, default(bool));
                        _cx.CallMethod(_oid, 125, __xs.ToArray(), ((Base.Result<byte[]> result) => 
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
    void Zalsabex.Broker.Api.ZoneDisplay.RemoveAutomaticZone(Zalsabex.Broker.Api.Zone zone, Base.ResultCallback cb_result)
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZoneDisplay_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    using (var __xs = new System.IO.MemoryStream())
                    {
                        _cx.PutObject(zone, __xs, default(bool));
                        _cx.CallMethod(_oid, 126, __xs.ToArray(), ((Base.Result<byte[]> result) => 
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
    /// The boolean is the only argument, written with WriteBoolean and sent under id 127;
    /// SetEnableLyrics does the same under id 128.
    /// </summary>
    void Zalsabex.Broker.Api.ZoneDisplay.SetIsEnabled(bool val, Base.ResultCallback cb_result)
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZoneDisplay_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    using (var __xs = new System.IO.MemoryStream())
                    {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val, __xs);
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
    void Zalsabex.Broker.Api.ZoneDisplay.SetEnableLyrics(bool val, Base.ResultCallback cb_result)
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZoneDisplay_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    using (var __xs = new System.IO.MemoryStream())
                    {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val, __xs);
                        _cx.CallMethod(_oid, 128, __xs.ToArray(), ((Base.Result<byte[]> result) => 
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
    /// The zone is passed as an object reference, like AddAutomaticZone, but under id 129.
    /// </summary>
    void Zalsabex.Broker.Api.ZoneDisplay.Activate(Zalsabex.Broker.Api.Zone zone, Base.ResultCallback cb_result)
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZoneDisplay_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    using (var __xs = new System.IO.MemoryStream())
                    {
                        _cx.PutObject(zone, __xs, default(bool));
                        _cx.CallMethod(_oid, 129, __xs.ToArray(), ((Base.Result<byte[]> result) => 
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
    /// There are no arguments, so the buffer sent under id 130 is empty, but a callback is still
    /// registered.
    /// </summary>
    void Zalsabex.Broker.Api.ZoneDisplay.Deactivate(Base.ResultCallback cb_result)
    {
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZoneDisplay_Proxy, Zalsabex.Broker.RemotingThread>.Post(((Eldelin.Concurrency.ClientContext clientcx) => 
                {
                    using (var __xs = new System.IO.MemoryStream())
                    {
                        // The ids used here overlap with those in the SourceControl proxy, so an
                        // id is tied to the method set of its own proxy class.
                        _cx.CallMethod(_oid, 130, __xs.ToArray(), ((Base.Result<byte[]> result) => 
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
    /// Each getter only reads the cache; values stay null or false until Populate supplies them and
    /// after a Reset.
    /// </summary>
    string Zalsabex.Broker.Api.ZoneDisplay.Type { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_type); } }
    string Zalsabex.Broker.Api.ZoneDisplay.Name { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_name); } }
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone> Zalsabex.Broker.Api.ZoneDisplay.AutomaticZones { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_automaticzones); } }
    Zalsabex.Broker.Api.Zone Zalsabex.Broker.Api.ZoneDisplay.ActiveZone { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_activezone); } }
    bool Zalsabex.Broker.Api.ZoneDisplay.SupportsIsEnabled { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_supportsisenabled); } }
    bool Zalsabex.Broker.Api.ZoneDisplay.IsEnabled { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_isenabled); } }
    bool Zalsabex.Broker.Api.ZoneDisplay.SupportsEnableLyrics { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_supportsenablelyrics); } }
    bool Zalsabex.Broker.Api.ZoneDisplay.EnableLyrics { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_enablelyrics); } }
    Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.ZoneDisplay.Product { get { return Read(__xx_priv => __xx_priv._backing__Eldelin_Broker_Api_ZoneDisplay_product); } }
    /// <summary>
    /// This static field exists before any proxy does and is the single key for all Changed
    /// subscriptions of this class.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.ZoneDisplay>> Eldelin_Broker_Api_ZoneDisplay_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.ZoneDisplay>>();
}
