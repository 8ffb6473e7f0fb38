/*
 * Client-side proxy for a remote element that holds a selection flag and a FolderItem, identified
 * by a remoting context and an object id. Populate decodes a byte buffer of property entries into
 * the two backing fields. On any call after the initial one, it first calls WriteBarrier and
 * Reset, and afterwards fires Changed. The interface getters read the fields through the inherited
 * Read helper.
 */
using System;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Proxy : SharedObject<Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Proxy, RemotingThread>, IReferenceTypeProxy, VirtualQueryElement<FolderItem>
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private bool _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___isselected;
    private FolderItem _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___data;
    internal Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Proxy(IRemotingContext cx, long oid)
    { 
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Proxy Copy()
    {
        // MemberwiseClone is a shallow copy, so the clone shares the context, object id and
        // FolderItem reference.
        var h = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Proxy) MemberwiseClone();
        return h;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Sets both cached properties back to their defaults, so a property missing from a later
    /// update does not keep its old value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___isselected = default(bool);
        _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___data = default(FolderItem);
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // An initial population skips the barrier, the reset and the Changed event.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int id;
        // Each entry is a flex-encoded index into props followed by that property's value, and an
        // index of 0 ends the list. For example, entries 1, then a bool, then 0 set only the
        // selection flag.
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var pm = props[id];
            // Dispatch uses the mapping's LocalId, not the wire index, and Skip still advances pos
            // past values with unhandled ids.
            switch (pm.LocalId)
            {
                case 1:
                     _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___isselected =  RemotingUtils.ReadBoolean(r, ref pos); 
                    break;
                case 2:
                     _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___data =  (global::Zalsabex.Broker.Api.FolderItem)_cx.GetObject(r, ref pos); 
                    break;
                default:
                    pm.Skip(r, ref pos);
                    break;
            }
        }
        if (!initial)
        {
            // Handlers receive this proxy itself as the changed element.
            FireEvent(_event_Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Changed, h => h(this)); 
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No event ids are handled here, so every id throws.
        switch (eid)
        {
            default: 
                throw new MissingEventException("unknown event id: " + eid);
        }
    }
    event Action<VirtualQueryElement<FolderItem>> VirtualQueryElement<FolderItem>.Changed
    {
        add { AddHandler(_event_Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Changed, value); }
        remove { RemoveHandler(_event_Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Changed, value); }
    }
    bool VirtualQueryElement<FolderItem>.IsSelected {get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___isselected); }}
    Zalsabex.Broker.Api.FolderItem VirtualQueryElement<FolderItem>.Data {get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___data); }}
    /// <summary>
    /// This one static Event is the key for adding, removing and firing Changed handlers on every
    /// instance.
    /// </summary>
    static Event<Action<VirtualQueryElement<FolderItem>>> _event_Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Changed = new Event<Action<VirtualQueryElement<FolderItem>>>();
}
