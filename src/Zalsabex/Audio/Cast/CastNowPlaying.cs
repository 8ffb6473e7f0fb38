/*
 * Builds Cast music track metadata from loose now-playing text fields and an image URL. It caps
 * oversized text, drops blank values and returns no metadata when nothing usable remains.
 */
using System.Collections.Generic;

namespace Zalsabex.Audio.Cast
{
    public static class CastNowPlaying
    {
        public const int MaxFieldLength = 1024;
        public const int MaxUrlLength = 2048;

        /// <summary>
        /// Null or strings of at most 1024 chars come back unchanged. Longer ones are cut to 1024,
        /// or to 1023 when index 1023 holds a high surrogate, so a pair is never split. For
        /// example, 1500 chars with a high surrogate at 1023 give 1023.
        /// </summary>
        public static string? Cap(string? s)
        {
            if (s is null || s.Length <= MaxFieldLength) return s;
            int cut = char.IsHighSurrogate(s[MaxFieldLength - 1]) ? MaxFieldLength - 1 : MaxFieldLength;
            return s.Substring(0, cut);
        }

        public static CastMediaChannel.MusicTrackMediaMetadata? Build(string? title, string? artist, string? album, string? albumArtist, string? composer, string? imageUrl)
        {
            string? OrNull(string? s) => string.IsNullOrWhiteSpace(s) ? null : Cap(s);
            title = OrNull(title); artist = OrNull(artist); album = OrNull(album);
            albumArtist = OrNull(albumArtist); composer = OrNull(composer);
            // Unlike the text fields, an image URL is not truncated: one longer than 2048 chars is
            // discarded entirely.
            imageUrl = string.IsNullOrWhiteSpace(imageUrl) || imageUrl.Length > MaxUrlLength ? null : imageUrl;

            // Returns null when every field ended up null after blank removal.
            if (title is null && artist is null && album is null && albumArtist is null && composer is null && imageUrl is null) return null;

            return new CastMediaChannel.MusicTrackMediaMetadata
            {
                Title = title, Artist = artist, AlbumName = album, AlbumArtist = albumArtist, Composer = composer,
                Images = imageUrl is null ? null : new List<CastMediaChannel.Image> { new() { Url = imageUrl } }
            };
        }
    }
}
