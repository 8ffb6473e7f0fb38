/*
 * Finds catalog numbers such as opus, WoO or Hoboken numbers in free text and records them in a
 * CatalogParseEnv. A parser is a CatalogParseFunction built by CatalogParser.Base from a display
 * name, a search prefix and flags. Parsers combine with Then/Seq, which run every part, or with
 * Or/Alt, which stop at the first success. KnownComposers builds such trees from
 * known_composers.json. Munge picks a composer's parser or the default opus/WoO parser and runs it
 * on a char copy of the text. Each parser in a chain scans that same array and blanks the number
 * characters it takes, and HobokenCatalog rewrites Hoboken matches into volume:number form.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Metadata {
    /// <summary>
    /// Only static entry points. NormalizeCatalogNumberForSorting turns ':', '/' and '-' into
    /// spaces and collapses runs of spaces; it does not reorder or pad anything.
    /// </summary>
    public class CatalogNumberMunge {
        /// <summary>
        /// Do any appropriate massaging of the catalog numbers that are displayed on the UI to make them
        /// sort well.  Fixes things like putting zeros in front of the single-digit opus numbers, so
        /// Op. 8 and Op. 102 sort well
        /// </summary>
        /// <param name="catalognumber"></param>
        /// <returns></returns>
        public static string NormalizeCatalogNumberForSorting(string catalognumber)
        {
            // this is a weird, simple emergency band-aid until we actually process catalog numbers properly.
            // this just converts punctuation characters and collapses runs of blanks into single blanks.

            var sb = new StringBuilder();
            // last starts at '\0', so a leading space is kept. Only the ASCII space counts as
            // blank, so tabs and other whitespace are neither collapsed nor merged.
            char last = '\0';
            var s = catalognumber;
            // Example "Op. 8 - No.  2": the space after 8 is kept, '-' becomes a space and is
            // dropped, the next space is dropped, and the double space before 2 becomes one,
            // giving "Op. 8 No. 2".
            for (var ii = 0; ii < s.Length; ++ii) {
                var c = s[ii];
                if (":/-".Contains(c))
                    c = ' ';
                if (c == ' ' && last == ' ')
                    continue;
                sb.Append(c);
                last = c;
            }
            return sb.ToString();
        }

        /// <summary>
        /// With a composer, its parser runs whatever the text holds. Otherwise the Default opus/WoO
        /// parser runs only if the text contains at least one digit, so text without digits adds
        /// nothing to env.
        /// </summary>
        public static void Munge(CatalogParseEnv env, string str, KnownComposer? composer = null)
        {
            // Parsers overwrite the number characters they take with spaces, so they work on this
            // mutable copy and str stays unchanged.
            var characters = str.ToCharArray();
            if (composer != null) {
                composer.CatalogParser(env, characters);
                return;
            }
            var has_digit = false;
            foreach (var x in str) {
                if (char.IsDigit(x)) {
                    has_digit = true;
                    break;
                }
            }
            if (!has_digit)
                return;

            CatalogParser.Default(env, characters);
        }
        /// <summary>
        /// Uses a fresh env with AllowMatchAtStart false, so a prefix at index 0 of str is never
        /// matched. Returns what the parsers added, in order, or an empty array.
        /// </summary>
        public static CatalogNumber[] Munge(string str, KnownComposer? composer)
        {
            var env = new CatalogParseEnv(allowMatchAtStart: false);
            Munge(env, str, composer);
            return env.ToArray();
        }
    }

    /// <summary>
    /// StartIndex and Length give the span of the match in the parsed text and default to -1 when
    /// not given. Number is the extracted text, e.g. "27/2" or "16:52".
    /// </summary>
    public class CatalogNumber : System.IEquatable<CatalogNumber> {
        public CatalogNumber(string systemname, string number, bool isPartial,
                             int startIndex = -1, int length = -1)
        {
            SystemName = systemname;
            Number = number;
            IsPartial = isPartial;
            StartIndex = startIndex;
            Length = length;
        }
        public string SystemName { get; private set; }
        public string Number { get; private set; }
        public bool IsPartial { get; private set; }
        public int StartIndex { get; private set; }
        public int Length { get; private set; }

        /// <summary>
        /// Equality ignores StartIndex and Length, so the same number found at different positions
        /// compares equal.
        /// </summary>
        public bool Equals(CatalogNumber? other)
            => other is not null
                && other.SystemName == SystemName
                && other.Number == Number
                && (IsPartial == other.IsPartial);
        /// <summary>
        /// IsPartial is left out of the hash, which stays consistent because equal objects still
        /// share SystemName and Number.
        /// </summary>
        public override int GetHashCode()
            => SystemName.GetHashCode() ^ Number.GetHashCode();
        public override bool Equals(object? other)
            => other is CatalogNumber cn && Equals(cn);
        public override string ToString()
            => CatalogNumberFormatter.Format(this, true);
    }

    /// <summary>
    /// Example: SystemName "Hob", Number "16", partial, with include_partial true gives "Hob 16
    /// (partial)". With include_partial false the suffix is never added.
    /// </summary>
    public class CatalogNumberFormatter {
        public static string Format(CatalogNumber number, bool include_partial = false)
            => number.SystemName + " " + number.Number +
               (include_partial && number.IsPartial ? " (partial)" : "");
    }

    /// <summary>
    /// Collects the results of one parse run in the order Base parsers add them. It also carries
    /// the AllowMatchAtStart option that those parsers read.
    /// </summary>
    public class CatalogParseEnv : IEnumerable<CatalogNumber> {
        public CatalogParseEnv(bool allowMatchAtStart = false)
        {
            AllowMatchAtStart = allowMatchAtStart;
        }

        /// <summary>
        /// When false, Base starts its prefix search at index 1, so a prefix at the very start of
        /// the text is never matched.
        /// </summary>
        public bool AllowMatchAtStart { get; private set; }

        public bool IsEmpty => _cns.Count == 0;

        public void Add(CatalogNumber cn)
            => _cns.Add(cn);

        public CatalogNumber[] ToArray()
        {
            return _cns.ToArray();
        }

        public IEnumerator<CatalogNumber> GetEnumerator()
        {
            foreach (var x in _cns)
                yield return x;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var x in _cns)
                yield return x;
        }

        private List<CatalogNumber> _cns = new List<CatalogNumber>();
    }

    public static class CatalogParser
    {
        /// <summary>
        /// Tries start positions off to off+len-1, comparing lowercase forms. ok is set when a
        /// character differs, so !ok means a full match. A position is only checked when at least
        /// one character follows the whole needle, so a needle ending exactly at the end of the
        /// array is not found. An empty needle returns -1.
        /// </summary>
        static int CaseInsensitiveIndexOf(this char[] haystack, string needle, int off, int len)
        {
            if (needle.Length == 0)
                return -1;
            for (var ii = off; ii < (off + len); ++ii)
            {
                if (char.ToLowerInvariant(haystack[ii]) == char.ToLowerInvariant(needle[0]) &&
                    ii + needle.Length < haystack.Length)
                {
                    var ok = false;
                    for (var jj = 0; jj < needle.Length; ++jj)
                    {
                        if (char.ToLowerInvariant(haystack[ii + jj]) != char.ToLowerInvariant(needle[jj]))
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (!ok)
                        return ii;
                }
            }
            return -1;
        }

        public static CatalogParseFunction BaseWithNo_X(string name, string? prefix = null)
        {
            return Base(name, prefix, CatalogParseFlags.AllowNo_X);
        }

        public static CatalogParseFunction BaseWithAlpha(string name, string? prefix = null)
        {
            return Base(name, prefix, CatalogParseFlags.AllowAlpha);
        }

        public static CatalogParseFunction BaseWithRoman(string name, string? prefix = null)
        {
            return Base(name, prefix, CatalogParseFlags.AllowRoman);
        }

        /// <summary>
        /// The returned parser finds the first prefix occurrence that is followed by an acceptable
        /// number. It adds one CatalogNumber labelled name and returns true, or returns false when
        /// the prefix search runs out. A null prefix means name itself is searched for.
        /// </summary>
        public static CatalogParseFunction Base(string name, string? prefix = null,
                                                CatalogParseFlags flags = CatalogParseFlags.None)
        {
            if (prefix is null) {
                prefix = name;
            }

            return (env, str) =>
            {
                var partial = false;
                // -1 makes the first search start at index 0; 0 makes it start at index 1. Every
                // rejected candidate restarts the search one position after the last match.
                var matchStart = env.AllowMatchAtStart ? -1 : 0;
                var foundPartialSeperator = false;
                var idx = 0;
                // num, n and alternates live outside the loop so the values from the accepted
                // candidate survive the break.
                var num = "";
                var n = 0;
                var alternates = "";
                while (true)
                {
                    matchStart = CaseInsensitiveIndexOf(str, prefix, matchStart + 1, str.Length - matchStart - 1);
                    if (matchStart == -1)
                        return false;

                    // to allow "S265", we need to turn off this math for 'S'.
                    // so this check is more convoluted than you'd think
                    if ((flags & CatalogParseFlags.AllowNoSpaceAlpha) == 0 && matchStart != 0)
                    {
                        // Without AllowNoSpaceAlpha, a prefix glued to a preceding letter or digit
                        // is rejected, e.g. "op" inside "Top. 5".
                        if (char.IsLetterOrDigit(str[matchStart - 1]))
                            continue;
                    }

                    idx = matchStart + prefix.Length;

                    // with prefix "M", "Minor" and "Major" are not catalog numbers
                    if ((flags & CatalogParseFlags.AllowAlpha) != 0 &&
                        prefix == "M" &&
                        (idx + 3) < str.Length)
                    {
                        // This test is case-sensitive on the four letters after "M". It runs only
                        // with AllowAlpha and a prefix of exactly "M", and needs four characters
                        // left.
                        if (str[idx] == 'i' && str[idx + 1] == 'n' &&
                            str[idx + 2] == 'o' && str[idx + 3] == 'r')
                        {
                            continue;
                        }

                        if (str[idx] == 'a' && str[idx + 1] == 'j' &&
                            str[idx + 2] == 'o' && str[idx + 3] == 'r')
                        {
                            continue;
                        }
                    }

                    // skip
                    if (idx < str.Length && (str[idx] == '.' ||
                        ((flags & CatalogParseFlags.SlashFirst) != 0 && str[idx] == '/')))
                    {
                        // Only one '.' is skipped (with SlashFirst, or one '/'), then any
                        // whitespace, so "Op. 5", "Op5" and "Op 5" all reach the digit.
                        idx++;
                    }
                    while (idx < str.Length && char.IsWhiteSpace(str[idx]))
                    {
                        idx++;
                    }
                    // The prefix ends the text, so no number can follow and the next occurrence is
                    // tried.
                    if (idx == str.Length)
                        continue;

                    // If no number can start here under these flags, the body is skipped and the
                    // loop searches for the next prefix occurrence.
                    if (_IsNumberStart(flags, str, idx))
                    {
                        var num_sb = new StringBuilder();

                        // format of the digits:
                        // D
                        // DD:DD
                        // Blank means not valid, we just end.
                        var last = '\0';
                        // Takes letters, digits, '-', '/' and ':'. With Hoboken, a space right
                        // after ':' is also taken but not appended, so "I: 1" yields "I:1". Each
                        // taken character is overwritten with a space, which hides it from later
                        // parsers run on the same array through Then or Seq.
                        while (idx < str.Length && (_IsNumberChar(flags, str[idx]) ||
                                                    ((flags & CatalogParseFlags.Hoboken) != 0 &&
                                                     last == ':' && str[idx] == ' ')))
                        {
                            if ((flags & CatalogParseFlags.Hoboken) != 0)
                            {
                                if (str[idx] == ':' || str[idx] == '/')
                                {
                                    // With Hoboken, a second ':' or '/' ends the number, so
                                    // "XVI:52/3" stops at "XVI:52".
                                    if (foundPartialSeperator)
                                        break;
                                    foundPartialSeperator = true;
                                }
                            }
                            // Strip any whitespace
                            if (str[idx] != ' ')
                                num_sb.Append(str[idx]);
                            last = str[idx];
                            str[idx++] = ' ';
                        }

                        alternates = "";
                        // Skips whitespace, '-' and ','. If "No" or "Nr" follows in any case, it
                        // skips '.' and whitespace, then takes a digit and the letters or digits
                        // after it as "/alt". "Op. 27, No. 2" gives num "27" and alternates "/2".
                        // These characters are read but not blanked.
                        if ((flags & CatalogParseFlags.AllowNo_X) != 0)
                        {
                            // Look for ", No. / 29"
                            var alt_start = idx;
                            // skip any random punctuation and whitespace
                            while (idx < str.Length && (char.IsWhiteSpace(str[idx]) ||
                                   "-,".Contains(str[idx])))
                                idx++;
                            var no_start = idx;
                            if (idx + 1 < str.Length && char.ToLowerInvariant(str[idx]) == 'n' &&
                                ((char.ToLowerInvariant(str[idx + 1]) == 'o') ||
                                 (char.ToLowerInvariant(str[idx + 1]) == 'r')))
                            {
                                idx += 2;
                            }
                            // Without "No"/"Nr", idx returns to the end of the number, so the
                            // recorded Length leaves out the skipped punctuation. If "No" is found
                            // but no digit follows, idx stays past it.
                            if (idx != no_start)
                            {
                                // skip . and whitespace
                                while (idx < str.Length && (char.IsWhiteSpace(str[idx]) ||
                                       str[idx] == '.'))
                                    idx++;

                                var alt_digit_start = idx;
                                if (idx < str.Length && char.IsDigit(str[idx]))
                                {
                                    idx++;
                                    while (idx < str.Length && char.IsLetterOrDigit(str[idx]))
                                        idx++;
                                }
                                if (alt_digit_start != idx)
                                {
                                    var alts = new StringBuilder();
                                    alts.Append('/');
                                    for (var jj = alt_digit_start; jj < idx; ++jj)
                                    {
                                        alts.Append(str[jj]);
                                    }
                                    alternates = alts.ToString();
                                }
                            }
                            else
                            {
                                idx = alt_start;
                            }
                        }

                        num = num_sb.ToString();
                        n = num.Length;
                        // Trailing characters that are not letters or digits are cut from the
                        // count: "10/" gives n = 2. A run with no letter or digit gives n = 0, and
                        // the search moves to the next prefix occurrence.
                        while (n > 0 && !_IsNumberEnd(flags, num[n - 1]))
                        {
                            n--;
                        }
                        if (n > 0)
                        {
                            break;
                        }
                    }
                }

                // Example "Hob. XVI:52": num is "XVI:52". Parse gives vol 16, no volume suffix and
                // num 52, so val becomes "16:52". "Hob. XVI" has no number part, so it becomes
                // "16" and is marked partial.
                var val = num[0..n] + alternates;
                // For Hoboken catalog numbers, normalize the number to the same
                // format used on allmusic for demo composers. Unnecessary, really,
                // as normalization happens elsewhere, but I'd rather the string
                // be already normalized for ease of debugging.
                if ((flags & CatalogParseFlags.Hoboken) != 0 && HobokenCatalog.Parse(val, out var vol, out var volsuffix,
                                                                                     out var _num, out var numsuffix))
                {
                    if (_num.HasValue)
                    {
                        val = $"{vol}{volsuffix}:{_num}{numsuffix}";
                    }
                    else
                    {
                        val = $"{vol}{volsuffix}";
                        partial = true;
                    }
                }
                else if ((flags & CatalogParseFlags.Hoboken) != 0)
                {
                    // The unparsed text is still added below rather than dropped.
                    global::Base.Log.WriteWarning("failed to parse hoboken number '{0}'", val);
                }

                // Length runs from the prefix start to where scanning stopped, including any "No.
                // x" part. Each call adds at most one number.
                env.Add(new CatalogNumber(name, val, partial, matchStart, idx - matchStart));
                return true;
            };
        }

        /// <summary>
        /// Whatever the flags, a number must end on a letter or digit.
        /// </summary>
        static bool _IsNumberEnd(CatalogParseFlags flags, char c)
        {
            return char.IsLetterOrDigit(c);
        }

        static bool _IsNumberChar(CatalogParseFlags flags, char c)
        {
            return char.IsLetterOrDigit(c) || c == '-' || c == '/' || c == ':';
        }

        /// <summary>
        /// AllowAlpha is tested first and wins over AllowRoman. AllowRoman accepts a digit or I, V,
        /// X in either case. Without either flag, only a digit may start a number.
        /// </summary>
        static bool _IsNumberStart(CatalogParseFlags flags, char[] str, int start)
        {
            if ((flags & CatalogParseFlags.AllowAlpha) != 0)
            {
                // it's O.k. to have "Op. 36a"
                if (char.IsDigit(str[start]))
                    return true;
                if (start + 1 >= str.Length)
                    return false;
                // Otherwise this accepts a letter at the start position, or a digit in the next
                // position, and needs at least two characters left.
                return char.IsLetter(str[start]) || char.IsDigit(str[start + 1]);
            }
            else if ((flags & CatalogParseFlags.AllowRoman) != 0)
            {
                var c = char.ToUpperInvariant(str[start]);
                return char.IsDigit(c) || c == 'X' || c == 'I' || c == 'V';
            }
            else
            {
                return char.IsDigit(str[start]);
            }
        }

        /// <summary>
        /// The | does not short-circuit, so both parsers run on the same array even after x
        /// succeeds. Both may add results, and the call returns true if either found something.
        /// </summary>
        public static CatalogParseFunction Then(this CatalogParseFunction x, CatalogParseFunction y)
            => (env, cs) => { var res1 = x(env, cs); var res2 = y(env, cs); return res1 | res2; };

        /// <summary>
        /// Runs every parser in list order on the same array and returns true if any succeeded. An
        /// empty list returns false.
        /// </summary>
        public static CatalogParseFunction Seq(IList<CatalogParseFunction> fns)
            => (env, cs) =>
            {
                var res = false;
                foreach (var fn in fns) {
                    var next = fn(env, cs);
                    res |= next;
                }
                return res;
            };

        /// <summary>
        /// y runs only when x found nothing, so once x succeeds y adds nothing.
        /// </summary>
        public static CatalogParseFunction Or(this CatalogParseFunction x, CatalogParseFunction y)
            => (env, cs) => x(env, cs) || y(env, cs);

        /// <summary>
        /// Returns at the first parser that succeeds, so later ones never run. An empty list
        /// returns false.
        /// </summary>
        public static CatalogParseFunction Alt(IList<CatalogParseFunction> fns)
            => (env, cs) =>
            {
                foreach (var fn in fns) {
                    if (fn(env, cs))
                        return true;
                }
                return false;
            };

        /// <summary>
        /// Both parsers run. Blanking keeps one match from being read twice, e.g. "H. XVI:52" is
        /// taken by the "H" parser, and in "Hob. XVI:52" the 'o' after "H" cannot start a number.
        /// </summary>
        public static CatalogParseFunction Hoboken = Base("Hob", "H", CatalogParseFlags.AllowRoman | CatalogParseFlags.Hoboken)
                .Then(Base("Hob", "Hob", CatalogParseFlags.AllowRoman | CatalogParseFlags.Hoboken));

        /// <summary>
        /// Tries Op, then Opus, then WoO, stopping at the first success. "Opus 5" fails under "Op"
        /// because 'u' cannot start a number, then matches under "Opus". Both spellings are
        /// labelled "Opus".
        /// </summary>
        public static CatalogParseFunction Default = Base("Opus", "Op", CatalogParseFlags.AllowNo_X)
            .Or(Base("Opus", "Opus", CatalogParseFlags.AllowNo_X).Or(
                Base("WoO", "WoO", CatalogParseFlags.AllowNo_X)));

        /// <summary>
        /// Never matches and adds nothing. It serves composers whose catalog entry is absent.
        /// </summary>
        public static CatalogParseFunction None = (_, _) => false;
    }

    /// <summary>
    /// Splits Hoboken text into a volume (Roman I/V/X or Arabic), an optional volume suffix, an
    /// optional number and an optional number suffix.
    /// </summary>
    static class HobokenCatalog
    {
        private static readonly Dictionary<char, int> RomanDictionary = new Dictionary<char, int> { { 'I', 1 }, { 'V', 5 }, { 'X', 10 } };

        private static bool IsRoman(char c)
        {
            c = char.ToUpperInvariant(c);
            return c == 'I' || c == 'X' || c == 'V';
        }
        private static bool TryParseRoman(string s, out int val)
        {
            var total = 0;
            var ascend = 0;
            for (var idx = 0; idx < s.Length; idx++)
            {
                var digit = RomanDictionary[char.ToUpperInvariant(s[idx])] - ascend;
                if (idx >= s.Length - 1 || digit + ascend >= RomanDictionary[char.ToUpperInvariant(s[idx + 1])])
                {
                    total += digit;
                    ascend = 0;
                }
                else
                {
                    ascend = digit;
                }
            }

            val = total;
            return true;
        }

        private static bool _IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        public static bool TryParseInt(string s, out int d)
        {
            return int.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// Returns false only for empty text or a volume that cannot be read; otherwise it fills
        /// what it can. "XVIa:3" gives vol 16, volsuffix "a" and num 3. "16" alone gives volsuffix
        /// "" and num null.
        /// </summary>
        public static bool Parse(string s, out int vol, out string? volsuffix, out int? num, out string? numsuffix)
        {
            vol = 0;
            volsuffix = null;
            num = null;
            numsuffix = null;
            if (s.Length == 0)
                return false;

            var i = 0;
            if (IsRoman(s[0]))
            {
                if (!TryParseRoman(Collect(s, IsRoman, ref i), out vol))
                    return false;
            }
            else
            {
                if (!TryParseInt(Collect(s, _IsDigit, ref i), out vol))
                    return false;
            }

            if (i == s.Length)
            {
                volsuffix = "";
                return true;
            }

            // Everything up to the next punctuation becomes the lowercased volume suffix. When
            // punctuation follows the volume directly, volsuffix stays null and prints as empty.
            if (!char.IsPunctuation(s[i]))
                volsuffix = Collect(s, x => !char.IsPunctuation(x), ref i).ToLowerInvariant();
            if (i == s.Length)
                return true;
            // Exactly one punctuation separator is skipped.
            if (char.IsPunctuation(s[i]))
                i++;

            // If no digit follows, num stays null, which Base treats as a partial number. Anything
            // after the digits becomes the lowercased number suffix.
            if (TryParseInt(Collect(s, _IsDigit, ref i), out var d))
                num = d;
            if (i != s.Length)
                numsuffix = s[i..].ToLowerInvariant();
            return true;
        }


        /// <summary>
        /// Appends characters while p holds and advances idx past them. Returns "" if the first
        /// character fails.
        /// </summary>
        private static string Collect(string s, Predicate<char> p, ref int idx)
        {
            var sb = new System.Text.StringBuilder();
            while (idx < s.Length && p(s[idx]))
            {
                sb.Append(s[idx++]);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Pairs a composer's ids and names with a catalog parser and the prefixes that parser searches
    /// for. Both come from the same catalog JSON object.
    /// </summary>
    public class KnownComposer {
        public KnownComposer(Sooid[] ids, string[] names, CatalogParseFunction fn, string[] prefixes)
        {
            Names = names;
            PerformerIds = ids;
            CatalogParser = fn;
            Prefixes = prefixes;
        }

        public Sooid[] PerformerIds { get; private set; }
        public string[] Names { get; private set; }
        public string[] Prefixes { get; private set; }
        public CatalogParseFunction CatalogParser { get; private set; }

        /// <summary>
        /// Shows the first name, so at least one name is required.
        /// </summary>
        public override string ToString() {
            return Names[0];
        }
    }

    /// <summary>
    /// Reads the file at the given path, or the embedded known_composers.json resource when no path
    /// is given, and throws if the resource is missing. The document must have version 1. Each
    /// entry's optional "catalog" object is read twice: once into its parser and once into its
    /// prefix list.
    /// </summary>
    public static class KnownComposers {
        public static IList<KnownComposer> LoadAll(string? path_to_known_composers_json = null)
        {
            string text;
            if (path_to_known_composers_json != null)
                text = System.IO.File.ReadAllText(path_to_known_composers_json);
            else {
                text = AppEnvironment.ReadResourceText("known_composers.json");
                if (text == null)
#pragma warning disable CA2201
                    throw new System.IO.FileNotFoundException("Unable to find known_composers.json");
#pragma warning restore CA2201
            }

            var obj = Base.JSON.JsonDecode(text);
            var vers = obj.GetInt("version");
            if (vers != 1)
                throw new System.Exception("unsupported version for known_composers.json: " + vers);

            var results = new List<KnownComposer>();

            foreach (var item in obj.GetList("known_composers")) {
                var composer = new KnownComposer(
                    ids: item.GetList("ids").Select(x => Sooid.Decode((string)x)).ToArray(),
                    names: item.GetList("names").Select(x => (string)x).ToArray(),
                    fn: BuildCatalogParser(item.GetOptObject("catalog")),
                    prefixes: GetPrefixes(item.GetOptObject("catalog"))
                );
                results.Add(composer);
            }
            return results;
        }

        /// <summary>
        /// A missing flags string means None. Otherwise Enum.Parse takes flag names, including a
        /// comma-separated list such as "AllowAlpha, Hoboken", and throws on an unknown name.
        /// </summary>
        static CatalogParseFlags ParseFlags(string? s)
        {
            if (s == null)
                return CatalogParseFlags.None;
            return System.Enum.Parse<CatalogParseFlags>(s);
        }

        /// <summary>
        /// Maps the "parser" field to a CatalogParser factory, and "seq" and "alt" recurse over
        /// "items". An absent catalog gives the None parser; an unknown parser name throws.
        /// </summary>
        static CatalogParseFunction BuildCatalogParser(object? jd)
        {
            if (jd == null) return CatalogParser.None;

            var parser = jd.GetString("parser");
            return parser switch {
                "base_with_no_x"    => CatalogParser.BaseWithNo_X(jd.GetString("name"), jd.GetOptString("prefix")),
                "base_with_alpha"   => CatalogParser.BaseWithAlpha(jd.GetString("name"), jd.GetOptString("prefix")),
                "base_with_roman"   => CatalogParser.BaseWithRoman(jd.GetString("name"), jd.GetOptString("prefix")),
                "base"              => CatalogParser.Base(jd.GetString("name"), jd.GetOptString("prefix"),
                                            ParseFlags(jd.GetOptString("flags"))),

                "default"           => CatalogParser.Default,
                "hoboken"           => CatalogParser.Hoboken,
                "seq"               => CatalogParser.Seq(jd.GetList("items").Select(x => BuildCatalogParser(x)).ToList()),
                "alt"               => CatalogParser.Alt(jd.GetList("items").Select(x => BuildCatalogParser(x)).ToList()),
                _                   => throw new System.Exception($"invalid catalog parser: {parser}")
            };
        }

        /// <summary>
        /// Walks the same tree as BuildCatalogParser and lists what each leaf searches for: its
        /// prefix, or its name when there is no prefix. "hoboken" adds only "Hob" and "default"
        /// adds nothing. An alt of a base named "BWV" and a hoboken gives ["BWV", "Hob"].
        /// </summary>
        static string[] GetPrefixes(object? jd)
        {
            if (jd == null) return System.Array.Empty<string>();
            var ret = new List<string>();

            void Accumulate(object parser)
            {
                var _parser = parser.GetString("parser");
                switch (_parser) {
                    case "base_with_no_x":
                    case "base_with_alpha":
                    case "base_with_roman":
                    case "base":
                        ret.Add(parser.GetOptString("prefix") ?? parser.GetString("name"));
                        break;
                    case "hoboken":
                        ret.Add("Hob");
                        break;
                    case "default":
                        break;
                    case "seq":
                    case "alt":
                        foreach (var item in parser.GetList("items")) {
                            Accumulate(item);
                        };
                        break;
                    default:
                        throw new System.Exception($"invalid catalog parser: {_parser}");
                }
            }
            Accumulate(jd);
            return ret.ToArray();
        }
    }

}
