using System;
using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for HistoryPlayLink.
    /// </summary>
    public class Eldelin_Broker_Api_HistoryPlayLink_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_HistoryPlayLink_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new HistoryPlayLink.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.HistoryPlayLink ();
        }

        ///<summary>Populate a HistoryPlayLink using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. The broker id and the broker object travel as separate tags.
            Zalsabex.Broker.Api.HistoryPlayLink o = (Zalsabex.Broker.Api.HistoryPlayLink)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // broker_id
                    // The broker id is a Guid value, while tag 3 carries the broker object itself.
                    // Either one may be present without the other.
                    o.BrokerId = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid (r, ref pos);
                    break;
                    case 2: // history_play_id
                    o.HistoryPlayId = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong (r, ref pos);
                    break;
                    case 3: // broker
                    o.Broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject (r, ref pos);
                    break;
                    case 4: // track_base
                    o.TrackBase = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject (r, ref pos);
                    break;
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a HistoryPlayLink into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.HistoryPlayLink o = (Zalsabex.Broker.Api.HistoryPlayLink)obj;
            // An all-default Guid counts as unset and is not written.
            if (o.BrokerId != new global::System.Guid () /* the broker that own this object. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid (o.BrokerId, stream);
            }

            // A history play id of 0 is left out.
            if (o.HistoryPlayId != 0L /* a unique id for the history play instance. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong (o.HistoryPlayId, stream);
            }

            if (o.Broker != null /* the actual broker. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
                // The broker is written as a reference through the context. It pairs with tag 3 in
                // Populate.
                _cx.PutObject (o.Broker, stream, false);
            }

            if (o.TrackBase != null /* the track object. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (4, stream);
                // The track is written as a reference through the context and read back as
                // TrackBase.
                _cx.PutObject (o.TrackBase, stream, false);
            }

            // The zero tag closes the list, so it must always be written last.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a HistoryPlayLink.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a HistoryPlayLink.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>HistoryPlayLink has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_HistoryPlayLink_Adapter
} // End of namespace Eldelin.Broker.Api
