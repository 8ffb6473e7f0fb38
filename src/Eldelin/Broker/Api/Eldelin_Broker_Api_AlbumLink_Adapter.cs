using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for AlbumLink.
    /// </summary>
    public class Eldelin_Broker_Api_AlbumLink_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_AlbumLink_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new AlbumLink.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.AlbumLink ();
        }

        ///<summary>Populate a AlbumLink using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. An object with no fields set still needs that terminator.
            Zalsabex.Broker.Api.AlbumLink o = (Zalsabex.Broker.Api.AlbumLink)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // album_id
                    o.AlbumId = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong (r, ref pos);
                    break;
                    case 2: // broker
                    // The broker arrives as an object reference that the remoting context
                    // resolves, not as an inline value.
                    o.Broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject (r, ref pos);
                    break;
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a AlbumLink into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.AlbumLink o = (Zalsabex.Broker.Api.AlbumLink)obj;
            // An id of 0 is treated as unset and is not written, so the reader keeps its default
            // of 0.
            if (o.AlbumId != 0L /* the unique id for the album. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong (o.AlbumId, stream);
            }

            if (o.Broker != null /* the broker that owns the album. this may be null for some objects not owned by a broker. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                // The broker is written through the context as a reference, which must match the
                // GetObject read in Populate.
                _cx.PutObject (o.Broker, stream, false);
            }

            // The terminator must follow every property, or Populate would read past the end of
            // this object.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a AlbumLink.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a AlbumLink.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>AlbumLink has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_AlbumLink_Adapter
} // End of namespace Eldelin.Broker.Api
