using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zendazo;
using QuameRio;
using Zalsabex;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
	// ExtensionAttribute ties this static class to Library. Each Expose attribute pairs an
	// external snake_case name with the member that serves it, and the members these attributes
	// list are not defined in this class. The method_ and property_get_ members below are exposed
	// by their own names. The same supported_metadata_contentsources pair appears twice.
	[ Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.Library)) ]
	//library properties
	[ Zendazo.ExposePropertyAttribute("broker", "Broker") ]
	[ Zendazo.ExposePropertyAttribute("first_run", "FirstRun") ]
	[ Zendazo.ExposePropertyAttribute("album_count", "AlbumCount") ]
	[ Zendazo.ExposePropertyAttribute("work_count", "WorkCount") ]
	[ Zendazo.ExposePropertyAttribute("composer_count", "ComposerCount") ]
	[ Zendazo.ExposePropertyAttribute("classical_composer_count", "ClassicalComposerCount") ]
	[ Zendazo.ExposePropertyAttribute("performance_count", "PerformanceCount") ]
	[ Zendazo.ExposePropertyAttribute("performer_count", "PerformerCount") ]
	[ Zendazo.ExposePropertyAttribute("main_performer_count", "MainPerformerCount") ]
	[ Zendazo.ExposePropertyAttribute("main_performer_count_including_hidden", "MainPerformerCountIncludingHidden") ]
	[ Zendazo.ExposePropertyAttribute("track_count", "TrackCount") ]
	[ Zendazo.ExposePropertyAttribute("credit_count", "CreditCount") ]
	[ Zendazo.ExposePropertyAttribute("albums_with_extended_metadata", "AlbumsWithExtendedMetadata") ]
	[ Zendazo.ExposePropertyAttribute("tracks_with_extended_metadata", "TracksWithExtendedMetadata") ]
	[ Zendazo.ExposePropertyAttribute("main_performers_with_extended_metadata", "MainPerformersWithExtendedMetadata") ]
	[ Zendazo.ExposePropertyAttribute("performers_with_extended_metadata", "PerformersWithExtendedMetadata") ]
	[ Zendazo.ExposePropertyAttribute("albums_with_covers", "AlbumsWithCovers") ]
	[ Zendazo.ExposePropertyAttribute("tracks_with_lyrics", "TracksWithLyrics") ]
	[ Zendazo.ExposePropertyAttribute("albums_with_review", "AlbumsWithReview") ]
	[ Zendazo.ExposePropertyAttribute("main_performers_with_biography", "MainPerformersWithBiography") ]
	[ Zendazo.ExposePropertyAttribute("performers_with_biography", "PerformersWithBiography") ]
	[ Zendazo.ExposePropertyAttribute("duplicate_album_count", "DuplicateAlbumCount") ]
	[ Zendazo.ExposePropertyAttribute("hidden_track_count", "HiddenTrackCount") ]
	[ Zendazo.ExposePropertyAttribute("hidden_album_count", "HiddenAlbumCount") ]
	[ Zendazo.ExposePropertyAttribute("hidden_work_count", "HiddenWorkCount") ]
	[ Zendazo.ExposePropertyAttribute("supports_virtual_history_query", "SupportsVirtualHistoryQuery") ]
	[ Zendazo.ExposePropertyAttribute("tracks_in_database", "TracksInDatabase") ]
	[ Zendazo.ExposePropertyAttribute("is_genre_mapping_supported", "IsGenreMappingSupported") ]
	[ Zendazo.ExposePropertyAttribute("is_performer_mapping_supported", "IsPerformerMappingSupported") ]
	[ Zendazo.ExposePropertyAttribute("is_work_mapping_supported", "IsWorkMappingSupported") ]
	[ Zendazo.ExposePropertyAttribute("is_settings_supported", "IsSettingsSupported") ]
	//system maintenance
	[ Zendazo.ExposeMethodAttribute("sync_profile", "SyncProfile") ]
	[ Zendazo.ExposeMethodAttribute("simulate_corrupt_database", "SimulateCorruptDatabase") ]
	[ Zendazo.ExposePropertyAttribute("is_skipped_files_supported", "IsSkippedFilesSupported") ]
	[ Zendazo.ExposePropertyAttribute("supports_set_main_image", "SupportsSetMainImage") ]
	[ Zendazo.ExposePropertyAttribute("supports_get_genrelites", "SupportsGetGenreLites") ]
	[ Zendazo.ExposePropertyAttribute("supports_get_recents", "SupportsGetRecents") ]
	[ Zendazo.ExposePropertyAttribute("supports_get_profile_listening", "SupportsGetProfileListening") ]
	[ Zendazo.ExposePropertyAttribute("supports_get_profile_stats", "SupportsGetProfileStats") ]
	[ Zendazo.ExposePropertyAttribute("is_streaming_content_preferences_supported_v2", "IsStreamingContentPreferencesSupportedV2") ]
	[ Zendazo.ExposePropertyAttribute("preferred_streaming_service", "PreferredStreamingService") ]
	[ Zendazo.ExposePropertyAttribute("prefer_edited_versions", "PreferEditedVersions") ]
	[ Zendazo.ExposePropertyAttribute("mqa_preference", "MqaPreference") ]
	[ Zendazo.ExposePropertyAttribute("logged_in_streaming_services", "LoggedInStreamingServices") ]
	[ Zendazo.ExposePropertyAttribute("supported_metadata_languages", "SupportedMetadataLanguages") ]
	[ Zendazo.ExposePropertyAttribute("supported_metadata_contentsources", "SupportedMetadataContentSources") ]
	[ Zendazo.ExposePropertyAttribute("supported_metadata_contentsources", "SupportedMetadataContentSources") ]
	[ Zendazo.ExposePropertyAttribute("localized_names_enabled", "IsLocalizedNamesEnabled") ]
	[ Zendazo.ExposePropertyAttribute("localized_content_enabled", "IsLocalizedContentSourcesEnabled") ]
	[ Zendazo.ExposePropertyAttribute("is_folder_browser_supported", "IsFolderBrowserSupported") ]
	[ Zendazo.ExposePropertyAttribute("supports_global_bans", "SupportsGlobalBans") ]
	[ Zendazo.ExposePropertyAttribute("supports_listen_later", "SupportsListenLater") ]
	//dev
	[ Zendazo.ExposeMethodAttribute("notify_long_nav", "NotifyLongNav") ]
	public static class brooexposure_BROKERLibrary {
		// Assigned once by the static constructor to a new GUID in "n" format, which is 32 hex
		// digits with no hyphens. method_new_autocomplete_parameters copies it into every
		// AutocompleteParameters it creates, so all autocomplete requests made through this class
		// share one cancel key for the life of the process.
		static string AutocompleteCancelKey;
		// Holds the instant-search analytic of the most recent autocomplete that returned
		// Complete. PublishInstantSearchEvent reports it and sets it to null. Each autocomplete
		// result publishes any pending event and then replaces it, with null when the new result
		// was not Complete.
		static InstantSearchEvent _currentInstantSearchEvent;
		// Page search events keyed by their event Id. method_unified_search fills it on success.
		// method_on_search_navigation and method_register_search_result_selection look events up
		// here, then mutate them in place and publish them, so one cached event can be published
		// several times with different fields.
		static readonly Dictionary<string, UnifiedSearchEvent> _searchPageEventByEventId = new();
		// Id of the last page event published with Source "ITEM_CLICKED".
		// method_on_search_navigation compares against it so that a FORWARD navigation to an
		// excluded details page, immediately after that click was reported, is not reported a
		// second time.
		static string _last_published_click_event_id;

		/// <summary>
		/// Is this a local account?
		/// </summary>
		public static bool property_get_is_local( Zalsabex.Broker.Api.Library library )
		{
			// Whether the account is local is decided entirely by Extensions.IsLocal on the
			// library's Broker.
			return Extensions.IsLocal(library.Broker);
		}

		/// <summary>
		/// gets the listening time for the user
		/// </summary>
		/// <param name="cb"> callback that gets the profile listening time</param>
		public static OneBoxPromise method_get_profile_listening( Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb )
		{
			// The promise wraps cb, and its HandleResult<T> is handed to the Library as the
			// completion callback. The caller therefore holds the promise before the request
			// finishes, and the promise is resolved when the Library reports back.
			OneBoxPromise promise = new( cb );
		
			// DateTime.Now reads the local clock, and SpecifyKind only relabels that value as Utc
			// without converting it. The time sent is local wall-clock time marked as UTC: at
			// 14:00 local in a UTC+2 zone the value is 14:00Z, not 12:00Z.
			library.GetProfileListening(profile, System.DateTime.SpecifyKind(System.DateTime.Now, System.DateTimeKind.Utc), promise.HandleResult<ProfileListening>);

			return promise;
		}
		/// <summary>
		/// gets the profile stats for this profile
		/// </summary>
		public static OneBoxPromise method_get_profile_stats(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, string period, System.Action cb)
		{
			OneBoxPromise promise = new (cb);

			// The period string is passed through unchanged. Its allowed values are defined by the
			// Library, not here.
			library.GetProfileStats(profile, period, promise.HandleResult<Zalsabex.Broker.Api.ProfileStats>);
		
			return promise;

		}

		/// <summary>
		/// Get all of the browser data for a particular page
		/// </summary>
		public static OneBoxPromise method_get_recents(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, string mode, System.Action cb) {

			OneBoxPromise promise = new OneBoxPromise(cb);

			// The v2 call also sends the user's language preferences. Both branches deliver a
			// DataList<RecentItem> to the same promise handler, so the caller sees the same result
			// type either way.
			if (library.SupportsGetRecentsv2)
			{
				library.GetRecentsv2(profile, mode, RootBase.Instance.Localization.LanguagePreferences, promise.HandleResult<DataList<RecentItem>>);
			}
			else
			{
				library.GetRecents(profile, mode, promise.HandleResult<DataList<RecentItem>>);
			}

			return promise;

		}

		// Fetches the profile's listen-later items, localized by the current language preferences,
		// into a promise the caller receives immediately.
		public static OneBoxPromise method_get_listen_later(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb)
		{

			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetListenLater(profile, RootBase.Instance.Localization.LanguagePreferences, promise.HandleResult<DataList<ListenLaterItem>>);

			return promise;
		}

		/// <summary>
		/// returns the folder object for this Zalsabex.Broker.Api.AlbumBase or Zalsabex.Broker.Api.TrackBase
		/// </summary>
		public static void method_get_folder_from_obj(Zalsabex.Broker.Api.Library library, object o, System.Action<string, Folder> cb) {
			// The type tests run in order, AlbumBase first and TrackBase second. Each branch
			// adapts Result<Folder> into (status, folder), where folder is null unless the call
			// succeeded.
			if (o is AlbumBase ab) {
				library.GetFolder(ab, (Result<Folder> res) => cb(res.Status, res.IsSuccess ? res.Value : null));
				return;
			}
			if (o is TrackBase tb) {
				library.GetFolder(tb, (Result<Folder> res) => cb(res.Status, res.IsSuccess ? res.Value : null));
				return;
			}

			// Any other object, including null, is answered at once with Status.NotFound and a
			// null folder, without calling the Library.
			cb.Invoke(Status.NotFound, null);
		}

		/// <summary>
		/// Deletes the given browser data from database. 
		/// </summary>
		public static void method_remove_recent(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.RecentItem recent) {

			// Fire and forget: no callback is passed, so the caller learns nothing about the
			// outcome.
			library.RemoveRecent(recent);

		}

		/// <summary>
		/// Adds one of (string, AlbumBase, TrackBase, PerformerBase, WorkBase, PlaylistBase, or TagBase) to the list of recent searches
		/// </summary>
		public static void method_add_recent_search(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, object obj) {
			// Matched in order: string, AlbumBase, TrackBase, PerformerBase, WorkBase,
			// PlaylistBase, TagBase, Channel, BrowserGenre. The first type that matches picks the
			// AddRecentSearch overload and returns, so an object matching two of these types goes
			// to the earlier one.
			if (obj is string s) {
				library.AddRecentSearch(profile, s);
				return;
			}

			if (obj is AlbumBase ab) {
				library.AddRecentSearch(profile, ab);
				return;
			}
			
			if (obj is TrackBase tb) {
				library.AddRecentSearch(profile, tb);
				return;
			}

			if (obj is PerformerBase pb) {
				library.AddRecentSearch(profile, pb);
				return;
			}

			if (obj is WorkBase wb) {
				library.AddRecentSearch(profile, wb);
				return;
			}

			if (obj is PlaylistBase plb) {
				library.AddRecentSearch(profile, plb);
				return;
			}

			if (obj is TagBase tab) {
				library.AddRecentSearch(profile, tab);
				return;
			}

			if (obj is Channel ch) {
				library.AddRecentSearch(profile, ch);
				return;
			}

			if (obj is BrowserGenre bg) {
				library.AddRecentSearch(profile, bg);
				return;
			}

			// Any object that matches none of the types, and null as well, throws here. Nothing is
			// added to the recent searches in that case.
			throw new Exception($"unexpected obj in add_recent_search: {obj}");
		}


		/// <summary>
		/// Sets an auxiliary file as the representative cover for this Album
		/// </summary>
		public static void method_set_main_image(Zalsabex.Broker.Api.Library library, AlbumBase album, AuxFileBase auxfile, System.Action<string> cb) {
			// The result is reduced to its status string, and no value is returned to the caller.
			library.SetMainImage(album, auxfile, result => cb(result.Status));
		}

		/// <summary>
		/// Reidentify these tracks 
		/// 
		/// caller must ensure that the folder is still valid
		/// </summary>
		public static void method_reidentify_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> tracks, System.Action<string> cb) {
			// ReIdentify has separate overloads for tracks and albums. Each wrapper here reports
			// only the status of the single request that covers the whole list.
			library.ReIdentify(tracks, result => cb(result.Status));
		}

		/// <summary>
		/// Reidentify these albums 
		/// </summary>
		public static void method_reidentify_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> albums, System.Action<string> cb) {
			library.ReIdentify(albums, result => cb(result.Status));
		}

		/// <summary>
		/// Reanalyze these albums 
		/// </summary>
		public static void method_reanalyze_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> albums, System.Action<string> cb) {
			// A single ReAnalyze request covers every album in the list, and cb gets only its
			// status.
			library.ReAnalyze(albums, result => cb(result.Status));
		}

		/// <summary>
		/// Reanalyze these tracks 
		/// 
		/// caller must ensure that the folder is still valid
		/// </summary>
		public static void method_reanalyze_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> tracks, System.Action<string> cb) {
			library.ReAnalyze(tracks, result => cb(result.Status));
		}

		/// <summary>
		/// Rescan these albums 
		/// 
		/// caller must ensure that the folder is still valid
		/// </summary>
		public static void method_rescan_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> albums, System.Action<string> cb) {
			// A single ReScan request covers every album in the list, and only its status reaches
			// cb.
			library.ReScan(albums, result => cb(result.Status));
		}

		/// <summary>
		/// Rescan these tracks 
		/// 
		/// caller must ensure that the folder is still valid
		/// </summary>
		public static void method_rescan_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> tracks, System.Action<string> cb) {
			library.ReScan(tracks, result => cb(result.Status));
		}

		/// <summary>
		/// lookup folders for a particular location
		/// 
		/// tree should be lazy loaded after getting the top level
		/// results in PERFORMER/ALBUM/ structure for performer based ENS
		/// results in ALBUM/ structure for JAZZ (and other non-performer based) ENS
		/// </summary>
		public static void method_get_folder_browser_toplevel(Zalsabex.Broker.Api.Library library, System.Sooid profileid, System.Action<string, Zalsabex.Broker.Api.FolderBrowserToplevel> cb) {
			// Top-level folder browser data for the given profile id. The value is null unless the
			// call succeeded, and the status is always forwarded.
			library.GetFolderBrowserToplevel(profileid, (Result<FolderBrowserToplevel> res) => cb(res.Status, res.IsSuccess ? res.Value : null));
		}
		/// <summary>
		/// lookup folders for a particular location
		/// 
		/// tree should be lazy loaded after getting the top level
		/// results in PERFORMER/ALBUM/ structure for performer based ENS
		/// results in ALBUM/ structure for JAZZ (and other non-performer based) ENS
		/// </summary>
		public static void method_get_folder(Zalsabex.Broker.Api.Library library, System.Guid locationid, string relativepath, System.Action<string, Folder> cb) {
			// The folder is addressed by location id plus a path relative to that location. As
			// elsewhere, the value is passed only on success.
			library.GetFolder(locationid, relativepath, (Result<Folder> res) => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		/// <summary>
		/// Retreives info about genre mappings in the database 
		/// </summary>
		public static void method_get_genre_mapping_edit_info(Zalsabex.Broker.Api.Library library, System.Action<string, GenreMappingEditInfo> cb) {
			// The edit info is forwarded only on success, and the status is forwarded in both
			// cases.
			library.GetGenreMappingEditInfo((Result<GenreMappingEditInfo> res) => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		/// <summary>
		/// Retreives info about performer mappings in the database 
		/// </summary>
		public static void method_get_performer_mapping_edit_info(Zalsabex.Broker.Api.Library library, System.Action<string, PerformerMappingEditInfo> cb) {
			library.GetPerformerMappingEditInfo((Result<PerformerMappingEditInfo> res) => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		/// <summary>
		/// Gets performer mappings that are the target of a mapping 
		/// </summary>
		public static void method_get_performer_lites(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> performers, System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>> cb_result) {
			// cb_result receives result.Value directly. There is no success check and no status,
			// so the caller has to handle whatever Value holds when the call fails.
			library.GetPerformerLites(performers, result => cb_result(result.Value));
		}

		/// <summary>
		/// Gets albums that are the target of a mapping 
		/// </summary>
		public static void method_get_album_lites(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> albums, System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
			library.GetAlbumLites(albums, result => cb_result(result.Value));
		}

		/// <summary>
		/// Removes one Mapping for each PerformerMappingInfo
		/// </summary>
		public static void method_remove_performer_mappings(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerMappingInfo> info, System.Action<string> cb_result) {
			// One RemoveMappings entry is added per info item, keyed by its SourcePerformer.
			// Repeated items produce repeated entries, and all of them go out in a single
			// EditPerformerMappings request.
			PerformerMappingEdit edits = new PerformerMappingEdit();

			foreach (var i in info) {
				edits.RemoveMappings.Add(i.SourcePerformer);
			}

			library.EditPerformerMappings(edits, result => cb_result(result.Status));
		}

		public static void method_merge_performers(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> performers, Zalsabex.Broker.Api.PerformerBase primary_performer, System.Action<string> cb_result) {
			PerformerMappingEdit edits = new PerformerMappingEdit();

			// The primary is excluded with !=, Distinct collapses repeats, and each remaining
			// performer gets a mapping onto the primary. Example: [A, B, A, P] with primary P
			// yields A->P and B->P. A list holding only P still sends an edit with no AddMappings.
			var ps = performers.Where(x => x != primary_performer).Distinct().ToList();
			foreach (var i in ps) {
				edits.AddMappings.Add(new PerformerMapping { SourcePerformer = i, TargetPerformer = primary_performer, });
			}

			library.EditPerformerMappings(edits, result => cb_result(result.Status));
		}

		/// <summary>
		/// gets info about work mappings in the database 
		/// </summary>
		public static void method_get_work_mapping_edit_info(Zalsabex.Broker.Api.Library library, System.Action<string, WorkMappingEditInfo> cb) {
			// The work mapping edit info is passed only on success. The status is always
			// forwarded.
			library.GetWorkMappingEditInfo((Result<WorkMappingEditInfo> res) => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		/// <summary>
		/// Gets works that are the target of a mapping 
		/// </summary>
		public static void method_get_work_lites(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkBase> works, System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkLite>> cb_result) {
			// As with the performer lites, cb_result gets result.Value with no status and no
			// success check.
			library.GetWorkLites(works, result => cb_result(result.Value));
		}

		/// <summary>
		/// Removes one Mapping for each WorkMappingInfo
		/// </summary>
		public static void method_remove_work_mappings(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkMappingInfo> info, System.Action<string> cb_result) {
			// Builds one RemoveMappings entry per info item from its SourceWork and sends them all
			// in one EditWorkMappings call.
			WorkMappingEdit edits = new WorkMappingEdit();

			foreach (var i in info) {
				edits.RemoveMappings.Add(i.SourceWork);
			}

			library.EditWorkMappings(edits, result => cb_result(result.Status));
		}

		/// <summary>
		/// merge works into a primary work
		/// </summary>
		public static void method_merge_works(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkBase> works, Zalsabex.Broker.Api.WorkBase primary_work, System.Action<string> cb_result) {
			WorkMappingEdit edits = new WorkMappingEdit();

			// Same rule as method_merge_performers: the primary and any repeats are dropped, and
			// every other work is mapped onto primary_work. Example: [W1, W2, W1, P] with primary
			// P yields W1->P and W2->P.
			var ws = works.Where(x => x != primary_work).Distinct().ToList();
			foreach (var i in ws) {
				edits.AddMappings.Add(new WorkMapping { SourceWork = i, TargetWork = primary_work });
			}

			library.EditWorkMappings(edits, result => cb_result(result.Status));
		}

		/// <summary>
		/// gets the settings info for this server
		/// 
		/// contains both database settings and OS level server settings (such as media directories)
		/// </summary>
		public static void method_get_settings_info(Zalsabex.Broker.Api.Library library, System.Action<string, LibrarySettingsInfo> cb) {
			// The status is always forwarded, and the settings info only when the call succeeded.
			library.GetSettingsInfo((Result<LibrarySettingsInfo> res) => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_edit_settings(Zalsabex.Broker.Api.Library library, LibrarySettingsEdit edit, System.Action<string> cb) {
			// Expects an edit object from method_new_settings_edit that the caller has filled in.
			// Only the status comes back.
			library.EditSettings(edit, result => cb(result.Status));
		}

		// Returns an empty LibrarySettingsEdit for the caller to fill in and pass to
		// method_edit_settings. The library argument is not read.
		public static LibrarySettingsEdit method_new_settings_edit(Zalsabex.Broker.Api.Library library) {
			return new LibrarySettingsEdit();
		}

		public static void method_hide_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<AlbumBase> o) {
			// Sends hide edits in batches of 10 albums, one LibraryEdit per batch, back to back
			// without waiting for earlier batches. Example: 23 albums produce edits of 10, 10 and
			// 3. An empty list sends nothing.
			int idx = 0;
			while (idx < o.Count) {
				int i = 0;
				LibraryEdit l = new LibraryEdit();

				// The inner loop stops at 10 items or at the end of the list, whichever comes
				// first. idx keeps its position across batches so the next batch continues where
				// this one ended.
				while (i < 10 && idx < o.Count) {
					i++;
					Zalsabex.Broker.Api.AlbumEdit e = new() { AlbumId = o[idx].AlbumId };
					// Writing true into IsUserHidden marks the album as hidden by the user.
					e.IsUserHidden.EditValue = true;
					l.Albums.Add(e);
					idx++;
				}

				// The edit goes through RootBase.Instance.Broker.Library, not the library
				// argument. The empty callback discards each batch's result, so the caller gets no
				// completion or status.
				RootBase.Instance.Broker.Library.Edit(l, (Base.Result res) => {
				});
			}
		}

		public static void method_unhide_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<AlbumBase> o) {
			int idx = 0;
			while (idx < o.Count) {
				int i = 0;
				LibraryEdit l = new LibraryEdit();

				while (i < 10 && idx < o.Count) {
					i++;
					Zalsabex.Broker.Api.AlbumEdit e = new() { AlbumId = o[idx].AlbumId };
					// ClearEdits removes the user's hidden edit instead of writing false, which is
					// how unhiding differs from hiding.
					e.IsUserHidden.ClearEdits = true;
					l.Albums.Add(e);
					idx++;
				}

				// Same fire-and-forget send as hiding: 10 albums per batch and no result reported.
				RootBase.Instance.Broker.Library.Edit(l, (Base.Result res) => {
				});

			}
		}

		public static void method_hide_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> o) {
			int idx = 0;
			while (idx < o.Count) {
				int i = 0;
				LibraryEdit l = new LibraryEdit();

				// Tracks are batched 100 at a time instead of 10. Example: 250 tracks produce
				// edits of 100, 100 and 50.
				while (i < 100 && idx < o.Count) {
					i++;
					Zalsabex.Broker.Api.TrackEdit e = new() { TrackId = o[idx].TrackId };
					// Marks each track as hidden by the user.
					e.IsUserHidden.EditValue=true;
					l.Tracks.Add(e);
					idx++;
				}

				RootBase.Instance.Broker.Library.Edit(l, (Base.Result res) => {
				});
			}
		}

		public static void method_unhide_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> o) {
			int idx = 0;
			while (idx < o.Count) {
				int i = 0;
				LibraryEdit l = new LibraryEdit();

				while (i < 100 && idx < o.Count) {
					i++;
					Zalsabex.Broker.Api.TrackEdit e = new() { TrackId = o[idx].TrackId };
					// Clears the user's hidden edit on each track, which unhides it.
					e.IsUserHidden.ClearEdits = true;
					l.Tracks.Add(e);
					idx++;
				}

				RootBase.Instance.Broker.Library.Edit(l, (Base.Result res) => {
				});
			}
		}

		public static void method_favorite_performers(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> o) {
			// Favorites apply to the current profile of the broker's account, not to a profile
			// chosen by the caller.
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<PerformerBase> list = new List<PerformerBase>();
			// Batches of 10 performers, one FavoriteOrBan call per batch with the Favorite state.
			// Results are discarded and there is no callback.
			while (idx < o.Count) {
				int i = 0;
				// A new list is allocated for each batch, so each request gets its own list
				// object.
				list = new List<PerformerBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.Favorite, (Base.Result res) => {
				});
			}
		}

		public static void method_ban_performers(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<PerformerBase> list = new List<PerformerBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<PerformerBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				// The same batching as favoriting, with FavoriteBanState.Ban.
				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.Ban, (Base.Result res) => {
				});
			}
		}

		public static void method_unfavorite_performers(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<PerformerBase> list = new List<PerformerBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<PerformerBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				// Unfavoriting sets FavoriteBanState.None rather than sending a separate removal.
				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.None, (Base.Result res) => {
				});
			}
		}

		public static void method_add_listen_later_performers(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> o, System.Action<string> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			// leftover starts at the full item count, and each batch's callback subtracts that
			// batch's size. cb(Status.Success) runs when it reaches zero, whatever status the
			// individual batches returned. Example: 25 performers give batches of 10, 10 and 5,
			// and leftover goes 25 -> 15 -> 5 -> 0. An empty list sends nothing and never calls
			// cb.
			int leftover = o.Count;
			List<PerformerBase> list = new List<PerformerBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<PerformerBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				// The batch size is copied into a per-iteration local because list is declared
				// outside the loop and reassigned for each batch. A lambda that read list.Count
				// would see whichever list was current when it ran.
				var batchCount = list.Count;
				// Pending is the state written when items are added to listen later.
				RootBase.Instance.Broker.Library.SetListenLaterState(p.ProfileId, list, ListenLaterState.Pending, (Base.Result res) => {
					leftover -= batchCount;
					if (leftover == 0) {
						cb(Status.Success);
					}
				});
			}
		}

		public static void method_remove_listen_later_performers(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> o, System.Action<string> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			int leftover = o.Count;
			List<PerformerBase> list = new List<PerformerBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<PerformerBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				var batchCount = list.Count;
				// Removal writes ListenLaterState.None, with the same countdown to a single
				// success callback as the add path.
				RootBase.Instance.Broker.Library.SetListenLaterState(p.ProfileId, list, ListenLaterState.None, (Base.Result res) => {
					leftover -= batchCount;
					if(leftover == 0) { 
						cb(Status.Success);
					}
				});
			}
		}


		public static void method_set_listen_later_items(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.ListenLaterItem> o, string state_str, System.Action<string> cb) {

			// state_str is parsed with Enum.TryParse, which matches member names case-sensitively
			// and also accepts numeric text. If parsing fails, the method returns without sending
			// a request and without calling cb.
			if (!Enum.TryParse<ListenLaterState>(state_str, out ListenLaterState state)) {
				return;
			}

			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			// The whole list goes in one request, not in batches, and cb receives that request's
			// own status.
			RootBase.Instance.Broker.Library.SetListenLaterState(p.ProfileId, o, state, (Base.Result res) => {
				cb(res.Status);
			});
		}


		public static void method_favorite_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> o) {
			// Album favorites follow the performer pattern: current profile, batches of 10,
			// results discarded.
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<AlbumBase> list = new List<AlbumBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<AlbumBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.Favorite, (Base.Result res) => {
				});
			}
		}

		public static void method_unfavorite_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<AlbumBase> list = new List<AlbumBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<AlbumBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				// Batches of 10 albums set to FavoriteBanState.None.
				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.None, (Base.Result res) => {
				});
			}
		}

		public static void method_ban_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<AlbumBase> list = new List<AlbumBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<AlbumBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				// Batches of 10 albums set to FavoriteBanState.Ban.
				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.Ban, (Base.Result res) => {
				});
			}
		}

		public static void method_add_listen_later_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> o, System.Action<string> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			// The countdown works as in method_add_listen_later_performers: cb(Status.Success)
			// runs once after every batch of 10 has called back.
			int leftover = o.Count;
			List<AlbumBase> list = new List<AlbumBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<AlbumBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				var batchCount = list.Count;
				RootBase.Instance.Broker.Library.SetListenLaterState(p.ProfileId, list, ListenLaterState.Pending, (Base.Result res) => {
					leftover -= batchCount;
					if (leftover == 0) {
						cb(Status.Success);
					}
				});
			}
		}

		public static void method_remove_listen_later_albums(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> o, System.Action<string> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			// The same countdown, writing ListenLaterState.None for each batch.
			int leftover = o.Count;
			List<AlbumBase> list = new List<AlbumBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<AlbumBase>();

				while (i < 10 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				var batchCount = list.Count;
				RootBase.Instance.Broker.Library.SetListenLaterState(p.ProfileId, list, ListenLaterState.None, (Base.Result res) => {
					leftover -= batchCount;
					if (leftover == 0) {
						cb(Status.Success);
					}
				});
			}
		}

		public static void method_favorite_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<TrackBase> list = new List<TrackBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<TrackBase>();

				// Track favorites use batches of 100, which makes the batch size larger than for
				// albums and performers.
				while (i < 100 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.Favorite, (Base.Result res) => {
				});
			}
		}

		public static void method_ban_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<TrackBase> list = new List<TrackBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<TrackBase>();

				while (i < 100 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				// Bans tracks in batches of 100 with no result reported.
				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.Ban, (Base.Result res) => {
				});
			}
		}

		public static void method_unfavorite_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<TrackBase> list = new List<TrackBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<TrackBase>();

				while (i < 100 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.None, (Base.Result res) => {
				});
			}
		}

		public static void method_add_listen_later_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> o, System.Action<string> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			// Batches of 100 tracks. cb fires once, with Success, after the last batch's callback
			// brings leftover to zero. Example: 230 tracks give 230 -> 130 -> 30 -> 0.
			int leftover = o.Count;
			List<TrackBase> list = new List<TrackBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<TrackBase>();

				while (i < 100 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				var batchCount = list.Count;
				RootBase.Instance.Broker.Library.SetListenLaterState(p.ProfileId, list, ListenLaterState.Pending, (Base.Result res) => {
					leftover -= batchCount;
					if (leftover == 0) {
						cb(Status.Success);

					}
				});
			}
		}

		public static void method_remove_listen_later_tracks(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> o, System.Action<string> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			int leftover = o.Count;
			List<TrackBase> list = new List<TrackBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<TrackBase>();

				while (i < 100 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				var batchCount = list.Count;
				// Clears listen later on batches of 100 tracks, and cb fires once at the end.
				RootBase.Instance.Broker.Library.SetListenLaterState(p.ProfileId, list, ListenLaterState.None, (Base.Result res) => {
					leftover -= batchCount;
					if (leftover == 0) {
						cb(Status.Success);
					}
				});
			}
		}

		public static void method_favorite_works(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<WorkBase> list = new List<WorkBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<WorkBase>();

				// Works are batched 50 at a time. Example: 120 works give requests of 50, 50 and
				// 20.
				while (i < 50 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.Favorite, (Base.Result res) => {
				});
			}
		}

		public static void method_ban_works(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<WorkBase> list = new List<WorkBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<WorkBase>();

				while (i < 50 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				// Bans works in batches of 50 with no result reported.
				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.Ban, (Base.Result res) => {
				});
			}
		}

		public static void method_unfavorite_works(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkBase> o) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			int idx = 0;
			List<WorkBase> list = new List<WorkBase>();
			while (idx < o.Count) {
				int i = 0;
				list = new List<WorkBase>();

				while (i < 50 && idx < o.Count) {
					i++;
					list.Add(o[idx]);
					idx++;
				}

				// Clears the favorite or ban state of works in batches of 50.
				RootBase.Instance.Broker.Library.FavoriteOrBan(p.ProfileId, list, FavoriteBanState.None, (Base.Result res) => {
				});
			}
		}

		public static void method_revert_track_edits(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> o) {
			int idx = 0;
			while (idx < o.Count) {
				int i = 0;
				LibraryEdit l = new LibraryEdit();

				// Reverts are sent in batches of 100 tracks, one LibraryEdit per batch, with
				// results discarded.
				while (i < 100 && idx < o.Count) {
					i++;
					Zalsabex.Broker.Api.TrackEdit e = new() { TrackId = o[idx].TrackId };
					// ClearMetadataEdits drops the user's metadata edits on the track. The request
					// itself carries no metadata values.
					e.ClearMetadataEdits = true;
					l.Tracks.Add(e);
					idx++;
				}

				RootBase.Instance.Broker.Library.Edit(l, (Base.Result res) => {
				});
			}
		}

		public static void method_revert_performer_edits(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> o) {
			int idx = 0;
			while (idx < o.Count) {
				int i = 0;
				LibraryEdit l = new LibraryEdit();

				// Performer reverts use batches of 10.
				while (i < 10 && idx < o.Count) {
					i++;
					Zalsabex.Broker.Api.PerformerEdit e = new() { PerformerId = o[idx].PerformerId };
					e.ClearMetadataEdits = true;
					l.Performers.Add(e);
					idx++;
				}

				RootBase.Instance.Broker.Library.Edit(l, (Base.Result res) => {
				});
			}
		}

		public static void method_revert_album_edits(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> o) {
			int idx = 0;
			while (idx < o.Count) {
				int i = 0;
				LibraryEdit l = new LibraryEdit();

				// Album reverts use batches of 10, with ClearMetadataEdits set on each AlbumEdit.
				while (i < 10 && idx < o.Count) {
					i++;
					Zalsabex.Broker.Api.AlbumEdit e = new() { AlbumId = o[idx].AlbumId };
					e.ClearMetadataEdits = true;
					l.Albums.Add(e);
					idx++;
				}

				RootBase.Instance.Broker.Library.Edit(l, (Base.Result res) => {
				});
			}
		}

		/// <summary>
		/// preview deleting one or more records from the media library
		/// </summary>
		/// <param name="mediaids"> list of media ids to preview deleting </param>
		/// <param name="cb"> callback to receive the delete previews </param>
		public static void method_delete_media_preview(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<long> mediaids, System.Action<System.Collections.Generic.IList<DeletePreview>> cb) {
			// On failure cb gets null and the status is dropped, so a null list is the caller's
			// only failure signal.
			library.PreviewDelete(mediaids, (Result<IList<DeletePreview>> res) => {
				if (!res.IsSuccess) {
					cb(null);
					return;
				}
				cb(res.Value);
			});
		}

		/// <summary>
		/// commit a list of deletion previews to the database
		/// </summary>
		/// <param name="previews">previews from delete_media_preview</param>
		/// <param name="cb">callback for the deletion results</param>
		public static void method_delete_commit(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<DeletePreview> previews, System.Action<System.Collections.Generic.IList<DeleteResult>> cb) {
			// Expects the previews returned by method_delete_media_preview, which sets the order
			// preview then commit. Failure is reported as null, the same way.
			library.Delete(previews, (Result<IList<DeleteResult>> res) => {
				if (!res.IsSuccess) {
					cb(null);
					return;
				}
				cb(res.Value);
			});
		}

		/// <summary>
		/// Deletes a set of play history items
		/// </summary>
		/// <param name="items">List of history items to delete</param>
		public static void method_delete_history(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<HistoryPlayBase> items) {
			// No callback is passed, so the deletion's outcome is not reported.
			library.DeleteHistory(items);
		}

		/// <summary>
		/// Move a set of play history items to a new user profile
		/// </summary>
		/// <param name="items">List of history items to move</param>
		/// <param name="profile">Profile for history items to move to</param>
		public static void method_move_history(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<HistoryPlayBase> items, Profile profile) {
			// The callback is empty, so the move's result is discarded.
			library.MoveHistory(items, profile, (Result result) => { });
		}

		/// <summary>
		/// create a genre parameters object
		/// </summary>
		public static GetGenreParameters method_new_genre_parameters(Zalsabex.Broker.Api.Library library) {
			// Returns an empty parameter object that the caller fills in before calling the genre
			// lookups. The library argument is not read.
			return new GetGenreParameters();
		}


		/// <summary>
		/// Retreive genre tree infromation: toplevel (root) objects
		/// 
		/// caller decides when to lazy load children via GenreLite.Genre.Parent or GenreLite.Genre.Children
		/// 
		/// caller can get infromation about what genres exist via Genre.Subgenres
		/// </summary>
		public static void method_get_toplevel_genres(Zalsabex.Broker.Api.Library library, GetGenreParameters p, System.Action<string, Zalsabex.Broker.Api.ToplevelGenres> cb) {
			// The status is always forwarded, and the ToplevelGenres value only when the call
			// succeeded.
			library.GetToplevelGenres(p, (Result<ToplevelGenres> res) => {
				if (!res.IsSuccess) {
					cb(res.Status, null);
					return;
				}
				cb(res.Status, res.Value);
			});
		}

		/// <summary>
		/// Retreive a genre tree item
		/// </summary>
		public static void method_get_genre(Zalsabex.Broker.Api.Library library, GetGenreParameters p, string genre, System.Action<string, Genre> cb) {
			// Same shape as the top-level lookup: status always, genre only on success.
			library.GetGenre(p, genre, (Result<Genre> res) => {
				if (res.IsSuccess) {
					cb(res.Status, res.Value);
					return;
				}
				cb(res.Status, null);
			});
		}

		public static void method_get_genrelites(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<string> genres, System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.GenreLite>> cb) {
			// A null list is answered at once with Status.InvalidArgument and no Library call.
			if (genres == null) {
				cb(Status.InvalidArgument, null);
				return;
			}

			library.GetGenreLites(genres, (Result<IList<GenreLite>> res) => {
				// The status and result.Value are passed as they stand, with no success check.
				cb(res.Status, res.Value);
			});
		}

		/// <summary>
		/// Delete a list of tags from the database
		/// </summary>
		public static void method_delete_tags(Zalsabex.Broker.Api.Library library, IList<TagBase> tags, System.Action<string> cb) {
			// Deletes all given tags in one request and reports only its status.
			library.DeleteTags(tags, (result) => cb(result.Status));
		}

		/// <summary>
		/// Rename a tag
		/// </summary>
		public static void method_rename_tag(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.TagBase tag, string name, System.Action<string> cb) {
			// The target-typed new creates an EditTagParameters that sets only Name, so the other
			// tag fields are not part of the edit.
			library.EditTag(tag, new() { Name = name },
				(result) => cb(result.Status)
			);
		}

		/// <summary>
		/// Set the owner of a tag
		/// Pass null to make the tab public
		/// </summary>
		public static void method_set_tag_owner(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.TagBase tag, Zalsabex.Broker.Api.Profile p, string name, System.Action<string> cb) {
			EditTagParameters edit = new EditTagParameters();
			// A null profile sets ClearProfile and removes the owner. Otherwise Profile is set to
			// the new owner. Exactly one of the two is set.
			if (p == null) {
				edit.ClearProfile = true;
			} else {
				edit.Profile = p;
			}

			library.EditTag(tag, edit,
				(result) => cb(result.Status)
			);
		}

		/// <summary>
		/// Retreives info about a tag
		/// </summary>
		public static void method_get_tag(Zalsabex.Broker.Api.Library library, System.Sooid tagid, System.Action<string, Zalsabex.Broker.Api.Tag> cb) {
			// The tag is looked up for the account's current profile, which is not a parameter.
			// The value is passed only on success.
			library.GetTag(BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account), tagid, (Result<Tag> res) => {
				if (res.IsSuccess) {
					cb(res.Status, res.Value);
					return;
				}
				cb(res.Status, null);
			});
		}

		public static void method_get_tracklites(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> list, System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>> cb) {
			// When every element is already a TrackLite, the list is returned at once with Success
			// and no Library call. All is true on an empty list, so an empty input also returns an
			// empty list synchronously.
			if (list.All(x => x is TrackLite)) {
				cb(Status.Success, list.Cast<TrackLite>().ToList());
				return;
			}

			// Otherwise the whole list, including any elements that are already lite, is sent in
			// one request.
			library.GetTrackLites(list, (Result<IList<TrackLite>> res) => {
				if (res.IsSuccess) {
					cb(res.Status, res.Value);
					return;
				}
				cb(res.Status, null);
			});
		}



		/// <summary>
		/// retreives the maintenance info on the library
		/// </summary>
		public static void method_get_maintenance_info(Zalsabex.Broker.Api.Library library, System.Action<string, LibraryMaintenanceInfo> cb) {
			// The maintenance info is forwarded only on success, and the status is always
			// forwarded.
			library.GetMaintenanceInfo((Result<LibraryMaintenanceInfo> res) => {
				cb(res.Status, res.IsSuccess ? res.Value : null);
			});
		}

		/// <summary>
		/// perform one/many library maintanence tasks
		/// </summary>
		public static void method_perform_maintenance(Zalsabex.Broker.Api.Library library, LibraryMaintenance l, System.Action<string> cb) {
			// Takes a LibraryMaintenance from method_new_library_maintenance that the caller has
			// filled in, and reports only the status.
			library.PerformMaintenance(l, (Result res) => {
				cb(res.Status);
			});
		}

		/// <summary>
		/// create a library maintenance object
		/// </summary>
		public static LibraryMaintenance method_new_library_maintenance(Zalsabex.Broker.Api.Library library) {
			// Returns an empty maintenance request for the caller to fill in. The library argument
			// is not read.
			return new LibraryMaintenance();
		}

		/// <summary>
		/// retreive a list of skipped files
		/// </summary>
		public static void method_get_skipped_files(Zalsabex.Broker.Api.Library library, string filter, string sort, System.Action<string, SkippedFiles> cb) {
			// filter and sort are not sent to the Library. The full skipped-file list is fetched
			// and handed, together with them, to the SkippedFiles constructor.
			library.GetSkippedFiles((Result<IList<SkippedFile>> result) => {
				if (result.IsSuccess) {
					// On success the status argument is null rather than a success status, and the
					// SkippedFiles object carries the result.
					cb(null, new SkippedFiles(result.Value, filter, sort));
					return;
				}

				cb(result.Status, null);
			});
		}

		public static void method_report_junk_content(Zalsabex.Broker.Api.Library library, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> albums, System.Action<string> cb) {
			// Reports the given albums in one request and returns only its status.
			library.ReportJunkContent(albums, result => cb(result.Status));
		}

		public static void method_set_streaming_service_content_preference(Zalsabex.Broker.Api.Library library, string preference, System.Action<string> cb) {
			library.SetPreferredStreamingService(preference, result => cb(result.Status));
		}

		public static void method_set_edited_content_preference(Zalsabex.Broker.Api.Library library, string preference, System.Action<string> cb) {
			// Only the exact, case-sensitive string "prefer" becomes true. Any other value,
			// including null, sends false.
			library.SetPreferEditedVersions(preference == "prefer", result => cb(result.Status));
		}

		public static void method_set_mqa_content_preference(Zalsabex.Broker.Api.Library library, string preference, System.Action<string> cb) {
			library.SetMqaPreference(preference, result => cb(result.Status));
		}

		public static void method_get_listen_later_duration_preference(Zalsabex.Broker.Api.Library library, System.Action<int> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			// The Library's value is passed on without its status, and the profile is always the
			// current one.
			library.GetListenLaterDurationPreference(p.ProfileId, result => cb(result.Value));
		}

		public static void method_get_listen_later_percent_preference(Zalsabex.Broker.Api.Library library, System.Action<double> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			library.GetListenLaterPercentPreference(p.ProfileId, result => cb(result.Value));
		}

		public static void method_set_listen_later_duration_preference(Zalsabex.Broker.Api.Library library, int seconds, System.Action<string> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			// seconds is passed through unchanged for the current profile. Only the status comes
			// back.
			library.SetListenLaterDurationPreference(p.ProfileId, seconds, result => cb(result.Status));
		}

		public static void method_set_listen_later_percent_preference(Zalsabex.Broker.Api.Library library, double percent, System.Action<string> cb) {
			Profile p = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);

			// percent is passed through unchanged for the current profile.
			library.SetListenLaterPercentPreference(p.ProfileId, percent, result => cb(result.Status));
		}

		/// <summary>
		/// create a new autocomplete parameter object
		/// </summary>
		public static AutocompleteParameters method_new_autocomplete_parameters(Zalsabex.Broker.Api.Library library) {
			// Every parameter object carries the process-wide cancel key, so a newer autocomplete
			// request can be matched to the older ones it shares the key with.
			return new AutocompleteParameters() { CancelKey = AutocompleteCancelKey, };
		}

		public static void method_unified_search_autocomplete(Zalsabex.Broker.Api.Library library, AutocompleteParameters p, System.Action<string, UnifiedAutocompleteSearchResults> cb) {
			// The 8000 ms timeout is written into the caller's own parameter object, replacing any
			// value it already held.
			p.RequestTimeoutInMs = 8000;
			library.UnifiedAutocomplete(p, (Result<UnifiedAutocompleteSearchResults> res) => {
	
				// The caller receives the results before any analytics work. The value is null
				// unless the call succeeded.
				cb(res.Status, res.IsSuccess ? res.Value : null);

				if (_currentInstantSearchEvent != null) {
					// A pending instant-search event from the previous autocomplete is published
					// as SEARCH_REFINEMENT before it is replaced. If the order were reversed, that
					// event would be overwritten and never reported.
					PublishInstantSearchEvent(null, false, false, "SEARCH_REFINEMENT");
				}

				// Only a successful Complete result keeps a new instant-search event. Failures and
				// other states leave nothing pending, so a later publish attempt only logs a
				// trace.
				_currentInstantSearchEvent =
					res.IsSuccess && res.Value.SearchResultState == SearchResultState.Complete
						? res.Value.InstantSearchEvent
						: null;
			});
		}

		// The autocomplete search popup's tracking lives here.
		static long NowMs() => Environment.TickCount64;

		// Surface label passed to SearchTracker.Begin for popup searches. Page searches use
		// "page".
		const string PopupSurface = "popup";
		// Ids of popup searches that were begun and not yet ended, in the order they began.
		// OnPopupSearchResult depends on that order to end every search older than the one whose
		// result arrived.
		static readonly List<string> _popupOpenSearches = new();
		// The popup search whose Complete results are currently shown. PopupOpened uses it to
		// check that a selection belongs to those results.
		static string _popupShownId;
		// The results that _popupShownId showed. PopupOpened reads the opened entity from this
		// list by position. It is cleared together with _popupShownId.
		static IList<AutocompleteResult> _popupShownResults;

		// Every popup query supersedes the previous one, whose result may still land after it.
		static int _popupRequestSeq;

		public static void method_popup_unified_search_autocomplete(Zalsabex.Broker.Api.Library library, AutocompleteParameters p, System.Action<string, UnifiedAutocompleteSearchResults> cb) {
			// Each popup call takes the next sequence number and keeps it. If the counter has
			// moved on by the time the result arrives, the result is treated as stale.
			var requestSeq = ++_popupRequestSeq;
			// The stopwatch measures the time from this call to the result, which is reported as
			// the latency in SearchTracker.Shown.
			var timer = System.Diagnostics.Stopwatch.StartNew();
			string searchId = null;
			try {
				// Only valid queries get a tracked id. An invalid query is still searched, but its
				// searchId stays null and its result is not tracked.
				if (Zalsabex.Search.Utils.QueryValidator.IsValidQuery(p.Terms)) {
					searchId = Zalsabex.Client.Models.Analytics.SearchTracker.Begin(PopupSurface, p.Terms, NowMs());
					_popupOpenSearches.Add(searchId);
				}
			} catch (Exception e) {
				// A tracking failure is logged and does not stop the search from running.
				Log.WriteWarning($"[search] failed to begin popup search tracking: {e}");
			}

			// Routing through method_unified_search_autocomplete keeps the instant-search
			// analytics of that method. The caller's cb runs first, and tracking errors after it
			// are caught and logged.
			method_unified_search_autocomplete(library, p, (status, results) => {
				cb(status, results);
				try {
					OnPopupSearchResult(requestSeq, searchId, timer.ElapsedMilliseconds, results);
				} catch (Exception e) {
					Log.WriteWarning($"[search] failed to track popup search result: {e}");
				}
			});
		}

		static void OnPopupSearchResult(int requestSeq, string searchId, long latencyMs, UnifiedAutocompleteSearchResults results) {
			// A result is discarded for analytics when a newer popup query or
			// method_end_popup_search has moved the counter on, or when the search was Cancelled.
			// A null results object does not count as cancelled.
			if (requestSeq != _popupRequestSeq || results?.SearchResultState == SearchResultState.Cancelled) {
				// A superseded query or a deliberate client cancellation: not a result to learn from.
				if (searchId != null) ReportPopupEnd(searchId, "REQUEST_CANCELLED", null);
				// Discarded results end their own search as REQUEST_CANCELLED when it was tracked,
				// and nothing else is recorded.
				return;
			}

			// Every open search begun before this one is ended with the reason SearchTracker gives
			// for this search. ToList snapshots the ids because ReportPopupEnd removes them from
			// the list. Example: open [s1, s2, s3] and s3 lands, so s1 and s2 end and s3 stays
			// open. If searchId is null, TakeWhile walks the whole list and ends all of them.
			var landedReason = SearchTracker.PopupLandedEndReason(searchId);
			foreach (var priorId in _popupOpenSearches.TakeWhile(id => id != searchId).ToList()) {
				ReportPopupEnd(priorId, landedReason, null);
			}
			// Stops when this search was never tracked or has already been ended.
			if (searchId == null || !_popupOpenSearches.Contains(searchId)) return;

			// Complete results are reported as shown and become the current shown set. Every other
			// state, including null results, is reported as failed, and the search stays open
			// until a later result or the popup closing ends it.
			switch (results?.SearchResultState) {
				case SearchResultState.Complete:
					// A null result list is counted as empty. ToList keeps a separate copy for
					// PopupOpened to index into later.
					var popupResults = results.AutocompleteResults?.ToList() ?? new List<AutocompleteResult>();
					// The counts passed are for all results. The library-only count argument is
					// null for the popup.
					Zalsabex.Client.Models.Analytics.SearchTracker.Shown(searchId, CountsByType(popupResults), latencyMs, NowMs(), null);
					_popupShownId = searchId;
					_popupShownResults = popupResults;
					break;
				default:
					// Invalid query, no library match, timeout, server or network failure.
					Zalsabex.Client.Models.Analytics.SearchTracker.Failed(searchId);
					break;
			}
		}

		static Dictionary<string, int> CountsByType(IEnumerable<AutocompleteResult> results) {
			// Counts results per content type string from Analytics.SearchContentType. Results
			// whose type is null are skipped. Example: two results of type T and one of type U
			// give {T: 2, U: 1}.
			var counts = new Dictionary<string, int>();
			foreach (var result in results) {
				var contentType = Zalsabex.Client.Models.Analytics.SearchContentType(Entity(result));
				if (contentType == null) continue;
				// The first occurrence of a type sets its count to 1, and each later occurrence
				// adds one.
				counts[contentType] = counts.TryGetValue(contentType, out var n) ? n + 1 : 1;
			}
			return counts;
		}

		// Returns the first non-null of Performer, Album, Track, Work, Tag, Playlist and Genre, in
		// that order, or null when the result is null or holds none of them. The casts to object
		// let ?? chain across these different types.
		static object Entity(AutocompleteResult result) =>
			(object) result?.Performer ?? result?.Album ?? result?.Track ?? result?.Work ??
				(object) result?.Tag ?? result?.Playlist ?? (object) result?.Genre;

		static void ReportPopupEnd(string searchId, string reason, Opened opened) {
			// The id leaves the open list first, and the shown state is cleared if this search was
			// the one on screen. After that, a result arriving late for this id fails the Contains
			// check in OnPopupSearchResult.
			_popupOpenSearches.Remove(searchId);
			if (_popupShownId == searchId) {
				_popupShownId = null;
				_popupShownResults = null;
			}
			// Popup searches are always ended with the scope "all". A completed report is sent
			// only when End returns one.
			var completed = Zalsabex.Client.Models.Analytics.SearchTracker.End(searchId, reason, "all", opened, NowMs());
			if (completed != null) Zalsabex.Client.Models.Analytics.ReportSearchCompleted(completed);
		}

		public static void method_end_popup_search(Zalsabex.Broker.Api.Library library, int? selectedPosition, string reason) {
			// Increments the counter so that a query still in flight finds a different number when
			// its result arrives and takes the cancelled path. Its stale result then cannot start
			// a new shown segment after the popup has closed.
			try {
				// A pending query must not promote its (stale) result into a second popup search.
				_popupRequestSeq++;
				// A popup shows every query typed into it, so their segments all belong to this session.
				var open = _popupOpenSearches.ToList();
				for (var i = 0; i < open.Count; i++) {
					// Only the query on screen when the popup closed is credited with the open.
					var isLast = i == open.Count - 1;
					// Example: open [s1, s2] with selectedPosition 0. s1 ends as SEARCH_REFINEMENT
					// with nothing opened, and s2 ends with the caller's reason and the first
					// shown result at position 1.
					ReportPopupEnd(open[i], isLast ? reason : "SEARCH_REFINEMENT", isLast ? PopupOpened(open[i], selectedPosition) : null);
				}
			} catch (Exception e) {
				Log.WriteWarning($"[search] failed to end popup search tracking: {e}");
			}
		}

		// The result the user opened, if any, and its 1-based position in what the popup showed.
		static Opened PopupOpened(string searchId, int? selectedPosition) {
			// Returns null unless this search is the one whose results are shown, those results
			// exist, and a position was given.
			if (searchId != _popupShownId || _popupShownResults == null || selectedPosition is not { } index) return null;
			// The position is 0-based into the shown list, so a negative or too-large position
			// opens nothing.
			if (index < 0 || index >= _popupShownResults.Count) return null;
			// Converts to a 1-based position: selectedPosition 2 is the third shown result and is
			// reported as position 3.
			return Zalsabex.Client.Models.Analytics.SearchOpened(Entity(_popupShownResults[index]), index + 1);
		}

		/// <summary>
		/// Publishes the current instant search analytic, then clears
		/// Will not publish if there is no instant search. This is common. The only result state that creates an instant search is SearchResultState.Complete.
		/// </summary>
		/// <param name="selectedPosition">position of the search result that was selected, or null if none were selected</param>
		/// <param name="seeAllResultsClicked">true if the see all results button was clicked before publishing</param>
		/// <param name="enterPressed">true if the enter key was pressed before publishing</param>
		/// <param name="source">The source of the analytic publish. Eg: it is a trackable if someone clicks a search result</param>
		public static void method_publish_instant_search_event(Zalsabex.Broker.Api.Library library, int? selectedPosition, bool seeAllResultsClicked, bool enterPressed, string source) {
			// The public wrapper lets the UI publish the pending event, for a click, Enter or
			// see-all, without waiting for another autocomplete to supersede it.
			PublishInstantSearchEvent(selectedPosition, seeAllResultsClicked, enterPressed, source);
		}

		/// <summary>
		/// Publishes the current instant search analytic, if it exists, then sets it to null.
		/// Autocomplete searches also replace it.
		/// </summary>
		private static void PublishInstantSearchEvent(int? selectedPosition, bool seeAllResultsClicked, bool enterPressed, string source) {
			// With no pending event, or one with no Results, only a trace line is written and
			// nothing is published.
			if (_currentInstantSearchEvent?.Results == null) {
				Log.WriteTrace("[search] instant search event expired. Event source: " + source);

				return;
			}

			// Set to the current UTC time when see-all was clicked, and cleared otherwise, so a
			// flag left from an earlier attempt does not carry over.
			_currentInstantSearchEvent.SeeAllResultsClickedTimestampUtc = seeAllResultsClicked ? DateTime.UtcNow : null;

			// A null selectedPosition makes the lifted comparison false, so no click time is
			// recorded. The click time is the number of ms since the event's StartTimeUtc: a start
			// at x.000 s and a publish at x+1.250 s records 1250.
			if (selectedPosition < _currentInstantSearchEvent.Results.Count) {
				_currentInstantSearchEvent.Results[(int)selectedPosition].UserClickTimeInMs =
					(DateTime.UtcNow - _currentInstantSearchEvent.StartTimeUtc).TotalMilliseconds;
			}

			// Set to now when Enter was pressed, and cleared otherwise.
			_currentInstantSearchEvent.EnterPressedTimestampUtc = enterPressed ? DateTime.UtcNow : null;

			// The publish source becomes the event's resolution, for example SEARCH_REFINEMENT
			// when a newer autocomplete replaced it.
			_currentInstantSearchEvent.EventResolution = source;

			// The event's timestamp is the search start, not the publish time. The whole
			// instant-search object is sent as one JSON string property.
			var instantSearchEvent = new Analytics.Event {
				Timestamp = _currentInstantSearchEvent.StartTimeUtc,
				Type = "ui.search.instant",
				Properties = new Dictionary<string, Analytics.PropertyValue>
				{
					{ "instant_search", new Analytics.PropertyValue(Analytics.PropertyValueType.STRING, _currentInstantSearchEvent.ToJDictionary().ToString()) },
				},
			};
			Analytics.EventManager.Instance.Report(instantSearchEvent);

			// Clearing the event means each one is published at most once.
			_currentInstantSearchEvent = null;
		}

		/// <summary>
		/// Perform a full unified search
		/// </summary>
		public static string method_unified_search(Zalsabex.Broker.Api.Library library, string terms, System.Action<string, UnifiedSearchResults> cb) {
			// The page search always uses the current profile, returns at most 50 results and 1
			// top result, times out after 10000 ms, and includes hidden items when
			// RootBase.Instance.ShowHidden is set.
			SearchParameters p = new() {
				ProfileId = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account).ProfileId,
				MaxCount = 50,
				Terms = terms,
				IncludeHidden = RootBase.Instance.ShowHidden,
				IsInstantSearch = false,
				MaxTopResultCount = 1,
				RequestTimeoutInMs = 10000
			};

			// Tracking begins before the request is sent. Any page search still open is ended as
			// NEW_SEARCH.
			var searchId = BeginPageSearch(terms);

			var timer = System.Diagnostics.Stopwatch.StartNew();
			library.UnifiedSearch(p, (Result<UnifiedSearchResults> result) => {
				// The caller is served first. The SearchPageEvent is then cached under its Id,
				// which later navigation and click analytics use to find it.
				cb(result.Status, result.IsSuccess ? result.Value : null);

				if (result.IsSuccess && result.Value?.SearchPageEvent?.Id != null) {
					_searchPageEventByEventId[result.Value.SearchPageEvent.Id] = result.Value.SearchPageEvent;
				} else if (!result.IsSuccess) {
					Log.WriteWarning("[search] UnifiedSearch failed: " + result.Status);
				} else {
					Log.WriteWarning("[search] UnifiedSearch result success, but SearchPageEvent or Id was null");
				}

				// Tracking errors are caught after cb has run, so they cannot affect what the
				// caller receives.
				try {
					OnPageSearchResult(searchId, timer.ElapsedMilliseconds, result);
				} catch (Exception e) {
					Log.WriteWarning($"[search] failed to track page search result: {e}");
				}
			});

			// The id is returned at once, before the result. It is null when tracking could not
			// begin, and later tracking calls then do nothing.
			return searchId;
		}

		// An open page search: its own segment and the results shown, kept until it is closed.
		sealed class PageSearch {
			/// <summary>
			/// The page event shown for this search, stored once the result is Complete.
			/// </summary>
			public UnifiedSearchEvent Results;
			/// <summary>
			/// The milliseconds from the request to a Complete result.
			/// </summary>
			public long LatencyMs;
		}
		// Open page searches keyed by tracker id. An entry is added at begin and removed exactly
		// once, by EndPageSearch.
		static readonly Dictionary<string, PageSearch> _openPageSearches = new();

		static string BeginPageSearch(string terms) {
			try {
				// A new search in the page supersedes a prior one which has not reported back yet.
				foreach (var priorId in _openPageSearches.Keys.ToList()) EndPageSearch(priorId, "NEW_SEARCH", false, null);
				var searchId = Zalsabex.Client.Models.Analytics.SearchTracker.Begin("page", terms, NowMs());
				_openPageSearches[searchId] = new PageSearch();
				return searchId;
			} catch (Exception e) {
				// Any failure here yields a null id, which turns off tracking for this search
				// without stopping the search itself.
				Log.WriteWarning($"[search] failed to begin page search tracking: {e}");
				return null;
			}
		}

		static void OnPageSearchResult(string searchId, long latencyMs, Result<UnifiedSearchResults> result) {
			// Ignores a null id, or one that has already ended, for example because a newer search
			// superseded it before this result arrived.
			if (searchId == null || !_openPageSearches.TryGetValue(searchId, out var search)) return;

			// A failed result maps to a null state and falls through to the default branch, which
			// records a failure.
			switch (result.IsSuccess ? result.Value?.SearchResultState : null) {
				case SearchResultState.Cancelled:
					// The request was cancelled before the search finished.
					EndPageSearch(searchId, "REQUEST_CANCELLED", false, null);
					break;
				case SearchResultState.Complete:
					// The shown page event and the latency are stored on the open search.
					search.Results = result.Value.SearchPageEvent;
					search.LatencyMs = latencyMs;
					// Reports two count sets for the same results: every result, and only the
					// items found in the library.
					Zalsabex.Client.Models.Analytics.SearchTracker.Shown(searchId, PageCountsByType(search.Results), latencyMs, NowMs(), PageCountsByType(search.Results, libraryOnly: true));
					break;
				default:
					// Failure leaves the search open, to be ended by the next search, a navigation
					// or a click.
					Zalsabex.Client.Models.Analytics.SearchTracker.Failed(searchId);
					break;
			}
		}

		static Dictionary<string, int> PageCountsByType(UnifiedSearchEvent e, bool libraryOnly = false) {
			// A null event gives an empty dictionary.
			var counts = new Dictionary<string, int>();
			if (e == null) return counts;

			void Add(string type, IList<SearchResultEventItem> items) {
				// A null list counts as zero items. With libraryOnly set, only items with
				// IsLibraryItem are counted.
				var n = items == null ? 0 : items.Count((i) => !libraryOnly || i.IsLibraryItem);
				// A type that has no counted items is left out of the dictionary instead of being
				// stored as zero.
				if (n > 0) counts[type] = counts.TryGetValue(type, out var c) ? c + n : n;
			}

			// Performers and composers are both counted under "artist". Example: 3 performers (1
			// in the library) and 2 composers (both in the library) give artist 5, or artist 3
			// with libraryOnly.
			Add("artist", e.Performers);
			Add("artist", e.Composers);
			Add("album", e.Albums);
			Add("track", e.Tracks);
			Add("work", e.Works);
			Add("playlist", e.Playlists);
			Add("tag", e.Tags);
			Add("genre", e.Genres);
			Add("label", e.Labels);
			Add("radio_station", e.Channels);
			return counts;
		}

		static void EndPageSearch(string searchId, string reason, bool onlyLibrary, Opened opened) {
			// Remove returns false for an unknown or already-ended id, so each search is ended at
			// most once.
			if (searchId == null || !_openPageSearches.Remove(searchId)) return;
			// The scope sent to the tracker is "library" when the user limited the results to the
			// library, and "all" otherwise.
			var completed = Zalsabex.Client.Models.Analytics.SearchTracker.End(searchId, reason, onlyLibrary ? "library" : "all", opened, NowMs());
			if (completed != null) Zalsabex.Client.Models.Analytics.ReportSearchCompleted(completed);
		}

		/// <summary>
		/// The library filter on the page search that is open, so a library view opened from it carries it.
		/// </summary>
		public static void method_set_search_scope(Zalsabex.Broker.Api.Library library, string trackedSearchId, bool onlyLibrary) {
			// Passes the scope straight to SearchTracker for the given tracked search.
			Zalsabex.Client.Models.Analytics.SearchTracker.SetScope(trackedSearchId, onlyLibrary);
		}

		// Destination pages for which a FORWARD navigation is not reported when it comes right
		// after a reported click on the same event.
		static readonly HashSet<string> excludedPages = new() {
			"albumdetails", "artistdetails", "workdetails",
			"albumbrowser",
			"internetradiodetails", "tagdetails", "genrebrowser",
		};

		/// <summary>
		/// Send an analytic when the user does pagination and it possibly forces a UnifiedSearch to happen (eg Search -> Albums)
		/// Create a new analytic from the cached UnifiedSearchEvent
		/// </summary>
		public static void method_on_search_navigation(
			Zalsabex.Broker.Api.Library library,
			string eventId, string direction, string sourcePage, string destinationPage,
			string filter, bool onlyLibrary, long interactionTimeMs, string trackedSearchId) {

			// Going to viewall, or returning from viewall to unifiedsearch, stays within the same
			// search segment. Any other navigation ends the tracked search, with the reason
			// SearchTracker derives from the direction and the destination.
			if (destinationPage != "viewall" && !(destinationPage == "unifiedsearch" && sourcePage == "viewall")) {
				// Pagination away from the view all page flow ends the current search segment.
				try {
					EndPageSearch(trackedSearchId, SearchTracker.PageNavigationEndReason(direction, destinationPage), onlyLibrary, null);
				} catch (Exception e) {
					Log.WriteWarning($"[search] failed to end page search tracking: {e}");
				}
			}

			// The segment has already been ended above. Without an event id, only the navigation
			// analytic is skipped.
			if (eventId == null) {
				Log.WriteWarning("[search] search event id null");

				return;
			}

			// Only events cached by a successful method_unified_search can be reported. An unknown
			// id logs a warning.
			if (!_searchPageEventByEventId.TryGetValue(eventId, out var searchPageEvent)) {
				Log.WriteWarning("[search] search event not found for analytics. eventId: " + eventId);

				return;
			}

			// if it is the view all page, don't send the analytic, unsafe to do so
			// if it is an unified search page to unified search page, don't send the analytic, unsafe to do so
			// if it is one of the "excluded pages", don't send the analytic. the exclusion list methodology is used because of its most common use, very simple
			if (destinationPage == "viewall" ||
				destinationPage == "unifiedsearch" && sourcePage == "viewall" ||
				excludedPages.Contains(destinationPage) && direction == "FORWARD" && _last_published_click_event_id == eventId) {
				// && binds tighter than ||, so there are three separate cases here. The third
				// suppresses a FORWARD move to an excluded page only when the last published click
				// had this same event id, because that click has already been reported.
				return;
			}

			// Direction is folded into the source: "FORWARD" gives "NAVIGATION_FORWARD".
			// TargetPage is set here, while click publishes leave it null.
			method_publish_search_event(searchPageEvent, new PublishSearchEventParameters {
				Source = "NAVIGATION_" + direction,
				TargetPage = destinationPage,
				Filter = filter,
				OnlyLibrary = onlyLibrary,
				InteractionTimeInMs = interactionTimeMs
			});
		}

		/// <summary>
		/// Registers a click on a result in the search page and publishes its search analytic.
		/// </summary>
		public static void method_register_search_result_selection(
			Zalsabex.Broker.Api.Library library,
			string eventId, int? selectedPosition, string selectedType, long userClickTimeInMs,
			string source, string filter, bool onlyLibrary, object clicked, string trackedSearchId) {

			// The user opened this result: close the page search segment, carrying what was opened.
			try {
				// The top result is position 0. Other results convert their 0-based position to
				// 1-based, and a null position is treated as 0: selectedPosition 4 becomes 5, and
				// null becomes 1.
				var position = selectedType == "TOPRESULT" ? 0 : selectedPosition.GetValueOrDefault() + 1;
				// The segment is closed as RESULT_OPENED before, and independently of, the page
				// analytic below, so it ends even when eventId is missing.
				EndPageSearch(trackedSearchId, "RESULT_OPENED", onlyLibrary, Zalsabex.Client.Models.Analytics.SearchOpened(clicked, position));
			} catch (Exception e) {
				Log.WriteWarning($"[search] failed to end page search tracking: {e}");
			}

			if (eventId == null) {
				// Without an event id there is no cached event to publish, so only the segment
				// tracking above takes effect.
				Log.WriteError("[search] search event id null - this prevents search result analytics");

				return;
			}

			if (!_searchPageEventByEventId.TryGetValue(eventId, out var searchPageEvent)) {
				Log.WriteWarning("Failed to register search result selection. EventId: " + eventId);

				return;
			}
			// TargetPage is not set, so the publish clears any target page left on the cached
			// event by an earlier navigation.
			method_publish_search_event(searchPageEvent, new PublishSearchEventParameters {
				SelectedPosition = selectedPosition,
				SelectedType = selectedType,
				InteractionTimeInMs = userClickTimeInMs,
				Source = source,
				Filter = filter,
				OnlyLibrary = onlyLibrary
			});
		}

		private static void method_publish_search_event(UnifiedSearchEvent searchPageEvent, PublishSearchEventParameters p) {
			// Selection fields are written only when both a position and a type are given.
			// Otherwise the cached event keeps whatever selection an earlier publish wrote.
			if (p.SelectedPosition.HasValue && p.SelectedType != null) {
				searchPageEvent.SelectedType = p.SelectedType;
				searchPageEvent.SelectedPosition = p.SelectedPosition;
			}

			// sets the parameters
			searchPageEvent.InteractionTimeInMs = p.InteractionTimeInMs;
			searchPageEvent.EventResolution = p.Source;
			searchPageEvent.Filter = p.Filter;
			searchPageEvent.OnlyLibrary = p.OnlyLibrary;
			searchPageEvent.TargetPage = p.TargetPage;

			// turn the event JDictionary into a JSON string
			string jsonEvent = searchPageEvent.ToJDictionary().ToString();

			// Unlike the instant-search event, this one is stamped with the publish time.
			var pageSearchEvent = new Analytics.Event {
				Timestamp = System.DateTime.UtcNow,
				Type = "ui.search.page",
				Properties = new Dictionary<string, Analytics.PropertyValue>
				{
					{ "search_page", new Analytics.PropertyValue(Analytics.PropertyValueType.STRING, jsonEvent) },
				},
			};

			Analytics.EventManager.Instance.Report(pageSearchEvent);

			// Prevents this analytic from occurring twice. Only possibly because the navigation event happens before the click result event.
			if (p.Source == "ITEM_CLICKED") {
				// Recorded only for item clicks, so that a navigation event for the same click can
				// be recognized in method_on_search_navigation.
				_last_published_click_event_id = searchPageEvent.Id;
			}
		}

		/// <summary>
		/// Does the library support returning new releases for the profile
		/// </summary>
		public static bool property_get_supports_get_new_releases_for_you(Zalsabex.Broker.Api.Library library) {
			// True when either the plain or the localized variant is available.
			// method_get_new_releases_for_you prefers the localized one.
			return library.SupportsGetNewReleasesForYou || library.SupportsGetNewReleasesForYouLocalized;
		}

		/// <summary>
		/// Returns new releases for the specified Profile
		/// </summary>
		public static OneBoxPromise method_get_new_releases_for_you(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			if (library.SupportsGetNewReleasesForYouLocalized) {
				// The content preferences are joined with commas, so ["a", "b"] is sent as "a,b".
				string preferences = string.Join(",", RootBase.Instance.Localization.ContentPreferences);

				library.GetNewReleasesForYouLocalized(
					profile.ProfileId,
					preferences,
					promise.HandleResult<DataList<AlbumWithExtras>>
				);
			} else {
				library.GetNewReleasesForYou(
					profile.ProfileId,
					promise.HandleResult<DataList<AlbumWithExtras>>
				);
			}

			return promise;
		}

		/// <summary>
		/// Does the library support returning featured covered performer for the profile
		/// </summary>
		public static bool property_get_supports_onebox_featured_covered_performer(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxFeaturedCoveredPerformer;
		}

		/// <summary>
		/// Returns onebox featured covered performer for the specified Profile
		/// </summary>
		public static OneBoxPromise method_get_onebox_featured_covered_performer(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			// The featured covered performer for the profile. The promise resolves with a
			// OneBox_FeaturedCoveredPerformer.
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxFeaturedCoveredPerformer(
				profile.ProfileId,
				promise.HandleResult<OneBox_FeaturedCoveredPerformer>
			);

			return promise;
		}

		/// <summary>
		/// Does the library support returning featured collaboration for the profile
		/// </summary>
		public static bool property_get_supports_onebox_featured_collaboration(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxFeaturedCollaboration;
		}

		/// <summary>
		/// Returns onebox featured collaboration for the specified Profile
		/// </summary>
		public static OneBoxPromise method_get_onebox_featured_collaboration(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxFeaturedCollaboration(
				profile.ProfileId,
				promise.HandleResult<OneBox_FeaturedCollaboration>
			);

			return promise;
		}


		/// <summary>
		/// marks recommendations as unwanted -- will not be used in future recommendations
		/// </summary>
		public static void method_dismiss_recommendations(Zalsabex.Broker.Api.Library library, string rectype, System.Collections.Generic.IList<object> recobjs, System.Action<string> cb) {
			// rectype and the objects are passed through unchanged, and only the status comes
			// back.
			library.DismissRecommendations(rectype, recobjs, (Result result) => {
				cb(result.Status);
			});
		}

		public static object property_get_toplevel_genre_names(Zalsabex.Broker.Api.Library lib) {
			// A null name list is replaced with an empty ListDataSource<string>, so the caller
			// always gets an object. The cast lets ?? combine the two different types.
			return (object)lib.ToplevelGenreNames ?? new ListDataSource<string>();
		}

		public static bool property_get_supports_get_onebox_heyday_albums(Zalsabex.Broker.Api.Library library) {
			// True when either variant is supported. The method below picks the localized one
			// first.
			return library.SupportsOneBoxHeydayAlbums || library.SupportsOneBoxHeydayAlbumsLocalized;
		}

		public static OneBoxPromise method_get_onebox_heyday_albums(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// The localized variant also sends the comma-joined content preferences. Both variants
			// resolve the promise with OneBox_HeydayAlbums.
			if (library.SupportsOneBoxHeydayAlbumsLocalized) {
				string preferences = string.Join(",", RootBase.Instance.Localization.ContentPreferences);

				library.GetOneBoxHeydayAlbumsLocalized(
					performer,
					profile.ProfileId, 
					preferences,
					promise.HandleResult<OneBox_HeydayAlbums>
				);
			} else {
				library.GetOneBoxHeydayAlbums(
					performer,
					profile.ProfileId, 
					promise.HandleResult<OneBox_HeydayAlbums>
				);
			}

			return promise;
		}

		public static bool property_get_supports_get_onebox_more_from_date_range(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxMoreFromDateRange;
		}

		public static void method_get_onebox_more_from_date_range(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action<string, OneBox_MoreFromDateRange> cb) {
			// This lookup reports through the status-and-value callback, not through a promise.
			// The value is null unless the call succeeded.
			library.GetOneBoxMoreFromDateRange(
				album,
				profile.ProfileId, (Result<OneBox_MoreFromDateRange> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_more_from_genre(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxMoreFromGenre;
		}

		public static OneBoxPromise method_get_onebox_more_from_genre(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxMoreFromGenre(
				album,
				profile.ProfileId, 
				promise.HandleResult<DataList<OneBox_MoreFromGenre>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_album_notable_contributors(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxAlbumNotableContributors;
		}

		public static void method_get_onebox_album_notable_contributors(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<PerformerWithExtras>> cb) {
			// Language preferences are passed after the callback in this call, and the value is
			// passed only on success.
			library.GetOneBoxAlbumNotableContributors(
				album,
				profile.ProfileId,
				(Result<DataList<PerformerWithExtras>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				},
				RootBase.Instance.Localization.LanguagePreferences
			);
		}

		public static bool property_get_supports_get_onebox_performer_notable_band_members(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxPerformerNotableBandMembers;
		}

		public static OneBoxPromise method_get_onebox_performer_notable_band_members(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// The promise resolves with a DataList<PerformerLite> of band members.
			library.GetOneBoxPerformerNotableBandMembers(
				performer,
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerLite>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_album_new_releases(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxAlbumNewReleases;
		}


		public static OneBoxPromise method_get_onebox_album_new_releases(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxAlbumNewReleases(
				album,
				profile.ProfileId,
				promise.HandleResult<DataList<AlbumWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_performer_new_releases(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxPerformerNewReleases;
		}

		public static OneBoxPromise method_get_onebox_performer_new_releases(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxPerformerNewReleases(
				performer,
				profile.ProfileId,
				promise.HandleResult<DataList<AlbumWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_performer_recommended_albums(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxPerformerNewReleases;
		}

		public static OneBoxPromise method_get_onebox_performer_recommended_albums(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// The promise resolves with PerformerRecommendedAlbums.
			library.GetOneBoxPerformerRecommendedAlbums(
				performer,
				profile.ProfileId,
				promise.HandleResult<PerformerRecommendedAlbums>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_similar_albums(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxSimilarAlbums;
		}

		public static OneBoxPromise method_get_onebox_similar_albums(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxSimilarAlbums(
				album,
				profile.ProfileId,
				promise.HandleResult<OneBox_SimilarAlbums>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_timeline_albums(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxTimelineAlbums;
		}

		public static OneBoxPromise method_get_onebox_timeline_albums(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxTimelineAlbums(
				album,
				profile.ProfileId,
				promise.HandleResult<TimelineAlbums>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_album_more_from_artist(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxAlbumMoreFromArtist;
		}

		public static OneBoxPromise method_get_onebox_album_more_from_artist(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxAlbumMoreFromArtist(
				album,
				profile.ProfileId,
				promise.HandleResult<AlbumMoreFromArtist>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_album_more_from_collaborators(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxAlbumMoreFromCollaborators;
		}

		public static OneBoxPromise method_get_onebox_album_more_from_collaborators(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxAlbumMoreFromCollaborators(
				album,
				profile.ProfileId,
				promise.HandleResult<OneBox_MoreFromCollaborators>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_similar_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxSimilarPerformers;
		}

		public static OneBoxPromise method_get_onebox_similar_performers(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// Language preferences are sent so that performer data can be localized.
			library.GetOneBoxSimilarPerformers(
				performer,
				profile.ProfileId,
				RootBase.Instance.Localization.LanguagePreferences,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_album_similar_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxAlbumSimilarPerformers;
		}

		public static OneBoxPromise method_get_onebox_album_similar_performers(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.AlbumLite album, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxAlbumSimilarPerformers(
				album,
				profile.ProfileId,
				RootBase.Instance.Localization.LanguagePreferences,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_similar_composers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxSimilarComposers;
		}

		public static OneBoxPromise method_get_onebox_similar_composers(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxSimilarComposers(
				performer,
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_composer_top_conductors(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxComposerTopConductors;
		}

		public static OneBoxPromise method_get_onebox_composer_top_conductors(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxComposerTopConductors(
				performer,
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_composer_top_ensembles(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxComposerTopEnsembles;
		}

		public static OneBoxPromise method_get_onebox_composer_top_ensembles(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxComposerTopEnsembles(
				performer,
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_composer_top_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxComposerTopPerformers;
		}

		public static OneBoxPromise method_get_onebox_composer_top_performers(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxComposerTopPerformers(
				performer,
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_work_top_conductors(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxWorkTopConductors;
		}

		// Works use a WorkLite in place of the album or performer argument of the other one-box
		// lookups.
		public static OneBoxPromise method_get_onebox_work_top_conductors(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.WorkLite work, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxWorkTopConductors(
				work,
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_work_top_ensembles(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxWorkTopEnsembles;
		}

		public static OneBoxPromise method_get_onebox_work_top_ensembles(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.WorkLite work, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxWorkTopEnsembles(
				work,
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_work_top_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxWorkTopPerformers;
		}

		public static OneBoxPromise method_get_onebox_work_top_performers(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.WorkLite work, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxWorkTopPerformers(
				work,
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerWithExtras>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_composer_top_works(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxComposerTopWorks;
		}

		public static void method_get_onebox_composer_top_works(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<WorkLite>> cb) {
			// Reports through the status-and-value callback, with the value only on success.
			library.GetOneBoxComposerTopWorks(
				performer,
				profile.ProfileId,
				(Result<DataList<WorkLite>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_work_more_form(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxWorkMoreForm;
		}

		public static OneBoxPromise method_get_onebox_work_more_form(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.WorkLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// The WorkLite parameter named performer is passed as the work.
			library.GetOneBoxWorkMoreForm(
				performer,
				profile.ProfileId,
				promise.HandleResult<OneBox_WorksByForm>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_genre_top_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreTopPerformers;
		}

		public static void method_get_onebox_genre_top_performers(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<Zalsabex.Broker.Api.PerformerLite>> cb) {
			// Genre one-boxes take the genre as a plain string and report status plus value, with
			// the value only on success.
			library.GetOneBoxGenreTopPerformers(
				genre,
				profile.ProfileId,
				(Result<DataList<Zalsabex.Broker.Api.PerformerLite>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_genre_top_albums(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreTopAlbums;
		}

		public static void method_get_onebox_genre_top_albums(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<Zalsabex.Broker.Api.AlbumLite>> cb) {
			library.GetOneBoxGenreTopAlbums(
				genre,
				profile.ProfileId,
				(Result<DataList<Zalsabex.Broker.Api.AlbumLite>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_genre_top_tracks(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreTopTracks;
		}

		public static void method_get_onebox_genre_top_tracks(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<Zalsabex.Broker.Api.TrackLite>> cb) {
			library.GetOneBoxGenreTopTracks(
				genre,
				profile.ProfileId,
				(Result<DataList<Zalsabex.Broker.Api.TrackLite>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_genre_top_works(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreTopWorks;
		}

		public static void method_get_onebox_genre_top_works(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<Zalsabex.Broker.Api.WorkLite>> cb) {
			library.GetOneBoxGenreTopWorks(
				genre,
				profile.ProfileId,
				(Result<DataList<Zalsabex.Broker.Api.WorkLite>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_genre_top_composers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreTopComposers;
		}

		public static void method_get_onebox_genre_top_composers(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<PerformerWithExtras>> cb) {
			library.GetOneBoxGenreTopComposers(
				genre,
				profile.ProfileId,
				(Result<DataList<PerformerWithExtras>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_genre_new_releases(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreNewReleases || library.SupportsOneBoxGenreNewReleasesLocalized;
		}

		public static void method_get_onebox_genre_new_releases(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<AlbumWithExtras>> cb) {
			// The localized variant is chosen first and sends the comma-joined content
			// preferences. Both branches report status plus value, with the value only on success.
			if (library.SupportsOneBoxGenreNewReleasesLocalized) {
				string preferences = string.Join(",", RootBase.Instance.Localization.ContentPreferences);

				library.GetOneBoxGenreNewReleasesLocalized(
					genre,
					profile.ProfileId,
					preferences,
					(Result<DataList<AlbumWithExtras>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				});
			} else {
				library.GetOneBoxGenreNewReleases(
					genre,
					profile.ProfileId,
					(Result<DataList<AlbumWithExtras>> result) => {
						cb(result.Status, result.IsSuccess ? result.Value : null);
					}
				);
			}
		}

		public static bool property_get_supports_get_onebox_genre_recommended_albums(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreRecommendedAlbums;
		}

		public static void method_get_onebox_genre_recommended_albums(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<AlbumWithExtras>> cb) {
			library.GetOneBoxGenreRecommendedAlbums(
				genre,
				profile.ProfileId,
				(Result<DataList<AlbumWithExtras>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_genre_recommended_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreRecommendedPerformers;
		}

		public static void method_get_onebox_genre_recommended_performers(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<PerformerWithExtras>> cb) {
			// Language preferences are sent with the genre and the profile.
			library.GetOneBoxGenreRecommendedPerformers(
				genre,
				profile.ProfileId,
				RootBase.Instance.Localization.LanguagePreferences,
				(Result<DataList<PerformerWithExtras>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_composer_works_by_form(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxComposerWorksByForm;
		}

		public static OneBoxPromise method_get_onebox_composer_works_by_form(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxComposerWorksByForm(
				performer,
				profile.ProfileId,
				promise.HandleResult<DataList<OneBox_WorksByForm>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_genre_works_by_form(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenreWorksByForm;
		}

		public static void method_get_onebox_genre_works_by_form(Zalsabex.Broker.Api.Library library, string genre, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<OneBox_WorksByForm>> cb) {
			library.GetOneBoxGenreWorksByForm(
				genre,
				profile.ProfileId,
				(Result<DataList<OneBox_WorksByForm>> result) => {
					cb(result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_performer_also_from(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxPerformerAlsoFrom || library.SupportsOneBoxPerformerAlsoFromLocalized;
		}

		public static OneBoxPromise method_get_onebox_performer_also_from(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// The localized variant is preferred and sends the comma-joined content preferences.
			// Both variants resolve the promise with OneBox_PerformerAlsoFrom.
			if (library.SupportsOneBoxPerformerAlsoFromLocalized) {
				string preferences = string.Join(",", RootBase.Instance.Localization.ContentPreferences);

				library.GetOneBoxPerformerAlsoFromLocalized(
					performer,
					profile.ProfileId, 
					preferences,
					promise.HandleResult<OneBox_PerformerAlsoFrom>
				);
			} else {
				library.GetOneBoxPerformerAlsoFrom(
					performer,
					profile.ProfileId, 
					promise.HandleResult<OneBox_PerformerAlsoFrom>
				);
			}

			return promise;
		}

		public static bool property_get_supports_get_onebox_performer_featured_covered_performer(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxFeaturedCoveredPerformer;
		}

		public static OneBoxPromise method_get_onebox_performer_featured_covered_performer(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite p, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxPerformerFeaturedCoveredPerformer(
				p,
				profile.ProfileId,
				promise.HandleResult<OneBox_FeaturedCoveredPerformer>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_performer_featured_collaboration(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxFeaturedCollaboration;
		}

		public static OneBoxPromise method_get_onebox_performer_featured_collaboration(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite p, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxPerformerFeaturedCollaboration(
				p,
				profile.ProfileId,
				promise.HandleResult<OneBox_FeaturedCollaboration>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_top_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxTopPerformers;
		}

		public static OneBoxPromise method_get_onebox_top_performers(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxTopPerformers(
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerLite>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_featured_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxFeaturedPerformers;
		}

		public static void method_get_onebox_featured_performers(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action<string, DataList<PerformerLite>> cb) {
			library.GetOneBoxFeaturedPerformers(
				profile.ProfileId,
				(Result<DataList<PerformerLite>> res) => {
					// The value is passed only on success, and the status in both cases.
					if (res.IsSuccess) {
						cb(res.Status, res.Value);
						return;
					}
					cb(res.Status, null);
				}
			);
		}

		public static bool property_get_supports_get_onebox_recommended_performers(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxRecommendedPerformers;
		}

		public static OneBoxPromise method_get_onebox_recommended_performers(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// The callback is the second argument here and the language preferences the last.
			library.GetOneBoxRecommendedPerformers(
				profile.ProfileId,
				promise.HandleResult<DataList<PerformerWithExtras>>,
				RootBase.Instance.Localization.LanguagePreferences
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_genres_for_you(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxGenresForYou;
		}

		public static OneBoxPromise method_get_onebox_genres_for_you(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxGenresForYou(
				profile.ProfileId,
				promise.HandleResult<DataList<OneBox_GenreForYou>>
			);

			return promise;
		}

		public static bool property_get_supports_get_onebox_performer_top_tracks(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxPerformerTopTracks;
		}

		public static OneBoxPromise method_get_onebox_performer_top_tracks(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// The V2 call is always used, and the promise resolves with PerformerTopTracks.
			library.GetOneBoxPerformerTopTracksV2(
				performer,
				profile.ProfileId,
				promise.HandleResult<PerformerTopTracks>
			);

			return promise;
		}

		// Artist Drops

		public static bool property_get_supports_get_artist_drops(Zalsabex.Broker.Api.Library library) {
			// Whether the Library offers the artist drops strip.
			return library.SupportsArtistDrops;
		}

		/// <summary>The debug override that makes the strip select from the cached For You batch.</summary>
		public static bool property_get_drops_force_foryou(Zalsabex.Broker.Api.Library library) {
			return library.DropsForceForYou;
		}

		public static void method_set_drops_force_foryou(Zalsabex.Broker.Api.Library library, bool on) {
			// Writes the For You override on the Library.
			library.SetDropsForceForYou(on);
		}

		/// <summary>The artist strip: its cards, refresh time, and For You card once it is kept.</summary>
		public static DropsStripSubscription method_subscribe_artist_drops(Zalsabex.Broker.Api.Library library, long performerId, Zalsabex.Broker.Api.Profile profile,
			System.Action<ListDataSource<DropEssential>, DropsForYou, object, bool> show) {
			// Each view the subscription produces is unpacked into the four show arguments: the
			// cards wrapped in a ListDataSource, the For You card, RefreshInMs as an object, and
			// the Landed flag.
			return new DropsStripSubscription(library, performerId, profile,
				(view) => show(new ListDataSource<DropEssential>(view.Cards), view.ForYou, view.RefreshInMs, view.Landed));
		}

		/// <summary>The deck overlay's state for this performer.</summary>
		public static DropsDeck method_drops_deck(Zalsabex.Broker.Api.Library library, long performerId, Zalsabex.Broker.Api.Profile profile, string artist) {
			// The deck state comes from DropsArtistPlayback.Open for this performer, profile and
			// artist name.
			return DropsArtistPlayback.Open(library, performerId, profile, artist);
		}

		/// <summary>
		/// Fetches one artist's essentials, their cards' art, and the For You card, calling done
		/// with the result -- or done(null) where the strip is to keep what it has: the artist's
		/// essentials failed, or every card's art failed.
		/// A card whose art failed is dropped. Calls done once.
		/// </summary>
		internal static void FetchArtistDrops(Zalsabex.Broker.Api.Library library, long performerId, Zalsabex.Broker.Api.Profile profile,
			int thumbs, System.Action<DropsStripFetch<DropEssential, DropsForYou>> done) {
			// The stopwatch exists only when PT.Enabled, and every timing log below checks for it.
			var sw = PT.Enabled ? System.Diagnostics.Stopwatch.StartNew() : null;
			// The service set is read before the request and stored in the snapshot.
			var services = DropsStrip.Services(library);
			library.GetArtistDrops(performerId, profile.ProfileId, new ResultCallback<ArtistDrops>((Result<ArtistDrops> result) => {
				// The broker round trip is measured when the response arrives. The card art time
				// logged later is the total minus this value.
				var brokerMs = sw?.ElapsedMilliseconds ?? 0L;
				// A failed request, or a response whose essentials failed, calls done(null) so the
				// strip keeps its current cards.
				if (!result.IsSuccess || result.Value.EssentialsFailed) {
					Log.WriteInfo("[drops] performer {0}'s strip could not be fetched ({1}): the strip keeps what it had",
						performerId, result.IsSuccess ? "essentials failed" : result.Status.ToString());
					done(null);
					return;
				}
				// Card art is preloaded before done runs, and only the cards PreloadEssentialArt
				// keeps are returned. thumbs sets the size of the thumbnail window.
				PreloadEssentialArt(result.Value.Essentials, thumbs, (kept) => {
					if (sw != null) Log.WriteInfo("[drops timing] STRIP READY performer={0}  WALL={1}ms  | essentials={2} kept={3}\n    +0ms       core_roundtrip        {4}ms\n    +{4}ms       card_art              {5}ms\n    (strictly sequential: card art needs the urls the feed returns, so WALL is the sum here -- see the BROKER line for the parallel half)",
						performerId, sw.ElapsedMilliseconds, result.Value.Essentials?.Count ?? 0, kept.Count, brokerMs, sw.ElapsedMilliseconds - brokerMs);
					// The count from the response, compared with the number kept to decide whether
					// the set landed.
					var received = result.Value.Essentials?.Count ?? 0;
					// A set in which not one card could paint is a failed request, not a set with no updates.
					if (!DropsStripCache.Landed(received, kept.Count)) {
						// Example: 8 cards received and 0 kept is treated as a failed fetch, not
						// as an empty update.
						Log.WriteInfo("[drops] all of performer {0}'s {1} card images failed: the strip keeps what it had", performerId, received);
						done(null);
						return;
					}
					var cards = new List<DropsStripCard>(kept.Count);
					// The snapshot holds converted cards, while the fetch also carries the
					// original kept essentials in Cards.
					foreach (var card in kept) cards.Add(DropsStrip.ToCard(card));
					var fetchedUtc = DateTime.UtcNow;
					// HadForYou records whether the response contained a For You card.
					// UrlsExpireUtc carries the expiry of the response's URLs.
					done(new DropsStripFetch<DropEssential, DropsForYou> {
						Snapshot = new DropsStripSnapshot {
							Cards = cards, Services = services,
							FetchedUtc = fetchedUtc, HadForYou = result.Value.ForYou != null,
						},
						Cards = kept.ToList(), ForYou = result.Value.ForYou, UrlsExpireUtc = result.Value.UrlsExpire,
					});
				});
			}));
		}

		/// <summary>
		/// Generates a palette backdrop for the given image, calling cb with it from the engine's timer,
		/// or with null when there is no image or no engine.
		/// </summary>
		public static void method_get_palette_backdrop(Zalsabex.Broker.Api.Library library, ImageSpec spec, System.Action<ImageSpec> cb) {
			// With no spec or no engine, cb(null) is called at once.
			var engine = RootBase.Instance?.Broo;
			if (spec == null || engine == null) {
				cb(null);
				return;
			}
			ImagePalette.GenerateBackdropAsync(spec, (ImageSpec backdrop) => {
				// The backdrop is handed on through a zero-delay engine timer, so cb runs from the
				// engine's timer and not inline in the generator's completion.
				engine.Timers.AddOnce(0, (long _) => cb(backdrop));
			});
		}

		// Essential-art loading: see DropsArtQueue.
		static readonly ImageLoadOptions EssentialArtOptions = new ImageLoadOptions { BodyIdleTimeoutMs = 30000 };

		// Bounded image loading for card art. Load queues a Pending entry, the queue calls Start
		// when a slot is free, and Start arms a stall timer and begins the load. Finish accepts
		// only the first completion of the two, so Done runs once per card.
		static class EssentialArt {
			// Foreground concurrency where the strip is the whole story.
			const int MaxLoads = 32;
			// On the deck open, the slots the KEEP decision -- the thumbnail pass -- holds are
			// reserved for it: the cards just beyond the window fill on whatever is left.
			const int ThumbReserve = 12;
			// A card still loading after this timeframe counts as failed.
			const int StalledMs = 5 * 60 * 1000;

			/// <summary>
			/// first is set by the thumbnail pass and passed to Queue.Add. The calling thread is
			/// captured so the stall timer can post its result back to it.
			/// </summary>
			public static void Load(IImageSpecHelper helper, ImageSpec spec, bool first, System.Action<bool> done) {
				Queue.Add(new Pending { Helper = helper, Spec = spec, Done = done, Cx = CallingThread.Current }, first);
			}

			static void Start(Pending p) {
				// The request has no timeout of its own; a card that never arrives counts as failed.
				p.Stalled = new System.Threading.Timer((_) => p.Cx.Post(() => {
					if (Finish(p, null)) Log.WriteWarning("[drops] card art still loading after {0} s; counted as failed", StalledMs / 1000);
				}), null, StalledMs, System.Threading.Timeout.Infinite);
				try {
					// A load that throws at once is counted as a failed card.
					p.Spec.Load(p.Helper, (ImageSpecLoadResult r) => Finish(p, r), EssentialArtOptions);
				} catch (System.Exception e) {
					Log.WriteDebug("[drops] card art load threw: {0}", e.Message);
					Finish(p, null);
				}
			}

			static bool Finish(Pending p, ImageSpecLoadResult r) {
				// The image is disposed straight away, since only the success flag is used here. A
				// dispose error is logged and ignored.
				try { r?.Image?.Dispose(); }
				catch (System.Exception e) { Log.WriteDebug("[drops] card art dispose threw: {0}", e.Message); }
				// The queue reports whether this is the first completion for p. A second one, such
				// as a load landing after the stall timer, returns false here and does not call
				// Done again.
				if (!Queue.Finished(p)) return false;
				// The stall timer is disposed only by the completion that counted, so it cannot
				// fire later for a card that already finished.
				p.Stalled?.Dispose();
				p.Done(r != null && r.Image != null);
				return true;
			}

			/// <summary>
			/// The queue is built with up to 32 concurrent loads, 12 slots reserved for the
			/// thumbnail pass, and Start as the function that launches a load.
			/// </summary>
			static readonly DropsArtQueue<Pending> Queue = new DropsArtQueue<Pending>(MaxLoads, ThumbReserve, Start);

			sealed class Pending {
				/// <summary>
				/// The helper passed to ImageSpec.Load.
				/// </summary>
				public IImageSpecHelper Helper;
				public ImageSpec Spec;
				public System.Action<bool> Done;
				/// <summary>
				/// The thread context on which Load was called. The stall timer posts its Finish
				/// call there.
				/// </summary>
				public CallingThread Cx;
				/// <summary>
				/// The one-shot stall timer, set by Start and disposed by the completion that
				/// counted.
				/// </summary>
				public System.Threading.Timer Stalled;
			}
		}

		static void PreloadEssentialArt(IList<DropEssential> essentials, int thumbs, System.Action<IList<DropEssential>> done) {
			// Preloads card art and calls done once with the cards to keep: the thumbnail window
			// decides, and the remaining cards load afterward into the engine cache.
			var engine = RootBase.Instance?.Broo;
			var all = essentials ?? new List<DropEssential>();
			// With no engine or no cards, done runs at once with every card, or with an empty
			// list, and nothing is loaded.
			if (engine == null || all.Count == 0) { done(all); return; }
			var helper = new EngineImageSpecHelper(engine);
			// Per-card art state: Loading, Loaded or Failed. It is read and written only under
			// gate.
			var art = new Zalsabex.Client.Models.DropsCardArt[all.Count];
			// Marks the cards that already have a load started, so neither pass starts the same
			// card twice.
			var started = new bool[all.Count];
			// Set under gate when done has been scheduled. Later passes check it and return.
			var fired = false;
			var gate = new object();
			// A card without an image URL can never produce art, so neither count waits for it.
			for (var i = 0; i < all.Count; i++)
				art[i] = string.IsNullOrEmpty(all[i].ImageUrl) ? Zalsabex.Client.Models.DropsCardArt.Failed : Zalsabex.Client.Models.DropsCardArt.Loading;

			// The thumbnails settle first, the deck at large after, both into the shared engine cache.
			// A failed thumbnail moves the window on, so the next card is started in its place.
			void StartThumbs() {
				// The cards to launch are chosen under the lock, and the loads are started after
				// the lock is released. Each completion records Loaded or Failed, calls
				// StartThumbs again on failure so that the card moving into the window is started,
				// and then checks whether the decision can be made.
				var launch = new List<int>();
				lock (gate) foreach (var i in Zalsabex.Client.Models.DropsStripCache.ThumbWindow(art, thumbs))
					if (!started[i]) { started[i] = true; launch.Add(i); }
				foreach (var i in launch) {
					EssentialArt.Load(helper, brooexposure_BROKERDropEssential.ThumbSpec(all[i].ImageUrl), first: true,
						done: (got) => { lock (gate) art[i] = got ? Zalsabex.Client.Models.DropsCardArt.Loaded : Zalsabex.Client.Models.DropsCardArt.Failed; if (!got) StartThumbs(); AfterStart(); });
				}
			}

			// The KEEP decision does not wait for the cards past the window. done fires once.
			void AfterStart() {
				// The last thumbnail load's completion and the first pass can both reach here:
				// the snapshot and the fire share the lock.
				var kept = new List<DropEssential>(all.Count);
				// Completions can arrive from several loads, so the readiness check and the kept
				// snapshot share the lock and fired is set inside it. Only the first pass to see
				// the thumbnails ready builds the kept list.
				lock (gate) {
					if (fired || !Zalsabex.Client.Models.DropsStripCache.ThumbsReady(art, thumbs)) return;
					fired = true;
					for (var i = 0; i < all.Count; i++)
						if (Zalsabex.Client.Models.DropsStripCache.KeepsCard(art[i])) kept.Add(all[i]);
				}
				// Timing line, written only when PT.Enabled.
				if (PT.Enabled) Log.WriteInfo("[drops timing] strip thumbnails ready: cards={0} kept={1} thumbs={2}", all.Count, kept.Count, thumbs);
				// done runs from the engine's timer, not inline in this pass.
				engine.Timers.AddOnce(0, (long _) => done(kept));
				// The cards past the window load once the kept set is decided.
				StartRest();
			}

			// Starts the cards the thumbnail pass skipped that still have an image URL, at lower
			// priority (first: false). Their results do not change the kept set.
			void StartRest() {
				// Any card the thumbnail pass never started that can still produce art.
				var rest = new List<DropEssential>();
				lock (gate) for (var i = 0; i < all.Count; i++)
					if (!started[i] && art[i] != Zalsabex.Client.Models.DropsCardArt.Failed) rest.Add(all[i]);
				var sw = PT.Enabled ? System.Diagnostics.Stopwatch.StartNew() : null;
				// Counted down with Interlocked.Decrement, because completions can come from
				// different threads. The count is used only for the timing log.
				var left = rest.Count;
				foreach (var card in rest) {
					EssentialArt.Load(helper, brooexposure_BROKERDropEssential.ThumbSpec(card.ImageUrl), first: false,
						done: (_) => { if (System.Threading.Interlocked.Decrement(ref left) == 0 && sw != null)
							Log.WriteInfo("[drops timing] deck art cached: cards={0} in {1}ms", rest.Count, sw.ElapsedMilliseconds); });
				}
			}

			// The explicit AfterStart call covers sets in which nothing had to load. Example: if
			// no card has an image URL, no load starts and the decision is made right here.
			StartThumbs();
			// A set whose thumbnails all settled inside this very pass decides here.
			AfterStart();
		}

		/// <summary>
		/// An IImageSpecHelper that resolves the engine from an instance rather than globally.
		/// </summary>
		sealed class EngineImageSpecHelper : IImageSpecHelper {
			/// <summary>
			/// The engine is supplied through the constructor and exposed as a property.
			/// </summary>
			public Engine Engine { get; }
			public EngineImageSpecHelper(Engine engine) { Engine = engine; }
		}

		/// <summary>Where the deck overlay keeps its Install editorial's dismissal.</summary>
		internal sealed class SettingsInstallStore : QuameRio.WebView.Integrations.DropsCreate.IDropsInstallStore {
			/// <summary>
			/// The key is "drops_installed_" plus the profile id with ':' replaced by '-', or
			/// "noprofile" when the id is null. Example: "a:b" gives "drops_installed_a-b".
			/// </summary>
			static string Key(string profileId) => "drops_installed_" + (profileId?.Replace(':', '-') ?? "noprofile");
			/// <summary>
			/// Installed only when the stored text equals true.ToString(), which is "True". A
			/// missing key or any other value reads as not installed.
			/// </summary>
			public bool IsInstalled(string profileId) => RootBase.Instance.Settings.Get(Key(profileId)) == true.ToString();
			public void SetInstalled(string profileId, bool installed) {
				// Installing stores "True". Uninstalling removes the key instead of storing
				// "False", so both paths read back as expected.
				if (installed) RootBase.Instance.Settings.Set(Key(profileId), true.ToString());
				else RootBase.Instance.Settings.Remove(Key(profileId));
			}
			/// <summary>
			/// Removes the stored flag for the profile, which makes it read as not installed again.
			/// </summary>
			internal static void Erase(string profileId) => RootBase.Instance.Settings.Remove(Key(profileId));
		}

		/// <summary>The overlay's engagement hook, fired when a drop's track actually plays.
		/// The profile is the current one, not the strip's.</summary>
		internal sealed class DropsEngagementStore : QuameRio.WebView.Integrations.DropsPlayer.IDropsEngagementStore {
			/// <summary>
			/// Records a play for the profile that is current at the moment of the call. When the
			/// broker, the account, the profile or the library is missing, nothing is recorded and
			/// no error is raised.
			/// </summary>
			public void AddPlay() {
				var broker = RootBase.Instance?.Broker;
				var profile = broker?.Accounts?.Account?.GetCurrentProfile();
				if (profile == null || broker.Library == null) return;
				broker.Library.AddDropsPlay(profile.ProfileId);
			}
		}

		/// <summary>Licensing telemetry for drop playback: <c>start</c> when the drop's playback
		/// starts, <c>end</c> with the play's accounted seconds. Both go over the library's
		/// broker connection.</summary>
		internal sealed class DropsLicensingReporter : QuameRio.WebView.Integrations.DropsPlayer.IDropsLicensingReporter {
			/// <summary>
			/// The play start is reported through the global broker's Library. When there is no
			/// Library, the report is dropped without notice.
			/// </summary>
			public void PlaybackStarted(string collection, string mediaTrackId, string zalsabexTrackId, bool collectionStated) {
				var library = RootBase.Instance?.Broker?.Library;
				if (library == null) return;
				library.ReportDropPlaybackStarted(new DropPlaybackStartedRequest {
					Collection = collection,
					MediaTrackId = mediaTrackId,
					ZalsabexTrackId = zalsabexTrackId,
					CollectionStated = collectionStated,
				});
			}

			/// <summary>
			/// Reports the accounted seconds for the finished play. When there is no Library,
			/// nothing is sent.
			/// </summary>
			public void PlaybackEnded(string zalsabexTrackId, long accountingSeconds) {
				var library = RootBase.Instance?.Broker?.Library;
				if (library == null) return;
				library.ReportDropPlaybackEnded(new DropPlaybackEndedRequest {
					ZalsabexTrackId = zalsabexTrackId,
					AccountingSeconds = accountingSeconds,
				});
			}
		}

		/// <summary>
		/// create drops deck create context for the overlay: the current profile, the artist,
		/// the For You headline and its track rows. Returned as object.
		/// </summary>
		public static object method_drops_create_context(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerLite performer, DropsForYou foryou, bool isdark, bool iscompact) {
			// The profile may be null, in which case ProfileId in the context is null.
			var profile = RootBase.Instance.Broker?.Accounts?.Account?.GetCurrentProfile();
			// The gap slot's track rows, with 96 px images.
			var tracks = new List<QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack>();
			// Null track entries are skipped. Each image URL is requested at 96 px through
			// ImageUrlFromBrokerUrl.
			if (foryou?.Tracks != null)
				foreach (var t in foryou.Tracks)
					if (t != null) tracks.Add(new QuameRio.WebView.Integrations.DropsCreate.DropsGapTrack(
						t.ZalsabexTrackId, t.Title, t.AlbumTitle, BrokerImageUrls.ImageUrlFromBrokerUrl(t.ImageUrl, 96), t.MediaTrackId));
			// Returned as a plain object. IsDark and IsCompact are copied from the caller.
			return new QuameRio.WebView.Integrations.DropsCreate.DropsCreateContext {
				ProfileId = profile?.ProfileId.ToString(),
				ArtistName = performer?.Name,
				Headline = foryou?.Headline,
				Tracks = tracks.ToArray(),
				IsDark = isdark,
				IsCompact = iscompact,
				// Persisted in settings, so the Install editorial's dismissal outlives the page.
				Installs = new SettingsInstallStore(),
			};
		}

		/// <summary>Removes `performer` from this profile's strip, or restores a hidden performer.</summary>
		public static void method_set_discovery_strip_hidden(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.PerformerBase performer, bool hidden, System.Action<string> cb) {
			// The hidden state is stored for the current profile. When there is none, cb gets
			// InvalidArgument at once.
			var profile = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);
			if (profile == null) {
				cb(Status.InvalidArgument);
				return;
			}
			library.SetDiscoveryStripHidden(profile.ProfileId, performer, hidden, (Result result) => cb(result.Status));
		}

		/// <summary>How many performers this profile has hidden. -1 when there's no profile or the request failed.</summary>
		public static void method_get_hidden_discovery_strip_count(Zalsabex.Broker.Api.Library library, System.Action<int> cb) {
			var profile = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);
			// -1 is returned both when there is no profile and when the request fails, so callers
			// cannot tell these two cases apart.
			if (profile == null) { cb(-1); return; }
			library.GetHiddenDiscoveryStripCount(profile.ProfileId,
				(Result<int> res) => cb(res.IsSuccess ? res.Value : -1));
		}

		/// <summary>Shows the strip again for every performer this profile has hidden.</summary>
		public static void method_show_discovery_strip_for_all_performers(Zalsabex.Broker.Api.Library library, System.Action<string> cb) {
			var profile = BrokerAccountExtensions.GetCurrentProfile(RootBase.Instance.Broker.Accounts.Account);
			if (profile == null) {
				cb(Status.InvalidArgument);
				return;
			}
			// Clears every hidden performer for the current profile in a single request.
			library.ShowDiscoveryStripForAllPerformers(profile.ProfileId, (Result result) => cb(result.Status));
		}

		public static bool property_get_supports_get_onebox_work_top_tracks(Zalsabex.Broker.Api.Library library) {
			return library.SupportsOneBoxWorkTopTracks;
		}

		// The promise resolves with a DataList<TrackLite> of the work's top tracks.
		public static OneBoxPromise method_get_onebox_work_top_tracks(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.WorkLite work, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			library.GetOneBoxWorkTopTracks(
				work,
				profile.ProfileId,
				promise.HandleResult<DataList<TrackLite>>
			);

			return promise;
		}

		public static bool property_get_supports_get_mixes(Zalsabex.Broker.Api.Library library) {
			return library.SupportsMixes;
		}

		// The caller receives the promise at once, and it resolves with the profile's mixes.
		public static OneBoxPromise method_get_mixes(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// Pass the user's local time as ISO 8601.
			library.GetMixes(
				profile.ProfileId,
				System.DateTime.Now.ToString("o"),
				promise.HandleResult<DataList<Mix>>,
				RootBase.Instance.Localization.LanguagePreferences
			);

			return promise;
		}

		public static void method_get_mix(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Sooid mix_id, System.Action<string, Mix> cb) {
			// Only the mix id and the language preferences are sent. The value is passed only on
			// success.
			library.GetMix(mix_id, (Result<Mix> result) => {
				cb(result.Status, result.IsSuccess ? result.Value : null);
			},
				RootBase.Instance.Localization.LanguagePreferences
			);
		}

		public static bool property_get_supports_get_zalsabex_editorial_playlists(Zalsabex.Broker.Api.Library library) {
			return library.SupportsZalsabexEditorialPlaylists;
		}

		public static OneBoxPromise method_get_zalsabex_editorial_playlists(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action cb) {
			OneBoxPromise promise = new OneBoxPromise(cb);

			// The promise resolves with a DataList<Playlist>.
			library.GetZalsabexEditorialPlaylists(
				profile.ProfileId,
				promise.HandleResult<DataList<Playlist>>
			);

			return promise;
		}

		public static bool property_get_supports_daily_picks(Zalsabex.Broker.Api.Library library) {
			return library.SupportsDailyPicks;
		}

		public static void method_get_daily_picks(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, bool overridecache, bool recentlyAddedOnly, bool newReleasesOnly, System.Action<DataList<DailyPicksBox>> cb) {

			// The local time is sent in round-trip ISO 8601 form with its offset. The cache and
			// filter flags are copied from the caller.
			var daily_picks_params = new DailyPicksParameters {
				LocalTime = System.DateTime.Now.ToString("o"),
				OverrideCache = overridecache,
				RecentlyAddedOnly = recentlyAddedOnly,
				NewReleasesOnly = newReleasesOnly,
			};

			library.GetDailyPicks(
				profile.ProfileId,
				daily_picks_params,
				(Result<DataList<DailyPicksBox>> result) => {
					if (result.IsSuccess) {
						// On success the count is logged and cb gets result.Value as it stands.
						Log.WriteWarning($"Got daily picks, count: {result.Value?.Count ?? 0}");
						cb(result.Value);
						return;
					}
					Log.WriteError($"Failed to get daily picks: {result.Status}");
					// On failure cb gets an empty list instead of null, so callers always receive
					// a list.
					cb(new EmptyDataList<DailyPicksBox>());

				});
		}

		public static void method_clear_daily_picks_blacklist(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action<string> cb) {
			library.ClearDailyPicksBlacklist(profile.ProfileId, (Result result) => {
				// The status is converted to text with ToString before it reaches cb.
				cb(result.Status.ToString());
			});
		}

		public static void method_get_daily_picks_blacklist_count(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, System.Action<int> cb) {
			library.GetDailyPicksBlacklistCount(profile.ProfileId, (Result<int> result) => {
				// A failed request reports 0, the same as an empty blacklist.
				cb(result.IsSuccess ? result.Value : 0);
			});
		}

		public static FilterablePerformerAlbumsBrowser method_create_performer_albums_browser(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.PerformerLite performer) {
			// Each browser is constructed with the library, the profile and the performer or work
			// it filters on. No request is made here.
			return new FilterablePerformerAlbumsBrowser(library, profile, performer);
		}

		public static FilterablePerformerTracksBrowser method_create_performer_tracks_browser(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.PerformerLite performer) {
			return new FilterablePerformerTracksBrowser(library, profile, performer);
		}
		
		public static FilterableWorkAlbumsBrowser method_create_work_albums_browser(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.WorkLite work) {
			return new FilterableWorkAlbumsBrowser(library, profile, work);
		}

		public static FilterablePerformerWorksBrowser method_create_performer_works_browser(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.PerformerLite performer) {
			return new FilterablePerformerWorksBrowser(library, profile, performer);
		}
		
		public static FilterableWorkTracksBrowser method_create_work_tracks_browser(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.WorkLite work) {
			return new FilterableWorkTracksBrowser(library, profile, work);
		}



		// Runs once, before the class is first used, so AutocompleteCancelKey is set before any
		// autocomplete parameters are created.
		static brooexposure_BROKERLibrary() {
			var g = System.Guid.NewGuid();

			AutocompleteCancelKey = g.ToString("n");
		}
	}
}
