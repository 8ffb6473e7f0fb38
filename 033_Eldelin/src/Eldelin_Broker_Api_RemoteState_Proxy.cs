public class Eldelin_Broker_Api_RemoteState_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_RemoteState_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.RemoteState {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_RemoteState_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_RemoteState_Proxy Copy() {
        Eldelin_Broker_Api_RemoteState_Proxy h = (Eldelin_Broker_Api_RemoteState_Proxy)(object)base.MemberwiseClone();
        return h;
    }
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }
    internal void Reset() {
    }
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // A later update takes the write barrier and resets first, while the initial fill skips
        // both.
        if (!initial) {
            base.WriteBarrier(false);
            Reset();
        }
        int h;
        // Property indexes are read until a zero terminator, so index 0 never names a property and
        // an empty update is just one zero.
        while ((h = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[h];
            // Each value is skipped rather than stored, since the proxy keeps no state beyond its
            // context and object id.
            p.Skip(r, ref pos);
        }
    }
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        // No events are defined for this type, so any event id fails.
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
    }
}
