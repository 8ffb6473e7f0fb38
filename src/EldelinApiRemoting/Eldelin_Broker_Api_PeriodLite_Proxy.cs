/*
 * Gives local access to a remote period's name and sort key through PeriodLite, tied to one
 * remoting context and object id. Incoming data arrives through Populate, which decodes property
 * ids and values until a zero id and assigns the two known fields. Apart from the first load, each
 * call clears the fields first and raises Changed when done. Getters use Read over the backing
 * fields, and NotifyEvent throws because no events exist.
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

public class Eldelin_Broker_Api_PeriodLite_Proxy : SharedObject<Eldelin_Broker_Api_PeriodLite_Proxy,RemotingThread>, IReferenceTypeProxy, PeriodLite
{
    private const int PropertyUid_Name = 1;
    private const int PropertyUid_SortKey = 2;

    private static Event<Action<PeriodLite>> __Eldelin_Broker_Api_PeriodLite_ChangedEvent = new Event<Action<PeriodLite>>();

    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private string _backing_Name;
    private string _backing_SortKey;

    internal Eldelin_Broker_Api_PeriodLite_Proxy(IRemotingContext cx, long oid)
    {
        this._cx  = cx;
        this._oid = oid;
    }

    protected override Eldelin_Broker_Api_PeriodLite_Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_PeriodLite_Proxy) this.MemberwiseClone();

        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return this._cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return this._oid; }
    }

    /// <summary>
    /// Sets both fields back to null; Populate calls it on updates only, after WriteBarrier.
    /// </summary>
    internal void Reset()
    {
        this._backing_Name = default(string);
        this._backing_SortKey = default(string);
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            this.WriteBarrier(false);
            this.Reset();
        }

        int pid;

        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id is an index into props; each entry's LocalId, not the wire id itself,
            // decides which field is filled.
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
            // Fired once per update, after decoding ends, so handlers see all the new values
            // together.
            this.FireEvent<Action<PeriodLite>>(__Eldelin_Broker_Api_PeriodLite_ChangedEvent, (h => h(this)));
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


    event Action<PeriodLite> PeriodLite.Changed
    {
        add { this.AddHandler(__Eldelin_Broker_Api_PeriodLite_ChangedEvent, value); }
        remove { this.RemoveHandler(__Eldelin_Broker_Api_PeriodLite_ChangedEvent, value); }
    }

    string PeriodLite.Name
    {
        get { return this.Read(self => self._backing_Name); }
    }

    string PeriodLite.SortKey
    {
        // Null whenever the last Populate update left the sort key out.
        get { return this.Read(self => self._backing_SortKey); }
    }

}
