/*
 * Reads the optional browseSettings object of a request body into read-only browse options: UI
 * language, album date order, name-order flags, hidden-item inclusion and two localization lists.
 * TryGetBrowseSettings checks that the object exists and returns null when it doesn't, before
 * building an instance.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Kv;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.Broker.Mobile {
	public class BrowseSettings {

		public string UiLanguage { get; private set; }
		public AlbumDatePreference OrderAlbumsByDate { get; private set; }
		public bool OrderArtistsByLastFirstName { get; private set; }
		public bool OrderComposersByLastFirstName { get; private set; }
		public bool OrderVariousArtistsAlbumsByAlbumTitle { get; private set; }
		public bool IncludeHiddenItems { get; private set; }
		public IList<string> LocalizationLanguages { get; private set; }
		public IList<string> LocalizationContentSources { get; private set; }

		public BrowseSettings (JDictionary body)
		{
			var browse = body.GetOptObject ("browseSettings");

            UiLanguage = browse.GetOptString("uiLanguage");
            // Only the exact value releaseDate picks ReleaseDate; any other value, or no value at
            // all, falls back to AcquiredDate.
            OrderAlbumsByDate = browse.GetOptString("orderAlbumsByDate") == "releaseDate" ? AlbumDatePreference.ReleaseDate : AlbumDatePreference.AcquiredDate;
            // Missing flags read as false.
            OrderArtistsByLastFirstName = browse.GetOptBool("orderArtistsByLastFirstName") ?? false;
            OrderComposersByLastFirstName = browse.GetOptBool("orderComposersByLastFirstName") ?? false;
            OrderVariousArtistsAlbumsByAlbumTitle = browse.GetOptBool("orderVariousArtistsAlbumsByAlbumTitle") ?? false;
			IncludeHiddenItems = browse.GetOptBool("includeHiddenItems") ?? false;
			LocalizationLanguages = browse.GetList<string> ("localizationLanguages", x => x.ToString ());
			LocalizationContentSources = browse.GetList<string> ("localizationContentSources", x => x.ToString ());
			// A non-empty language list gets the UI language appended with a > prefix, e.g. de, fr
			// with uiLanguage en gives de, fr, >en; an empty list or a missing uiLanguage leaves
			// the list as read.
			if (LocalizationLanguages.Count > 0 && UiLanguage != null)
				LocalizationLanguages.Add (">"+UiLanguage);
		}

		public static BrowseSettings TryGetBrowseSettings (JDictionary body)
		{
			// A null body or a body without a browseSettings object gives null instead of an
			// instance.
			if (body?.GetOptObject ("browseSettings") == null)
				return null;
			return new BrowseSettings (body);
		}

		public override string ToString ()
		{
			return $"UiLanguage: {UiLanguage}, "+
				$"OrderAlbumsByDate: {OrderAlbumsByDate}, "+
				$"OrderArtistsByLastFirstName: {OrderArtistsByLastFirstName}, "+
				$"OrderComposersByLastFirstName: {OrderComposersByLastFirstName}, "+
				$"OrderVariousArtistsAlbumsByAlbumTitle: {OrderVariousArtistsAlbumsByAlbumTitle}, "+
				$"IncludeHiddenItems: {IncludeHiddenItems}, "+
				$"LocalizationLanguages: {LocalizationLanguages}, "+
				$"LocalizationContentSources: {LocalizationContentSources}"
				;
		}

	}
}
