/*
 * Members are numbered implicitly from Audio_MP3 = 0 in declaration order, so Audio_Universal is
 * 14 and Playlist_KKBox is 30; inserting a member anywhere but the end renumbers every member
 * after it.
 */
namespace Eldelin.Storage
{
    public enum MediaFileType
    {
        Audio_MP3 = 0,
        Audio_Dsf,
        Audio_Dff,
        Audio_MP4,
        Audio_Flac,
        Audio_Wav,
        Audio_Ogg,
        Audio_Aiff,
        Audio_Wma,
        Image_Jpeg,
        Image_Png,
        Image_Tiff,
        Image_Bmp,
        Image_Gif,
        Audio_Universal,
        Audio_Spotify,
        Audio_Rara,
        Playlist_FileKeyList,
        Playlist_MediaIdList,
        Playlist_Basic,
        Playlist_Eldelin,
        Tag_FileKeyList,
        Audio_Tidal, // Tidal stream
        Playlist_Tidal,
        Document_Pdf,
        Skipped_File,
        Unknown_File,
        Audio_Qobuz, // Qobuz stream
        Playlist_Qobuz,
        Audio_KKBox, // KKBox stream
        Playlist_KKBox
    }
}
