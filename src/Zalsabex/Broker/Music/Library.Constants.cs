/*
 * Keeps the library's fixed version numbers and the display names for an unknown album, an unknown
 * artist and various artists, along with an internal counter that starts at zero.
 */
using Eldelin.Msg.Common;
using Zalsabex.Broker.Music;
using MessagePack;
using Zalsabex.Kv;
using f = MessagePack.MessagePackSerializer;
using Eldelin.Msg;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Music
{
    public partial class Library
    {
        internal int _clump_count = 0;
        public const int ClumpingVersion = 77;
        public const int TrackComputeVersion = 35;
        private const string UnknownAlbumString = @"Unknown Album";
        private const string UnknownPerformerString = @"Unknown Artist";
        private const string VariousArtistsString = @"Various Artists";
    }
}
