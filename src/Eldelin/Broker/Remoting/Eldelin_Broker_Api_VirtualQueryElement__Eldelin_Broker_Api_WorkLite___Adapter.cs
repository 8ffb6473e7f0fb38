/*
 * Converts a VirtualQueryElement<WorkLite> for remoting. Create and Populate build and fill a
 * proxy keyed by object id, while Serialize writes the real object's fields to a stream as tagged
 * entries. The type exposes no remote methods or events, so Bind and Unbind do nothing and Call
 * rejects every method id.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Remoting {
    #region Adapters
    public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Adapter : ITypeAdapter {
        private readonly IRemotingContext _cx;
        public Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Adapter(IRemotingContext cx) { _cx = cx; }
        public object Create(long oid) { return new Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Proxy(_cx, oid); }
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Proxy p = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Proxy)obj;
            p.Populate(props, initial, r, ref pos); }
        /// <summary>
        /// Each field is written as its tag number followed by its value, and only when it differs
        /// from its default. A false IsSelected or a null Data is therefore simply absent, and a
        /// reader must treat a missing tag as the default.
        /// </summary>
        public void Serialize(object obj, Stream stream) {
            Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite> p = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)obj;
            if (p.IsSelected != default(System.Boolean)) {
                RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteBoolean(p.IsSelected, stream); }
            if (p.Data != null) {
                RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(p.Data, stream, false); }
            // Tag 0 ends the field list.
            RemotingUtils.WriteFlexInt(0, stream); }
        public void Bind(object obj) { }
        public void Unbind(object obj) { }
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite> p = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)obj;
            switch (methodid) {
                default:
                    throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid); } }
    }
    #endregion
}
