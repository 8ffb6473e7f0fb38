/*
 * Mirrors a remote re-identify progress status locally. The remoting layer pushes property values
 * into Populate, which decodes a keyed byte stream into four cached fields and then raises
 * Changed. The interface getters return those cached fields through Read. On updates, Reset runs
 * before decoding, so a field missing from the new snapshot falls back to its default instead of
 * keeping a stale value.
 */
using System;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using ReIdentifyStatus = Zalsabex.Broker.Api.ReIdentifyStatus;

public class Eldelin_Broker_Api_ReIdentifyStatus_Proxy : SharedObject<Eldelin_Broker_Api_ReIdentifyStatus_Proxy, RemotingThread>, IReferenceTypeProxy, ReIdentifyStatus, BackgroundStatusWithProgress, BackgroundStatus {
    static Event<Action<BackgroundStatus>> ChangedEvent = new Event<Action<BackgroundStatus>>();

    readonly IRemotingContext _cx;
    readonly long _oid;

    int _totalitems;
    int _completeditems;
    bool _isinitializing;
    bool _isworking;

    internal Eldelin_Broker_Api_ReIdentifyStatus_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_ReIdentifyStatus_Proxy Copy() {
        return (Eldelin_Broker_Api_ReIdentifyStatus_Proxy)MemberwiseClone();
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset() {
        _totalitems = 0;
        _completeditems = 0;
        _isinitializing = false;
        _isworking = false;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // Only a non-initial snapshot clears old values first and raises Changed at the end; the
        // first fill starts from fresh fields and notifies nobody.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int k;
        // Each entry is a flex-int key followed by its value, and key 0 ends the list. For
        // example, key 3 where props[3].LocalId is 1, followed by integer 10, sets _totalitems to
        // 10.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[k];
            switch (p.LocalId) {
                case 1: _totalitems = RemotingUtils.ReadInteger(r, ref pos); break;
                case 2: _completeditems = RemotingUtils.ReadInteger(r, ref pos); break;
                case 3: _isinitializing = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 4: _isworking = RemotingUtils.ReadBoolean(r, ref pos); break;
                // An unknown local id still consumes its value, so later keys stay aligned with
                // the stream.
                default: p.Skip(r, ref pos); break;
            }
        }
        if (!initial) Fire_ChangedEvent();
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        // No remote events are handled here, so any event id is rejected.
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    event Action<BackgroundStatus> BackgroundStatus.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    int BackgroundStatusWithProgress.TotalItems { get { return Read(self => self._totalitems); } }
    int BackgroundStatusWithProgress.CompletedItems { get { return Read(self => self._completeditems); } }
    bool BackgroundStatus.IsInitializing { get { return Read(self => self._isinitializing); } }
    bool BackgroundStatus.IsWorking { get { return Read(self => self._isworking); } }

    
    void Fire_ChangedEvent() { 
        FireEvent(ChangedEvent, h => h(this));
    }
}
