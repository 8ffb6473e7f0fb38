/*
 * Turns a Tidal string id into a Sooid by pairing it with a fixed type byte for its kind: track,
 * album, playlist, mix, user or performer. It also turns the same pair into a long through
 * TinySooid.Get. For each kind, the Sooid method and the long-id method use the same constant, so
 * both forms come from the same Sooid for a given string.
 */
namespace Eldelin.Broker.Tidal
{
    public static class TidalUtils
    {
        /// <summary>
        /// Six distinct bytes. They keep, for example, a track and an album that share a string id
        /// from producing Sooids with the same type byte.
        /// </summary>
        const byte TidalMixType = 165;
        const byte TidalAlbumType = 166;
        const byte TidalPerformerType = 167;
        const byte TidalTrackType = 168;
        const byte TidalPlaylistType = 169;
        const byte TidalUserType = 170;

        public static Sooid ToTidalTrackSooid(this string s)
        {
            return new Sooid(TidalTrackType, s);
        }

        public static Sooid ToTidalAlbumSooid(this string s)
        {
            return new Sooid(TidalAlbumType, s);
        }

        public static Sooid ToTidalPlaylistSooid(this string s)
        {
            return new Sooid(TidalPlaylistType, s);
        }

        public static Sooid ToTidalMixSooid(this string s)
        {
            return new Sooid(TidalMixType, s);
        }

        public static Sooid ToTidalUserSooid(this string s)
        {
            return new Sooid(TidalUserType, s);
        }

        public static Sooid ToTidalPerformerSooid(this string s)
        {
            return new Sooid(TidalPerformerType, s);
        }

        /// <summary>
        /// Builds the same Sooid as ToTidalTrackSooid and lets TinySooid.Get map it to a long. The
        /// other To...Id methods follow the same pattern with their own type byte.
        /// </summary>
        public static long ToTidalTrackId(this string s)
        {
            return TinySooid.Get(new Sooid(TidalTrackType, s));
        }

        public static long ToTidalAlbumId(this string s)
        {
            return TinySooid.Get(new Sooid(TidalAlbumType, s));
        }

        public static long ToTidalPlaylistId(this string s)
        {
            return TinySooid.Get(new Sooid(TidalPlaylistType, s));
        }

        public static long ToTidalMixId(this string s)
        {
            return TinySooid.Get(new Sooid(TidalMixType, s));
        }

        public static long ToTidalUserId(this string s)
        {
            return TinySooid.Get(new Sooid(TidalUserType, s));
        }

        public static long ToTidalPerformerId(this string s)
        {
            return TinySooid.Get(new Sooid(TidalPerformerType, s));
        }
    }
}
