using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalsabex.Metadata;

namespace Zalsabex.Search;

/// <summary>
/// Options passed to CatalogNumberParser.Parse; a null context is treated as Empty, which means no
/// composer constraint.
/// </summary>
public class CatalogNumberParseContext
{
    public static readonly CatalogNumberParseContext Empty = new();

    /// <summary>
    /// If specified, the names of composers to hint the catalog number parser.
    /// The first name found will mean constraining catalog parsing to come from
    /// that composer. If unspecified (empty list) the parser will guess based on
    /// the text being parsed. If specified but not found in the known composer
    /// list, then the parsing of the catalog number will fall back to normal
    /// generic parsing.
    /// </summary>
    public IList<string> ComposerNames { get; set; } = Array.Empty<string>();
}

public class KnownComposerDocument
{
    public string ComposerId { get; set; }
    public IEnumerable<string> Names { get; set; }
    public KnownComposer KnownComposer { get; set; }

    public KnownComposerDocument(KnownComposer knownComposer)
    {
        // Uses the first performer id as the document id, so a composer with no performer ids
        // throws here.
        ComposerId = knownComposer.PerformerIds.First().ToString();
        Names = knownComposer.Names;
        KnownComposer = knownComposer;
    }
}

public class CatalogNumberParser
{
    /// <summary>
    /// Perform a mapping between every possible moniker the user might use for
    /// parsing a catalog number and the parsing rules themselves.
    /// </summary>
    public CatalogNumberParser()
    {
        // Every name is indexed whole and word by word, so a query mentioning only one word of a
        // multi-word name can still score that composer.
        var knownComposers = KnownComposers.LoadAll();
        foreach (var knownComposer in knownComposers)
        {
            foreach (var name in knownComposer.Names)
            {
                // Later composers overwrite earlier ones that share the same full name; lookups
                // are case-insensitive.
                _knownComposersByName[name] = knownComposer;
                foreach (var word in name.Split(_space, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!_knownComposersByWord.TryGetValue(word, out var composers))
                        composers = _knownComposersByWord[word] = [];
                    composers.Add(knownComposer);
                }
            }
            foreach (var prefix in knownComposer.Prefixes)
            {
                if (!_knownComposersByPrefix.TryGetValue(prefix, out var composers))
                    composers = _knownComposersByPrefix[prefix] = [];
                composers.Add(knownComposer);
            }
        }
    }

    /// <summary>
    /// Tries to find a known composer name; first it tries to use the known
    /// composer names passed to it. If none are provided or none are found, it
    /// looks for hints in the text we're searching.
    /// </summary>
    KnownComposer? TryGetKnownComposer(string content, CatalogNumberParseContext cx)
    {
        {
            // The first hint name that matches a known composer wins, even if later names would
            // also match.
            foreach (var name in cx.ComposerNames)
            {
                if (_knownComposersByName.TryGetValue(name, out var composer))
                    return composer;
            }
        }
        // Any hint given means no guessing from the text, even when none of the hints matched.
        if (cx.ComposerNames.Count > 0)
        {
            // Return out early since the user tried to constrain us to a
            // composer name, but we didn't find any.
            return null;
        }
        {
            var pointsByComposer = new Dictionary<KnownComposer, int>();
            // Each distinct letters-only word scores at most once per composer per dictionary, so
            // repeating a word does not add points.
            var words = content
                .Split(_space, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => LettersOnly(x))
                .Where(x => x != "")
                .Distinct();
            foreach (var word in words)
            {
                // The word is already letters-only here, so the prefix equals the whole word.
                var prefix = new StringBuilder();
                foreach (var c in word)
                    if (char.IsLetter(c))
                        prefix.Append(c);
                if (_knownComposersByPrefix.TryGetValue(prefix.ToString(), out var prefixOptions))
                {
                    foreach (var composer in prefixOptions)
                    {
                        // A word that matches both a prefix and a name word gives that composer
                        // two points.
                        pointsByComposer[composer] = (pointsByComposer.TryGetValue(composer, out var x) ? x : 0) + 1;
                    }
                }
                if (_knownComposersByWord.TryGetValue(word, out var wordOptions))
                {
                    foreach (var composer in wordOptions)
                    {
                        pointsByComposer[composer] = (pointsByComposer.TryGetValue(composer, out var x) ? x : 0) + 1;
                    }
                }
            }
            if (pointsByComposer.Count > 0)
            {
                // Ties go to whichever composer the dictionary enumerates first, so the choice
                // among equal scores is not fixed.
                var winner = pointsByComposer.OrderByDescending(x => x.Value).First();
                return winner.Key;
            }
        }
        return null;
    }

    // Given a content string, list the catalog numbers & index found in the
    // string. The index is the location in the string that one must create a
    // range over to replace the existing text with normalized catalog names.
    public IList<CatalogNumberData> Parse(string content, CatalogNumberParseContext? cx = null)
    {
        cx ??= CatalogNumberParseContext.Empty;
        var composer = TryGetKnownComposer(content, cx);
        var env = new CatalogParseEnv(true);
        CatalogNumberMunge.Munge(env, content, composer);
        // Range.End is StartIndex + Length, one past the last matched character; for "bwv 346" at
        // index 0 that gives Start 0 and End 7.
        return env.ToArray().Select(x => new CatalogNumberData()
        {
            SystemName = x.SystemName,
            Number = x.Number,
            Range = new Range()
            {
                Start = x.StartIndex,
                End = x.StartIndex + x.Length,
            },
        }).ToArray();
    }
    private static readonly char[] _space = [' '];
    private readonly Dictionary<string, KnownComposer> _knownComposersByName = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, HashSet<KnownComposer>> _knownComposersByPrefix = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, HashSet<KnownComposer>> _knownComposersByWord = new(StringComparer.OrdinalIgnoreCase);

    internal static string LettersOnly(string word)
    {
        var sb = new StringBuilder();
        foreach (var c in word)
            if (char.IsLetter(c))
                sb.Append(c);
        return sb.ToString();
    }
}
