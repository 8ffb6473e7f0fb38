/*
 * Contains helpers for the music broker. One class builds per-genre radio flags from a CSV table:
 * broad, holiday, stratified and direct-only. Another pulls bracketed version labels out of album
 * folder names, album title tags and version tags. A third rewrites a performed-by sort key so it
 * starts with a matching performer's last-first sort key. RadioGenreRules keeps its flags in
 * instance sets that stay empty until Init has been awaited. The other classes are static and work
 * only from their arguments and settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    using System.Threading.Tasks;
    using Api;
    using Base;
    using Base.IO;
    using BitsManagement;
    using Concurrency;
    using Metadata;

    // A number of different things wind up here that don't fit neatly into a
    // service or anything clear
    internal class RadioGenreRules
    {
        private const string _genre_csv_url = "https://docs.google.com/spreadsheets/d/SPREADSHEET_ID/gviz/tq?tqx=out:csv&sheet=genres";
        /// <summary>
        /// Each set holds library genre objects, not names, and one genre can sit in several sets
        /// at once; lookups below are plain membership tests.
        /// </summary>
        private readonly HashSet<LibraryGenre> _directonly = new HashSet<LibraryGenre>();
        private readonly HashSet<LibraryGenre> _broad = new HashSet<LibraryGenre>();
        private readonly HashSet<LibraryGenre> _holiday = new HashSet<LibraryGenre>();
        private readonly HashSet<LibraryGenre> _stratified = new HashSet<LibraryGenre>();

        /// <summary>
        /// Tries the configured URL first, then the bundled resource. When neither yields rules,
        /// every Is* query answers false.
        /// </summary>
        public async Task Init(Library library)
        {
            var cts = new CancellationTokenSource();
            // A null setting means no remote source is configured, and that is what selects the
            // bundled CSV instead.
            var url = Bits.Get("zalsabex.broker.radio_v2.genre_rules_csv_url").GetString(null);
            if (url != null)
            {
                Eldelin.Debug.WriteTrace($"[radio/genrerules] loading genre rules from {url}");
                using (var hres = await EasyHttp.QueryAsync(HttpMethod.Get, new EasyHttp.Params { Url = url }, cts.Token, null))
                {
                    // Any status other than 200 abandons loading entirely with no fallback to the
                    // bundled file, so the sets stay as they were.
                    if (hres.StatusCode != (int)HttpStatusCode.OK)
                    {
                        Eldelin.Debug.WriteWarning($"[radio/genrerules] failed to get {url}: {hres.StatusCode}");
                        return;
                    }
                    LoadGenreRules(library, await hres.GetStringAsync());
                }
            }
            else
            {
                var genrerulescsv = AppEnvironment.ReadResourceText("genrerules.csv");
                if (genrerulescsv != null)
                {
                    Eldelin.Debug.WriteTrace($"[radio/genrerules] loading genre rules from bundled resources");
                    LoadGenreRules(library, genrerulescsv);
                }
                else
                {
                    Eldelin.Debug.WriteError($"[radio/genrerules] couldn't find genre rules. proceeding without them");
                }
            }
        }

        public bool IsBroad(LibraryGenre g) => _broad.Contains(g);
        public bool IsHoliday(LibraryGenre g) => _holiday.Contains(g);
        public bool IsStratified(LibraryGenre g) => _stratified.Contains(g);
        public bool IsDirectOnly(LibraryGenre g) => _directonly.Contains(g);

        public IEnumerable<LibraryGenre> DirectOnly => _directonly;
        public IEnumerable<LibraryGenre> Broad => _broad;
        public IEnumerable<LibraryGenre> Holiday => _holiday;
        public IEnumerable<LibraryGenre> Stratified => _stratified;

        /// <summary>
        /// Rules are added and never cleared, so loading twice unions both tables into the same
        /// sets.
        /// </summary>
        private void LoadGenreRules(Library library, string csv)
        {
            using (var sr = new StringReader(csv))
            {
                var rulescsv = Base.CSVParser.Parse(sr);
                int nlines = 0;
                foreach (var line in rulescsv)
                {
                    ++nlines;
                    // The first row is treated as a header and is always skipped, whatever it
                    // contains.
                    if (nlines == 1)
                    {
                        continue;
                    }
                    // Rows need at least six fields: name in column 0, column 1 ignored, then the
                    // four flags in columns 2 to 5. Shorter rows are dropped silently.
                    if (line.Length < 6)
                    {
                        continue;
                    }
                    var genrename = line[0].Trim();
                    // Only the text "true", compared case-insensitively after trimming, sets a
                    // flag; "TRUE " counts, while "yes" or "1" do not.
                    bool broad = line[2].Trim().ToLowerInvariant() == "true";
                    bool holiday = line[3].Trim().ToLowerInvariant() == "true";
                    bool stratified = line[4].Trim().ToLowerInvariant() == "true";
                    bool directonly = line[5].Trim().ToLowerInvariant() == "true";

                    // Names are resolved against the library, so a genre in the table that the
                    // library lacks is logged and skipped rather than created.
                    var g = library.GetGenre(genrename);
                    if (g == null)
                    {
                        Eldelin.Debug.WriteWarning($"[radio/genrerules] genre not found: {genrename}");
                        continue;
                    }

                    if (broad)
                    {
                        _broad.Add(g);
                    }
                    if (holiday)
                    {
                        _holiday.Add(g);
                    }
                    if (stratified)
                    {
                        _stratified.Add(g);
                    }
                    if (directonly)
                    {
                        _directonly.Add(g);
                    }
                }
            }
        }
    }

    public class AlbumVersionMungeSettings
    {
        public bool SupportsParens { get; set; }
        public bool SupportsBrackets { get; set; }
        public bool SupportsBraces { get; set; }
        public bool SupportsAngles { get; set; }
        public bool ExtractFromAlbumTitleTag { get; set; }
        public bool ExtractFromVersionTag { get; set; }
        public bool ExtractFromPaths { get; set; }

        /// <summary>
        /// Angle brackets are the only wrapper left off by default; every extraction source is on.
        /// </summary>
        public static AlbumVersionMungeSettings Default = new AlbumVersionMungeSettings
        { SupportsParens = true, SupportsBrackets = true, SupportsBraces = true, SupportsAngles = false, ExtractFromAlbumTitleTag = true, ExtractFromVersionTag = true, ExtractFromPaths = true };
    }

    public class AlbumVersionMunge
    {
        /// <summary>
        /// Collects labels from local tracks only and joins the distinct ones with ", ". It returns
        /// null when none are found.
        /// </summary>
        public static string GetAlbumVersion(IList<ClumpingTrack> tracks, AlbumVersionMungeSettings settings)
        {
            var candidates = new HashSet<VersionElement>();
            var localpaths = new HashSet<string>(tracks.Count);
            foreach (var track in tracks)
            {
                // Tracks carrying a ServiceId are skipped, so an all-service album yields null.
                if (track.ServiceId != null)
                {
                    continue;
                }

                // The directory's last path component is scanned once per distinct directory, so
                // tracks sharing a folder add nothing new.
                if (settings.ExtractFromPaths)
                {
                    var path = track.ClumpingData.ClumpingDirectory;
                    if (path != null && localpaths.Add(path))
                    {
                        FindElements(candidates, LongPath.GetFileName(path), settings);
                    }
                }
                if (settings.ExtractFromAlbumTitleTag)
                {
                    var album = track.ClumpingData.AlbumTitle;
                    if (album != null && localpaths.Add(album))
                    {
                        FindElements(candidates, album, settings);
                    }
                }
                // A version tag is taken whole, without bracket scanning and without the digit and
                // keyword filters that bracketed text goes through.
                if (settings.ExtractFromVersionTag
                    && track.Tags != null
                    && track.Tags.Version is string version)
                {
                    candidates.Add(new VersionElement(version));
                }
            }

            if (candidates.Count == 0)
            {
                return null;
            }
            // Output follows HashSet enumeration order, unlike the string overload below, which
            // sorts.
            return String.Join(", ", candidates.Select(x => x.Text));
        }

        public static string GetAlbumVersion(string str, AlbumVersionMungeSettings settings)
        {
            var candidates = new HashSet<VersionElement>();
            FindElements(candidates, str, settings);
            if (candidates.Count == 0)
            {
                return null;
            }
            // Sorting ordinally-by-default string order makes the result stable; for example,
            // "Live" and "Deluxe" come out as "Deluxe, Live".
            return String.Join(", ", candidates.Select(x => x.Text)
                .OrderBy(x => x));
        }

        // "...A B (C ) [D ] {E }...  .  .<F >" -> (C, D, E, F)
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
        /// Yields the trimmed text between each opening char and the first closing char after it,
        /// skipping empty pairs. For "A (Live) B (Deluxe)" with parentheses it yields "Live", then
        /// "Deluxe".
        /// </summary>
        private static IEnumerable<VersionElement> FindWrappedItem(string raw, char open, char close)
        {
            int start = 0;
            while (true)
            {
                int firstiof = raw.IndexOf(open, start);
                if (firstiof == -1)
                {
                    yield break;
                }
                // The closing char is searched from just past the opener, so "(a (b) c)" yields "a
                // (b".
                int lastiof = raw.IndexOf(close, firstiof + 1);
                if (lastiof == -1) // we didn't find another close ')'
                {
                    yield break;
                }
                var candidate = raw.Substring(firstiof + 1, lastiof - firstiof - 1).Trim();
                if (candidate.Length > 0)
                {
                    yield return new VersionElement(candidate);
                }
                // Scanning resumes after the close, so pairs never overlap; an opener left with no
                // later close ends the scan.
                start = lastiof + 1;
            }
        }

        /// <summary>
        /// Filters candidates by their normalised KeyName rather than raw text. A key of exactly
        /// four digits, such as a bare year, is rejected, as is any of the listed format or
        /// release-type words.
        /// </summary>
        private static void FindElements(HashSet<VersionElement> elements, VersionElement candidate)
        {
            var keyname = candidate.KeyName;
            if (keyname.Length == 4 && char.IsDigit(keyname[0]) && char.IsDigit(keyname[1]) && char.IsDigit(keyname[2]) && char.IsDigit(keyname[3]) )
            {
                return; // don't treat 4-digit things as versions (remastered 2015) is a very common and useful exception here
            }

            if (keyname == "flac")
            {
                return; // whatever.flac
            }
            if (keyname == "sdtk")
            {
                return; // whatever.sdtk
            }
            if (keyname == "ep")
            {
                return; // whatever.ep
            }
            if (keyname == "single")
            {
                return; // whatever.single
            }
            if (keyname == "ost")
            {
                return; // whatever.ost
            }

            elements.Add(candidate);
        }

        /// <summary>
        /// Identity is the sort key alone, so two texts with the same key count as one element, and
        /// the HashSet keeps whichever Text was added first.
        /// </summary>
        private class VersionElement
        {
            public VersionElement(string text)
            {
                this.Text = text;
                this.KeyName = KeyNameHelper.DefaultSortKey(text, literal: true);
            }

            public readonly string KeyName;
            public readonly string Text;

            public override int GetHashCode()
            {
                return KeyName.GetHashCode();
            }

            public override bool Equals(object o)
            {
                var obj = o as VersionElement;
                if (obj == null)
                {
                    return false;
                }
                return obj.KeyName == KeyName;
            }
        }
    }

    // Number of things here (but this module has stuff in directory sortkey context and string sorting context)
    public static class PerformedByMunge
    {
        // Given a list of performers and a string that might be the name of one of them, try to find the performer
        // and compute a sortkey for the string if it's the last first sortkey of the performer followed by some extra bits
        // e.g. performer is "The Beatles" with sortkey "beatles, the" and the performed by is "The Beatles & Yoko Ono" which
        // has sort key: "beatles, the and yoko ono" > "beatles, the & yoko ono".
        //
        // it returns null if no match found
        public static string GetLastFirstSortKey(string performed_by, CheapSet<LibraryPerformer> performers)
        {
            // Prefix matching below is plain ordinal StartsWith on sort keys, so a performer key
            // that is a prefix of a longer word also matches.
            var sortkey = KeyNameHelper.DefaultSortKey(performed_by, false);
            foreach (var performer in performers)
            {
                // Performers without a last-first key are skipped entirely, including their
                // also-known-as keys.
                var performer_lastfirstsortkey = performer.LastFirstSortKeyInternal;
                if (performer_lastfirstsortkey == null)
                {
                    continue;
                }

                var performersortkey = performer.SortKey;
                // The matched prefix is swapped for the last-first key and the remainder kept. For
                // example, key "abc x" with performer key "abc" and last-first "cba" gives "cba
                // x". The first match in set order wins.
                if (sortkey.StartsWith(performersortkey, StringComparison.Ordinal))
                {
                    return string.Concat(performer_lastfirstsortkey.AsSpan(), sortkey.AsSpan(performersortkey.Length));
                }

                foreach (var aka in performer.AlsoKnownAsSortKeys)
                {
                    if (sortkey.StartsWith(aka, StringComparison.Ordinal))
                    {
                        return string.Concat(performer_lastfirstsortkey.AsSpan(), sortkey.AsSpan(aka.Length));
                    }
                }
            }
            return null;
        }
        // like GetLastFirstSortKey except with localization involved :|
        public static string GetLocalizedLastFirstSortKey(string performed_by_sortkey, CheapSet<Zalsabex.Broker.Api.PerformerLite> performers)
        {
            // Unlike GetLastFirstSortKey, this takes an already computed sort key, and an empty
            // one returns null at once.
            if (string.IsNullOrEmpty(performed_by_sortkey))
            {
                return null;
            }
            foreach (var performer in performers)
            {
                // For each performer, localized names are tried before the plain name, so a
                // localized match wins even if the plain name would also match.
                if (performer.LocalizedName != null)
                {
                    if (performer.LocalizedName.List?.Count > 0)
                    {
                        foreach (var localized in performer.LocalizedName.List)
                        {
                            var localized_sortkey = KeyNameHelper.DefaultSortKey(localized.Text, literal: true);
                            if (performed_by_sortkey.StartsWith(localized_sortkey, StringComparison.Ordinal))
                            {
                                // The localized sort key is normalised, the remainder appended,
                                // and the whole string normalised again, so the result is in the
                                // same key form as the input.
                                return KeyNameHelper.DefaultSortKey(string.Concat(KeyNameHelper.DefaultSortKey(localized.SortKey, literal: true).AsSpan(), performed_by_sortkey.AsSpan(localized_sortkey.Length)), literal: true);
                            }
                        }
                    }
                }
                // The plain-name fallback concatenates stored keys without re-normalising, and it
                // only runs when a last-first name is present.
                if (performer.LastFirstName != null)
                {
                    var sorted_name = performer.SortKey;
                    var sorted_last_first_name = performer.LastFirstSortKey;
                    if (performed_by_sortkey.StartsWith(sorted_name, StringComparison.Ordinal))
                    {
                        return string.Concat(sorted_last_first_name.AsSpan(), performed_by_sortkey.AsSpan(sorted_name.Length));
                    }
                }
            }
            return null;
        }
    }
}
