/*
 * Chooses which localized variant of a text to show, based on the user's ordered language list.
 * The constructor turns the list into descending scores. GetLanguageScore and
 * GetLocalizedTextScore rate each candidate by its best-scoring language. PickLocalization keeps
 * the highest-scoring candidate and may rewrite its text into the UI language.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Metadata
{
    public class LocalizationPicker
    {
        private Dictionary<string, int> _languageScores;
        private string _uiLanguage;
        private readonly int _nativeScore = 1000;
        private static List<string> _scripts_to_ignore = new List<string>() { "latn", "cyrl" };
        private readonly string[] _rewrittenLangs = new string[] { "<" };

        /// <summary>
        /// Scores start at 989 and drop by one for each new language: for ["en", "ja"], en gets 989
        /// and ja gets 988, both below the native score of 1000. A repeated language keeps its
        /// first score. An entry starting with '&gt;' sets the UI language instead, and the last
        /// such entry wins.
        /// </summary>
        public LocalizationPicker(IEnumerable<string> selectedLanguages)
        {
            int next_score = _nativeScore - 10;
            _languageScores = new Dictionary<string, int>();
            foreach (var language in selectedLanguages)
            {
                if (language.StartsWith('>'))
                {
                    // UI language - used for "rewriting" text
                    _uiLanguage = language.Substring(1);
                }
                else if (!_languageScores.ContainsKey(language))
                {
                    _languageScores[language] = --next_score;
                }
            }
        }

        /// <summary>
        /// Only languages in the user's list can earn the native score. For artistName, a native
        /// item scores 1000 unless its code is "latn" or "cyrl", which keep their list score.
        /// </summary>
        public int GetLanguageScore(string language, bool isNative, string type)
        {
            if (language == null) return 0;
            else if (language == "*") return 1; // Default score for (unlabeled) language data
            else if (_languageScores.TryGetValue(language, out var score))
            {
                if (isNative && type == "artistName" && !_scripts_to_ignore.Contains(language)) {
                    return _nativeScore;
                }
                else if (isNative && type != "artistName")
                {
                    return _nativeScore;
                }
                return score;
            }
            else return 0;
        }

        public int GetLocalizedTextScore(ILocalizedItem localization, string type)
        {
            if (localization == null || localization.languages == null || !localization.languages.Any()) return 0;
            if (type == "artistName")
            {
                return localization.languages.Max(x => GetLanguageScore(x, localization.isNative, type));
            }
            // For types other than artistName, a "*" among the item's languages counts as native.
            // With "en" selected, the languages ["*", "en"] therefore score 1000 instead of 989.
            return localization.languages.Max(x => GetLanguageScore(x, localization.languages.Contains("*"), type));
        }

        /// <summary>
        /// First() throws on an empty list. The strict greater-than keeps the earliest of equal
        /// scores, and if nothing scores above zero, the first item is returned.
        /// </summary>
        public T PickLocalization<T>(IList<T> localizations, string type) where T : class, ILocalizedItem
        {
            int current_best_score = 0;
            T current_best = localizations.First();
            for (int i = 0; i < localizations.Count; ++i)
            {
                var candidate = localizations[i];
                int candidate_score = GetLocalizedTextScore(candidate, type);
                if (candidate_score > current_best_score)
                {
                    current_best_score = candidate_score;
                    current_best = candidate;
                }
            }

            // Special handling for the "UI Language" request: rewrite the
            // text in terms of the UI language
            if (current_best != null && current_best.languages != null &&
                !string.IsNullOrEmpty(_uiLanguage) &&
                current_best.languages.Contains(">")) {

                string original_text = current_best.text;
                string rewrittenText =
                    Base.LocalizationDict.Instance.LookupLocalizedTerm(_uiLanguage, "meta", original_text, false);
                // When the lookup returns different text, the chosen item is changed in place. Its
                // text and recomputed sort key are set, and its languages become the shared "<"
                // array.
                if (rewrittenText != original_text) {
                    current_best.text = rewrittenText;
                    current_best.sortKey = KeyNameHelper.DefaultSortKey(rewrittenText, false);
                    current_best.languages = _rewrittenLangs;
                }
            }
            return current_best;
        }

    }
}
