/*
 * Parses disc and track numbers out of folder names, titles and file paths, and adds helpers for
 * MultiDictionary tag values. TryGetMediaTrackNumbersFromPath takes the disc from the parent
 * folder through TryGetDiscFolder, which tries the leading disc-marker regex before
 * TryGetMediaNumberFromTitle. It then works down a chain of filename patterns until one yields a
 * track. The Extensions class flattens and filters tag values and drops technical tag names before
 * display.
 */
using Base;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
namespace Zalsabex
{
    public static class MusicTagsUtils
    {
        /// <summary>
        /// Case-insensitive, and matches only at the start when a separator and more text follow,
        /// so "Disc 2 - Live" gives 2 but a bare "Disc 2" fails. A dot counts as a separator only
        /// when no digit follows it, so "CD 1.5 x" is not read as disc 1.
        /// </summary>
        private static readonly Regex _leading_disc_marker_regex = new Regex(@"^\s*" + DiscMarkerPattern + @"(?:\s*(?:[-–—:_]|\.(?!\d))+\s*|\s+)(?=\S)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Only the keyword ignores case. Group 1 is the run of word characters and hyphens after
        /// it: "Greatest Hits (Disc 2)" gives "2" and "Disc Two" gives "Two". The \b keeps "abcd 2"
        /// from matching.
        /// </summary>
        private static Regex _title_regex = new Regex(@"(?:[(<\[{]|\b)(?i:disc|disk|cd)[\s-]*([\w\-]+)(?:[)>\]}]|\b)");
        /// <summary>
        /// An optional one- or two-digit disc plus separator, then a one- or two-digit track
        /// followed by a non-digit or the end. "1-07 Song" gives disc 1, track 7; "07 Song" gives
        /// only track 7; "103 Song" does not match.
        /// </summary>
        private static Regex _path_regex = new Regex(@"^\s*(?:(\d{1,2})[\s_\-\.]+)?(\d{1,2})(?:\D.*)?$");
        /// <summary>
        /// Brackets and an "of N" or "/N" suffix are optional, so with the leading regex's
        /// IgnoreCase both "[CD 2/3]" and "Disc 2 of 3" capture 2.
        /// </summary>
        public const string DiscMarkerPattern = @"[\[(]?\s*(?:cd|disc|disk)[\s._-]*(?<disc>\d{1,3})(?:\s*(?:of|/)\s*\d{1,3})?\s*[\])]?";
        public static bool TryGetLeadingDiscMarker(string name, out int medianum)
        {
            medianum = 0;
            if (name == null)
                return false;

            Match m = _leading_disc_marker_regex.Match(name);
            return m.Success && int.TryParse(m.Groups["disc"].Value, out medianum);
        }

        /// <summary>
        /// A leading marker makes the whole name count as the marker, so normalized_name is empty
        /// even for "CD1 - Live". Otherwise naked numbers stay off, so a folder named "2" is not a
        /// disc.
        /// </summary>
        public static bool TryGetDiscFolder(string name, out int? medianum, out string normalized_name)
        {
            int disc;
            if (TryGetLeadingDiscMarker(name, out disc))
            {
                medianum = disc;
                normalized_name = string.Empty;
                return true;
            }

            if (name == null)
            {
                normalized_name = null;
                medianum = null;
                return false;
            }

            return TryGetMediaNumberFromTitle(name, out normalized_name, out medianum, false);
        }

        public static bool TryGetMediaNumberFromTitle(string title, out string normalized_title, out int? medianum, bool support_naked_numbers = false)
        {
            normalized_title = null;
            medianum = null;
            // Only a title made entirely of ASCII digits counts, e.g. "03" gives 3 with an empty
            // normalized title.
            if (support_naked_numbers)
            {
                bool all_digits = true;
                foreach (char c in title)
                {
                    if (c < '0' || c > '9')
                    {
                        all_digits = false;
                        break;
                    }
                }
                int n = 0;
                if (all_digits && Base.Utils.TryParseInt(title, out n))
                {
                    normalized_title = string.Empty;
                    medianum = n;
                    return true;
                }
            }

                if (!title.ContainsIgnoreCase("disc") &&
                    !title.ContainsIgnoreCase("disk") &&
                    !title.ContainsIgnoreCase("cd"))
                {
                    return false;
                }
            var m = _title_regex.Match(title);
            if (m.Success && m.Groups[1].Success)
            {
                bool all_digits = true;
                bool all_letters = true;
                foreach (char c in m.Groups[1].Value)
                {
                    if (!char.IsDigit(c))
                        all_digits = false;
                    if (!char.IsLetter(c) && c != '-')
                        all_letters = false;
                }
                // Text like "2a" is neither all digits nor all letters, which leaves medianum null
                // and makes the method return false.
                if (all_digits)
                {
                    try
                    {
                        medianum = Base.Utils.ParseInt(m.Groups[1].Value);
                    }
                    catch
                    {
                        // doesn't fit in an int
                    }
                }
                else if (all_letters)
                {
                    // Letter-and-hyphen text such as "Two" goes to ParseEnglishNumber first.
                    medianum = Eldelin.Utils.ParseEnglishNumber(m.Groups[1].Value);
                    if (!medianum.HasValue)
                    {
                        // Try to parse it as Roman numeral.
                        medianum = Base.Utils.RomanToNumber(m.Groups[1].Value);
                    }
                }
            }
            if (medianum == null)
                return false;
            // A marker at the start is cut out and the rest kept ("CD2 Bonus" becomes "Bonus").
            // Elsewhere, everything from the marker on is dropped ("Greatest Hits (Disc 2)"
            // becomes "Greatest Hits"). Only whitespace is trimmed, so "Disc 1: Intro" becomes ":
            // Intro".
            if (m.Groups[0].Index == 0)
                normalized_title = title.Remove(m.Groups[0].Index, m.Groups[0].Length).Trim();
            else
                normalized_title = title.Remove(m.Groups[0].Index, title.Length - m.Groups[0].Index).Trim();
            return true;
        }

        /// <summary>
        /// Returns true only for a positive track number; medianum may still be set when it returns
        /// false.
        /// </summary>
        public static bool TryGetMediaTrackNumbersFromPath(string path, out int? medianum, out int? tracknum)
        {
            tracknum = medianum = null;

            var path_title = Base.IO.LongPath.GetFileNameWithoutExtension(path);

            string normalized;
            // The parent folder name supplies the first disc value; later steps may fill or
            // overwrite it.
            TryGetDiscFolder(Base.IO.LongPath.GetFileName(Base.IO.LongPath.GetDirectoryName(path)), out medianum, out normalized);

            // Handle path names with just track number like "/foo/07-something.whatever"
            if ((path_title.Length == 1 && char.IsDigit(path_title[0])) ||
                (path_title.Length == 2 && char.IsDigit(path_title[0]) && char.IsDigit(path_title[1])))
            {
                // A title of one or two digits, like "07", is the track and ends the search,
                // keeping any folder disc.
                tracknum = _IntTryParse(path_title);
                return tracknum != null;
            }

            // First, try to match for a leading medianum + tracknum, or just tracknum pattern
            var m = _path_regex.Match(path_title);
            if (m.Success)
            {
                if (medianum == null && m.Groups[1].Success)
                {
                    medianum = _IntTryParse(m.Groups[1].Value);
                }

                if (m.Groups[2].Success)
                {
                    tracknum = _IntTryParse(m.Groups[2].Value);
                }

                // Zero in either position counts as absent, so "00 Intro" leaves the track to
                // later steps.
                if (tracknum == 0)
                    tracknum = null;
                if (medianum == 0)
                    medianum = null;
            }

            if (tracknum == null)
            {
                // Handle a leading combined disc and track number like "103 something" or "1203 something"
                int leading_spaces = 0;
                // Whitespace is counted only before the first digit; the scan stops at the first
                // non-digit after the digits.
                int digits = 0;
                foreach (char c in path_title)
                {
                    if (digits == 0 && char.IsWhiteSpace(c))
                        leading_spaces++;
                    else if (char.IsDigit(c))
                        digits++;
                    else
                        break;
                }
                // "103 Song" gives disc 1, track 3, and "1203 Song" gives disc 12, track 3. This
                // disc overwrites the folder value; any other digit count changes nothing.
                if (digits == 3)
                {
                    medianum = _IntTryParse(path_title.Substring(leading_spaces, 1));
                    tracknum = _IntTryParse(path_title.Substring(leading_spaces + 1, 2));
                }
                else if (digits == 4)
                {
                    medianum = _IntTryParse(path_title.Substring(leading_spaces, 2));
                    tracknum = _IntTryParse(path_title.Substring(leading_spaces + 2, 2));
                }
            }

            if (tracknum == null)
            {
                // Fall back to searching backwards for any digits at the end of the filename.
                int i = path_title.Length;
                // Trailing whitespace is skipped, then the last one or two digits become the
                // track: "Song 12" gives 12, "Track 123" gives 23.
                while (i > 0 && char.IsWhiteSpace(path_title, i - 1))
                    i--;
                if (i > 0 && char.IsDigit(path_title, i - 1))
                {
                    if (i > 0 && char.IsDigit(path_title, i - 2))
                        tracknum = _IntTryParse(path_title.Substring(i - 2));
                    else
                        tracknum = _IntTryParse(path_title.Substring(i - 1));
                }

                if (tracknum == 0)
                    tracknum = null;
            }

            if (tracknum == null)
            {
                var track_index = path_title.IndexOf("track", StringComparison.OrdinalIgnoreCase);
                // Needs two characters after the first "track" and a digit right after it.
                // "track07_mix" gives 7 and "track5a" gives 5.
                if (track_index != -1 && path_title.Length >= track_index + 5 + 2)
                {
                    if (char.IsDigit(path_title, track_index + 5))
                    {
                        if (char.IsDigit(path_title, track_index + 5 + 1))
                        {
                            tracknum = _IntTryParse(path_title.Substring(track_index + 5, 2));
                        }
                        else
                        {
                            tracknum = _IntTryParse(path_title.Substring(track_index + 5, 1));
                        }
                    }
                }
            }

            if (tracknum <= 0)
                tracknum = null;

            return tracknum != null;
        }

        /// <summary>
        /// int.TryParse with default settings accepts surrounding whitespace, so "12  " gives 12.
        /// </summary>
        private static int? _IntTryParse(string s)
        {
            int i;
            // Return null if we can't parse it
            if (!int.TryParse(s, out i))
                return null;
            return i;
        }
    }

    public static partial class Extensions
    {
        // Add an item to a list if it isn't already in the list
        public static void AddNoDups(this IList<string> items, string item)
        {
            if (!items.Contains(item))
                items.Add(item);
        }
        /// <summary>
        /// Walks the keys lazily in order, splits each value on any delimiter, drops blank pieces
        /// and trims the rest: with ";" the value "Rock; Pop" yields "Rock" and "Pop".
        /// </summary>
        public static IEnumerable<string> GetValues(this MultiDictionary<string,string> d, string[] delimiters, params string[] ss)
        {
            foreach (var s in ss)
            {
                foreach (var value in d.GetValues(s))
                {
                    foreach (var s2 in value.Split(delimiters, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!string.IsNullOrWhiteSpace(s2))
                            yield return s2.Trim();
                    }
                }
            }
        }
        /// <summary>
        /// Like the overload above but without splitting.
        /// </summary>
        public static IEnumerable<string> GetValues(this MultiDictionary<string,string> d, params string[] ss)
        {
            foreach (var s in ss)
            {
                foreach (var v in d.GetValues(s))
                {
                    if (!string.IsNullOrWhiteSpace(v))
                        yield return v.Trim();
                }
            }
        }

        /// <summary>
        /// One entry per key, its values joined by newlines; MusicTags splits list values on
        /// newlines again when it reads such a dictionary.
        /// </summary>
        public static IDictionary<string, string> ToDictionary(this MultiDictionary<string, string> d)
        {
            // Example: key "ARTIST" with values "A" and "B" becomes one entry "A\nB".
            return d.ToDictionary(g => g.Key, g => string.Join("\n", g));
        }

        /// <summary>
        /// Upper-case tag names hidden from display; the filters below also catch other casings.
        /// </summary>
        private static readonly string[] BannedFileTags = new[]
        {
            "TIDALTRACKCOPYRIGHT",
            "TIDALIMPORTDATE",
            "QOBUZIMPORTDATE",
            "KKBOXIMPORTDATE",
            "SAMPLERATE",
            "BITSPERSAMPLE",
            "CHANNELS",
            "FORMAT",
            "FILE_SIGNATURE",
            "AUDIO_SIGNATURE",
            "COVER_SIGNATURE",
            "FRAMECOUNT",
            "COVER_SIZE",
            "IMAGEFILEKEYS",
            "FILE_SIGNATURE",
            "LENGTHMS",
            "BITRATE",
            "LENGTH",
            "COVER",
            "ORIGINALPATH",
            "FORMATDETECTVERSION",
            "CHANNELLAYOUT",
        };
        /// <summary>
        /// Builds a new MultiDictionary from tags, then removes each banned name in its upper- and
        /// lower-case spelling.
        /// </summary>
        public static MultiDictionary<string, string> CleanFileTagsForDisplay(this MultiDictionary<string, string> tags)
        {
            var cleaned = new MultiDictionary<string, string>(tags);
            foreach (var t in BannedFileTags)
            {
                cleaned.Remove(t);
                cleaned.Remove(t.ToLowerInvariant());
            }
            return cleaned;
        }
        /// <summary>
        /// Compares each name as given and upper-cased, so "SampleRate" is dropped too; survivors
        /// keep their order in a new list.
        /// </summary>
        public static IList<System.Tuple<string, string>> CleanFileTagsForDisplay(this IList<System.Tuple<string, string>> tags)
        {
            return tags.
                Where((t) =>
                    !BannedFileTags.Contains(t.Item1) &&
                    !BannedFileTags.Contains((t.Item1.ToUpperInvariant()))
                ).
            ToList();
        }
    }
}
