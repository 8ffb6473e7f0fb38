/*
 * The synonyms resource is read once in the static constructor, and only its valid rows are kept
 * in All. A missing resource or an invalid row is logged and rethrown, so the type fails to
 * initialize and every later use of All throws TypeInitializationException.
 */
using Base;
using static Zalsabex.AppEnvironment;

namespace Zalsabex.Search.Utils;


/// <summary>
/// Synonym rows loaded from the synonyms.txt resource.
/// </summary>
public static class SynonymsSet
{
    /// <summary>
    /// Rows of the synonyms file, each a comma-separated list of equivalent
    /// tokens. Blank lines and comment lines are left out.
    /// </summary>
    public static readonly IList<string> All;

    static SynonymsSet()
    {
        try
        {
            var lines = AppEnvironment.ReadResourceLines("synonyms.txt")
                ?? throw new FileNotFoundException("synonyms.txt is not present in this build's resources (see mobile/required-data-resources.txt)", "synonyms.txt");
            All = ParseSynonyms(lines);
        }
        catch (Exception e)
        {
            Log.WriteException($"Failed to load synonyms", e);
            throw;
        }
    }

    /// <summary>
    /// Every token belongs to exactly one row: a repeat within a row, or a token already seen in an
    /// earlier row, throws. All keeps each trimmed line as written, not its lowercased tokens.
    /// </summary>
    private static List<string> ParseSynonyms(IEnumerable<string> lines)
    {
        var good = new List<string>();
        // The counter also advances on skipped blank and comment lines, so error messages give the
        // zero-based line index in the file.
        var row = 0;
        var rowNumberBySynonym = new Dictionary<string, int>();
        foreach (var rl in lines)
        {
            var l = rl.Trim();
            if (string.IsNullOrWhiteSpace(l) || l.StartsWith('#'))
            {
                row++;
                continue;
            }
            var split = l.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().ToLowerInvariant()).ToList();
            // Tokens are compared after trimming and lowercasing, so a row such as Largo, largo is
            // rejected.
            var dupes = split.GroupBy(x => x).Select(x => (x.Key, x.Count())).Where(x => x.Item2 > 1).ToList();
            if (dupes.Count != 0)
            {
                throw new Exception($"Duplicate entries in row {row}: {string.Join(", ", dupes.Select(rd => rd.Item1))}");
            }
            var dupesInOtherRows = split.Where(x => rowNumberBySynonym.ContainsKey(x)).ToList();
            if (dupesInOtherRows.Count > 0)
            {
                var otherRows = string.Join("\n", dupesInOtherRows.Select(rt => $"{rt}, {rowNumberBySynonym[rt]}"));
                throw new Exception("Found duplicate tokens. " + otherRows);
            }
            // Done with preconditions, it's our word:
            foreach (var token in split)
            {
                rowNumberBySynonym.Add(token, row);
            }
            good.Add(l);
            row++;
        }
        return good;
    }
}
