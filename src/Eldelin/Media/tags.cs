/*
 * Gives typed access to media tags stored in a multi-valued string dictionary. Each string
 * property reads the first value under its key and writes through Replace, and numeric properties
 * set to null remove their key. Track and media numbers try several alternative keys and parse
 * 'number/count' strings such as '3/12'. Values that cannot be parsed are logged together with the
 * path given to the constructor and read as null. The cover and signature properties are read-only
 * and decode stored strings into an image format, a size, or bytes from hex.
 */
using System;
using System.Globalization;

using Base;

namespace Eldelin.Media {
    /** @addtogroup Media
     *  @{
     */
    /** Represents a collection of tags for a media file.

        This class is normally used to read or write tags for a file.
        To read the tags for a file, use the @ref TagTool.ReadTags "TagTool.ReadTags" or
        @ref TagTool.ReadFileTags "TagTool.ReadFileTags" methods. To write tags use the 
        @ref TagTool.WriteTags-1 "TagTool.WriteTags" method. The 
        @ref Eldelin.Media.SupportedFormat.Tags "Tags" property
        of a @ref Eldelin.Media.SupportedFormat "SupportedFormat" object also returns this
        class type.
    */
    public class Tags : MultiDictionary<string, string> {
        public Tags() {
        }

        /// <summary>
        /// origpath is used only in warning messages about malformed values.
        /// </summary>
        public Tags(string origpath) {
            _origpath = origpath;
        }

        public Tags(MultiDictionary<string, string> tags)
            : base(tags) {
        }

        /** Track/movie name */
        public string Title {
            get {
                // Returns null when the key is absent, through the private TryGetValue helper.
                return TryGetValue("title");
            }

            set {
                Replace("title", value);
            }
        }

        /** Album artist(s) */
        public string AlbumArtist {
            get {
                return TryGetValue("albumartist");
            }

            set {
                Replace("albumartist", value);
            }
        }

        /** Artist(s) */
        public string Artist {
            get {
                return TryGetValue("artist");
            }

            set {
                Replace("artist", value);
            }
        }

        /** Album name */
        public string Album {
            get {
                return TryGetValue("album");
            }

            set {
                Replace("album", value);
            }
        }

        /** Genre */
        public string Genre {
            get {
                return TryGetValue("genre");
            }

            set {
                Replace("genre", value);
            }
        }

        /** The name of the software or firmware of the encoder used to create the file */
        public string Encoder {
            get {
                return TryGetValue("encoder");
            }

            set {
                Replace("encoder", value);
            }
        }

        /** Record label */
        public string Label {
            get {
                return TryGetValue("label");
            }

            set {
                Replace("label", value);
            }
        }

        /** Length of the track/movie */
        public int? Length {
            get {
                // Null when the key is missing or its first value is not an integer.
                return this.GetInt("length");
            }

            set {
                // Null removes the key; any other value is stored as its decimal text.
                if (value == null)
                    Remove("length");
                else
                    Replace("length", value.ToString());
            }
        }

        /** Track's medium number */
        public int? MediaNumber {
            get {
                int? mn;

                // Tries 'medianumber' and then 'MEDIANUMBER' as plain integers, then the first
                // present of DISCNUMBER, TPOS and media as number/count. If only TPOS '2/3'
                // exists, the result is 2. A malformed 'medianumber' logs a warning and falls
                // through to the next key.
                mn = this.GetInt("medianumber");
                if (mn != null)
                    return mn;

                mn = this.GetInt("MEDIANUMBER");
                if (mn != null)
                    return mn;

                // The ?? chain keeps the first non-null value in the order written.
                string tok = null;
                tok = tok ?? this.TryGetValue("DISCNUMBER");
                tok = tok ?? this.TryGetValue("TPOS");
                tok = tok ?? this.TryGetValue("media");

                int? num = null;
                int? count = null;

                // num stays null if tok is null or does not parse.
                ParseNumCount(tok, ref num, ref count);

                return num;                    
            }

            set {
                if (value == null)
                    Remove("medianumber");
                else
                    Replace("medianumber", value.ToString());
            }
        }

        /** Total number of media */
        public int? MediaCount {
            get {
                int? mc;
                // Tries mediacount, MEDIACOUNT and DISCTOTAL as integers, then the part after '/'
                // of TPOS or media. TPOS '2/3' gives 3, while '2' alone gives null. DISCNUMBER is
                // not consulted here.
                mc = this.GetInt("mediacount");
                if (mc != null)
                    return mc;

                mc = this.GetInt("MEDIACOUNT");
                if (mc != null)
                    return mc;

                mc = this.GetInt("DISCTOTAL");
                if (mc != null)
                    return mc;

                string tok = null;
                tok = tok ?? this.TryGetValue("TPOS");
                tok = tok ?? this.TryGetValue("media");

                int? num = null;
                int? count = null;

                ParseNumCount(tok, ref num, ref count);

                return count;
            }

            set {
                if (value == null)
                    Remove("mediacount");
                else
                    Replace("mediacount", value.ToString());
            }
        }

        /** Track number on source media, e.g. the playing order on an album, or
            the broadcast order for radio shows. */
        public int? TrackNumber {
            get {
                int? tn;

                // Only 'tracknumber' is read as a plain integer. TRACKNUMBER, TRCK and track go
                // through ParseNumCount, so TRCK '5/10' yields 5.
                tn = this.GetInt("tracknumber");
                if (tn != null)
                    return tn;

                string tok = null;
                tok = tok ?? this.TryGetValue("TRACKNUMBER");
                tok = tok ?? this.TryGetValue("TRCK");
                tok = tok ?? this.TryGetValue("track");

                int? num = null;
                int? count = null;

                ParseNumCount(tok, ref num, ref count);

                return num;
            }

            set {
                if (value == null)
                    Remove("tracknumber");
                else
                    Replace("tracknumber", value.ToString());
            }
        }

        /** Total number of tracks on the source media */
        public int? TrackCount {
            get {
                int? tc;

                // After three plain-integer keys, the count comes from TRCK or track. '5/10'
                // yields 10, and '5' yields null.
                tc = this.GetInt("trackcount");
                if (tc != null)
                    return tc;

                tc = this.GetInt("TRACKCOUNT");
                if (tc != null)
                    return tc;

                tc = this.GetInt("TRACKTOTAL");
                if (tc != null)
                    return tc;

                string tok = null;
                tok = tok ?? this.TryGetValue("TRCK");
                tok = tok ?? this.TryGetValue("track");

                int? num = null;
                int? count = null;

                ParseNumCount(tok, ref num, ref count);

                return count;
            }

            set {
                if (value == null)
                    Remove("trackcount");
                else
                    Replace("trackcount", value.ToString());
            }
        }

        public string ZalsabexId {
            get {
                return TryGetValue("roonid");
            }

            set {
                Replace("roonid", value);
            }
        }

        /// <summary>
        /// Tags defined by the user
        /// </summary>
        public string UserTags {
            get {
                return TryGetValue("usertags");
            }

            set {
                Replace("usertags", value);
            }
        }
        
        /** Format of the cover image */
        public ImageFormat? CoverFormat {
            get {
                // The cover value is a bracketed MIME type. Only '[image/jpeg]' and '[image/png]'
                // map to a format; any other value or a missing key gives null.
                if (ContainsKey("cover")) {
                    switch (First("cover")) {
                    case "[image/jpeg]":
                        return ImageFormat.Jpeg;
                    case "[image/png]":
                        return ImageFormat.Png;
                    }
                }

                return null;
            }
        }

        /** Size of the cover image in bytes */
        public long? CoverSize {
            get {
                if (ContainsKey("cover_size")) {
                    // Convert.ToInt64 throws on non-numeric text, and there is no catch here,
                    // unlike GetInt.
                    return Convert.ToInt64(First("cover_size"));
                }

                return null;
            }
        }

        /** Hash (digital signature) of the cover image */
        public byte[] CoverSignature {
            get {
                if (ContainsKey("cover_signature")) {
                    // Stored as hex text and decoded by HexToBytes.
                    return HexToBytes(First("cover_signature"));
                }

                return null;
            }
        }

        /** Hash (digital signature) of the entire file */
        public byte[] FileSignature {
            get {
                if (ContainsKey("file_signature")) {
                    return HexToBytes(First("file_signature"));
                }

                return null;
            }
        }

        /** Hash (digital signature) of the audio data */
        public byte[] AudioSignature {
            get {
                if (ContainsKey("audio_signature")) {
                    return HexToBytes(First("audio_signature"));
                }

                return null;
            }
        }

        /// <summary>
        /// Wraps the dictionary's TryGetValue so a missing key reads as null.
        /// </summary>
        private string TryGetValue(string key) {
            string result = null;
            TryGetValue(key, out result);
            return result;
        }

        /// <summary>
        /// Splits on '/' and parses the first part as num, and the second as count only when there
        /// are exactly two parts. '7' sets only num, and '7/12/1' sets num to 7 and leaves count
        /// alone. '/12' fails on the empty first part, which is logged and leaves both null. With
        /// '7/x', num keeps 7 when the count fails to parse.
        /// </summary>
        private void ParseNumCount(string s, ref int? num, ref int? count) {
            if (s == null)
                return;

            try {
                string[] components = s.Split(new char[] { '/' });
                num = int.Parse(components[0]);
                if (components.Length == 2)
                    count = int.Parse(components[1]);
            } catch {
                Log.WriteWarning("[tagtool] bad track/media number/count: " + s + " in file " + _origpath);
            }
        }

        /// <summary>
        /// Only the first value under the key is considered. A value that is not an
        /// invariant-culture integer is logged and read as null.
        /// </summary>
        private int? GetInt(string key) {
            if (!ContainsKey(key))
                return null;

            string r = First(key);

            try {
                return int.Parse(First(key), CultureInfo.InvariantCulture);
            } catch {
                Log.WriteWarning("[tagtool] malformed '{0}' tag value \"{1}\" in file: {2}", key, r, _origpath);
                return null;
            }
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, so 'ff01' gives { 255, 1 }. The input needs
        /// an even number of digits, because each step takes two characters.
        /// </summary>
        private byte[] HexToBytes(string hex) {
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < hex.Length; i += 2) {
                result[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return result;
        }

        /// <summary>
        /// Null unless the path constructor was used; it appears only in log messages.
        /// </summary>
        private string _origpath;
    }
    /** @} */
}
