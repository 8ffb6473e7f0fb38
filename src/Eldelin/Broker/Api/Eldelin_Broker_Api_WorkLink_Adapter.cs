using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for WorkLink.
    /// </summary>
    public class Eldelin_Broker_Api_WorkLink_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_WorkLink_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new WorkLink.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.WorkLink ();
        }

        ///<summary>Populate a WorkLink using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. Unknown tags are skipped using their length prefix.
            Zalsabex.Broker.Api.WorkLink o = (Zalsabex.Broker.Api.WorkLink)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // work_id
                    o.WorkId = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong (r, ref pos);
                    break;
                    case 2: // broker
                    // The broker is resolved through the remoting context. This case must mirror
                    // PutObject in Serialize.
                    o.Broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject (r, ref pos);
                    break;
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a WorkLink into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.WorkLink o = (Zalsabex.Broker.Api.WorkLink)obj;
            // A work id of 0 is not sent, so 0 and absent look the same to the reader.
            if (o.WorkId != 0L /* the unique id for the work. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong (o.WorkId, stream);
            }

            if (o.Broker != null /* the broker that owns the work. this may be null for some objects not owned by a broker. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                // The broker is sent as an object reference through the context rather than as its
                // fields.
                _cx.PutObject (o.Broker, stream, false);
            }

            // The zero tag closes the property list that Populate loops over.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a WorkLink.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a WorkLink.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>WorkLink has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_WorkLink_Adapter
} // End of namespace Eldelin.Broker.Api
