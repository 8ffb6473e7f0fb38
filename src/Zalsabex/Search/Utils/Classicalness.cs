/*
 * Rates how classical a search query looks, on a scale from -1 to 1, using word lists from a
 * glossary. The constructor builds word-bounded alternation regexes from the StopWords, Terms,
 * Composers and NonClassicalTerms lists, and whole-phrase regexes from the two Guaranteed lists.
 * Score lowercases the query and returns 1 or -1 at once on a guaranteed match. Otherwise a
 * BuildScores overload, picked by the search engine name, tallies each space-separated word into
 * Scores, and CalculateScore turns that tally into a clamped value rounded to four places.
 */
using Base;
using System.Text.RegularExpressions;

namespace Zalsabex.Search.Utils;

public partial class Classicalness
{
    /// <summary>
    /// These punctuation characters are stripped from each word before it is classified, so bach's
    /// is tested as bachs.
    /// </summary>
    private readonly Regex _cleanUpItem = new("[*'\",_&#^@]");

    private Regex? _stopWordsRegex;
    private Regex? _composersRegex;
    private Regex? _termsRegex;
    private Regex? _nonTermsRegex;
    private Regex? _guaranteedRegex;
    private Regex? _guaranteedNonRegex;
    private readonly JDictionary _classicalGlossary;
    private string? _searchEngine;

    /// <summary>
    /// An explicitly non-classical word counts 5 against the hits and an unlisted word counts 0.6,
    /// while each composer or term word adds 1.
    /// </summary>
    private double _nonClassicalTermHitExplicit = 5;
    private double _nonClassicalTermHitNeutral = 0.6;

    public class Scores
    {
        public double ComposerHit { get; set; }
        public double TermHit { get; set; }
        public double NonClassicalTermHit { get; set; }
        public double QuerySize { get; set; }
        public double Offset { get; set; }
        public double AdjustedQuerySize { get; set; }
        public double ComposerWeight = 0.65;
        public double TermWeight = 0.35;
    }

    private static readonly char[] _space = [' '];

    public Classicalness(JDictionary glossary, string searchEngine = "regex")
    {
        _classicalGlossary = glossary;

        var stopWords = FormatGlossary(ToStringList(_classicalGlossary["StopWords"]));
        var terms = FormatGlossary(ToStringList(_classicalGlossary["Terms"]));
        var composers = FormatGlossary(ToStringList(_classicalGlossary["Composers"]));
        var nonTerms = FormatGlossary(ToStringList(_classicalGlossary["NonClassicalTerms"]));
        var guaranteedList = ToStringList(_classicalGlossary["GuaranteedClassical"]).ToList();
        var guaranteedNonList = ToStringList(_classicalGlossary["GuaranteedNonClassical"]).ToList();
        _stopWordsRegex = new($"({string.Join("|", stopWords)})");
        _composersRegex = new($"({string.Join("|", composers)})");
        _termsRegex = new($"({string.Join("|", terms)})");
        _nonTermsRegex = new($"({string.Join("|", nonTerms)})");
        _guaranteedRegex = new($@"\b({string.Join("|", guaranteedList)})\b");
        _guaranteedNonRegex = new($@"\b({string.Join("|", guaranteedNonList)})\b");

        _searchEngine = searchEngine;
    }

    public double Score(string query)
    {
        // The constructor's regexes are case-sensitive, so the query is lowercased once here,
        // before both the exact check and the per-word checks.
        query = query.ToLowerInvariant();
        var queryItems = query.Split(_space, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            var score = CheckExactScore(query);
            if (score == 0)
            {
                Scores scores = null!;
                // Only the exact value regex uses the precompiled regexes; any other value, null
                // included, searches the glossary lists word by word.
                switch (_searchEngine)
                {
                    case "regex":
                        scores = BuildScores(queryItems);
                        break;
                    default:
                        scores = BuildScores(_classicalGlossary, queryItems);
                        break;
                }
                return CalculateScore(scores);
            }
            return score;
        }
        catch (Exception e)
        {
            Console.WriteLine($"ERROR: {e}");
            throw;
        }
    }

    private double CheckExactScore(string query)
    {
        var exactScore = (double)0;

        // The guaranteed-classical list is checked first, so a query that matches both lists
        // scores 1.
        if (_guaranteedRegex.IsMatch(query))
        {
            exactScore = 1;
        }
        else if (_guaranteedNonRegex.IsMatch(query))
        {
            exactScore = -1;
        }

        return exactScore;
    }

    private Scores BuildScores(string[] query)
    {
        var scores = new Scores { QuerySize = query.Length };
        foreach (var item in query)
        {
            var rawItem = _cleanUpItem.Replace(item, string.Empty);
            // Each word lands in the first list it matches, in this order, so a word that is both
            // a composer and a non-classical term counts as non-classical here.
            if (_stopWordsRegex.IsMatch(rawItem))
            {
                scores.Offset++;
            }
            else if (_nonTermsRegex.IsMatch(rawItem))
            {
                // Explicitly non-classical terms take out more of the sorted
                // result than other results
                scores.NonClassicalTermHit += _nonClassicalTermHitExplicit;
            }
            else if (_composersRegex.IsMatch(rawItem))
            {
                scores.ComposerHit++;
            }
            else if (_termsRegex.IsMatch(rawItem))
            {
                scores.TermHit++;
            }
            else
            {
                scores.NonClassicalTermHit += _nonClassicalTermHitNeutral;
            }
        }

        scores.AdjustedQuerySize = scores.QuerySize - scores.Offset;

        return scores;
    }

    private Scores BuildScores(JDictionary glossary, string[] query)
    {
        var scores = new Scores { QuerySize = query.Length };
        var composersList = ToStringList(glossary["Composers"]);
        var termsList = ToStringList(glossary["Terms"]);
        var nonClassicalTermList = ToStringList(glossary["NonClassicalTerms"]);
        var stopWordsList = ToStringList(glossary["StopWords"]);

        foreach (var item in query)
        {
            if (!stopWordsList.Contains(item))
            {
                var rawItem = _cleanUpItem.Replace(item, string.Empty);
                // A word made only of stripped punctuation gets the never-matching pattern (?!)
                // and so falls to the neutral weight. Otherwise the escaped word must appear as a
                // whole word inside a glossary entry, so bach matches an entry such as johann
                // sebastian bach.
                var pattern = rawItem.Length == 0 ? "(?!)" : @$"\b{Regex.Escape(rawItem)}\b";


                var regex = new Regex(pattern, RegexOptions.IgnoreCase);

                var compMatching = composersList.Where(composer => regex.IsMatch(composer));
                var termMatching = termsList.Where(term => regex.IsMatch(term));
                var nonTermMatching = nonClassicalTermList.Where(nonClassicalTerm => regex.IsMatch(nonClassicalTerm));

                // Unlike the regex overload, composers and terms are checked before non-classical
                // terms, so a word found in both counts as a classical hit.
                if (compMatching.Any())
                {
                    scores.ComposerHit++;
                }
                else if (termMatching.Any())
                {
                    scores.TermHit++;
                }
                else if (nonTermMatching.Any())
                {
                    scores.NonClassicalTermHit += _nonClassicalTermHitExplicit;
                }
                else
                {
                    scores.NonClassicalTermHit += _nonClassicalTermHitNeutral;
                }
            }
            else
            {
                scores.Offset++;
            }
        }

        scores.AdjustedQuerySize = scores.QuerySize - scores.Offset;

        return scores;
    }

    private double CalculateScore(Scores scores)
    {
        return scores switch
        {
            { ComposerHit: > 0, TermHit: > 0 } => WeightedScore(scores),
            { ComposerHit: > 0 } => SimpleScore(scores.ComposerHit, scores),
            { TermHit: > 0 } => SimpleScore(scores.TermHit, scores),
            _ => -1
        };
    }

    private static double WeightedScore(Scores scores)
    {
        var hitNonZero = (scores.ComposerHit * scores.ComposerWeight) + (scores.TermHit * scores.TermWeight);
        // With no non-classical weight the result is 1 whatever the hits are. Example: one
        // composer, one term and one unlisted word give 1.0 * (3 - 0.6) / 3 = 0.8.
        return WrangleRange((scores.NonClassicalTermHit == 0 ? 1 : hitNonZero * (scores.AdjustedQuerySize - scores.NonClassicalTermHit) / scores.AdjustedQuerySize));
    }

    private static double SimpleScore(double scoredItem, Scores scores)
    {
        // Example: a composer plus an unlisted word gives (1 - 0.6) / 2 = 0.2; a composer plus an
        // explicit non-classical word gives (1 - 5) / 2 = -2, which is clamped to -1.
        return WrangleRange(
            Math.Round((scoredItem - scores.NonClassicalTermHit) / scores.AdjustedQuerySize, 4));
    }

    private static double WrangleRange(double score)
    {
        score = (score < -1) ? -1 : score;
        score = (score > 1) ? 1 : score;
        return Math.Round(score, 4);
    }

    private static List<string> FormatGlossary(List<string> items)
    {
        var outputList = new List<string>();
        for (var i = 0; i < items.Count; i++)
        {
            // Multi-word entries are split, so johann sebastian bach yields \bjohann\b,
            // \bsebastian\b and \bbach\b, and any one of them can match a query word.
            if (items[i].Contains(' '))
            {
                foreach (var item in items[i].Split(" "))
                {
                    outputList.Add($@"\b{item}\b");
                }
            }
            else
            {
                outputList.Add($@"\b{items[i]}\b");
            }
        }

        return outputList;
    }
}
