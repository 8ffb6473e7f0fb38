/*
 * Builds an album version string, such as an edition label, from text inside brackets in track
 * folder names and album titles, plus any version tag. Both GetAlbumVersion overloads pass text to
 * FindElements, which uses FindWrappedItem to pull out each bracketed span for the enabled bracket
 * kinds. The second FindElements overload then drops years and a few keywords and adds the rest to
 * a set. VersionElement equality goes by its sort key, so texts with the same key count once, and
 * the survivors are joined with commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Flags choosing which bracket kinds are scanned and which track sources are read; Default
    /// enables everything except angle brackets.
    /// </summary>
    public class AlbumVersionMungeSettings
    {
        public bool SupportsParens { get; set; }
        public bool SupportsBrackets { get; set; }
        public bool SupportsBraces { get; set; }
        public bool SupportsAngles { get; set; }

        public bool ExtractFromAlbumTitleTag { get; set; }
        public bool ExtractFromVersionTag { get; set; }

        public bool ExtractFromPaths { get; set; }

        public static AlbumVersionMungeSettings Default = new AlbumVersionMungeSettings()
        {
            SupportsParens = true, SupportsBrackets = true, SupportsBraces = true, SupportsAngles = false,
            ExtractFromAlbumTitleTag = true, ExtractFromVersionTag = true, ExtractFromPaths = true
        };
    }

    public class AlbumVersionMunge
    {
        /// <summary>
        /// Only local tracks are read, since any track with a ServiceId is skipped. Returns null
        /// when nothing survives, and unlike the string overload the joined text is not sorted.
        /// </summary>
        public static string GetAlbumVersion(IList<ClumpingTrack> tracks, AlbumVersionMungeSettings settings)
        {
            var elements = new HashSet<VersionElement>();
            // Shared by folder paths and album titles, so a given string is scanned once however
            // many tracks carry it; paths are recorded by full path while only the last segment is
            // scanned.
            var did_sources = new HashSet<string>();
            foreach (var track in tracks)
            {
                if (track.ServiceId.HasValue)
                    continue;

                if (settings.ExtractFromPaths && track.ClumpingData.ClumpingDirectory != null && did_sources.Add(track.ClumpingData.ClumpingDirectory))
                    FindElements(elements, Base.IO.LongPath.GetFileName(track.ClumpingData.ClumpingDirectory), settings);

                if (settings.ExtractFromAlbumTitleTag && track.ClumpingData.AlbumTitle != null && did_sources.Add(track.ClumpingData.AlbumTitle))
                    FindElements(elements, track.ClumpingData.AlbumTitle, settings);

                // The version tag is added whole, with no bracket scanning and no year or keyword
                // filter.
                if (settings.ExtractFromVersionTag && track.Tags != null && track.Tags.Version != null)
                    elements.Add(new VersionElement(track.Tags.Version));
            }

            if (elements.Count == 0)
                return null;

            return string.Join(", ", elements.Select(x => x.Text));
        }

        public static string GetAlbumVersion(string str, AlbumVersionMungeSettings settings)
        {
            var elements = new HashSet<VersionElement>();
            FindElements(elements, str, settings);
            if (elements.Count == 0)
                return null;

            // Sorted by text so the output order does not depend on set enumeration.
            return string.Join(", ", elements.Select(x => x.Text).OrderBy(x => x));
        }

        /// <summary>
        /// Bracket kinds are scanned separately over the whole string, so "[Live (Deluxe)]" gives
        /// "Live (Deluxe)" from brackets and "Deluxe" from parens, and both are kept when their
        /// keys differ.
        /// </summary>
        private static void FindElements(HashSet<VersionElement> elements, string raw, AlbumVersionMungeSettings settings)
        {
            if (settings.SupportsParens)
            {
                foreach (var candidate in FindWrappedItem(raw, '(', ')'))
                {
                    FindElements(elements, candidate);
                }
            }
            if (settings.SupportsBrackets)
            {
                foreach (var candidate in FindWrappedItem(raw, '[', ']'))
                {
                    FindElements(elements, candidate);
                }
            }
            if (settings.SupportsBraces)
            {
                foreach (var candidate in FindWrappedItem(raw, '{', '}'))
                {
                    FindElements(elements, candidate);
                }
            }
            if (settings.SupportsAngles)
            {
                foreach (var candidate in FindWrappedItem(raw, '<', '>'))
                {
                    FindElements(elements, candidate);
                }
            }
        }

        /// <summary>
        /// Pairs each opening character with the first closing one after it and resumes just past
        /// that close, so nesting is not matched: "(a (b) c)" yields "a (b". An opening character
        /// with no later close ends the scan, and spans that are empty after trimming are skipped.
        /// </summary>
        private static IEnumerable<VersionElement> FindWrappedItem(string raw, char open, char close)
        {
            int iof = 0;
            while (true)
            {
                int firstiof = raw.IndexOf(open, iof);
                if (firstiof == -1)
                    yield break;

                int lastiof = raw.IndexOf(close, firstiof + 1);
                if (lastiof == -1)
                    yield break;

                var val = raw.Substring(firstiof+1, lastiof-firstiof-1).Trim();
                if (val.Length > 0)
                    yield return new VersionElement(val);

                iof = lastiof + 1;
            }
        }

        /// <summary>
        /// Equality and hashing use only KeyName, so the HashSet keeps the first Text added for a
        /// key and ignores later texts with the same key.
        /// </summary>
        private class VersionElement
        {
            public readonly string KeyName;
            public readonly string Text;

            public VersionElement(string text)
            {
                Text = text;
                KeyName = KeyNameHelper.DefaultSortKey(text);
            }

            public override int GetHashCode()
            {
                return KeyName.GetHashCode();
            }

            public override bool Equals(object o)
            {
                var o2 = o as VersionElement;
                if (o2 == null)
                    return false;
                return o2.KeyName == KeyName;
            }
        }
        
        /// <summary>
        /// Filters by sort key rather than raw text; a four-digit key or one of the listed keywords
        /// is discarded.
        /// </summary>
        private static void FindElements(HashSet<VersionElement> elements, VersionElement candidate)
        {
            var name = candidate.KeyName;

            if (name.Length == 4 && char.IsDigit(name[0]) && char.IsDigit(name[1]) && char.IsDigit(name[2]) && char.IsDigit(name[3])) // year
                return;
            if (name == "flac") // source format, usually a Qobuzism
                return;
            if (name == "sdtk") // ditto
                return;
            if (name == "ep")
                return;
            if (name == "single")
                return;
            if (name == "ost") // another amusing exception
                return;
            elements.Add(candidate);
        }
    }     
}
