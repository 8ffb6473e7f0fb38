/*
 * Client-side copy of a remote import status that also serves as a background status, tied to a
 * context and a 64-bit object id. It keeps three item counts and two flags, which Populate decodes
 * from a byte buffer. On non-initial updates, WriteBarrier and Reset run first so omitted values
 * return to 0 or false, and afterwards only the BackgroundStatus Changed event fires. NotifyEvent
 * handles event id 13 by reading one integer and raising ImportsCompleted, and it throws for every
 * other id. Both events live in static Event fields shared by all instances, with subscriptions
 * routed through AddHandler and RemoveHandler.
 */
using System;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Eldelin.Metadata;
using Messaging;

public class Eldelin_Broker_Api_ImportStatus_Proxy : SharedObject<Eldelin_Broker_Api_ImportStatus_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.ImportStatus, Zalsabex.Broker.Api.BackgroundStatus
{
    /// <summary>
    /// Raised only from NotifyEvent for event id 13, never from Populate; its int argument is the
    /// integer read from that event's payload.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.ImportStatus, int>> Eldelin_Broker_Api_ImportStatus_ImportsCompletedEvent = new Event<Action<Zalsabex.Broker.Api.ImportStatus, int>>();
    /// <summary>
    /// Raised after every non-initial Populate, even when no decoded value differs from before,
    /// because no comparison is made.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.BackgroundStatus>> Eldelin_Broker_Api_BackgroundStatus_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.BackgroundStatus>>();

    private readonly IRemotingContext _cx;
    private readonly Int64 _oid;
    private int _backing__Eldelin_Broker_Api_ImportStatus_importeditems;
    private int _backing__Eldelin_Broker_Api_ImportStatus_identifieditems;
    private int _backing__Eldelin_Broker_Api_ImportStatus_totalitems;
    private bool _backing__Eldelin_Broker_Api_BackgroundStatus_isinitializing;
    private bool _backing__Eldelin_Broker_Api_BackgroundStatus_isworking;
    internal Eldelin_Broker_Api_ImportStatus_Proxy(IRemotingContext cx, Int64 oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_ImportStatus_Proxy Copy()
    {
        // Shallow copy via MemberwiseClone: the context reference is shared, and the int and bool
        // fields are copied.
        var h = (Eldelin_Broker_Api_ImportStatus_Proxy)MemberwiseClone();
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    event Action<Zalsabex.Broker.Api.ImportStatus, int> Zalsabex.Broker.Api.ImportStatus.ImportsCompleted
    {
        add 
        {
            AddHandler<Action<Zalsabex.Broker.Api.ImportStatus, int>>(Eldelin_Broker_Api_ImportStatus_ImportsCompletedEvent, value);
        }
        remove
        {
            RemoveHandler<Action<Zalsabex.Broker.Api.ImportStatus, int>>(Eldelin_Broker_Api_ImportStatus_ImportsCompletedEvent, value);
        }
    }

    event Action<Zalsabex.Broker.Api.BackgroundStatus> Zalsabex.Broker.Api.BackgroundStatus.Changed
    {
        add 
        {
            AddHandler<Action<Zalsabex.Broker.Api.BackgroundStatus>>(Eldelin_Broker_Api_BackgroundStatus_ChangedEvent, value);
        }
        remove
        {
            RemoveHandler<Action<Zalsabex.Broker.Api.BackgroundStatus>>(Eldelin_Broker_Api_BackgroundStatus_ChangedEvent, value);
        }
    }

    int Zalsabex.Broker.Api.ImportStatus.ImportedItems 
    {
        get 
        {
            // Non-nullable: after a non-initial update without this property, Reset leaves it at
            // 0, which looks the same as a 0 that was sent.
            return Read(self => self._backing__Eldelin_Broker_Api_ImportStatus_importeditems);
        }
    }

    int Zalsabex.Broker.Api.ImportStatus.IdentifiedItems 
    {
        get 
        {
            return Read(self => self._backing__Eldelin_Broker_Api_ImportStatus_identifieditems);
        }
    }

    int Zalsabex.Broker.Api.ImportStatus.TotalItems 
    {
        get 
        {
            return Read(self => self._backing__Eldelin_Broker_Api_ImportStatus_totalitems);
        }
    }

    bool Zalsabex.Broker.Api.BackgroundStatus.IsInitializing 
    {
        get 
        {
            return Read(self => self._backing__Eldelin_Broker_Api_BackgroundStatus_isinitializing);
        }
    }

    bool Zalsabex.Broker.Api.BackgroundStatus.IsWorking 
    {
        get 
        {
            return Read(self => self._backing__Eldelin_Broker_Api_BackgroundStatus_isworking);
        }
    }

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_ImportStatus_importeditems = default(int);
        _backing__Eldelin_Broker_Api_ImportStatus_identifieditems = default(int);
        _backing__Eldelin_Broker_Api_ImportStatus_totalitems = default(int);
        _backing__Eldelin_Broker_Api_BackgroundStatus_isinitializing = default(bool);
        _backing__Eldelin_Broker_Api_BackgroundStatus_isworking = default(bool);
    }

    /// <summary>
    /// Consumes pairs of property index and value from r up to a 0 terminator, advancing pos;
    /// props[index].LocalId selects the field, with 1 to 3 read as integer counts and 4 to 5 as
    /// flags. Each index must be less than props.Length, or the array access throws.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            // Full-state replacement: an update carrying only IsWorking set to true first resets
            // the three counts to 0 and IsInitializing to false, then applies IsWorking.
            WriteBarrier(false);
            Reset();
        }
        int prop;
        // Index 0 is the terminator, so props[0] is never read.
        while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[prop];
            switch (p.LocalId)
            {
                    case 1:
                        _backing__Eldelin_Broker_Api_ImportStatus_importeditems = RemotingUtils.ReadInteger(r, ref pos);
                        break;
                    case 2:
                        _backing__Eldelin_Broker_Api_ImportStatus_identifieditems = RemotingUtils.ReadInteger(r, ref pos);
                        break;
                    case 3:
                        _backing__Eldelin_Broker_Api_ImportStatus_totalitems = RemotingUtils.ReadInteger(r, ref pos);
                        break;
                    case 4:
                        _backing__Eldelin_Broker_Api_BackgroundStatus_isinitializing = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    case 5:
                        _backing__Eldelin_Broker_Api_BackgroundStatus_isworking = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                default:
                    // Unknown properties are passed over with the mapping's Skip, so pos stays in
                    // step with the next index.
                    p.Skip(r, ref pos);
                    break;
            }
        }
        if (!initial)
        {
            // Notifies only through the BackgroundStatus interface; ImportsCompleted subscribers
            // are not called from here.
            FireEvent(Eldelin_Broker_Api_BackgroundStatus_ChangedEvent, h => h((Zalsabex.Broker.Api.BackgroundStatus)this));
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            case 13:
                // The payload is read into a local before firing: C# lambdas cannot capture the
                // ref parameter pos, and reading it here also moves pos past the integer.
                int arg_arg2 = RemotingUtils.ReadInteger(r, ref pos);
	            FireEvent(Eldelin_Broker_Api_ImportStatus_ImportsCompletedEvent, h => h((Zalsabex.Broker.Api.ImportStatus)this, arg_arg2));
	            break;
            default:
                // Any id other than 13 throws with the id in the message, and pos is not advanced
                // past that event's payload.
                throw new MissingEventException("unknown event id: " + eid);
        }
    }
}
