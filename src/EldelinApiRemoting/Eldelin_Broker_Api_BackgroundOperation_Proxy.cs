/*
 * Client-side copy of a remote background operation, tied to a context and a 64-bit object id,
 * holding a key name, two optional item counts and a flag. Populate decodes those values from a
 * byte buffer. On a later, non-initial update it first calls WriteBarrier and Reset, so values
 * missing from the message fall back to defaults, and then fires Changed. Getters pass a field
 * selector to Read. Subscriptions go through AddHandler and RemoveHandler on one static Event that
 * every instance shares, and NotifyEvent throws for every event id.
 */
using System;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Eldelin.Metadata;
using Messaging;

public class Eldelin_Broker_Api_BackgroundOperation_Proxy : SharedObject<Eldelin_Broker_Api_BackgroundOperation_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.BackgroundOperation
{
    /// <summary>
    /// Static, so a single Event object serves all proxy instances; each instance passes it to
    /// AddHandler or RemoveHandler.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.BackgroundOperation>> Eldelin_Broker_Api_BackgroundOperation_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.BackgroundOperation>>();

    private readonly IRemotingContext _cx;
    private readonly Int64 _oid;
    private string _backing__Eldelin_Broker_Api_BackgroundOperation_keyname;
    private int? _backing__Eldelin_Broker_Api_BackgroundOperation_completeditems;
    private int? _backing__Eldelin_Broker_Api_BackgroundOperation_totalitems;
    private bool _backing__Eldelin_Broker_Api_BackgroundOperation_candisplayitemcounts;
    internal Eldelin_Broker_Api_BackgroundOperation_Proxy(IRemotingContext cx, Int64 oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_BackgroundOperation_Proxy Copy()
    {
        // MemberwiseClone makes a shallow copy: the context reference and the key name string are
        // shared with the original, while the value-type fields are copied.
        var h = (Eldelin_Broker_Api_BackgroundOperation_Proxy)MemberwiseClone();
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    event Action<Zalsabex.Broker.Api.BackgroundOperation> Zalsabex.Broker.Api.BackgroundOperation.Changed
    {
        add 
        {
            AddHandler<Action<Zalsabex.Broker.Api.BackgroundOperation>>(Eldelin_Broker_Api_BackgroundOperation_ChangedEvent, value);
        }
        remove
        {
            RemoveHandler<Action<Zalsabex.Broker.Api.BackgroundOperation>>(Eldelin_Broker_Api_BackgroundOperation_ChangedEvent, value);
        }
    }

    string Zalsabex.Broker.Api.BackgroundOperation.KeyName 
    {
        get 
        {
            return Read(self => self._backing__Eldelin_Broker_Api_BackgroundOperation_keyname);
        }
    }

    int? Zalsabex.Broker.Api.BackgroundOperation.CompletedItems 
    {
        get 
        {
            // Holds what Populate last decoded; after a non-initial update without the property of
            // LocalId 2, this is null because Reset ran first.
            return Read(self => self._backing__Eldelin_Broker_Api_BackgroundOperation_completeditems);
        }
    }

    int? Zalsabex.Broker.Api.BackgroundOperation.TotalItems 
    {
        get 
        {
            return Read(self => self._backing__Eldelin_Broker_Api_BackgroundOperation_totalitems);
        }
    }

    bool Zalsabex.Broker.Api.BackgroundOperation.CanDisplayItemCounts 
    {
        get 
        {
            return Read(self => self._backing__Eldelin_Broker_Api_BackgroundOperation_candisplayitemcounts);
        }
    }

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_BackgroundOperation_keyname = default(string);
        _backing__Eldelin_Broker_Api_BackgroundOperation_completeditems = default(int?);
        _backing__Eldelin_Broker_Api_BackgroundOperation_totalitems = default(int?);
        _backing__Eldelin_Broker_Api_BackgroundOperation_candisplayitemcounts = default(bool);
    }

    /// <summary>
    /// Reads pairs of property index and value from r starting at pos, and leaves pos just past the
    /// terminating 0; props maps each index read to a LocalId. Every index read must be less than
    /// props.Length, or the array access throws.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            // Updates replace the whole state: after Reset, a message carrying only TotalItems
            // leaves KeyName null, CompletedItems null and CanDisplayItemCounts false.
            WriteBarrier(false);
            Reset();
        }
        int prop;
        // A flex int of 0 ends the list, so props[0] is never used. Example: indices 3 then 0,
        // with props[3].LocalId equal to 2, read one optional integer into the completed-items
        // field and stop.
        while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[prop];
            switch (p.LocalId)
            {
                    case 1:
                        _backing__Eldelin_Broker_Api_BackgroundOperation_keyname = RemotingUtils.ReadString(r, ref pos);
                        break;
                    case 2:
                        _backing__Eldelin_Broker_Api_BackgroundOperation_completeditems = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 3:
                        _backing__Eldelin_Broker_Api_BackgroundOperation_totalitems = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 4:
                        _backing__Eldelin_Broker_Api_BackgroundOperation_candisplayitemcounts = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                default:
                    // An unmatched LocalId is passed over with its mapping's own Skip, so pos
                    // lands on the next property index.
                    p.Skip(r, ref pos);
                    break;
            }
        }
        // Only updates notify; the first population raises no event.
        if (!initial)
        {
            FireEvent(Eldelin_Broker_Api_BackgroundOperation_ChangedEvent, h => h((Zalsabex.Broker.Api.BackgroundOperation)this));
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                // No event ids are handled here, so every call throws MissingEventException and
                // pos is not advanced.
                throw new MissingEventException("unknown event id: " + eid);
        }
    }
}
