using System;
using System.IO;
using Base;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter for ExternalVolumeControl. Its property set and field numbers 1 to 4 match
    /// ExternalSourceControl, but the two are separate types and are cast separately.
    /// </summary>
    public class Eldelin_Broker_Api_ExternalVolumeControl_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
        private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

        public Eldelin_Broker_Api_ExternalVolumeControl_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid) {
            return new Eldelin_Broker_Api_ExternalVolumeControl_Proxy(_cx, oid);
        }

        public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            var h = (Eldelin_Broker_Api_ExternalVolumeControl_Proxy)obj;
            h.Populate(props, initial, r, ref pos);
        }

        /// <summary>
        /// Strings are written only when non-null, followed by the 0 terminator. Field numbers must
        /// stay in step with the proxy's Populate on the other side.
        /// </summary>
        public void Serialize(object obj, Stream stream) {
            var h = (Eldelin.Broker.Api.ExternalVolumeControl)obj;
            if (h.UniqueId != null) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(h.UniqueId, stream);
            }
            if (h.DisplayName != null) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(h.DisplayName, stream);
            }
            if (h.ExtensionDisplayName != null) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(h.ExtensionDisplayName, stream);
            }
            if (h.ExtensionPublisher != null) {
                Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(h.ExtensionPublisher, stream);
            }
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {}

        public void Unbind(object obj) {}

        /// <summary>
        /// Every method id throws MissingMethodException, and cb_result is left uncalled.
        /// </summary>
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            var h = (Eldelin.Broker.Api.ExternalVolumeControl)obj;
            throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
