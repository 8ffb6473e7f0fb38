/*
 * Adapts ExternalVolumeControl for remoting in the same shape as the source-control adapter.
 * Create wraps a remote object id in a proxy, Populate delegates decoding to it, and Serialize
 * writes UniqueId, DisplayName, ExtensionDisplayName and ExtensionPublisher under tags 1 to 4 and
 * then a closing 0. A string is omitted only when it is null. Call handles no method ids and
 * always throws.
 */
using System;
using System.IO;
using Base;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_ExternalVolumeControl_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        public Eldelin_Broker_Api_ExternalVolumeControl_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid) {
            return new Eldelin_Broker_Api_ExternalVolumeControl_Proxy(_cx, oid);
        }

        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            var h = (Eldelin_Broker_Api_ExternalVolumeControl_Proxy)obj;
            h.Populate(props, initial, r, ref pos);
        }

        public void Serialize(object obj, Stream stream) {
            var h = (Zalsabex.Broker.Api.ExternalVolumeControl)obj;
            // For example, a value with only UniqueId and DisplayName set writes tag 1, the id
            // string, tag 2, the name string, and then tag 0.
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
            // The terminating tag is written even when every field was null, so an empty object
            // still produces a single 0.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {}

        public void Unbind(object obj) {}

        /// <summary>
        /// The cast runs before the throw, so a wrong object type surfaces as InvalidCastException
        /// rather than MissingMethodException.
        /// </summary>
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            var h = (Zalsabex.Broker.Api.ExternalVolumeControl)obj;
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
