/*
 * Works out which languages and editorial sources the user prefers, and picks localized or native
 * names and titles for performers and albums. Both preference lists are built from JSON settings.
 * When the UI language has changed since a setting was saved, the list is reordered to favour it
 * and the setting is rewritten. The lists are cached in static fields until an Update method runs
 * again. GetLocalizedTextForBroo sends the content preferences to the broker library, and the name
 * helpers fall back to the plain field when localization is off or has nothing to offer.
 */
using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Client.Models
{
	public class MetadataLocalization
	{
		private readonly RootBase _root;
		/// <summary>
		/// Static, so every instance shares the cached lists, whichever instance's root built them.
		/// </summary>
		private static List<string> _languagePreferences;
		private static List<string> _contentPreferences;

		public MetadataLocalization(RootBase root)
		{
			_root = root;
		}

		public List<string> LanguagePreferences
		{
			get
			{
				return (_languagePreferences != null) ? _languagePreferences : UpdateLanguagePreferences();
			}
		}
		public List<string> ContentPreferences
		{
			get
			{
				return (_contentPreferences != null) ? _contentPreferences : UpdateContentPreferences();
			}
		}

		/// <summary>
		/// The stored setting holds "ui_language" and a "languages" list of entries with "tag",
		/// "native", "enabled" and "orig_index". Every result ends with "&gt;" plus the current
		/// tag. With no stored setting, UI "fr" gives ["fr","en","&gt;fr"] and UI "en" gives
		/// ["en","&gt;en"].
		/// </summary>
		public List<string> UpdateLanguagePreferences()
		{
			var langsetting = EldelinSettings.Get("localized_name_preferences");
			var langprefs = new List<string>();

			// Bail out early and only add "en" if LocalizedNames isn't enabled in the library
			if(_root.Broker!=null && !_root.Broker.Library.IsLocalizedNamesEnabled)
			{
				langprefs.Add("en");
				_languagePreferences = langprefs;
				return _languagePreferences;
			}

			string currentlang = _root.Broo.CurrentLanguage.Tag;

			if(langsetting.Exists)
			{
				object langobj = JSON.JsonDecode(langsetting.String);
				string previousld = langobj.GetString("ui_language");
				var preferences = langobj.GetList("languages");

				// The matching entry moves to the front and is forced enabled. Saving the new
				// ui_language means this reordering happens once per language change.
				if(previousld!=currentlang)
				{
					var newpref = new JList();

					foreach (var pref in preferences)
					{
						if(pref.GetString("tag")==currentlang)
							newpref.Insert(0, new JDictionary() 
								{ { "native", pref.GetString("native") },
								{ "tag", pref.GetString("tag") },
								{ "enabled", true }, 
								{ "orig_index", pref.GetString("orig_index") }
								});
							else
								newpref.Add(pref as JDictionary);
					}
					var newsetting = new JDictionary() { { "ui_language", _root.Broo.CurrentLanguage.Tag }, { "languages", newpref } }.ToOneLine();
					langsetting.String = newsetting;

					preferences = newpref;
				}

				// Only enabled entries contribute a tag, in their stored order.
				foreach (var pref in preferences)
					if(pref.GetBool("enabled"))
						langprefs.Add(pref.GetString("tag"));
			}
			else
			{
				langprefs.Add(currentlang);
				if(!langprefs.Contains("en"))
					langprefs.Add("en");
			}

			// Add wildcard language component
			langprefs.Add(">"+currentlang);

			_languagePreferences = langprefs;
			return _languagePreferences;
		}

		/// <summary>
		/// Same scheme as the language list, using "sources" entries that become
		/// "source_name:language_tag". On a language change, entries for the new language move
		/// forward and are forced enabled: a source named "Wikipedia" goes to index 0, others to
		/// index 1. For example, [Rovi-albums:en, Wikipedia:de, Rovi-artists:de] with new UI "de"
		/// becomes [Wikipedia:de, Rovi-artists:de, Rovi-albums:en].
		/// </summary>
		public List<string> UpdateContentPreferences()
		{
			var contentsetting = EldelinSettings.Get("editorial_source_preferences_v3");
			var contentprefs = new List<string>();

			if(contentsetting.Exists)
			{
				object contentobj = JSON.JsonDecode(contentsetting.String);
				string previousld = contentobj.GetString("ui_language");
				var sources = contentobj.GetList("sources");

				if(previousld!=_root.Broo.CurrentLanguage.Tag)
				{
					var newpref = new JList();

					foreach (var source in sources)
					{
						if(source.GetString("language_tag")==_root.Broo.CurrentLanguage.Tag)
						{
							int pos=(source.GetString("source_name")=="Wikipedia") ? 0 : 1;
							// Clamps the insert position when the list is still empty, where index
							// 1 would be out of range.
							if(pos>newpref.Count) pos=newpref.Count;
							newpref.Insert(pos, new JDictionary()
								{ { "source_name", source.GetString("source_name") },
								{ "display_name", source.GetString("display_name")},
								{ "language_tag", source.GetString("language_tag") },
								{ "language_name", source.GetString("language_name") },
								{ "enabled", true }, 
								{ "orig_index", source.GetString("orig_index")}});
						}
						else
							newpref.Add(source as JDictionary	);
					}
					var newsetting = new JDictionary() { { "ui_language", _root.Broo.CurrentLanguage.Tag }, { "sources", newpref } }.ToOneLine();
					contentsetting.String = newsetting;

					sources = newpref;
				}

				foreach (var source in sources)
				{
					if(source.GetBool("enabled"))
					{
						string lang = source.GetString("language_tag");
						string contenttype = source.GetString("source_name");

						contentprefs.Add(contenttype + ":" + lang);
					}
				}
			}
			else
			{
				// Sensible defaults when there are no user preferences available
				contentprefs.AddRange(new [] { "Rovi-albums:en","Wikipedia:en","Rovi-artists:en","Rovi-compositions:en" });
				// For a non-English UI the matching entry is put first, e.g. "Wikipedia:ja" ahead
				// of the four English defaults.
				if(_root.Broo.CurrentLanguage.Tag!="en")
				{
					string item="Wikipedia:"+_root.Broo.CurrentLanguage.Tag;
					contentprefs.Insert(0, item);
				}
			}

			_contentPreferences = contentprefs;
			return _contentPreferences;
		}

		public void GetLocalizedTextForBroo(Sooid? sooid, long selfid, string blobType,
											Action<LocalizedDescriptionContainer> cb, 
											string reviewsourcehint = null)
		{
			// Copies the cached list so the hint reordering below does not alter it. A hint is
			// added at the front even if it was not in the list.
			List<string> preferences = new List<string>(ContentPreferences);

			// Move reviewsourcehint to first position (if given)
			if(reviewsourcehint!=null)
			{
				preferences.Remove(reviewsourcehint);
				preferences.Insert(0, reviewsourcehint);
			}

			// Early exit if content preferences have been emptied
			if(preferences.Count==0)
			{
				// The callback receives null both here and when the broker lookup fails.
				cb(null);
				return;
			}

			var callback = new ResultCallback<LocalizedDescriptionContainer>((Result<LocalizedDescriptionContainer> result) => {
				if(result.IsSuccess)
				{
					var list=result.Value;

					// Broo documents will try to pick the source currently selected in the UI,
					// however it's not guaranteed this data is the selected one. Force selected blob
					// just once, so user choice isn't overrided afterwards.
					list.SelectedBlob=list.Blobs[0];

					cb(list);
				}
				else
					cb(null);
			});

			_root.Broker.Library.GetLocalizedEntityText(sooid,
													selfid,
													blobType,
													preferences,
													callback);
		}

		/// <summary>
		/// Maps the script tags "cyrl" and "latn" to "ru" and "en" before LanguageTag.Apply. Other
		/// tags, including null, pass through unchanged.
		/// </summary>
		string GetBrooLanguageTag(string langtag)
		{
			if(langtag=="cyrl")
				return "ru";
			if(langtag=="latn")
				return "en";
			return langtag;
		}

		/// <summary>
		/// Picks the entry that best matches LanguagePreferences and tags its text with that
		/// entry's first language other than "*". Returns null for a null or empty lookup, or when
		/// nothing is picked.
		/// </summary>
		internal string _GetLocalizedText(LocalizedTextLookup ltl)
		{
			if(ltl==null || ltl.List.Count==0)
				return null;

			// Pick language and return its text
			var l=LocalizationPicker.PickLocalization(ltl, LanguagePreferences);
			var langtag=l?.Languages.FirstOrDefault(s => s!="*")?.ToString();
			if(l!=null)
				return LanguageTag.Apply(l.Text, GetBrooLanguageTag(langtag));
			return null;
		}

		/// <summary>
		/// Same as _GetLocalizedText, but picks the native localization with no preference list.
		/// </summary>
		internal string _GetNativeText(LocalizedTextLookup ltl)
		{
			if(ltl==null || ltl.List.Count==0)
				return null;

			// Pick language and return its text
			var l=LocalizationPicker.GetNativeLocalization(ltl);
			string langtag = l?.Languages.FirstOrDefault(s => s!="*")?.ToString();
			if(l!=null)
				return LanguageTag.Apply(l.Text, GetBrooLanguageTag(langtag));
			return null;
		}

		/// <summary>
		/// False when there is no broker or library, so the localized getters then return plain
		/// fields.
		/// </summary>
		private bool LocalizedNamesEnabled => _root.Broker?.Library?.IsLocalizedNamesEnabled ?? false;

		public string GetNativePerformerName(PerformerLite performer)
		{
			if(performer==null)
				return null;
			// Native getters skip the LocalizedNamesEnabled check and use any native entry
			// present.
			return _GetNativeText(performer.LocalizedName) ?? performer.Name;
		}

		public string GetLocalizedPerformerName(PerformerLite performer)
		{
			if(performer==null)
				return null;

			if(!LocalizedNamesEnabled || performer.LocalizedName==null || performer.LocalizedName.List.Count==0)
				return performer.Name;

			return _GetLocalizedText(performer.LocalizedName) ?? performer.Name;
		}

		/// <summary>
		/// When the localized and native names differ, both go into a combined filter key;
		/// otherwise the default key uses the single name.
		/// </summary>
		public string GetPerformerFilterKey(PerformerLite performer)
		{
			if(performer==null)
				return null;

			if(!LocalizedNamesEnabled || performer.LocalizedName==null || performer.LocalizedName.List.Count==0)
				return performer.Name;

			string localizedName=GetLocalizedPerformerName(performer);
			string nativeName=GetNativePerformerName(performer);

			if(nativeName!=localizedName)
				return KeyNameHelper.CombinedFilterKey(localizedName, nativeName);

			return KeyNameHelper.DefaultFilterKey(localizedName, true);
		}

		public string GetLocalizedAlbumTitle(AlbumLite album)
		{
			if(album==null)
				return null;

			if(!LocalizedNamesEnabled || album.LocalizedTitle==null || album.LocalizedTitle.List.Count==0)
				return album.Title;

			return _GetLocalizedText(album.LocalizedTitle) ?? album.Title;
		}

		public string GetLocalizedAlbumArtist(AlbumLite album)
		{
			if(album==null)
				return null;

			if(!LocalizedNamesEnabled || album.LocalizedPerformedBy==null || album.LocalizedPerformedBy.List.Count==0)
				return album.PerformedBy;

			return _GetLocalizedText(album.LocalizedPerformedBy) ?? album.PerformedBy;
		}

		public string GetNativeAlbumTitle(AlbumLite album)
		{
			if(album==null)
				return null;

			return _GetNativeText(album.LocalizedTitle) ?? album.Title;
		}

		public string GetNativeAlbumArtist(AlbumLite album)
		{
			if(album==null)
				return null;

			return _GetNativeText(album.LocalizedPerformedBy) ?? album.PerformedBy;
		}

		public string GetAlbumFilterKey(AlbumLite album)
		{
			if(album==null)
				return null;

			if(!LocalizedNamesEnabled || album.LocalizedTitle==null || album.LocalizedTitle.List.Count==0)
				return album.Title;

			string localizedName=GetLocalizedAlbumTitle(album);
			string nativeName=GetNativeAlbumTitle(album);

			if(nativeName!=localizedName)
				return KeyNameHelper.CombinedFilterKey(localizedName, nativeName);

			return KeyNameHelper.DefaultFilterKey(localizedName, true);
		}

		public string GetAlbumPerformedByFilterKey(AlbumLite album)
		{
			if(album==null)
				return null;

			if(!LocalizedNamesEnabled || album.LocalizedPerformedBy==null || album.LocalizedPerformedBy.List.Count==0)
				return album.PerformedBy;

			// Links are stripped before comparing, so artist strings that differ only in link
			// markup count as equal.
			string localizedName=ServiceLinkHelper.RemoveLinks(GetLocalizedAlbumArtist(album));
			string nativeName=ServiceLinkHelper.RemoveLinks(GetNativeAlbumArtist(album));

			if(nativeName!=localizedName)
				return KeyNameHelper.CombinedFilterKey(localizedName, nativeName);

			return KeyNameHelper.DefaultFilterKey(localizedName, true);
		}

		public string GetNativeDisplayNameByTag(string tag)
		{
			// First throws if the tag is not among SupportedMetadataLanguages.
			return _root.Broker.Library.SupportedMetadataLanguages.First(lang => lang.Tag==tag).Native;
		}

		public string GetSourceDisplayName(string source, string languagetag)
		{
			string name=_root.Broker.Library.SupportedMetadataContentSources.FirstOrDefault(s => s.SourceName==source && s.LanguageTag==languagetag)?.DisplayName;
			if(name==null)
				name=$"{GetNativeDisplayNameByTag(languagetag)} {(source.StartsWith("Rovi", StringComparison.Ordinal) ? "TiVo" : "Wikipedia")}";
			return name;
		}
	}
}
