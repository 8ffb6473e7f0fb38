using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;


public class Eldelin_Broker_Api_ImageFeatures_Proxy
:SharedObject<Eldelin_Broker_Api_ImageFeatures_Proxy, RemotingThread>
,IReferenceTypeProxy
,Zalsabex.Broker.Api.ImageFeatures

{
    readonly IRemotingContext _cx;
    readonly long _oid;
    IList<Zalsabex.Broker.Api.Rect> _backing__Eldelin_Broker_Api_ImageFeatures_faces;

    internal Eldelin_Broker_Api_ImageFeatures_Proxy (IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_ImageFeatures_Proxy Copy ()
    {
        Eldelin_Broker_Api_ImageFeatures_Proxy clone = (Eldelin_Broker_Api_ImageFeatures_Proxy)this.MemberwiseClone ();
        return clone;
    }

    IRemotingContext IReferenceTypeProxy.Context
     {
         get { return _cx; }
     }

    long IReferenceTypeProxy.ObjectId
     {
         get { return _oid; }
     }

    internal void Reset ()
    {
        _backing__Eldelin_Broker_Api_ImageFeatures_faces = default(IList<Zalsabex.Broker.Api.Rect>);
    }

    /// <summary>
    /// Uses the same key loop as the accounts proxy: each nonzero key indexes props, LocalId
    /// chooses the field, and unknown ones are skipped. Updates clear the list first but, unlike
    /// Accounts, raise no Changed event.
    /// </summary>
    internal void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial) {
            WriteBarrier (false);
            Reset ();
        }

        int key;
        while ((key = RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping map = props [key];
            
            switch (map.LocalId) {
                // The list is encoded as a version integer and a count, then, for each item, its
                // own version integer followed by the rectangle. With a count of 2, the loop reads
                // two such pairs. A new list is built each time instead of refilling the old one.
                case 1: {
                    int ver = RemotingUtils.ReadInteger (r, ref pos);
                    int sz = RemotingUtils.ReadInteger (r, ref pos);
                    _backing__Eldelin_Broker_Api_ImageFeatures_faces = new List<Zalsabex.Broker.Api.Rect> (sz);
                    for (int i = 0; i < sz; ++i) {
                        int itemver = RemotingUtils.ReadInteger (r, ref pos);
                        var item = ((ICustomValue<Zalsabex.Broker.Api.Rect>)CustomValues.Eldelin_Broker_Api_Rect_CustomValue).Read(r, ref pos);
                        _backing__Eldelin_Broker_Api_ImageFeatures_faces.Add (item);
                    }
                    break;
                }
                default:
                    map.Skip (r, ref pos);
                    break;
            }
        }

    }

    void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        default:
            throw new MissingEventException ("unknown event id: " + eid);
        }
    }

    IList<Zalsabex.Broker.Api.Rect> Zalsabex.Broker.Api.ImageFeatures.Faces
     {
         get { return Read (self => self._backing__Eldelin_Broker_Api_ImageFeatures_faces); }
     }
}
