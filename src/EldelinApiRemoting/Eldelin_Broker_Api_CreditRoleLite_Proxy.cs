/*
 * Mirrors a remote credit role locally, holding its name, sort key and credit type, and serves
 * them through CreditRoleLite. Populate walks a buffer of property ids and values, matching each
 * id's mapped LocalId to a backing field and skipping the rest. The initial load only fills
 * fields; later calls clear all three first and raise Changed once decoding is done. Getters read
 * through Read, and NotifyEvent throws for any id because no events are declared.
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

public class Eldelin_Broker_Api_CreditRoleLite_Proxy : SharedObject<Eldelin_Broker_Api_CreditRoleLite_Proxy,RemotingThread>, IReferenceTypeProxy, CreditRoleLite
{
    private const int PropertyUid_Name = 1;
    private const int PropertyUid_SortKey = 2;
    private const int PropertyUid_Type = 3;

    private static Event<Action<CreditRoleLite>> __Eldelin_Broker_Api_CreditRoleLite_ChangedEvent = new Event<Action<CreditRoleLite>>();

    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private string _backing_Name;
    private string _backing_SortKey;
    private CreditType _backing_Type;

    internal Eldelin_Broker_Api_CreditRoleLite_Proxy(IRemotingContext cx, long oid)
    {
        this._cx  = cx;
        this._oid = oid;
    }

    protected override Eldelin_Broker_Api_CreditRoleLite_Proxy Copy()
    {
        // MemberwiseClone is shallow: the copy shares the context reference and the same string
        // instances, while the object id and type are copied by value.
        var copy = (Eldelin_Broker_Api_CreditRoleLite_Proxy) this.MemberwiseClone();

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

    internal void Reset()
    {
        this._backing_Name = default(string);
        this._backing_SortKey = default(string);
        this._backing_Type = default(CreditType);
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
            // The wire id indexes props directly, so an id beyond the array's length throws
            // IndexOutOfRangeException.
            var p = props[pid];

            switch (p.LocalId)
            {
            default:
                // Values this proxy does not keep are still consumed, so pos lands on the next id.
                p.Skip(r, ref pos);
                break;
            case PropertyUid_Name:
                this._backing_Name = RemotingUtils.ReadString(r, ref pos);
                break;
            case PropertyUid_SortKey:
                this._backing_SortKey = RemotingUtils.ReadString(r, ref pos);
                break;
            case PropertyUid_Type:
                // The integer is cast without a range check, so a value with no named CreditType
                // member is stored as it is.
                this._backing_Type = (CreditType) RemotingUtils.ReadInteger(r, ref pos);
                break;
            }
        }

        if (!initial)
        {
            this.FireEvent<Action<CreditRoleLite>>(__Eldelin_Broker_Api_CreditRoleLite_ChangedEvent, (h => h(this)));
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


    event Action<CreditRoleLite> CreditRoleLite.Changed
    {
        add { this.AddHandler(__Eldelin_Broker_Api_CreditRoleLite_ChangedEvent, value); }
        remove { this.RemoveHandler(__Eldelin_Broker_Api_CreditRoleLite_ChangedEvent, value); }
    }

    string CreditRoleLite.Name
    {
        get { return this.Read(self => self._backing_Name); }
    }

    string CreditRoleLite.SortKey
    {
        get { return this.Read(self => self._backing_SortKey); }
    }

    CreditType CreditRoleLite.Type
    {
        get { return this.Read(self => self._backing_Type); }
    }

}
