/*
 * Mirrors a remote headroom-adjustment object, identified by a remoting context and an object id,
 * on the client side. Property updates arrive as a byte stream, and Populate decodes them into
 * cached fields that the interface getters return through Read. Every update after the first
 * resets the cache before decoding and then raises Changed. The two setters encode their argument
 * and send it through the context's CallMethod, and any reply is posted back to the caller's
 * context. NotifyEvent handles no event ids.
 */
using System;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System.Linq;
using System.Runtime.CompilerServices;
using Messaging;


/// <summary>
/// Copy, Read, Post, WriteBarrier, FireEvent and the handler methods are called here but not
/// defined in this class.
/// </summary>
public class Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy
    : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.HeadroomAdjustmentItem
{
    /// <summary>
    /// The context and object id are set once in the constructor. Every outgoing CallMethod uses
    /// them, and IReferenceTypeProxy exposes them.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// These seven cached values keep their defaults, false or 0, until Populate writes them.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_supportsclippingindicator;
    private bool _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_clippingindicator;
    private bool _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_supportsgaindb;
    private double _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_mingaindb;
    private double _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_maxgaindb;
    private double _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_gaindbstep;
    private double _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_gaindb;

    internal Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares the same context reference and gets its own
    /// copies of the id and cached values.
    /// </summary>
    protected override Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy Copy()
    {
        Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy h = (Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy)MemberwiseClone();
        return h;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Resets all seven cached values so that an update leaves any property it does not carry at
    /// false or 0, not at its previous value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_supportsclippingindicator = false;
        _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_clippingindicator = false;
        _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_supportsgaindb = false;
        _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_mingaindb = 0;
        _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_maxgaindb = 0;
        _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_gaindbstep = 0;
        _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_gaindb = 0;        
    }

    /// <summary>
    /// The stream is a run of (flex int id, value) pairs ended by id 0. pos is advanced past
    /// everything consumed, and initial is true only for the first population.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            // The barrier runs before Reset, so it comes before any cached field is written.
            WriteBarrier(false);
            Reset();
        }
        int p_0;
        // Id 0 ends the loop and is never used as an index into props. For example, the pair (5, a
        // double) followed by 0 sets only the max gain, then stops.
        while ((p_0 = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id indexes props directly, so an id outside the array throws before
            // anything else is read.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[p_0];
            // The switch uses the mapping's LocalId, not the wire id, so the sender's numbering
            // can differ from these seven cases.
            switch (p.LocalId)
            {
            case 1:
                _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_supportsclippingindicator = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_clippingindicator = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_supportsgaindb = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_mingaindb = RemotingUtils.ReadDouble(r, ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_maxgaindb = RemotingUtils.ReadDouble(r, ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_gaindbstep = RemotingUtils.ReadDouble(r, ref pos);
                break;
            case 7:
                _backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_gaindb = RemotingUtils.ReadDouble(r, ref pos);
                break;
            default:
                // Skip consumes the bytes of an unrecognised property so that pos lands on the
                // next id.
                p.Skip(r, ref pos);
                break;
            }
        }
        // Changed fires once per update, however many properties arrived, and never for the
        // initial population.
        if (!initial)
        {
            FireEvent<Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>>(Eldelin_Broker_Api_HeadroomAdjustmentItem_ChangedEvent, h => h((Zalsabex.Broker.Api.HeadroomAdjustmentItem)this));
        }
    }

    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte [] r, ref int pos)
    {
        // The switch has no cases, so every event id reaches the throw.
        switch (eid)
        {
        }
        throw new MissingEventException("unknown event id: " + eid);
    }

    /// <summary>
    /// Handlers are stored under the shared static event key through AddHandler and RemoveHandler.
    /// </summary>
    event Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem> Zalsabex.Broker.Api.HeadroomAdjustmentItem.Changed
    {
        add { AddHandler<Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>>(Eldelin_Broker_Api_HeadroomAdjustmentItem_ChangedEvent, value); }
        remove { RemoveHandler<Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>>(Eldelin_Broker_Api_HeadroomAdjustmentItem_ChangedEvent, value); }
    }

    void Zalsabex.Broker.Api.HeadroomAdjustmentItem.SetClippingIndicator(bool enable, Base.ResultCallback cb_result)
    {
        // The call is made inside Post. The reply is wrapped in Base.Result and posted to
        // clientcx, and it is dropped when cb_result is null. The cached value changes only when a
        // later Populate brings it.
        Post(clientcx =>
        {
            using (MemoryStream s = new MemoryStream())
            {
                RemotingUtils.WriteBoolean(enable, s);
                // 356 is the numeric method id sent with the encoded boolean.
                _cx.CallMethod(_oid, 356, s.ToArray(),
                    new Base.ResultCallback<byte []>(result =>
                    {
                        if (cb_result != null)
                        {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }));
            }
        });
    }

    void Zalsabex.Broker.Api.HeadroomAdjustmentItem.SetGainDb(double db, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (MemoryStream s = new MemoryStream())
            {
                RemotingUtils.WriteDouble(db, s);
                // 357 is the numeric method id sent with the encoded double. No check against the
                // min, max or step values is made on the client side.
                _cx.CallMethod(_oid, 357, s.ToArray(),
                    new Base.ResultCallback<byte []>(result =>
                    {
                        if (cb_result != null)
                        {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }));
            }
        });
    }

    bool Zalsabex.Broker.Api.HeadroomAdjustmentItem.SupportsClippingIndicator
    {
        // Like every getter here, this returns the cached field through Read instead of touching
        // it directly.
        get { return Read(self => self._backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_supportsclippingindicator); }
    }

    bool Zalsabex.Broker.Api.HeadroomAdjustmentItem.ClippingIndicator
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_clippingindicator); }
    }

    bool Zalsabex.Broker.Api.HeadroomAdjustmentItem.SupportsGainDb
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_supportsgaindb); }
    }

    double Zalsabex.Broker.Api.HeadroomAdjustmentItem.MinGainDb
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_mingaindb); }
    }

    double Zalsabex.Broker.Api.HeadroomAdjustmentItem.MaxGainDb
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_maxgaindb); }
    }

    double Zalsabex.Broker.Api.HeadroomAdjustmentItem.GainDbStep
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_gaindbstep); }
    }

    double Zalsabex.Broker.Api.HeadroomAdjustmentItem.GainDb
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HeadroomAdjustmentItem_gaindb); }
    }

    /// <summary>
    /// This single static key is shared by all instances. FireEvent and the handler methods pair it
    /// with the instance.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>> Eldelin_Broker_Api_HeadroomAdjustmentItem_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>>();
}
