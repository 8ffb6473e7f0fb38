using System.Runtime.CompilerServices;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;


/// <summary>
/// Represents a SonarworksSRProfile.
/// </summary>
public class Eldelin_Broker_Api_SonarworksSRProfile_Proxy: Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SonarworksSRProfile_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.SonarworksSRProfile {

    /// <summary>
    /// The reference to the remoting context the object is mapped into.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// The object id this is mapped to in the context.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// The cached value of the Name property.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_SonarworksSRProfile_name;

    /// <summary>
    /// Creates an instance.
    /// </summary>
    /// <param name="cx">The remoting context the object is mapped into.</param>
    /// <param name="oid">The object id this is mapped to in the context.</param>
    internal Eldelin_Broker_Api_SonarworksSRProfile_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx,long oid) { _cx=cx; _oid=oid; }

    /// <summary>
    /// Creates a writable copy of this object's state.
    /// </summary>
    /// <returns>A copy of this object's state.</returns>
    protected override Eldelin_Broker_Api_SonarworksSRProfile_Proxy Copy() {
        // A shallow copy is enough because the only cached state is a string reference; the
        // context and object id carry over unchanged.
        Eldelin_Broker_Api_SonarworksSRProfile_Proxy h=(Eldelin_Broker_Api_SonarworksSRProfile_Proxy)MemberwiseClone();
        return h;
    }

    /// <summary>
    /// Gets the remoting context the object is mapped into.
    /// </summary>
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }

    /// <summary>
    /// Gets the remoting context's id the object is mapped to.
    /// </summary>
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Resets this to a state where we don't know anything about the remote object's state.
    /// </summary>
    internal void Reset() {
        // Null stands for a name that has not been received yet.
        _backing__Eldelin_Broker_Api_SonarworksSRProfile_name = default;
    }

    /// <summary>
    /// Copy isn't readonly in this case; a diff isn't enough, we need the full data and this is an easy way to get it.  But we don't
    /// want to do all the notification for that which is unnecessary overkill.
    /// </summary>
    /// <param name="props">The properties.</param>
    /// <param name="initial">True if initial.</param>
    /// <param name="r">The bytes we are reading.</param>
    /// <param name="pos">The position in the bytes we are reading.</param>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,bool initial,byte[] r,ref int pos) {
        if (!initial) {
            // On a refresh the state is made writable before the cached name is cleared, so the
            // update does not act on the shared instance directly.
            WriteBarrier(false);
            // A refresh carries the full state, so old values are dropped first; a property absent
            // from the data ends up null rather than stale.
            Reset();
        }
        int h;
        // A zero field handle ends the property list, so an empty list leaves every cached value
        // at its reset state; a nonzero handle indexes props, so it must fall inside that array.
        while ((h=Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r,ref pos))!=0) {
            Zalsabex.Broker.Remoting.PropertyMapping p=props[h];
            switch (p.LocalId) {
                case 1: {
                    // The name is stored without raising any change notification.
                    _backing__Eldelin_Broker_Api_SonarworksSRProfile_name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
                    break;
                }
                default: {
                    // Properties without a local mapping are still read past, which keeps pos
                    // aligned for the fields that follow.
                    p.Skip(r,ref pos);
                    break;
                }
            }
        }
        if (!initial) {
        }
    }

    /// <summary>
    /// Notifies of an event by id with the event encoded in the bytes.
    /// </summary>
    /// <param name="eid">The remote's id of the event.</param>
    /// <param name="r">The bytes to read the event from.</param>
    /// <param name="pos">The position in the bytes to read the event from.</param>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos) {
        int h;
        switch (eid) {
            default: {
                // No events are declared for this type, so every id is rejected and the bytes at
                // pos are left unread.
                throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
            }
        }
    }

    /// <summary>
    /// Property value accessors.
    /// </summary>
    string Zalsabex.Broker.Api.SonarworksSRProfile.Name { get { return Read((self)=> self._backing__Eldelin_Broker_Api_SonarworksSRProfile_name); } }

}
