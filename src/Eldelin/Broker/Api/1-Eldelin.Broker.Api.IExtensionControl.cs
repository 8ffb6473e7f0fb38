/*
 * Adapts ExternalSourceControl for remoting. Create makes a proxy for a remote object id, Populate
 * lets that proxy decode its own state, and Serialize writes the four string fields as tag-value
 * pairs ending in tag 0. Null strings are skipped, but an empty string is still written because
 * only null is tested. No remote method is handled, so Call always throws after the cast.
 */
using System;
using System.IO;
using Base;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_ExternalSourceControl_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        public Eldelin_Broker_Api_ExternalSourceControl_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid) {
            return new Eldelin_Broker_Api_ExternalSourceControl_Proxy(_cx, oid);
        }

        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            var h = (Eldelin_Broker_Api_ExternalSourceControl_Proxy)obj;
            h.Populate(props, initial, r, ref pos);
        }

        public void Serialize(object obj, Stream stream) {
            var h = (Zalsabex.Broker.Api.ExternalSourceControl)obj;
            // Tags 1 to 4 follow the field order, and each present string is written with
            // WriteString right after its tag.
            if (h.UniqueId != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.UniqueId, stream);
            }
            if (h.DisplayName != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.DisplayName, stream);
            }
            if (h.ExtensionDisplayName != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.ExtensionDisplayName, stream);
            }
            if (h.ExtensionPublisher != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.ExtensionPublisher, stream);
            }
            // Tag 0 closes the field list.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {}

        public void Unbind(object obj) {}

        /// <summary>
        /// Any method id ends in MissingMethodException, and an object of the wrong type fails
        /// earlier at the cast.
        /// </summary>
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            var h = (Zalsabex.Broker.Api.ExternalSourceControl)obj;
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
