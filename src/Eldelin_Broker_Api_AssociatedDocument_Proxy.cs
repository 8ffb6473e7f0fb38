/*
 * Client-side proxy for a remote AssociatedDocument, identified by a context and an object id. The
 * adapter's Populate feeds it property updates, which are stored in a backing field. The AuxFile
 * getter reads that field through the SharedObject Read helper.
 */
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_AssociatedDocument_Proxy : SharedObject<Eldelin_Broker_Api_AssociatedDocument_Proxy,Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Eldelin.Broker.Api.AssociatedDocument {
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    internal Eldelin_Broker_Api_AssociatedDocument_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_AssociatedDocument_Proxy Copy() {
        Eldelin_Broker_Api_AssociatedDocument_Proxy copy = (Eldelin_Broker_Api_AssociatedDocument_Proxy)this.MemberwiseClone();
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId {
        get { return _oid; }
    }

    private Zalsabex.Broker.Api.AuxFile _backing__Eldelin_Broker_Api_AssociatedDocument_auxfile;

    /// <summary>
    /// Clearing matters because senders omit a null AuxFile. An update without property 1 must
    /// therefore leave the field null rather than keep the old value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_AssociatedDocument_auxfile = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // A fresh proxy already has null fields, so only later updates need the write barrier and
        // the reset before the stream is read.
        if (!initial) {
            this.WriteBarrier(false);
            Reset();
        }
        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // Each incoming id indexes props to find the local id. Unknown properties are skipped,
            // which keeps the read position aligned.
            PropertyMapping mapping = props[id];
            switch (mapping.LocalId) {
                case 1: {
                    _backing__Eldelin_Broker_Api_AssociatedDocument_auxfile = (Zalsabex.Broker.Api.AuxFile)_cx.GetObject(r, ref pos);
                    break;
                }
                default: {
                    mapping.Skip(r, ref pos);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Any event id is rejected with an exception.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid);
    }

    Zalsabex.Broker.Api.AuxFile Eldelin.Broker.Api.AssociatedDocument.AuxFile {
        get { return this.Read(self => self._backing__Eldelin_Broker_Api_AssociatedDocument_auxfile); }
    }
}
