/*
 * Classifies entity ids by their type byte. For a long id, the type byte is the lowest 8 bits; for
 * a Sooid, it is the Type field. Each long and Sooid overload pulls out that byte and hands it to
 * a byte-based switch, so every category is defined in one place. GetMediaSource maps the
 * streaming-service type bytes to their service and everything else to Local. IsServiceMedia
 * builds on that mapping. The Get...Link helpers parse a string into a long id and wrap it in a
 * link object only when its type byte belongs to the requested category.
 */
using System;
using Base;

namespace Eldelin.Broker.Api
{
    public static class Utils
    {

        /// <summary>
        /// For example, s = 0x1203 has type byte 0x03, and the result depends only on that byte.
        /// </summary>
        public static MediaSource GetMediaSource(long s)
        {
            return Utils.GetMediaSource(Utils.GetSooidType(s));
        }
        public static MediaSource GetMediaSource(Sooid s)
        {
            return Utils.GetMediaSource(s.Type);
        }
        /// <summary>
        /// Streaming counts as service media here, but GetMediaSource(byte) never returns
        /// Streaming. So the byte, long and Sooid overloads return true only for Tidal, Qobuz,
        /// KKBox and Zenvenex types. Only a caller that passes a MediaSource directly can get true
        /// for Streaming.
        /// </summary>
        public static bool IsServiceMedia(MediaSource source)
        {
            switch (source)
            {
                case MediaSource.Tidal:
                case MediaSource.Qobuz:
                case MediaSource.KKBox:
                case MediaSource.Zenvenex:
                case MediaSource.Streaming:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsServiceMedia(long s)
        {
            return Utils.IsServiceMedia(Utils.GetSooidType(s));
        }
        public static bool IsServiceMedia(Sooid s)
        {
            return Utils.IsServiceMedia(s.Type);
        }

        /// <summary>
        /// This goes through the media-source mapping, so any type byte that maps to Local returns
        /// false.
        /// </summary>
        public static bool IsServiceMedia(byte sooidtype)
        {
            return Utils.IsServiceMedia(Utils.GetMediaSource(sooidtype));
        }

        /// <summary>
        /// Any type byte not listed here, including the library and metadata types, maps to Local.
        /// Performance types are listed only for Tidal, Qobuz and KKBox. KKBoxSimilarArtistMix maps
        /// to KKBox and also counts as a playlist in IsPlaylistId.
        /// </summary>
        public static MediaSource GetMediaSource(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.TidalArtist:
                    return MediaSource.Tidal;
                case SooidType.TidalAlbum:
                    return MediaSource.Tidal;
                case SooidType.TidalTrack:
                    return MediaSource.Tidal;
                case SooidType.TidalPlaylist:
                    return MediaSource.Tidal;
                case SooidType.TidalUserPlaylist:
                    return MediaSource.Tidal;
                case SooidType.TidalPerformanceItem:
                    return MediaSource.Tidal;
                case SooidType.QobuzArtist:
                    return MediaSource.Qobuz;
                case SooidType.QobuzAlbum:
                    return MediaSource.Qobuz;
                case SooidType.QobuzTrack:
                    return MediaSource.Qobuz;
                case SooidType.QobuzPlaylist:
                    return MediaSource.Qobuz;
                case SooidType.QobuzPerformance:
                    return MediaSource.Qobuz;
                case SooidType.KKBoxArtist:
                    return MediaSource.KKBox;
                case SooidType.KKBoxAlbum:
                    return MediaSource.KKBox;
                case SooidType.KKBoxTrack:
                    return MediaSource.KKBox;
                case SooidType.KKBoxPlaylist:
                    return MediaSource.KKBox;
                case SooidType.KKBoxPerformance:
                    return MediaSource.KKBox;
                case SooidType.KKBoxSimilarArtistMix:
                    return MediaSource.KKBox;
                case SooidType.ZenvenexArtist:
                    return MediaSource.Zenvenex;
                case SooidType.ZenvenexAlbum:
                    return MediaSource.Zenvenex;
                case SooidType.ZenvenexTrack:
                    return MediaSource.Zenvenex;
                default:
                    return MediaSource.Local;
            }
        }

        /// <summary>
        /// Only Tidal, Qobuz and KKBox have a file format; Zenvenex, Streaming and Local throw.
        /// </summary>
        public static FileFormat StreamingSourceToFileFormat(MediaSource source)
        {
            // Zenvenex counts as service media in IsServiceMedia but has no file format here. A
            // true result from IsServiceMedia therefore does not mean this call will succeed.
            switch (source)
            {
                case MediaSource.Tidal:
                    return FileFormat.Tidal;
                case MediaSource.Qobuz:
                    return FileFormat.Qobuz;
                case MediaSource.KKBox:
                    return FileFormat.KKBox;
                default:
                    throw new InvalidOperationException($"Could not find a valid file format for streaming source '{source}'");
            }
        }

        /// <summary>
        /// The categories can overlap. LibraryArtist passes both this check and IsBrokerId, and
        /// WikipediaArtist appears only in this list.
        /// </summary>
        public static bool IsPerformerId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.Artist:
                case SooidType.TidalArtist:
                case SooidType.QobuzArtist:
                case SooidType.KKBoxArtist:
                case SooidType.ZenvenexArtist:
                case SooidType.LibraryArtist:
                case SooidType.AllMusicArtist:
                case SooidType.GeniusArtist:
                case SooidType.WikiArtist:
                case SooidType.WikipediaArtist:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsTagId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.Tag:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsMixId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.Mix:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// LyricsNxTrack is the only lyrics type that also passes IsBrokerId.
        /// </summary>
        public static bool IsLyricsId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.LyricsTrack:
                case SooidType.LyricsNxTrack:
                case SooidType.LyricsLrcTrack:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Streaming-service performance types such as QobuzPerformance are not in this set, even
        /// though GetMediaSource maps them to a service.
        /// </summary>
        public static bool IsPerformanceId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.Performance:
                case SooidType.LibraryPerformance:
                case SooidType.AllMusicPerformance:
                case SooidType.GeniusPerformance:
                case SooidType.WikiPerformance:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsWorkId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.Work:
                case SooidType.LibraryWork:
                case SooidType.AllMusicWork:
                case SooidType.GeniusWork:
                case SooidType.WikiWork:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsAlbumId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.Album:
                case SooidType.TidalAlbum:
                case SooidType.QobuzAlbum:
                case SooidType.KKBoxAlbum:
                case SooidType.ZenvenexAlbum:
                case SooidType.LibraryAlbum:
                case SooidType.AllMusicAlbum:
                case SooidType.GeniusAlbum:
                case SooidType.WikiAlbum:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsTrackId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.Track:
                case SooidType.TidalTrack:
                case SooidType.QobuzTrack:
                case SooidType.KKBoxTrack:
                case SooidType.ZenvenexTrack:
                case SooidType.LibraryTrack:
                case SooidType.AllMusicTrack:
                case SooidType.GeniusTrack:
                case SooidType.WikiTrack:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The Mix type is not included here; IsMixId checks it separately. KKBoxSimilarArtistMix,
        /// however, does count as a playlist.
        /// </summary>
        public static bool IsPlaylistId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.ExternalSharedPlaylist:
                case SooidType.TidalPlaylist:
                case SooidType.TidalUserPlaylist:
                case SooidType.QobuzPlaylist:
                case SooidType.KKBoxPlaylist:
                case SooidType.KKBoxSimilarArtistMix:
                case SooidType.Playlist:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsChannelId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.PandoraChannel:
                case SooidType.PandoraStation:
                case SooidType.LastFMArtistRadioChannel:
                case SooidType.LastFMTagRadioChannel:
                case SooidType.Channel:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// No streaming-service type appears in this list. Channel, Tag, Playlist, LyricsNxTrack
        /// and the Library types also pass their category checks above.
        /// </summary>
        public static bool IsBrokerId(byte sooidtype)
        {
            switch (sooidtype)
            {
                case SooidType.LibraryAlbum:
                case SooidType.LibraryArtist:
                case SooidType.LibraryTrack:
                case SooidType.Channel:
                case SooidType.Image:
                case SooidType.Tag:
                case SooidType.Playlist:
                case SooidType.History:
                case SooidType.HistoryPlay:
                case SooidType.PlaylistItem:
                case SooidType.HistoryItem:
                case SooidType.Genre:
                case SooidType.LyricsNxTrack:
                case SooidType.Label:
                case SooidType.Bookmark:
                case SooidType.BookmarkItem:
                case SooidType.LibraryWork:
                case SooidType.LibraryPerformance:
                case SooidType.PerformanceItem:
                case SooidType.WorkPart:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The mask keeps the lowest 8 bits whatever the sign. For example, 0x2A05 gives 0x05, and
        /// -1 gives 0xFF.
        /// </summary>
        public static Byte GetSooidType(long s)
        {
            return (Byte)(s & (0xff));
        }

        /// <summary>
        /// Each Sooid overload reads Type directly, while each long overload below masks the low
        /// byte. Both lead to the same byte switch, so a Sooid and a long with the same type byte
        /// are classified alike.
        /// </summary>
        public static bool IsBrokerId(Sooid s)
        {
            return Utils.IsBrokerId(s.Type);
        }

        public static bool IsPerformerId(Sooid s)
        {
            return Utils.IsPerformerId(s.Type);
        }

        public static bool IsAlbumId(Sooid s)
        {
            return Utils.IsAlbumId(s.Type);
        }

        public static bool IsTrackId(Sooid s)
        {
            return Utils.IsTrackId(s.Type);
        }

        public static bool IsWorkId(Sooid s)
        {
            return Utils.IsWorkId(s.Type);
        }

        public static bool IsPerformanceId(Sooid s)
        {
            return Utils.IsPerformanceId(s.Type);
        }

        public static bool IsLyricsId(Sooid s)
        {
            return Utils.IsLyricsId(s.Type);
        }

        public static bool IsChannelId(Sooid s)
        {
            return Utils.IsChannelId(s.Type);
        }

        public static bool IsPlaylistId(Sooid s)
        {
            return Utils.IsPlaylistId(s.Type);
        }

        public static bool IsBrokerId(long s)
        {
            return Utils.IsBrokerId(Utils.GetSooidType(s));
        }

        public static bool IsPerformerId(long s)
        {
            return Utils.IsPerformerId(Utils.GetSooidType(s));
        }

        public static bool IsAlbumId(long s)
        {
            return Utils.IsAlbumId(Utils.GetSooidType(s));
        }

        public static bool IsTrackId(long s)
        {
            return Utils.IsTrackId(Utils.GetSooidType(s));
        }

        public static bool IsWorkId(long s)
        {
            return Utils.IsWorkId(Utils.GetSooidType(s));
        }

        public static bool IsPerformanceId(long s)
        {
            return Utils.IsPerformanceId(Utils.GetSooidType(s));
        }

        public static bool IsChannelId(long s)
        {
            return Utils.IsChannelId(Utils.GetSooidType(s));
        }

        public static bool IsPlaylistId(long s)
        {
            return Utils.IsPlaylistId(Utils.GetSooidType(s));
        }

        public static bool IsLyricsId(long s)
        {
            return Utils.IsLyricsId(Utils.GetSooidType(s));
        }

        /// <summary>
        /// Returns null in three cases: the string is null, it does not parse as a long, or the
        /// parsed id's type byte is not a performer type. For example, a string holding an album id
        /// gives null here but an AlbumLink from GetAlbumLink. The broker is stored without any
        /// check.
        /// </summary>
        public static PerformerBase GetPerformerLink(Broker broker, string linkstring)
        {
            if (linkstring == null)
            {
                return null;
            }
            long rawlink;
            if (Eldelin.Utils.TryParseLong(linkstring, out rawlink) && Utils.IsPerformerId(rawlink))
            {
                return new PerformerLink(broker, rawlink);
            }
            return null;
        }

        /// <summary>
        /// Follows the same steps as GetPerformerLink, but accepts only ids whose type byte passes
        /// IsAlbumId.
        /// </summary>
        public static AlbumBase GetAlbumLink(Broker broker, string linkstring)
        {
            if (linkstring == null)
            {
                return null;
            }
            long rawlink;
            if (Eldelin.Utils.TryParseLong(linkstring, out rawlink) && Utils.IsAlbumId(rawlink))
            {
                return new AlbumLink(broker, rawlink);
            }
            return null;
        }

        /// <summary>
        /// Follows the same steps as GetPerformerLink, but accepts only ids whose type byte passes
        /// IsWorkId.
        /// </summary>
        public static WorkBase GetWorkLink(Broker broker, string linkstring)
        {
            if (linkstring == null)
            {
                return null;
            }
            long rawlink;
            if (Eldelin.Utils.TryParseLong(linkstring, out rawlink) && Utils.IsWorkId(rawlink))
            {
                return new WorkLink(broker, rawlink);
            }
            return null;
        }
    }
}
