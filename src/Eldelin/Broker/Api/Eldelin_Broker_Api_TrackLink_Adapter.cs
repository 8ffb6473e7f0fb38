using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for TrackLink.
    /// </summary>
    public class Eldelin_Broker_Api_TrackLink_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_TrackLink_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new TrackLink.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.TrackLink ();
        }

        ///<summary>Populate a TrackLink using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. Tags not handled here are skipped using their length prefix.
            Zalsabex.Broker.Api.TrackLink o = (Zalsabex.Broker.Api.TrackLink)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // track_id
                    o.TrackId = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong (r, ref pos);
                    break;
                    case 2: // broker
                    // The broker is an object reference that the remoting context resolves.
                    o.Broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject (r, ref pos);
                    break;
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a TrackLink into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.TrackLink o = (Zalsabex.Broker.Api.TrackLink)obj;
            // A track id of 0 is not written, so the reader keeps 0.
            if (o.TrackId != 0L /* the unique id for the track. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong (o.TrackId, stream);
            }

            if (o.Broker != null /* the broker that owns the track. this may be null for some objects not owned by a broker. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                // The broker goes out as a reference through the context, matching GetObject in
                // Populate.
                _cx.PutObject (o.Broker, stream, false);
            }

            // The terminator lets Populate stop reading this object.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a TrackLink.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a TrackLink.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>TrackLink has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_TrackLink_Adapter
} // End of namespace Eldelin.Broker.Api
