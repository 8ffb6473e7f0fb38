using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zendazo.Api
{
    /// <summary>
    /// Pure validation/parse logic for the <c>dropfiles</c> action — kept free of UI types so
    /// the contract is unit-testable without a UI context.
    /// </summary>
    public static class DropFilesPayload
    {
        /// <summary>
        /// Counted after parsing, so a bare path counts as one entry and a JSON array counts each
        /// element.
        /// </summary>
        public const int MaxPaths = 64;
        /// <summary>
        /// Checked per path in characters, not bytes; the whole request is bounded at 64 × 4096
        /// characters.
        /// </summary>
        public const int MaxPathLength = 4096;

        /// <summary>
        /// Anchored at the start and needs "://", so a drive path like "C:\x" does not match: the
        /// scheme part is followed by ":\" rather than "://".
        /// </summary>
        private static readonly Regex UrlSchemeRe = new Regex(@"^[a-z][a-z0-9+.\-]*://", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>True iff <paramref name="p"/> begins with a URL scheme (e.g. "http://"). The dropfiles action takes filesystem paths only — catch scheme usage early rather than discovering it as a zero-file drop.</summary>
        public static bool HasUrlScheme(string p) => p != null && UrlSchemeRe.IsMatch(p.TrimStart());

        /// <summary>
        /// Parses the <c>paths</c> action param: either a bare path string or a JSON array of path
        /// strings. Bounded by <see cref="MaxPaths"/> × <see cref="MaxPathLength"/>.
        /// </summary>
        public static bool TryParse(string raw, out string[] paths, out string error)
        {
            paths = null;
            error = null;
            // Whitespace-only input is rejected here, before it could become a one-element list
            // holding a blank path.
            if (string.IsNullOrWhiteSpace(raw))
            {
                error = "Dropfiles action requires 'paths' parameter (a path or JSON array of paths)";
                return false;
            }
            if (!TryReadArrayOrLiteral(raw, out paths, out error))
            {
                return false;
            }
            // Blank entries are rejected before the length and URL checks, so those checks never
            // see null.
            if (paths.Length == 0 || paths.Any(string.IsNullOrWhiteSpace))
            {
                error = "'paths' must contain at least one non-empty path";
                return false;
            }
            // The count check comes after parsing, so an oversized array is fully parsed before it
            // is refused.
            if (paths.Length > MaxPaths)
            {
                error = $"'paths' accepts at most {MaxPaths} entries (got {paths.Length})";
                return false;
            }
            if (paths.Any(p => p.Length > MaxPathLength))
            {
                error = $"Each path must be at most {MaxPathLength} characters";
                return false;
            }
            // Every offending entry is listed in the error, not only the first.
            var urlPaths = paths.Where(HasUrlScheme).ToArray();
            if (urlPaths.Length > 0)
            {
                error = "'paths' takes filesystem paths, not URLs: " + string.Join(", ", urlPaths);
                return false;
            }
            return true;
        }

        /// <summary>The subset of <paramref name="paths"/> that do not exist on disk as regular files or directories — used to validate paths before they are handed to a drop.</summary>
        public static string[] FindMissing(string[] paths)
        {
            if (paths == null)
            {
                return Array.Empty<string>();
            }
            // Order and duplicates are kept, so a path given twice and missing is reported twice.
            return paths.Where(p => !SafeExists(p)).ToArray();
        }

        /// <summary>File.Exists/Directory.Exists may throw for malformed paths; treat any exception as "doesn't exist".</summary>
        private static bool SafeExists(string p)
        {
            try
            {
                // A path that names a directory counts as existing, not only a regular file.
                return System.IO.File.Exists(p) || System.IO.Directory.Exists(p);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Sets <paramref name="paths"/> from a JSON array of strings, or to a single-element list for a bare path or input that does not parse as a JSON array. Returns false (with error) only when raw parses as a JSON array that contains a non-string entry.</summary>
        private static bool TryReadArrayOrLiteral(string raw, out string[] paths, out string error)
        {
            paths = null;
            error = null;
            // Only input starting with '[' after leading whitespace is tried as JSON; anything
            // else is one path taken verbatim, untrimmed.
            if (!raw.TrimStart().StartsWith("[", StringComparison.Ordinal))
            {
                paths = new[] { raw };
                return true;
            }
            JArray jarr;
            try
            {
                jarr = JArray.Parse(raw);
            }
            catch (JsonException)
            {
                // Malformed JSON such as "[abc" falls back to a single literal path instead of
                // failing, so the later checks see it as one path.
                paths = new[] { raw };
                return true;
            }
            // Numbers, nulls and nested arrays are refused rather than turned into text.
            if (jarr.Any(t => t.Type != JTokenType.String))
            {
                error = "'paths' array must contain only strings";
                return false;
            }
            // Strings become plain text here; an empty array reaches TryParse and fails its
            // at-least-one check.
            paths = jarr.Select(t => t.ToString()).ToArray();
            return true;
        }
    }
}
