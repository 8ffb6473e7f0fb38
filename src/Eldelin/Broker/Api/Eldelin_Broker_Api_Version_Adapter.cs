using System;
using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for Version.
    /// </summary>
    public class Eldelin_Broker_Api_Version_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_Version_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new Version.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.Version ();
        }

        ///<summary>Populate a Version using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. Absent fields keep the defaults of the new Version object.
            Zalsabex.Broker.Api.Version o = (Zalsabex.Broker.Api.Version)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // machine_value
                    // The machine value is a plain integer tag. A value of 0 is never sent, see
                    // Serialize.
                    o.MachineValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
                    break;
                    case 2: // branch
                    o.Branch = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    case 3: // display_value
                    o.DisplayValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadString (r, ref pos);
                    break;
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a Version into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.Version o = (Zalsabex.Broker.Api.Version)obj;
            // A machine value of 0 is treated as unset and is omitted.
            if (o.MachineValue != 0 /* a numeric value representing only the version number, for machine reading. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger (o.MachineValue, stream);
            }

            // A null branch or display value is omitted. An empty string is still sent.
            if (o.Branch != null /* a string representing the type of branch this release comes from. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.Branch, stream);
            }

            if (o.DisplayValue != null /* a string representing the version number, for human reading */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString (o.DisplayValue, stream);
            }

            // The zero tag terminates the list that Populate loops over.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a Version.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a Version.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>Version has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_Version_Adapter
} // End of namespace Eldelin.Broker.Api
