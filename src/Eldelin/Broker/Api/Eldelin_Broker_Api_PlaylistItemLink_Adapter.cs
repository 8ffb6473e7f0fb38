using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter type for PlaylistItemLink.
    /// </summary>
    public class Eldelin_Broker_Api_PlaylistItemLink_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        ///<summary>Constructor.</summary>
        public Eldelin_Broker_Api_PlaylistItemLink_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
        {
            _cx = cx;
        }

        ///<summary>Create a new PlaylistItemLink.</summary>
        public object Create (long oid)
        {
            return new Zalsabex.Broker.Api.PlaylistItemLink ();
        }

        ///<summary>Populate a PlaylistItemLink using the provided byte buffer.</summary>
        public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            // The loop ends at tag 0. Each case must read exactly what Serialize writes for the
            // same tag.
            Zalsabex.Broker.Api.PlaylistItemLink o = (Zalsabex.Broker.Api.PlaylistItemLink)obj;
            int prop;
            while ((prop = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
                var p = props[prop];
                switch (p.LocalId) {
                    case 1: // playlist_item_id
                    o.PlaylistItemId = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong (r, ref pos);
                    break;
                    case 2: // track
                    // The track and the playlist are both object references resolved through the
                    // context.
                    o.Track = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject (r, ref pos);
                    break;
                    case 3: // playlist
                    o.Playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject (r, ref pos);
                    break;
                    default: // unknown, so skip it. Note that every property still has its length prefix
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }

        ///<summary>Serialize a PlaylistItemLink into the supplied stream.</summary>
        public void Serialize (object obj, global::System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.PlaylistItemLink o = (Zalsabex.Broker.Api.PlaylistItemLink)obj;
            // A playlist item id of 0 is treated as unset and is left out.
            if (o.PlaylistItemId != 0L /* the unique id for the playlist item. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong (o.PlaylistItemId, stream);
            }

            if (o.Track != null /* the track object for reference. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
                // The track is written as a reference through the context. It must pair with the
                // GetObject cast to TrackBase.
                _cx.PutObject (o.Track, stream, false);
            }

            if (o.Playlist != null /* playlist object for reference. */) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
                // The playlist is written as a reference through the context. It pairs with tag 3
                // in Populate.
                _cx.PutObject (o.Playlist, stream, false);
            }

            // The zero tag ends the list, so it must come after all three optional fields.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
        }

        ///<summary>Bind a PlaylistItemLink.</summary>
        public void Bind (object obj)
        {
        }

        ///<summary>Unbind a PlaylistItemLink.</summary>
        public void Unbind (object obj)
        {
        }

        ///<summary>PlaylistItemLink has no methods.</summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos,
                          Base.ResultCallback<byte[]> cb_result)
        {
            cb_result (Base.Status.NotSupported);
        }
    } // End of class Eldelin_Broker_Api_PlaylistItemLink_Adapter
} // End of namespace Eldelin.Broker.Api
