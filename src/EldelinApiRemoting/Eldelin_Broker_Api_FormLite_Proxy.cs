/*
 * Caches a remote form's name and sort key, keyed by its remoting context and object id, behind
 * the FormLite interface. Populate reads a zero-terminated run of property ids with values and
 * stores the ones it knows. When the call is not the initial load, it resets both fields
 * beforehand and fires Changed afterwards. Reads go through Read, and the proxy handles no remote
 * events.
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

public class Eldelin_Broker_Api_FormLite_Proxy : SharedObject<Eldelin_Broker_Api_FormLite_Proxy,RemotingThread>, IReferenceTypeProxy, FormLite
{
    private const int PropertyUid_Name = 1;
    private const int PropertyUid_SortKey = 2;

    /// <summary>
    /// Static, so one Event object is shared by every instance of this proxy type; AddHandler and
    /// RemoveHandler pass it along with the handler.
    /// </summary>
    private static Event<Action<FormLite>> __Eldelin_Broker_Api_FormLite_ChangedEvent = new Event<Action<FormLite>>();

    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private string _backing_Name;
    private string _backing_SortKey;

    internal Eldelin_Broker_Api_FormLite_Proxy(IRemotingContext cx, long oid)
    {
        this._cx  = cx;
        this._oid = oid;
    }

    protected override Eldelin_Broker_Api_FormLite_Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_FormLite_Proxy) this.MemberwiseClone();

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
            this.WriteBarrier(false);
            this.Reset();
        }

        int pid;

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
            // Raised after all fields are written, with this proxy as the argument; the initial
            // load raises nothing.
            this.FireEvent<Action<FormLite>>(__Eldelin_Broker_Api_FormLite_ChangedEvent, (h => h(this)));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
        default:
            // With no cases, every event id reaches the default and throws.
            throw new MissingEventException("unknown event id: " + eid);
        }
    }


    event Action<FormLite> FormLite.Changed
    {
        add { this.AddHandler(__Eldelin_Broker_Api_FormLite_ChangedEvent, value); }
        remove { this.RemoveHandler(__Eldelin_Broker_Api_FormLite_ChangedEvent, value); }
    }

    string FormLite.Name
    {
        // Null until a Populate call has set the name, and again after any update that omits it.
        get { return this.Read(self => self._backing_Name); }
    }

    string FormLite.SortKey
    {
        get { return this.Read(self => self._backing_SortKey); }
    }

}
