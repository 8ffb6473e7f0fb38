/*
 * Static helpers for importing media into a music database. They sort storage file types into
 * audio, image, document, playlist and tag groups, and build image or document property records
 * from a file's string tags. They also map a track's format tag to a file format and read image
 * bytes on a worker thread. The aux-file methods all rely on IsImageFileType and
 * IsDocumentFileType, so they agree on which types count as images or documents. Numeric tags are
 * stored as strings and are parsed through the TryGetValue extension below.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex;
using Zalsabex.Storage;

namespace Zalsabex.Broker.Music
{
    static class ImportUtils
    {
        public static string CurrentTime
        {
            // Uses the current culture's short date and time patterns, so the text depends on the
            // machine's locale.
            get { DateTime now = DateTime.Now; return now.ToShortDateString() + " " + now.ToShortTimeString(); }
        }

        /// <summary>
        /// Returns the most frequent element, counting in a single pass. Empty input returns
        /// default(T). A null element makes the dictionary lookup throw.
        /// </summary>
        public static T Mode<T>(IEnumerable<T> e)
        {
            Dictionary<T, int> frequencies = new Dictionary<T, int>();
            int currentBestIterations = 0;
            T currentBestVal = default(T);

            foreach (T key in e)
            {
                int valueOut;
                if (frequencies.TryGetValue(key, out valueOut))
                    valueOut = frequencies[key] = valueOut + 1;
                else
                    valueOut = frequencies[key] = 1;

                // The test is strictly greater, so on a tie the element that reached the count
                // first wins. For [a, b, b, a]: a reaches 1, b reaches 2, then a reaches 2 but
                // does not exceed it, so the result is b.
                if (valueOut > currentBestIterations)
                {
                    currentBestIterations = valueOut;
                    currentBestVal = key;
                }
            }
            return currentBestVal;
        }

        /// <summary>
        /// Reads a tag as an integer. It succeeds only if the key is present and its string parses
        /// through Utils.TryParseInt. Otherwise value is 0 and the result is false.
        /// </summary>
        public static bool TryGetValue<K>(this MultiDictionary<K, string> dict, K key, out int value)
        {
            string rawValue;
            if (dict.TryGetValue(key, out rawValue) && Utils.TryParseInt(rawValue, out value)) return true;
            value = 0;
            return false;
        }

        /// <summary>
        /// Returns null for any type that is not a document. A document type with no case in the
        /// switch throws ArgumentException.
        /// </summary>
        public static MusicDb.AuxFileDocumentProperties GetAuxFileDocumentProperties(Zalsabex.Storage.MediaFile file)
        {
            if (IsDocumentFileType(file.Type))
            {
                switch(file.Type)
                {
                    case MediaFileType.Document_Pdf:
                        return new MusicDb.AuxFileDocumentProperties{
                            Format = "Pdf"
                        };
                    default:
                        throw new ArgumentException("invalid image file");
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for non-image types. For an image, all four tags must be present, and
        /// width, height and bpp must parse as integers. The &amp;&amp; chain stops at the first
        /// tag that fails, and then ArgumentException is thrown.
        /// </summary>
        public static MusicDb.AuxFileImageProperties GetAuxFileImageProperties(Zalsabex.Storage.MediaFile file)
        {
            if (IsImageFileType(file.Type))
            {
                int width;
                int height;
                int bpp;
                string format;
                if (file.Tags.TryGetValue("image_format", out format) &&
                    file.Tags.TryGetValue("width", out width) &&
                    file.Tags.TryGetValue("height", out height) &&
                    file.Tags.TryGetValue("bpp", out bpp))
                    return new MusicDb.AuxFileImageProperties{
                        Format = format,
                        Width = width,
                        Height = height,
                        Bpp = bpp
                    };
                else
                    throw new ArgumentException("invalid image file");
            }
            return null;
        }

        /// <summary>
        /// Image is tested before document. Any other type throws, so callers that may see other
        /// files should check IsAuxFileType first.
        /// </summary>
        public static MusicDb.AuxFileType GetAuxFileType(Zalsabex.Storage.MediaFile file)
        {
            if (IsImageFileType(file.Type)) return MusicDb.AuxFileType.Image;
            else if (IsDocumentFileType(file.Type)) return MusicDb.AuxFileType.Document;
            else throw new ArgumentException("not an auxfile");
        }

        public static bool IsTagFileType(MediaFileType type)
        {
            return (type == MediaFileType.Tag_FileKeyList);
        }
        public static bool IsPlaylistFileType(MediaFileType type)
        {
            switch (type)
            {
                case MediaFileType.Playlist_FileKeyList: return true;
                case MediaFileType.Playlist_Tidal: return true;
                default: return false;
            }
        }
        public static bool IsAudioFileType(MediaFileType type)
        {
            switch (type)
            {
                case MediaFileType.Audio_Flac: return true;
                case MediaFileType.Audio_MP3: return true;
                case MediaFileType.Audio_MP4: return true;
                case MediaFileType.Audio_Wav: return true;
                case MediaFileType.Audio_Ogg: return true;
                case MediaFileType.Audio_Aiff: return true;
                case MediaFileType.Audio_Dsf: return true;
                case MediaFileType.Audio_Wma: return true;
                case MediaFileType.Audio_Dff: return true;
                default: return false;
            }
        }
        public static bool IsAuxFileType(MediaFileType type)
        {
            return IsImageFileType(type) || IsDocumentFileType(type);
        }
        public static bool IsImageFileType(MediaFileType type)
        {
            switch (type)
            {
                case MediaFileType.Image_Jpeg: return true;
                case MediaFileType.Image_Png: return true;
                case MediaFileType.Image_Bmp: return true;
                case MediaFileType.Image_Gif: return true;
                case MediaFileType.Image_Tiff: return true;
                default: return false;
            }
        }
        public static bool IsDocumentFileType(MediaFileType type)
        {
            return (type == MediaFileType.Document_Pdf);
        }
        /// <summary>
        /// Resolves the local path and reads the whole file on a thread-pool worker. The result
        /// goes back through cx.Post, so cb_result runs on the context cx supplies, not on the
        /// worker. Each path through the code posts cb_result once: with the buffer, or with null.
        /// </summary>
        public static void LoadImageData(IStorageBackend backend, Sooid filekey, Action<ByteBuffer> cb_result)
        {
            CallingThread.Current.DoThreadPoolWork((cx) =>
            {
                var filepath = backend.GetLocalPathSync(filekey);
                // A null path means the backend has no local copy, so the callback gets null
                // without any read being tried.
                if (filepath != null)
                {
                    try
                    {
                        var buf = ByteBuffer.FromFile(filepath);
                        cx.Post(() => cb_result(buf));
                    }
                    catch (Exception e)
                    {
                        // A read failure is only logged as a warning. The caller learns of it only
                        // through the null buffer.
                        Eldelin.Debug.WriteWarning("while loading image data from backend["+filepath+"]: " + e.Message);
                        cx.Post(() => cb_result(null));
                    }
                }
                else
                {
                    cx.Post(() => cb_result(null));
                }
            });
        }

        public static bool IsFrontCoverImage(MultiDictionary<string, string> tags)
        {
            string value;
            // The match is exact and case-sensitive, so "FrontCover" does not count.
            return tags.TryGetValue("imagetype", out value) && value == "frontcover";
        }
        public static bool IsEmbeddedImage(MediaFile file)
        {
            string value;
            // Only the exact string "1" counts as embedded. A missing tag or any other value gives
            // false.
            return (file.Tags.TryGetValue("is_embedded_image", out value) && value == "1");
        }
        public static MusicDb.FileFormat? GetTrackFormat(MusicTags tags)
        {
            return _GetTrackFormat(tags);
        }
        static MusicDb.FileFormat? _GetTrackFormat(MusicTags tags)
        {
            // Format names are matched exactly and case-sensitively. A null or unknown Format
            // matches no case and falls through to the service-id checks.
            switch (tags.Format)
            {
                case "flac": return MusicDb.FileFormat.Flac;
                case "mp3": return MusicDb.FileFormat.Mp3;
                case "dsf": return MusicDb.FileFormat.Dsf;
                case "dff": return MusicDb.FileFormat.Dff;
                case "aac": return MusicDb.FileFormat.Aac;
                case "alac": return MusicDb.FileFormat.Alac;
                case "wav": return MusicDb.FileFormat.Wav;
                case "ogg": return MusicDb.FileFormat.Ogg;
                case "aiff": return MusicDb.FileFormat.Aiff;
                case "wma": return MusicDb.FileFormat.Wma;
            }
            // The service ids are checked only when no local format matched. They are tried in the
            // order Tidal, Qobuz, KKBox, and the first one present wins. If none is present, the
            // result is null.
            if (tags.TidalTrackId.HasValue) return MusicDb.FileFormat.Tidal;
            else if (tags.QobuzTrackId.HasValue) return MusicDb.FileFormat.Qobuz;
            else if (tags.KKBoxTrackId.HasValue) return MusicDb.FileFormat.KKBox;
            return null;
        }

    }
}
