/*
 * Keeps a local copy of a remote country record, identified by its context and object id, and
 * exposes its name and sort key through CountryLite. Populate decodes property id and value pairs
 * from a byte buffer into the backing fields, and the getters read them back through Read. An
 * update after the first load clears every field before decoding, so anything not resent becomes
 * null, and then raises Changed. No remote events are defined, so NotifyEvent rejects all ids.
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

public class Eldelin_Broker_Api_CountryLite_Proxy : SharedObject<Eldelin_Broker_Api_CountryLite_Proxy,RemotingThread>, IReferenceTypeProxy, CountryLite
{
    private const int PropertyUid_Name = 1;
    private const int PropertyUid_SortKey = 2;

    private static Event<Action<CountryLite>> __Eldelin_Broker_Api_CountryLite_ChangedEvent = new Event<Action<CountryLite>>();

    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private string _backing_Name;
    private string _backing_SortKey;

    internal Eldelin_Broker_Api_CountryLite_Proxy(IRemotingContext cx, long oid)
    {
        this._cx  = cx;
        this._oid = oid;
    }

    protected override Eldelin_Broker_Api_CountryLite_Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_CountryLite_Proxy) this.MemberwiseClone();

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
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            // Updates go through WriteBarrier(false) and then Reset, so a property missing from
            // this stream reads as null afterwards instead of keeping its old value.
            this.WriteBarrier(false);
            this.Reset();
        }

        int pid;

        // Each entry is a flex-encoded id followed by its value, and id 0 ends the list; for bytes
        // encoding id 2, a string, then 0, props[2].LocalId selects the field, the string is read,
        // and the next read stops the loop.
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
            this.FireEvent<Action<CountryLite>>(__Eldelin_Broker_Api_CountryLite_ChangedEvent, (h => h(this)));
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


    event Action<CountryLite> CountryLite.Changed
    {
        add { this.AddHandler(__Eldelin_Broker_Api_CountryLite_ChangedEvent, value); }
        remove { this.RemoveHandler(__Eldelin_Broker_Api_CountryLite_ChangedEvent, value); }
    }

    string CountryLite.Name
    {
        get { return this.Read(self => self._backing_Name); }
    }

    string CountryLite.SortKey
    {
        get { return this.Read(self => self._backing_SortKey); }
    }

}
