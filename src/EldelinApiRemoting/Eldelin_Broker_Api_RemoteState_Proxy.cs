/// <summary>
/// Stands in locally for a remote RemoteState object, identified by the context and id it was
/// created with. It has no fields to fill, so Populate only moves the read position past each
/// listed property until a zero marker. Every event is rejected.
/// </summary>
public class Eldelin_Broker_Api_RemoteState_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_RemoteState_Proxy, Eldelin.Broker.RemotingThread>, Eldelin.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.RemoteState {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_RemoteState_Proxy(Eldelin.Broker.Remoting.IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_RemoteState_Proxy Copy() {
        Eldelin_Broker_Api_RemoteState_Proxy h = (Eldelin_Broker_Api_RemoteState_Proxy)(object)base.MemberwiseClone();
        return h;
    }
    Eldelin.Broker.Remoting.IRemotingContext Eldelin.Broker.Remoting.IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long Eldelin.Broker.Remoting.IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }
    internal void Reset() {
    }
    internal void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // Only later updates run the write barrier and the empty Reset; the first fill works on a
        // fresh proxy.
        if (!initial) {
            base.WriteBarrier(false);
            Reset();
        }
        int h;
        while ((h = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // Each nonzero value indexes props, e.g. 3 selects props[3], whose Skip advances pos
            // past that value; an index past the array throws.
            Eldelin.Broker.Remoting.PropertyMapping p = props[h];
            p.Skip(r, ref pos);
        }
    }
    void Eldelin.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new Eldelin.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
    }
}
