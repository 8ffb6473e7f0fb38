/*
 * Chooses the localized text to show for a list of preferred languages. The supported-language
 * table is read once from a languages.json resource and kept in a static field. One picker is
 * built per distinct ordered language list and cached. Before a picker is built, script tags
 * "latn" and "cyrl" are inserted after the matching languages. The nested adapter wraps each
 * LocalizedText so the picker can override its fields, and ToApi turns the result back into a
 * LocalizedText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.Metadata;

namespace Zalsabex.Broker.Api
{
    public static class LocalizationPicker
    {
        static private IList<MetadataLanguage> _supportedLanguages;

        /// <summary>
        /// Cache of pickers keyed by the comma-joined language list as it arrived, before any
        /// script tags are inserted.
        /// </summary>
        static private Dictionary<string, Zalsabex.Metadata.LocalizationPicker> _dict = new Dictionary<string, Zalsabex.Metadata.LocalizationPicker>();

        static private Zalsabex.Metadata.LocalizationPicker GetLocalizationPicker(List<string> selectedLanguages)
        {
            // The key is built before the list is changed below, so a later call with the same
            // input list finds this entry.
            var languagesKey = string.Join(",", selectedLanguages);
            if (_dict.TryGetValue(languagesKey, out var picker))
                return picker;

            var supportedLanguages = GetSupportedLanguages();
            // "latn" goes right after the first selected language that uses Latin script. For
            // example, if fr and en list "latn" and ru lists "cyrl", the list [fr, ru, en] becomes
            // [fr, latn, ru, en].
            var latn_langs = supportedLanguages.Where(x => x.Scripts.Contains("latn")).Select(x => x.Tag);
            var latnIndex = selectedLanguages.FindIndex(x => latn_langs.Contains(x));
            if (latnIndex > -1)
                selectedLanguages.Insert(latnIndex + 1, "latn");

            var cyrl_langs = supportedLanguages.Where(x => x.Scripts.Contains("cyrl")).Select(x => x.Tag);
            // "cyrl" goes after the last Cyrillic-script language instead of the first: continuing
            // the example, [fr, latn, ru, en] becomes [fr, latn, ru, cyrl, en].
            var cyrlIndex = selectedLanguages.FindLastIndex(x => cyrl_langs.Contains(x));
            if (cyrlIndex > -1)
                selectedLanguages.Insert(cyrlIndex + 1, "cyrl");

            picker = new Zalsabex.Metadata.LocalizationPicker(selectedLanguages.ToList());
            _dict.Add(languagesKey, picker);
            return picker;
        }

        internal static LocalizedTextAdapter PickLocalization(IList<LocalizedText> localizations, IList<string> selectedLanguages, string type)
        {
            // A copy is passed because GetLocalizationPicker inserts script tags into the list it
            // receives, so the caller's list is left unchanged.
            var pk = GetLocalizationPicker(selectedLanguages.ToList());
            return pk.PickLocalization(localizations.Select(LocalizedTextAdapter.ToAdapter).ToList(), type);
        }

        public static LocalizedText PickLocalization(LocalizedTextLookup ltl, IList<string> selectedLanguages)
        {
            return PickLocalization(ltl.List, selectedLanguages, ltl.Type).ToApi();
        }

        public static LocalizedText PickNullableLocalization(LocalizedTextLookup ltl, IList<string> selectedLanguages)
        {
            // Returns null for missing or empty input instead of handing an empty list to the
            // picker.
            if (selectedLanguages == null || selectedLanguages.Count == 0 || ltl == null || (ltl.List?.Count ?? 0) == 0)
            {
                return null;
            }

            return PickLocalization(ltl.List, selectedLanguages, ltl.Type).ToApi();
        }

        public static LocalizedText GetNativeLocalization(LocalizedTextLookup ltl)
        {
            // Returns the first entry marked native. If none is native, it returns the last entry
            // whose languages include "*". If neither exists, it returns null.
            LocalizedText unknownLanguage = null;

            for (int i = 0; i < ltl.List.Count; i++)
            {
                LocalizedText localization = ltl.List[i];
                if (localization.IsNative)
                {
                    return localization;
                }

                if (localization.Languages.Contains("*"))
                {
                    unknownLanguage = localization;
                }
            }

            if (unknownLanguage != null)
            {
                return unknownLanguage;
            }

            return null;
        }

        public static IList<MetadataLanguage> GetSupportedLanguages()
        {
            EnsureInit();
            return _supportedLanguages;
        }

        public static void EnsureInit()
        {
            // Loads only once: after the first call, even an empty result stops any further reads
            // of the resource.
            if (_supportedLanguages != null)
                return;

            List<MetadataLanguage> tmp_languages = new List<MetadataLanguage>();

            string resourceFilename = "languages.json";
            string contents = null;
            string path = AppEnvironment.PathForResource(resourceFilename);

            // A missing resource path or an empty file leaves the language list empty and throws
            // no error.
            if (path != null)
                contents = File.ReadAllText(path);

            if (!string.IsNullOrEmpty(contents))
            {
                tmp_languages = JSON.JsonDecode(contents).GetList("languages", (object l) =>
                    new MetadataLanguage
                    {
                        Name = l.GetString("name"),
                        Native = l.GetString("native"),
                        Tag = l.GetString("tag"),
                        Scripts = l.GetList("scripts", (x) => x.ToString().ToLowerInvariant()).ToList()
                    }).ToList();
            }

            _supportedLanguages = new List<MetadataLanguage>(tmp_languages);
        }

        internal class LocalizedTextAdapter : ILocalizedItem
        {
            /// <summary>
            /// Override fields: while one is null, its getter falls back to the wrapped
            /// LocalizedText.
            /// </summary>
            private IList<string> _newLanguages;
            private string _newText;
            private string _newSortKey;
            private LocalizedText _localizedText;

            public bool isNative => _localizedText.IsNative;
            public IList<string> languages { get { return _newLanguages ?? _localizedText.Languages; } set { _newLanguages = value; } }
            public string text { get { return _newText ?? _localizedText.Text; } set { _newText = value; } }
            public string sortKey { get { return _newSortKey ?? _localizedText.SortKey; } set { _newSortKey = value; } }

            public LocalizedTextAdapter(LocalizedText lt)
            {
                _localizedText = lt;
                _newText = _newSortKey = null;
            }

            public LocalizedText ToApi()
            {
                // A new object is made only when all three overrides are set. If only some are
                // set, the original LocalizedText is returned and those partial overrides are
                // lost.
                if (_newText != null && _newSortKey != null && _newLanguages != null)
                {
                    return new LocalizedText { IsNative = _localizedText.IsNative, Languages = _newLanguages, Text = _newText, SortKey = _newSortKey };
                }
                return _localizedText;
            }

            public static LocalizedTextAdapter ToAdapter(LocalizedText lt)
            {
                return new LocalizedTextAdapter(lt);
            }
        }
    }
}
