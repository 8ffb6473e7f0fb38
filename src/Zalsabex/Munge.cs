/*
 * Classifies artist, composer and album strings. Soundtrack detection looks for "soundtrack"
 * anywhere in the text, or for a standalone "ost". The other checks are whole-string,
 * case-insensitive lookups in hash sets that the static constructor fills once from three word
 * lists. The name-only set holds all three lists, so every various-artists or unknown-composer
 * string also counts as name-only.
 */
#nullable enable
#pragma warning disable CA1861 // static array allocations are fine

using System;
using System.Collections.Generic;

namespace Zalsabex {
    public static class Munge {
        #region performer name munges
        /// <summary>
        /// Performer names and album titles share one soundtrack rule, so the same text gives the
        /// same answer for either.
        /// </summary>
        public static bool IsPerformerNameSoundtrack(string s) {
            return IsSoundtrackCommon(s);
        }
        #endregion

        #region album title munges
        /// <summary>
        /// Same test as for performer names; e.g. "Movie (OST)" is true for both.
        /// </summary>
        public static bool IsAlbumTitleSoundtrack(string s) {
            return IsSoundtrackCommon(s);
        }
        #endregion

        #region common code
        /// <summary>
        /// Whole-string placeholders for compilation or unknown performers, kept in lowercase.
        /// Matching ignores case through the set comparer but does not trim or search inside the
        /// text, so " Various" and "Various Artists Vol. 2" do not match.
        /// </summary>
        private static readonly string[] _various_artists_strings = {
            "various",
            "various artists",
            "various artist",
            "unknown artist",
            "artisti vari",
            "v.a.",
            "va",
            "artistes divers",
            "artistas variados",
            "blandade artister",
            "diverse artists",
            "multiple artists",
            "various recording",
            "various recordings",
            "various composers",
            "various soundtrack",
            "misc",
            "sampler",
            "karaoke",
            "compilation",
            "unknown",
            "verschillende artiesten"
        };
        /// <summary>
        /// "various composers" is also in the various-artists list, so both IsVariousArtistsString
        /// and IsUnknownComposerString accept it. The name-only set keeps a single copy.
        /// </summary>
        private static readonly string[] _unknown_composer_strings = {
            "unknown composer",
            "various composers"
        };

        // string that match this are considered nameonly
        private static readonly string[] _nameonly_strings = {
            #region nameonly traditional composers are generated
            "anon.",
            "anonymous",
            "anonymous composer",
            "traditional",
            "irish traditional",
            "traditional argentinian",
            "traditional bluegrass",
            "traditional german chorale",
            "traditional german liturgy",
            "traditional lullaby",
            "traditional spiritual",
            "traditional tajik / uzbek / bukharan jewish",
            "afghan / tajik traditional",
            "afghan traditional",
            "african traditional",
            "albanian traditional",
            "algerian traditional",
            "american traditional",
            "appalachian traditional",
            "arabic traditional",
            "arabic-andalusian traditional",
            "armenian traditional",
            "australian traditional",
            "austrian traditional",
            "balinese traditional",
            "balkan traditional",
            "basque traditional",
            "belarusian traditional",
            "belgian traditional",
            "berber traditional",
            "bohemian traditional",
            "bolivian traditional",
            "brazilian traditional",
            "breton traditional",
            "british isles traditional",
            "buddhist traditional",
            "bulgarian traditional",
            "burundi traditional",
            "byzantine traditional",
            "canadian traditional",
            "caribbeantraditional",
            "carpatho-rusyns (ruthenian) traditional",
            "catalan traditional",
            "celtic traditional",
            "chanukah traditional",
            "cherokee traditional",
            "chilean traditional",
            "chinese traditional",
            "christmas traditional",
            "cornish traditional",
            "corsican traditional",
            "croatian traditional",
            "cuban traditional",
            "czech traditional",
            "danish traditional",
            "dutch traditional",
            "ecuadoran traditional",
            "egyptian traditional",
            "english traditional",
            "estonian traditional",
            "ethiopian traditional",
            "faroese traditional",
            "finnish traditional",
            "flamenco traditional",
            "flemish traditional",
            "french traditional",
            "gaelic traditional",
            "galician traditional",
            "georgian traditional",
            "german traditional",
            "greek traditional",
            "guadeloupe traditional",
            "guernsey traditional",
            "gypsy traditional",
            "haitian traditional",
            "hawaiian traditional",
            "hungarian traditional",
            "icelandic traditional",
            "indian traditional",
            "indonesian traditional",
            "iranian / afghan traditional",
            "iranian traditional",
            "israeli traditional",
            "italian traditional",
            "japanese traditional",
            "javanese traditional",
            "jewish traditional",
            "kazakh / mongol traditional",
            "kazakh traditional",
            "klezmer traditional",
            "korean traditional",
            "kyrgyz traditional",
            "latvian traditional",
            "lebanese traditional",
            "lithuanian traditional",
            "luxembourgish traditional",
            "macedonian traditional",
            "malian traditional",
            "maori traditional",
            "mexican traditional",
            "moldavian traditional",
            "mongolian traditional",
            "moravian traditional",
            "native american traditional",
            "neapolitan traditional",
            "norwegian traditional",
            "nova scotia traditional",
            "occitan traditional",
            "paraguayan traditional",
            "persian traditional",
            "peruvian traditional",
            "philippine traditional",
            "polish traditional",
            "puerto rican traditional",
            "qaraqalpak traditional",
            "qawwal traditional",
            "quaker traditional",
            "quebecois traditional",
            "romanian traditional",
            "russian traditional",
            "sardinian traditional",
            "scottish traditional",
            "senegalese traditional",
            "sephardic traditional",
            "serbian traditional",
            "shaker traditional",
            "shetland islands traditional",
            "siberian traditional",
            "sicilian traditional",
            "silesian traditional",
            "slovak traditional",
            "slovenian traditional",
            "south american traditional",
            "spanish traditional",
            "sufi traditional",
            "sundanese traditional",
            "swedish traditional",
            "swiss traditional",
            "syrian orthodox traditional",
            "syrian traditional",
            "taiwanese traditional",
            "tatar traditional",
            "tibetan traditional",
            "tongan traditional",
            "tunisian traditional",
            "tur'abdin traditional",
            "turkish traditional",
            "tuvan traditional",
            "tyrolean traditional",
            "ukrainian traditional",
            "uruguyan traditional",
            "uyghur traditional",
            "uzbek / tajik traditional",
            "uzbek traditional",
            "venezuelan traditional",
            "vietnamese traditional",
            "welsh traditional",
            "yemeni traditional",
            "yugoslavian traditional",
            "zimbabwe traditional"
            #endregion
        };

        // preprocessed hash-set of all various artist strings
        private static readonly HashSet<string> _various_artists_hash = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// OrdinalIgnoreCase lets lowercase entries match text in any letter case. These sets are
        /// filled only in the static constructor.
        /// </summary>
        private static readonly HashSet<string> _unknown_composer_hash = new(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> _nameonly_hash= new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs once, before Munge is first used. Each entry of the first two lists goes into its
        /// own set and into the name-only set; the third list goes only into the name-only set.
        /// </summary>
        static Munge()
        {
            foreach(var str in _various_artists_strings) {
                _various_artists_hash.Add(str);
                _nameonly_hash.Add(str);
            }
            foreach (var str in _unknown_composer_strings) {
                _unknown_composer_hash.Add(str);
                _nameonly_hash.Add(str);
            }
            foreach (var str in _nameonly_strings) {
                _nameonly_hash.Add(str);
            }
        }

        /// <summary>
        /// Null gives false instead of throwing. Otherwise only an exact match ignoring case
        /// counts: "VARIOUS ARTISTS" is true, "Various Artists (2)" is false.
        /// </summary>
        public static bool IsVariousArtistsString(string s)
        {
            if (s is null) return false;
            return _various_artists_hash.Contains(s);
        }
        /// <summary>
        /// Null gives false. Only "unknown composer" and "various composers" match, in any letter
        /// case.
        /// </summary>
        public static bool IsUnknownComposerString(string s)
        {
            if (s is null) return false;
            return _unknown_composer_hash.Contains(s);
        }
        /// <summary>
        /// True for any entry of the three lists, e.g. "Traditional", "Anonymous" or "Various", and
        /// false for null.
        /// </summary>
        public static bool IsNameOnlyPerformerString(string s)
        {
            if (s is null) return false;
            return _nameonly_hash.Contains(s);
        }

        /// <summary>
        /// Any text containing "soundtrack", in any letter case, is accepted at once.
        /// </summary>
        private static bool IsSoundtrackCommon(string s)
        {
            if (s.Contains("soundtrack", StringComparison.OrdinalIgnoreCase)) { return true; }
            // Only the first "ost" is checked. It must not start the string and needs a
            // non-alphanumeric character on each side. "Movie (OST)" is true. "Movie OST" is false
            // because nothing follows. "Ghost Story (OST)" is false because the first hit lies
            // inside "Ghost".
            var isAlbumOST = s.IndexOf("ost", StringComparison.OrdinalIgnoreCase);
            if ((isAlbumOST > 0) &&                     // "ost" is not a prefix
                (!char.IsLetterOrDigit(s[isAlbumOST - 1])) && // char before is not alphanum
                ((isAlbumOST + 3) < s.Length) &&  // char after must exist...
                (!char.IsLetterOrDigit(s[isAlbumOST + 3]))) // ...and must not be alphanum
            {
                return true;
            }
            return false;
        }
        #endregion

    }

}
