/*
 * Builds the language and editorial-source preference lists from stored settings and the current
 * UI language, and uses them to choose localized or native names, titles and filter keys for
 * performers and albums. The two preference lists are cached in static fields shared by all
 * instances; the Update methods rebuild them and, when the UI language has changed since the
 * setting was saved, rewrite the setting so the current language's entries are enabled and moved
 * toward the front. The name getters go through LocalizationPicker and apply a language tag to the
 * chosen text, and fall back to the plain Name, Title or PerformedBy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MetadataLocalization
    {
        private readonly RootBase _root;
        /// <summary>
        /// Static cache shared by every instance; it stays null until the first read or an explicit
        /// Update call fills it.
        /// </summary>
        private static List<string> _languagePreferences;
        private static List<string> _contentPreferences;
        /// <summary>
        /// Used only when no stored setting exists; UpdateContentPreferences copies it and may put
        /// a Wikipedia entry for the UI language in front.
        /// </summary>
        private static readonly string[] _defaultContentPreferences = new string[] { "Rovi-albums:en", "Wikipedia:en", "Rovi-artists:en", "Rovi-compositions:en" };

        public MetadataLocalization(RootBase root)
        {
            _root = root;
        }

        public List<string> LanguagePreferences
        {
            get { return _languagePreferences ?? UpdateLanguagePreferences(); }
        }

        public List<string> ContentPreferences
        {
            get { return _contentPreferences ?? UpdateContentPreferences(); }
        }

        /// <summary>
        /// Returns ["en"] when a broker exists but localized names are off. Otherwise it returns
        /// the enabled tags from the setting, or the UI tag plus "en" when no setting exists,
        /// followed by "&gt;" and the UI tag. With no setting and UI "ja" the result is ["ja",
        /// "en", "&gt;ja"].
        /// </summary>
        public List<string> UpdateLanguagePreferences()
        {
            var setting = Eldelin.EldelinSettings.Get("localized_name_preferences");
            var vallist = new List<string>();
            // A null broker does not take this branch, so preferences still come from settings.
            if (_root.Broker != null && !_root.Broker.Library.IsLocalizedNamesEnabled)
            {
                vallist.Add("en");
                _languagePreferences = vallist;
                return _languagePreferences;
            }
            var langtag = _root.Broo.CurrentLanguage.Tag;
            if (setting.Exists)
            {
                var setval = JSONExtensions.Extensions.GetString(JSON.JsonDecode(setting.String), "ui_language");
                var langs = JSONExtensions.Extensions.GetList(JSON.JsonDecode(setting.String), "languages");
                // The stored ui_language is compared with the current one; on a mismatch the list
                // is rebuilt and written back, which keeps this step from repeating until the UI
                // language changes again.
                if (setval != langtag)
                {
                    var newlangs = new JList();
                    foreach (var lang in langs)
                    {
                        if (JSONExtensions.Extensions.GetString(lang, "tag") == langtag)
                        {
                            // The entry for the current language moves to index 0 and is forced to
                            // enabled, keeping its native name and orig_index; other entries keep
                            // their relative order.
                            newlangs.Insert(0, new JDictionary() { { "native", JSONExtensions.Extensions.GetString(lang, "native") }, { "tag", JSONExtensions.Extensions.GetString(lang, "tag") }, { "enabled", true }, { "orig_index", JSONExtensions.Extensions.GetString(lang, "orig_index") } });
                        }
                        else
                        {
                            newlangs.Add(lang as JDictionary);
                        }
                    }
                    // The rewritten JSON is saved back to the setting, so the reorder persists
                    // across calls.
                    var newval=new JDictionary{{"ui_language",_root.Broo.CurrentLanguage.Tag},{"languages",newlangs}}.ToOneLine();
                    setting.String = newval;
                    langs = newlangs;
                }
                foreach (var lang in langs)
                {
                    if (JSONExtensions.Extensions.GetBool(lang, "enabled"))
                    {
                        vallist.Add(JSONExtensions.Extensions.GetString(lang, "tag"));
                    }
                }
            }
            else
            {
                // The list holds "en" only once, even when the UI language is "en".
                vallist.Add(langtag);
                if (!vallist.Contains("en")) vallist.Add("en");
            }
            vallist.Add(">" + langtag);
            _languagePreferences = vallist;
            return _languagePreferences;
        }

        /// <summary>
        /// Produces "source_name:language_tag" strings for enabled sources, rewriting the stored
        /// order on a UI-language change, or uses the defaults when no setting exists.
        /// </summary>
        public List<string> UpdateContentPreferences()
        {
            var setting = Eldelin.EldelinSettings.Get("editorial_source_preferences_v3");
            var vallist = new List<string>();
            if (setting.Exists)
            {
                var json = JSON.JsonDecode(setting.String);
                var setvalLang = JSONExtensions.Extensions.GetString(json, "ui_language");
                var sources = JSONExtensions.Extensions.GetList(json, "sources");
                // Entries for the current language are enabled and moved forward: Wikipedia goes
                // to index 0 and every other source to index 1.
                if (setvalLang != _root.Broo.CurrentLanguage.Tag)
                {
                    var newsources = new JList();
                    foreach (var source in sources)
                    {
                        if (JSONExtensions.Extensions.GetString(source, "language_tag") == _root.Broo.CurrentLanguage.Tag)
                        {
                            var index = JSONExtensions.Extensions.GetString(source, "source_name") != "Wikipedia" ? 1 : 0;
                            // Index 1 is clamped to the list's current count, so the first match
                            // goes in at 0. Example: [Rovi-albums:ja, Wikipedia:ja] gives Rovi at
                            // 0, then Wikipedia inserted at 0, producing [Wikipedia:ja,
                            // Rovi-albums:ja].
                            if (index > newsources.Count) index = newsources.Count;
                            newsources.Insert(index, new JDictionary() { { "source_name", JSONExtensions.Extensions.GetString(source, "source_name") }, { "display_name", JSONExtensions.Extensions.GetString(source, "display_name") }, { "language_tag", JSONExtensions.Extensions.GetString(source, "language_tag") }, { "language_name", JSONExtensions.Extensions.GetString(source, "language_name") }, { "enabled", true }, { "orig_index", JSONExtensions.Extensions.GetString(source, "orig_index") } });
                        }
                        else
                        {
                            newsources.Add(source as JDictionary);
                        }
                    }
                    var newvalue = new JDictionary{{"ui_language",_root.Broo.CurrentLanguage.Tag},{"sources",newsources}}.ToOneLine();
                    setting.String = newvalue;
                    sources = newsources;
                }
                foreach (var source in sources)
                {
                    if (JSONExtensions.Extensions.GetBool(source, "enabled"))
                    {
                        var langtag = JSONExtensions.Extensions.GetString(source, "language_tag");
                        var name = JSONExtensions.Extensions.GetString(source, "source_name");
                        vallist.Add(name + ":" + langtag);
                    }
                }
            }
            else
            {
                // With no setting and UI language "de" the result is ["Wikipedia:de",
                // "Rovi-albums:en", "Wikipedia:en", "Rovi-artists:en", "Rovi-compositions:en"].
                vallist.AddRange(_defaultContentPreferences);
                if (_root.Broo.CurrentLanguage.Tag != "en")
                {
                    var val = "Wikipedia:" + _root.Broo.CurrentLanguage.Tag;
                    vallist.Insert(0, val);
                }
            }
            _contentPreferences = vallist;
            return _contentPreferences;
        }

        /// <summary>
        /// Asks the broker library for description text in preference order and hands the container
        /// to the callback with its first blob selected, or null on failure or when there are no
        /// preferences.
        /// </summary>
        public void GetLocalizedTextForBroo(Sooid? sooid, long selfid, string blobType, System.Action<LocalizedDescriptionContainer> cb, string reviewsourcehint = null)
        {
            // A copy, so moving the hint forward does not change the cached static list.
            var prefs = new List<string>(ContentPreferences);
            if (reviewsourcehint != null)
            {
                // Remove then Insert puts the hint first without duplicating it when it is already
                // present.
                prefs.Remove(reviewsourcehint);
                prefs.Insert(0, reviewsourcehint);
            }
            // With nothing to ask for, the broker is not called and the callback gets null at
            // once.
            if (prefs.Count == 0)
                cb(null);
            else
                _root.Broker.Library.GetLocalizedEntityText(sooid, selfid, blobType, prefs, result =>
                                                                                                {
                                                                                                    if (result.IsSuccess)
                                                                                                    {
                                                                                                        var lt = result.Value;
                                                                                                        // The first returned blob becomes the selection;
                                                                                                        // method_update_selected_blob can change it later.
                                                                                                        lt.SelectedBlob = lt.Blobs[0];
                                                                                                        cb(lt);
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        cb(null);
                                                                                                    }
                                                                                                });
        }

        /// <summary>
        /// Maps the script codes "cyrl" and "latn" to "ru" and "en"; any other tag, including null,
        /// is returned as it is.
        /// </summary>
        private string GetBrooLanguageTag(string langtag)
        {
            if (langtag == "cyrl")
                return "ru";
            if (langtag == "latn")
                return "en";
            return langtag;
        }

        /// <summary>
        /// Picks the entry that best matches LanguagePreferences and applies its language tag to
        /// the text; returns null for a null or empty lookup or when nothing is picked.
        /// </summary>
        internal string _GetLocalizedText(LocalizedTextLookup ltl)
        {
            if (ltl == null || ltl.List.Count == 0)
                return null;

            var ret = LocalizationPicker.PickLocalization(ltl, LanguagePreferences);
            // The tag is the first language other than the "*" wildcard; it is null when the entry
            // has no other language.
            var langtag = ret?.Languages.FirstOrDefault(s => s != "*")?.ToString();
            return ret != null ? Zendazo.Runtime.LanguageTag.Apply(ret.Text, GetBrooLanguageTag(langtag)) : null;
        }

        internal string _GetNativeText(LocalizedTextLookup ltl)
        {
            if (ltl == null || ltl.List.Count == 0)
                return null;

            var ret = LocalizationPicker.GetNativeLocalization(ltl);
            var langtag = ret?.Languages.FirstOrDefault(s => s != "*")?.ToString();
            return ret != null ? Zendazo.Runtime.LanguageTag.Apply(ret.Text, GetBrooLanguageTag(langtag)) : null;
        }

        /// <summary>
        /// False when the broker or its library is null, so the localized getters then return the
        /// plain name.
        /// </summary>
        private bool LocalizedNamesEnabled
        {
            get { return _root.Broker?.Library?.IsLocalizedNamesEnabled == true; }
        }

        public string GetNativePerformerName(PerformerLite performer)
        {
            // Unlike the localized getters, native lookups do not check LocalizedNamesEnabled;
            // they fall back to Name only when no native text is found.
            return performer == null ? null : _GetNativeText(performer.LocalizedName) ?? performer.Name;
        }

        public string GetLocalizedPerformerName(PerformerLite performer)
        {
            if (performer == null)
                return null;

            if (!LocalizedNamesEnabled || performer.LocalizedName == null || performer.LocalizedName.List.Count == 0)
                return performer.Name;

            return _GetLocalizedText(performer.LocalizedName) ?? performer.Name;
        }

        /// <summary>
        /// Returns a combined key when the localized and native names differ, otherwise a default
        /// key built from the localized name alone.
        /// </summary>
        public string GetPerformerFilterKey(PerformerLite performer)
        {
            if (performer == null)
                return null;

            if (!LocalizedNamesEnabled || performer.LocalizedName == null || performer.LocalizedName.List.Count == 0)
                return performer.Name;

            var enlname = GetLocalizedPerformerName(performer);
            var nlname = GetNativePerformerName(performer);
            // Plain string comparison, so the native form is added to the key only when its text
            // differs.
            if (nlname != enlname)
                return KeyNameHelper.CombinedFilterKey(enlname, nlname);

            return KeyNameHelper.DefaultFilterKey(enlname);
        }

        public string GetLocalizedAlbumTitle(AlbumLite album)
        {
            if (album == null)
                return null;

            if (!LocalizedNamesEnabled || album.LocalizedTitle == null || album.LocalizedTitle.List.Count == 0)
                return album.Title;

            return _GetLocalizedText(album.LocalizedTitle) ?? album.Title;
        }

        public string GetLocalizedAlbumArtist(AlbumLite album)
        {
            if (album == null)
                return null;

            if (!LocalizedNamesEnabled || album.LocalizedPerformedBy == null || album.LocalizedPerformedBy.List.Count == 0)
                return album.PerformedBy;

            return _GetLocalizedText(album.LocalizedPerformedBy) ?? album.PerformedBy;
        }

        /// <summary>
        /// Used by GetAlbumFilterKey as the native side of the comparison.
        /// </summary>
        public string GetNativeAlbumTitle(AlbumLite album)
        {
            if (album == null)
                return null;

            return _GetNativeText(album.LocalizedTitle) ?? album.Title;
        }

        public string GetNativeAlbumArtist(AlbumLite album)
        {
            if (album == null)
                return null;

            return _GetNativeText(album.LocalizedPerformedBy) ?? album.PerformedBy;
        }

        public string GetAlbumFilterKey(AlbumLite album)
        {
            if (album == null)
                return null;

            if (!LocalizedNamesEnabled || album.LocalizedTitle == null || album.LocalizedTitle.List.Count == 0)
                return album.Title;

            var enltitle = GetLocalizedAlbumTitle(album);
            var nltitle = GetNativeAlbumTitle(album);

            if (nltitle != enltitle)
                return KeyNameHelper.CombinedFilterKey(enltitle, nltitle);

            return KeyNameHelper.DefaultFilterKey(enltitle);
        }

        public string GetAlbumPerformedByFilterKey(AlbumLite album)
        {
            if (album == null)
                return null;

            if (!LocalizedNamesEnabled || album.LocalizedPerformedBy == null || album.LocalizedPerformedBy.List.Count == 0)
                return album.PerformedBy;

            // Links are removed from both artist strings before comparing, so texts that differ
            // only in link markup produce a default key.
            var enlpby = ServiceLinkHelper.RemoveLinks(GetLocalizedAlbumArtist(album));
            var nlpby = ServiceLinkHelper.RemoveLinks(GetNativeAlbumArtist(album));

            if (nlpby != enlpby)
                return KeyNameHelper.CombinedFilterKey(enlpby, nlpby);

            return KeyNameHelper.DefaultFilterKey(enlpby);
        }

        public string GetNativeDisplayNameByTag(string tag)
        {
            // Enumerable.First throws when the tag is not among the supported metadata languages.
            return _root.Broker.Library.SupportedMetadataLanguages.First(lang => lang.Tag == tag).Native;
        }

        public string GetSourceDisplayName(string source, string languagetag)
        {
            // Uses the library's display name for the source and language pair; otherwise it
            // builds the native language name plus "TiVo" for sources starting with "Rovi" and
            // "Wikipedia" for all others, which also throws when the tag is unsupported.
            return _root.Broker.Library.SupportedMetadataContentSources.FirstOrDefault(s => (s.SourceName == source) && (s.LanguageTag == languagetag))?.DisplayName ?? GetNativeDisplayNameByTag(languagetag) + " " + (source.StartsWith("Rovi", StringComparison.Ordinal) ? "TiVo" : "Wikipedia");
        }
    }
}
