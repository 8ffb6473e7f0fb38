/*
 * Represents a remote label locally by its context and object id and holds the name and sort key
 * from the last buffer it decoded. Populate decodes them from a buffer of id and value pairs,
 * skipping properties it does not store. On updates it wipes both fields first, so the result
 * reflects only that buffer, and then notifies Changed handlers. The interface getters read the
 * fields through Read, and NotifyEvent accepts no event ids.
 */
using System;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_LabelLite_Proxy : SharedObject<Eldelin_Broker_Api_LabelLite_Proxy,RemotingThread>, IReferenceTypeProxy, LabelLite
{
    private const int PropertyUid_Name = 1;
    private const int PropertyUid_SortKey = 2;

    private static Event<Action<LabelLite>> __Eldelin_Broker_Api_LabelLite_ChangedEvent = new Event<Action<LabelLite>>();

    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private string _backing_Name;
    private string _backing_SortKey;

    internal Eldelin_Broker_Api_LabelLite_Proxy(IRemotingContext cx, long oid)
    {
        this._cx  = cx;
        this._oid = oid;
    }

    protected override Eldelin_Broker_Api_LabelLite_Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_LabelLite_Proxy) this.MemberwiseClone();

        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        // Context and ObjectId together identify the remote object; both are fixed at
        // construction.
        get { return this._cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return this._oid; }
    }

    internal void Reset()
    {
        this._backing_Name = default(string);
        this._backing_SortKey = default(string);
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // initial is true for the first load, which skips the barrier, the reset and the Changed
        // event.
        if (!initial)
        {
            this.WriteBarrier(false);
            this.Reset();
        }

        int pid;

        // For example, a buffer holding id 1, a string, id 5, some value, then 0 sets the name
        // when props[1].LocalId is 1 and calls Skip when props[5].LocalId matches no case.
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[pid];

            switch (p.LocalId)
            {
            default:
                p.Skip(r, ref pos);
                break;
            case PropertyUid_Name:
                this._backing_Name = RemotingUtils.ReadString(r, ref pos);
                break;
            case PropertyUid_SortKey:
                this._backing_SortKey = RemotingUtils.ReadString(r, ref pos);
                break;
            }
        }

        if (!initial)
        {
            this.FireEvent<Action<LabelLite>>(__Eldelin_Broker_Api_LabelLite_ChangedEvent, (h => h(this)));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }


    event Action<LabelLite> LabelLite.Changed
    {
        add { this.AddHandler(__Eldelin_Broker_Api_LabelLite_ChangedEvent, value); }
        remove { this.RemoveHandler(__Eldelin_Broker_Api_LabelLite_ChangedEvent, value); }
    }

    string LabelLite.Name
    {
        get { return this.Read(self => self._backing_Name); }
    }

    string LabelLite.SortKey
    {
        get { return this.Read(self => self._backing_SortKey); }
    }

}
