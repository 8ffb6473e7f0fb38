/*
 * Lets the remoting layer handle VirtualQueryElement<HistoryPlay> values. Create wraps a remote
 * object id in a proxy, Populate hands incoming property bytes to that proxy, and Serialize writes
 * the value's fields as tag-prefixed entries. Bind and Unbind do nothing, and Call rejects every
 * method id.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
namespace Eldelin.Broker.Remoting {
    /// <summary>
    /// This is an adapter for type Eldelin.Broker.Api.VirtualQueryElement<Eldelin.Broker.Api.HistoryPlay>
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        
        /// <summary>
        /// Set once in the constructor; passed to every proxy this adapter creates and used by
        /// Serialize to write the Data object.
        /// </summary>
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        
        public Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
            this._cx = cx;
        }
        
        /// <summary>
        /// Each call returns a new proxy for the given oid rather than reusing an existing one.
        /// </summary>
        public object Create(long oid) {
            return new Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy(_cx, oid);
        }
        
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            // The cast throws InvalidCastException unless obj is this proxy type. pos is passed by
            // ref, so the reading position reached inside the proxy carries back to the caller.
            Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy __obj = ((Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy)(obj));
            __obj.Populate(props, initial, r, ref pos);
        }
        
        public void Serialize(object obj, System.IO.Stream stream) {
            Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> __obj = ((Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)(obj));
            // A field is written only when it differs from its default. Tag 1 and the flag are
            // written when IsSelected is true, and tag 2 and the object when Data is non-null. For
            // example, an unselected element with Data set writes tag 2, the object, then 0.
            if ((__obj.IsSelected != false)) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(__obj.IsSelected, stream);
            }
            if ((__obj.Data != null)) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                _cx.PutObject(__obj.Data, stream, false);
            }
            // Tag 0 ends the field list, so it is written even when no field was written.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
        }
        
        public void Bind(object obj) {
        }
        
        public void Unbind(object obj) {
        }
        
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> __obj = ((Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)(obj));
            // The switch has only a default case, so every call throws MissingMethodException
            // naming the id.
            switch (methodid) {
                default:
                    throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
            }
        }
    }
}
