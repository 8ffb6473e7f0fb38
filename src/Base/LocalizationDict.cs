/*
 * Translates music-metadata terms into a requested language and falls back to the untranslated
 * term when no translation is found. On the first lookup for a language, GetLocalizedDict reads
 * localized_dict.json through AppEnvironment.ReadResourceText and keeps only that language's
 * entries. It caches them as a map from (category, term) to text, so later lookups never reread
 * the file. A lock serializes loading while cached reads bypass it, and LocalTermLoadAction is
 * told about each text as it loads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Base
{
    public class LocalizationDict
    {
        /// <summary>
        /// Outer key is the language. A language whose load failed maps to an empty inner
        /// dictionary, so it is not loaded again.
        /// </summary>
        private readonly ConcurrentDictionary<string, Dictionary<(string Category, string Term), string>> _langCatTermDict;
        /// <summary>
        /// Held only while one language's map is built, so threads racing on the same new language
        /// parse the file once.
        /// </summary>
        private readonly object _loadLockObj;

        public LocalizationDict()
        {
            _langCatTermDict = new ConcurrentDictionary<string, Dictionary<(string, string), string>>();
            _loadLockObj = new object();
        }

        public static LocalizationDict Instance { get; } = new LocalizationDict();
        public bool Enabled { get; set; } = true;

        public string LookupLocalizedTerm(string language, string category, string term, bool debug = false)
        {
            // When lookup is disabled or the language or term is missing, the input term comes
            // back unchanged.
            if (!Enabled || string.IsNullOrEmpty(language) || string.IsNullOrEmpty(term)) return term;
            var idict = GetLocalizedDict(language);
            // A null map and a missing key both fall back to the input. For example,
            // LookupLocalizedGenre(lang, x) probes the key ("genre", x).
            if (idict != null && idict.TryGetValue((category, term), out string mtd)) return mtd;
            return term;
        }

        // Per-category wrappers over LookupLocalizedTerm.
        public string LookupLocalizedForm(string language, string form) => LookupLocalizedTerm(language, "form", form);
        public string LookupLocalizedGenre(string language, string genre) => LookupLocalizedTerm(language, "genre", genre);
        public string LookupLocalizedInstrumentation(string language, string instrumentation) => LookupLocalizedTerm(language, "instrumentation", instrumentation);
        public string LookupLocalizedPeriod(string language, string period) => LookupLocalizedTerm(language, "period", period);
        public string LookupLocalizedCreditRole(string language, string creditRole) => LookupLocalizedTerm(language, "creditRole", creditRole);

        public Action<string, string> LocalTermLoadAction { get; set; }

        private void CacheEmpty(string language) => _langCatTermDict[language] = new Dictionary<(string Category, string Term), string>();

        private static string LoadJsonString(string jsonResource)
        {
            var jsonString = Zalsabex.AppEnvironment.ReadResourceText(jsonResource);
            if (jsonString == null) { Log.WriteDebug($"Localization resource {jsonResource} not found in search paths"); return null; }
            return jsonString;
        }

        // The localized_dict is a single file keyed by category (form/instrumentation/genre/period/creditRole).
        // Each (category, term) maps to a list of {language, text}. At load, we flatten into a per-language dict
        // of (category, term) → text, so lookup is a single hash access.
        public Dictionary<(string Category, string Term), string> GetLocalizedDict(string language)
        {
            // Fast path without the lock. An empty map cached by an earlier failure is returned
            // here too, so only the first failing call sees null.
            if (_langCatTermDict.TryGetValue(language, out var idict)) return idict;
            try
            {
                lock (_loadLockObj)
                {
                    // Rechecked under the lock, because another thread may have finished this
                    // language while this one waited.
                    if (_langCatTermDict.TryGetValue(language, out idict)) return idict;
                    var jsonString = LoadJsonString("localized_dict.json");
                    if (jsonString == null) { CacheEmpty(language); return null; }
                    var jterms = JSON.JsonDecode(jsonString) as JDictionary;
                    if (jterms == null) { CacheEmpty(language); return null; }
                    idict = new Dictionary<(string, string), string>();
                    foreach (var kvCategory in jterms)
                    {
                        var category = kvCategory.Key as string;
                        var jByTerm = kvCategory.Value as JDictionary;
                        if (category == null || jByTerm == null) continue;
                        foreach (var kvTerm in jByTerm)
                        {
                            var term = kvTerm.Key as string;
                            var jList = kvTerm.Value as JList;
                            if (term == null || jList == null) continue;
                            // Each list element is cast to JDictionary. An element of another type
                            // throws, lands in the catch below, and caches this language as empty.
                            foreach (JDictionary jEntry in jList)
                            {
                                if (!jEntry.TryGetValue("language", out var langObj) || !jEntry.TryGetValue("text", out var textObj)) continue;
                                // Language codes must match exactly, including case.
                                if (!string.Equals(language, langObj as string, StringComparison.Ordinal)) continue;
                                if (textObj is not string text) continue;
                                // If the same (category, term) lists this language twice, the
                                // later entry wins.
                                idict[(category, term)] = text;
                                LocalTermLoadAction?.Invoke(language, text);
                            }
                        }
                    }
                    // Published only once fully built, so the lock-free fast path never sees a
                    // half-filled map.
                    _langCatTermDict[language] = idict;
                    return idict;
                }
            }
            catch (System.Exception e)
            {
                Log.WriteWarning("Exception trying to load metadata localization file localized_dict.json: " + e.StackTrace);
            }
            CacheEmpty(language);
            return null;
        }
    }
}
