/*
 * Tracks "listen later" progress and serves performer, work and folder browsing and profile
 * listening statistics for the library API. Play deltas flow through ListenLaterUpdateDelta, which
 * reads per-profile thresholds from EldelinSettings, advances or completes pending entries in the
 * library's ProfileDb, and then adds to the profile's playtime totals. Public entry points usually
 * Post work onto the object's own thread and hand results back through the caller's ClientContext.
 * Browsers and stats objects are cached in shared collections (_profilelistening, _profilestats,
 * _folderbrowsers, _listen_later_lists), which the *EndMutation methods walk to refresh them after
 * library changes. EditState maps placeholder ids to newly generated Sooids so that repeated edits
 * of one pending create resolve to the same id.
 */
namespace Zalsabex.Broker.Music {
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using System;
using Zalsabex.Analytics;
using Event = Zalsabex.Analytics.Event;
using Stopwatch = System.Diagnostics.Stopwatch;
using GroupedBrowser = Zalsabex.ServiceProxies.BrowseService.GroupedBrowser;
using AlbumFilterInfo = Zalsabex.ServiceProxies.BrowseService.AlbumFilterInfo;
using WorkFilterInfo = Zalsabex.ServiceProxies.BrowseService.WorkFilterInfo;
using LibraryInfo = Zalsabex.ServiceProxies.BrowseService.LibraryInfo;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>
						, LocalLibrary
						, Api.Library {

	/// <summary>
	/// Builds ExportLog once for the type, gated by the "zalsabex.broker.export.debug" bit and
	/// tagged "export" and "core".
	/// </summary>
	static LibraryApi() {
		const string             SUBSYSTEM = "exportdebug";
		IEnumerable<string>       tags       = new []{ "export", "core" };
		    ExportLog = new Logger(null, SUBSYSTEM, Bits.Gate(new []{"zalsabex.broker.export.debug"}), tags, null, false);
	}

	/// <summary>
	/// Adds deltaSeconds of playback to the profile's pending listen-later entries for the played
	/// track, its album and each main performer of that album. An entry that crosses its threshold
	/// is marked Played, and any other pending entry has its duration increased. Non-positive
	/// deltas, plays with neither id, and tracks that cannot be resolved return before anything is
	/// written, including the playtime totals.
	/// </summary>
	public void ListenLaterUpdateDelta(Play play, int deltaSeconds) {
		if (deltaSeconds <= 0) { return; }
		if (play.LibraryId == null && play.ContentId == null) { return; }
		int    seconds_threshold       = DEFAULT_LISTEN_LATER_SECONDS_THRESHOLD;
		double percent_threshold       = DEFAULT_LISTEN_LATER_PERCENT_THRESHOLD;
		// These keys are the same ones that the Get/Set preference methods and
		// GetListenLaterProfileAnalytics use, so a saved preference applies to the next play
		// delta.
		var    seconds_threshold_setting = EldelinSettings.Get($"listen_later_threshold_seconds_{play.ProfileId}");
		var    percent_threshold_setting = EldelinSettings.Get($"listen_later_threshold_percent_{play.ProfileId}");
		if (seconds_threshold_setting.Exists) { seconds_threshold = seconds_threshold_setting.Int; }
		if (percent_threshold_setting.Exists) { percent_threshold = percent_threshold_setting.Double; }
		// A threshold of zero turns that criterion off entirely. It does not mean that an item
		// completes immediately.
		bool seconds_is_never      = seconds_threshold == 0;
		bool percent_is_never      = percent_threshold == 0;
		bool profile_has_listening = false;
		Api.TrackLite track = null;
		// The track is resolved by library id when one is present, otherwise by service content
		// id. If that fails and a content id exists, the cached metadata is tried as a last
		// resort.
		if (play.LibraryId != null) {
			track = _library.GetTrackById(play.LibraryId.Value);
		} else {
			track = _library.GetTrackByServiceId(play.ContentId.Value);
		}
		if (track == null && play.ContentId != null) {
			track = _state.Metadata.GetCachedTrackLite(play.ContentId.Value);
		}
		if (track == null) { return; }
		LibraryTrack libTrack = track as LibraryTrack;
		// For library tracks the ProfileDb key is the service track id when one exists, falling
		// back to the library track id. Non-library tracks use their own TrackId.
		long trackid = libTrack == null ? track.TrackId : (libTrack.ServiceTrackId ?? libTrack.TrackId);
		ProfileListenLaterData trackdata;
		// Any entry that is not Cleared counts as listen-later listening for the playtime split,
		// even one already Played. Only Pending entries advance.
		if (_library.ProfileDb.TryGetValue(play.ProfileId, trackid, out trackdata) && trackdata.State != ProfileListenState.Cleared) {
			profile_has_listening = true;
			if (trackdata.State == ProfileListenState.Pending) {
				var    duration_sum      = trackdata.DurationPlayed + deltaSeconds;
				bool   due_to_seconds    = !seconds_is_never && (duration_sum >= seconds_threshold);
				// The percent setting is multiplied directly by the track length. For example, a
				// 240-second track with a setting of 0.5 completes once the accumulated duration
				// reaches 120 seconds.
				bool   due_to_percent    = !percent_is_never && (duration_sum >= track.LengthSeconds * percent_threshold);
				if (due_to_seconds || due_to_percent) {
					// Once a threshold is met, the state change replaces the duration update, so
					// this final delta is not added to DurationPlayed.
					SetListenLaterState(new Sooid(63,play.ProfileId),track,ListenLaterState.Played,null,play.IsFromMobile ?? false);
				}
				else {
					_UpdateListenLaterDuration(trackdata,deltaSeconds);
				}
			}
		}
		LibraryAlbum rootAlbum = track.Album as LibraryAlbum;
		// The album key follows the same rule as the track key: the service album id for library
		// albums when available, otherwise AlbumId.
		long albumid = rootAlbum == null ? track.Album.AlbumId : (rootAlbum.SafeServiceAlbumId ?? rootAlbum.AlbumId);
		long? libalbumid = track.Album.LibraryAlbumId;
		ProfileListenLaterData album_listening;
		if (_library.ProfileDb.TryGetValue(play.ProfileId, albumid, out album_listening) && album_listening.State != ProfileListenState.Cleared) {
			profile_has_listening = true;
			if (album_listening.State == ProfileListenState.Pending) {
				// A pending album is checked against the seconds threshold, the same way as a
				// performer. Each play of one of its tracks also triggers this call, and the
				// result is ignored.
				var    duration_sum   = album_listening.DurationPlayed + deltaSeconds;
				if (!seconds_is_never && duration_sum >= seconds_threshold) {
					SetListenLaterState(new Sooid(63,play.ProfileId),(AlbumLite)track.Album,ListenLaterState.Played,null,play.IsFromMobile ?? false);
				}
				else {
					_UpdateListenLaterDuration(album_listening,deltaSeconds);
				}
				// The library album id is preferred here, while the ProfileDb lookup above used
				// the service-preferred albumid.
				_state.PlaybackManager.CreateAlbum(new Sooid(63, album_listening.ProfileId), libalbumid ?? albumid, false, false, (no_result) => { });
			}
		}
		// Each main performer is checked independently against the seconds threshold only. With
		// three main performers, one play can advance or complete three separate entries.
		foreach (PerformerLite performer in track.Album.MainPerformers) {
			ProfileListenLaterData performerdata;
			if (_library.ProfileDb.TryGetValue(play.ProfileId,performer.PerformerId,out performerdata) && performerdata.State != ProfileListenState.Cleared) {
				profile_has_listening = true;
				if (performerdata.State == ProfileListenState.Pending) {
					var    duration_sum   = performerdata.DurationPlayed + deltaSeconds;
					bool   due_to_seconds = !seconds_is_never && (duration_sum >= seconds_threshold);
					if (due_to_seconds) {
						SetListenLaterState(new Sooid(63,play.ProfileId),performer,ListenLaterState.Played,null,play.IsFromMobile ?? false);
					}
					else {
						_UpdateListenLaterDuration(performerdata,deltaSeconds);
					}
				}
			}
		}
		// This runs for every resolved track, whether or not any listen-later entry matched. The
		// flag only decides whether the seconds also count toward ListenLaterPlaybackSeconds.
		_UpdateProfileTotalPlaytime(play.ProfileId,deltaSeconds,profile_has_listening);
	}

	/// <summary>
	/// Reads the setting on this object's thread and returns DEFAULT_LISTEN_LATER_SECONDS_THRESHOLD
	/// when the profile has none stored. The callback runs on the caller's context.
	/// </summary>
	public void GetListenLaterDurationPreference(Sooid profileid,ResultCallback<int> cb_result) {
		Post((ClientContext clientcx) => {
			var     listenlater_seconds_threshold_setting = EldelinSettings.Get($"listen_later_threshold_seconds_{profileid.GuidData}");
			int preferred_seconds                     = listenlater_seconds_threshold_setting.Exists ? listenlater_seconds_threshold_setting.Int : DEFAULT_LISTEN_LATER_SECONDS_THRESHOLD;
			clientcx.Post(() => {
				cb_result(preferred_seconds);
			});
		});
	}

    /// <summary>
    /// Percent counterpart of GetListenLaterDurationPreference, with the same default fallback and
    /// callback thread.
    /// </summary>
    public void GetListenLaterPercentPreference(Sooid profileid, ResultCallback<double> cb_result) {
		Post((ClientContext clientcx) => {
			var     listenlater_percent_threshold_setting = EldelinSettings.Get($"listen_later_threshold_percent_{profileid.GuidData}");
			double preferred_percent                     = listenlater_percent_threshold_setting.Exists ? listenlater_percent_threshold_setting.Double : DEFAULT_LISTEN_LATER_PERCENT_THRESHOLD;
			clientcx.Post(() => {
				cb_result(preferred_percent);
			});
		});
	}

	/// <summary>
	/// Stores the seconds threshold under the profile's settings key. Success is reported without
	/// any check of the value, so a value of 0 disables the seconds criterion in
	/// ListenLaterUpdateDelta.
	/// </summary>
	public void SetListenLaterDurationPreference(Sooid profileid,int seconds,ResultCallback cb_result) {
		Post((ClientContext clientcx) => {
			EldelinSettings listen_later_threshold_seconds_setting = EldelinSettings.Get($"listen_later_threshold_seconds_{profileid.GuidData}");
			listen_later_threshold_seconds_setting.Int = seconds;
			clientcx.Post(() => {
				cb_result(Status.Success);
			});
		});
	}

	/// <summary>
	/// Stores the percent threshold. Like the seconds setting, a value of 0 disables the percent
	/// criterion.
	/// </summary>
	public void SetListenLaterPercentPreference(Sooid profileid,double percent,ResultCallback cb_result) {
		Post((ClientContext clientcx) => {
			EldelinSettings listen_later_threshold_percent_setting = EldelinSettings.Get($"listen_later_threshold_percent_{profileid.GuidData}");
			listen_later_threshold_percent_setting.Double = percent;
			clientcx.Post(() => {
				cb_result(Status.Success);
			});
		});
	}

	/// <summary>
	/// Accumulates playtime for the profile, creating the record on its first play. In both cases
	/// Put writes the record back.
	/// </summary>
	void _UpdateProfileTotalPlaytime(Guid profileid,long play_seconds,bool is_listen_later) {
		ProfileTotalPlaytimeData result = null;
		if (_library.ProfileDb.TryGetValue(profileid,out result)) {
			result.TotalPlaybackSeconds      += play_seconds;
			result.ListenLaterPlaybackSeconds += is_listen_later ? play_seconds : 0;
		}
		else {
			// For example, a first 30-second play with is_listen_later true starts both totals at
			// 30. With false it starts the total at 30 and listen-later playtime at 0.
			result = new ProfileTotalPlaytimeData(){ ProfileId=profileid,TotalPlaybackSeconds=play_seconds,ListenLaterPlaybackSeconds=is_listen_later ? play_seconds : 0 };
		}
		_library.ProfileDb.Put(result);
	}

	public Dictionary<string,PropertyValue> GetListenLaterProfileAnalytics(Sooid profileid) {
		var analytics = new Dictionary<string,PropertyValue>();
		// Only entries that are not Cleared are counted. Played entries are still included.
		var data_for_profile = _library.ProfileDb.LoadProfileListenLaterData(profileid.GuidData).Where(x=>x.State != ProfileListenState.Cleared).ToList();
		var     listenlater_seconds_threshold_setting = EldelinSettings.Get($"listen_later_threshold_seconds_{profileid.GuidData}");
		var     listenlater_percent_threshold_setting = EldelinSettings.Get($"listen_later_threshold_percent_{profileid.GuidData}");
		// The reported thresholds are the effective ones, using the same defaults that
		// ListenLaterUpdateDelta applies when no setting exists.
		int     seconds_threshold                     = listenlater_seconds_threshold_setting.Exists ? listenlater_seconds_threshold_setting.Int    : DEFAULT_LISTEN_LATER_SECONDS_THRESHOLD;
		double  percent_threshold                     = listenlater_percent_threshold_setting.Exists ? listenlater_percent_threshold_setting.Double : DEFAULT_LISTEN_LATER_PERCENT_THRESHOLD;
		analytics["profile_id"]                     = profileid.GuidData.ToString();
		analytics["listen_later_tracks"]            = data_for_profile.Count(x=>Api.Utils.IsTrackId(x.MediaId));
		analytics["listen_later_albums"]            = data_for_profile.Count(x=>Api.Utils.IsAlbumId(x.MediaId));
		analytics["listen_later_performers"]        = data_for_profile.Count(x=>Api.Utils.IsPerformerId(x.MediaId));
		analytics["listen_later_seconds_threshold"] = seconds_threshold;
		analytics["listen_later_percent_threshold"] = percent_threshold;
		ProfileTotalPlaytimeData librarydata;
		// The playtime keys are added only once the profile has a totals record, so a profile that
		// has never played anything omits them.
		if (_library.ProfileDb.TryGetValue(profileid.GuidData,out librarydata)) {
			analytics["listen_later_playtime_sec"]    = librarydata.ListenLaterPlaybackSeconds;
			analytics["total_playtime_sec"]           = librarydata.TotalPlaybackSeconds;
		}
		return analytics;
	}

	/// <summary>
	/// Maps a listen-later state to its analytics event name and reports it together with the item
	/// type, ids, profile and mobile flag. Any state other than Pending, Played or None throws
	/// ArgumentException.
	/// </summary>
	void ReportListenLaterStatus(Sooid profileid,string dtype,ListenLaterState state,long mediaid,long? contentid=null,long? libraryid=null,bool is_from_mobile=false) {
		string      event_type;
		switch (state)	{
			case ListenLaterState.Pending: {event_type = "core.library.listen_later.added";   break;}
			case ListenLaterState.Played : {event_type = "core.library.listen_later.played";  break;}
			case ListenLaterState.None   : {event_type = "core.library.listen_later.removed"; break;}
			default: { throw new ArgumentException(); }
		}
		EventManager.Instance.Report(new Event() { Type = event_type, Properties = {	{"item_type",dtype},
																				   		{"media_id",             TinySooid.Get(mediaid).ToString()},
																				   		{"library_id",TinySooid.Get(libraryid).ToString()},
																				   		{"content_id",TinySooid.Get(contentid).ToString()},
																				   		{"profile_id",         profileid.GuidData.ToString()},
																				   		{"is_from_mobile",                 is_from_mobile}
		}});
	}

	/// <summary>
	/// A list refreshes when it flagged itself dirty. When did_mutate is true, every list refreshes
	/// regardless of its flag.
	/// </summary>
	void ListenLaterEndMutation(bool did_mutate) {
		foreach (var list in _listen_later_lists.Values) {
			if (list.IsDirty || did_mutate) {
				list.Update();
			}
		}
	}

	/// <summary>
	/// Builds a performer-albums browser that combines the performer's library albums with, when
	/// allowed, a grouped result from the browse service. The browser is registered with the
	/// QueryManager before it is handed back.
	/// </summary>
	public void BrowsePerformerAlbums(Api.Profile profile,Api.PerformerLite performer,Api.AlbumBrowserSpec spec,ResultCallback<Api.PerformerAlbumsBrowser> cb_result) {
		Post(async (ClientContext clientcx) =>
		{
			const string tag = "performer/albums";
			Log.WriteTrace($"[{tag}] Loading for {performer}");
			var sortenv = new SortEnv
			{
				Language             = spec.UiLanguage,
				LanguagePreferences  = spec.LanguagePreferences,
				Library              = _library
			};

			var context = _library.State.Metadata.StreamingContext;
			var sid     = performer.GetSourceIds().FirstOrDefault();

			// The library performer may be null here, and the browser is still built from service
			// data alone in that case.
			var perf = _library.GetPerformerById(performer);
			/* Null the library performer if it's doesn't exist, is VA, or is name-only. */
			if (perf != null && (perf.IsVariousArtists || perf.IsNameOnly))
				perf = null;

			// Streaming is skipped whenever the spec demands library, played or favorite items,
			// when the performer has no source id, or when the streaming context has no
			// collections.
			var streaming = !spec.Filter.RequireInLibrary &&
							!spec.Filter.RequireIsPlayed &&
							!spec.Filter.RequireIsFavorite &&
							sid != 0 && context.Collections.Count > 0;

			GroupedBrowser? streaming_browser = null;
			AlbumFilterInfo? filterinfo = null;
			PerformerAlbumsGroupKeyComputation? groupkey = null;

			var collections = Zalsabex.ServiceProxies.BrowseService.LibraryItem.EmptyArray;
			if (perf != null)
			{
				groupkey = new PerformerAlbumsGroupKeyComputation(perf, spec.DisableEquivalenceBasedDuplicateHandling);
				// Candidates are filtered with a default spec rather than the caller's spec.
				var filter = new AlbumBrowserLibraryFilter(_library, profile, new AlbumBrowserSpec(), perf,
					groupkey: groupkey,
					sortEnv: sortenv);

				// Create count filter: clear limiting filters
				var countSpec = spec.Clone();
				countSpec.Filter.RequireSources.Clear();
				countSpec.Filter.ExcludeSources.Clear();
				countSpec.Filter.RequireQualities.Clear();
				countSpec.Filter.ExcludeQualities.Clear();
				countSpec.Filter.RequireGroups.Clear();
				countSpec.Filter.ExcludeGroups.Clear();

				var countfilter = new AlbumBrowserLibraryFilter(_library, profile, countSpec, perf,
					groupkey: groupkey,
					sortEnv: sortenv);

				// Each accepted album becomes a browse item whose group key is converted from
				// Pascal to camel case. Its second value comes from the count filter, which
				// ignores source, quality and group restrictions.
				collections = perf.GetAlbumBrowseCandidates()
								.Where(x => filter.Accepts(x))
								.ToBROWSELibraryItems(album => groupkey.GetGroupKey(album).PascalToCamelCase(),
														album => countfilter.Accepts(album));
			}

			if (streaming)
			{
				var browser_spec = spec.ToBROWSE();
				var sw           = Stopwatch.StartNew();
				var library_info = new LibraryInfo { libraryItems = collections };
				// A DiscographyVersion below 1, including 0, is sent as 1.
				var dv = Math.Max (1, spec.DiscographyVersion);
				var result = await _browse.PerformerAlbumsV2(TinySooid.Get(sid).ToString(), 
															browser_spec,
															library_info,
															sortenv.LanguagePreferences,
															context.Collections,
															ContentPreferencesString,
															dv);
														
				Log.WriteTrace($"[{tag}] Browser load from service took {sw.ElapsedMilliseconds}ms");

				if (result.IsSuccess)
				{
					streaming_browser = result.Value;
					filterinfo        = result.Value.filterInfo;
				}
				else
				{
					// A failed service call is forwarded to the caller as an error result, and no
					// browser is created or registered.
					clientcx.Post(() => cb_result(new Result<Api.PerformerAlbumsBrowser>(result)));
					return;
				}
			}

			var browser = new PerformerAlbumsBrowser(profile, _library, spec, perf, streaming_browser, filterinfo, groupkey, sortenv);
			_library.QueryManager.Manage (browser);

			clientcx.Post(() => cb_result(browser));
		});
	}

	/// <summary>
	/// Same flow as BrowsePerformerAlbums, but for works: there is no group key or count filter,
	/// and streaming is skipped only for in-library or favorite requirements, a zero source id, or
	/// no collections.
	/// </summary>
	public void BrowsePerformerWorks(Api.Profile profile,Api.PerformerLite performer,Api.WorkBrowserSpec spec,ResultCallback<Api.PerformerWorksBrowser> cb_result) {
		Post(async (ClientContext clientcx) =>
		{
			var context = _library.State.Metadata.StreamingContext;
			var sid     = performer.GetSourceIds().FirstOrDefault();

			var perf = _library.GetPerformerById(performer);

			var streaming = !spec.Filter.RequireInLibrary &&
							!spec.Filter.RequireIsFavorite &&
							sid != 0 && context.Collections.Count > 0;

			GroupedBrowser? streaming_browser = null;
			WorkFilterInfo? filterinfo = null;

			var collections = Zalsabex.ServiceProxies.BrowseService.LibraryItem.EmptyArray;
			if (perf != null)
			{
				var filter = new WorkBrowserLibraryFilter(_library, profile, new WorkBrowserSpec(), perf);
				// All library works are candidates. The filter, built from a default spec and this
				// performer, decides which are sent to the service as library items.
				collections = _library.Works
									.Where(x => filter.Accepts(x))
									.ToBROWSELibraryItems();
			}

			if (streaming)
			{
				var browser_spec = spec.ToBROWSE();
				var sw           = Stopwatch.StartNew();
				var library_info = new LibraryInfo { libraryItems = collections };
				var result       = await _browse.PerformerWorksV2 (TinySooid.Get(sid).ToString(), browser_spec, library_info, context.Collections);

				Log.WriteTrace($"[performer/works] Browser load from service took {sw.ElapsedMilliseconds}ms");

				if (result.IsSuccess)
				{
					streaming_browser = result.Value;
					filterinfo        = result.Value.filterInfo;
				}
				else
				{
					clientcx.Post(() => cb_result(new Result<Api.PerformerWorksBrowser>(result)));
					return;
				}
			}

			var browser = new PerformerWorksBrowser(profile, _library, spec, perf, streaming_browser, filterinfo);
			_library.QueryManager.Manage(browser);

			clientcx.Post(() => cb_result(browser));
		});
	}

	/// <summary>
	/// Forwards unchanged to WorkAlbumsV2. The same pattern applies to the next three Browse
	/// methods and their V2 or shows helpers.
	/// </summary>
	public void BrowseWorkAlbums(Api.Profile profile,Api.WorkLite work,Api.AlbumBrowserSpec spec,ResultCallback<Api.WorkAlbumsBrowser> cb_result) {
		WorkAlbumsV2(work, spec, profile, cb_result);
	}

	public void BrowseWorkTracks(Api.Profile profile,Api.WorkLite work,Api.TrackBrowserSpec spec,ResultCallback<Api.WorkTracksBrowser> cb_result) {
		WorkTracksV2(work, spec, profile, cb_result);
	}

	public void BrowsePerformerTracks(Api.Profile profile,Api.PerformerLite performer,Api.TrackBrowserSpec spec,ResultCallback<Api.PerformerTracksBrowser> cb_result) {
		PerformerTracksV2(performer, spec, profile, cb_result);
	}

	public void BrowsePerformerShows(Api.Profile profile,Api.PerformerLite performer,ResultCallback<Api.PerformerShowsBrowser> cb_result) {
		PerformerShowsBrowser(performer, cb_result);
	}

	/// <summary>
	/// Lets every cached listening and stats object react to a completed library mutation.
	/// </summary>
	void ProfileStatsEndMutation() {
		foreach (var listening in _profilelistening.Values) {
			listening.EndMutation();
		}
		foreach (var stats in _profilestats.Values) {
			stats.EndMutation();
		}
	}

	public bool  SupportsGetProfileListening { get { return true; } }

	/// <summary>
	/// Waits for the profile's play history to load, then returns a cached ProfileListening. A new
	/// one is created when none exists or when the cached one is not current for now, and the new
	/// object replaces the old in the cache.
	/// </summary>
	public void GetProfileListening(Api.Profile profile,DateTime now,ResultCallback<Api.ProfileListening> cb_result) {
		Post((ClientContext clientcx) => {
			AnswerExactlyOnce<Api.ProfileListening>(clientcx,cb_result,$"[library] GetProfileListening for {profile.ProfileId}",async delegate() {
				object owner = clientcx.OwnerToken;
				var history = _library.GetHistory(profile.ProfileId.GuidData);
				{
					await history.EnsurePlaysLoaded();
				}
				ProfileListening listening;
				if (!_profilelistening.TryGetValue(profile.ProfileId.GuidData,out listening)) {
					listening                                                     = new ProfileListening(_library,history,profile,now,owner);
					_profilelistening[profile.ProfileId.GuidData]                 = listening;
				}
				else {
					if (!listening.IsCurrent(now)) {
						listening                                                 = new ProfileListening(_library,history,profile,now,owner);
						_profilelistening[profile.ProfileId.GuidData]             = listening;
					}
					else {
						// A reused instance gains the caller's owner token as a reference. New
						// instances receive the token through their constructor instead.
						listening.AddReference(owner);
					}
				}
				return listening;
			});
		});
	}

	public bool  SupportsGetProfileStats { get { return true; } }

	/// <summary>
	/// Stats are cached per (profile, period) pair, so each period has its own instance. Unlike
	/// listening, a cached stats object is never replaced, only given another reference.
	/// </summary>
	public void GetProfileStats(Api.Profile profile,string period,ResultCallback<Api.ProfileStats> cb_result) {
		Post((ClientContext clientcx) => {
			AnswerExactlyOnce<Api.ProfileStats>(clientcx,cb_result,$"[library] GetProfileStats for {profile.ProfileId}",async delegate() {
				object owner = clientcx.OwnerToken;
				ProfileStats stats;
				var history = _library.GetHistory(profile.ProfileId.GuidData);
				{
					await history.EnsurePlaysLoaded();
				}
				if (!_profilestats.TryGetValue((profile.ProfileId.GuidData,period),out stats)) {
					stats                                                                      = new ProfileStats(_library,history,profile,period,owner);
					_profilestats[(profile.ProfileId.GuidData,period)]                         = stats;
				}
				else {
					stats.AddReference(owner);
				}
				return stats;
			});
		});
	}

	public bool              IsFolderBrowserSupported { get { return true; } }

	/// <summary>
	/// Both overloads build a FolderKey from a location id and relative path and defer to
	/// GetFolder(FolderKey).
	/// </summary>
	public void              GetFolder(Guid locationid,string relativepath,ResultCallback<Api.Folder> cb_result) {
		GetFolder(new FolderKey() { LocationId=locationid,RelativePath=relativepath },cb_result);
	}
	public void              GetFolder(Api.ContentLocation location,ResultCallback<Api.Folder> cb_result) {
		GetFolder(new FolderKey() { LocationId=location.LocationId,RelativePath=location.RelativePath },cb_result);
	}

	/// <summary>
	/// Persists the profile's favorite or ban state for the folder with the current UTC time, then
	/// notifies the library so listeners see the new data.
	/// </summary>
	internal void        SetFolderFavoriteBanState(Sooid profileid,LibraryFolder folder,Api.FavoriteBanState state) {
		var newfolderdata = new FolderFavoriteBanData(profileid.ToProfileGuid(),folder.LocationId,folder.RelativePath,ConvertMediaState(state),RealTime.UtcNow);
		_library.ProfileDb.Put(newfolderdata);
		_library.NotifyFolderFavoriteBanDataChanged(newfolderdata);
	}

	/// <summary>
	/// The folder is cast to LibraryFolder before storing, and Success is reported once the state
	/// is set.
	/// </summary>
	public void              FavoriteOrBan(Sooid profileid,Api.Folder folder,Api.FavoriteBanState state,ResultCallback cb_result) {
		Post((ClientContext clientcx) => {
			SetFolderFavoriteBanState(profileid,folder as LibraryFolder,state);
			clientcx.Post(()=>cb_result(Status.Success));
		});
	}

	/// <summary>
	/// Applies the same state to each folder in order on the object's thread. A single Success is
	/// reported after the loop.
	/// </summary>
	public void              FavoriteOrBan(Sooid profileid,IEnumerable<Api.Folder> folders,Api.FavoriteBanState state,ResultCallback cb_result) {
		Post((ClientContext clientcx) => {
			foreach (var folder in folders) { SetFolderFavoriteBanState(profileid,folder as LibraryFolder,state); }
			clientcx.Post(()=>cb_result(Status.Success));
		});
	}

	public void GetFolder(FolderKey key,ResultCallback<Api.Folder> cb_result) {
		Post((ClientContext clientcx) => {
			// Only folders the library holds are answered; an unknown key is NotFound.
			if (_library.TryGetFolder(key,out var folder))
				clientcx.Post(()=>cb_result(folder));
			else
				clientcx.Post(()=>cb_result(Status.NotFound));
		});
	}

	public void GetFolderBrowserToplevel(Sooid profileid,ResultCallback<Api.FolderBrowserToplevel> cb_result) {
		Post((ClientContext clientcx) => {
			AnswerExactlyOnce<Api.FolderBrowserToplevel>(clientcx,cb_result,$"[library] GetFolderBrowserToplevel for {profileid}",async delegate() {
				// The browser resolves its folders as it is made, so FoldersEndMutation updates
				// only browsers that have resolved. RemoveFolderBrowser unregisters it.
				var folderbrowser = new FolderBrowserToplevel(_library,this,profileid);
				_folderbrowsers.Add(folderbrowser);
				return folderbrowser;
			});
		});
	}
	/// <summary>
	/// Stops FoldersEndMutation from updating this browser.
	/// </summary>
	internal void RemoveFolderBrowser(FolderBrowserToplevel browser) {
		_folderbrowsers.Remove(browser);
	}

	void FoldersEndMutation() {
		foreach (var browser in _folderbrowsers) {
			browser.Update();
		}
	}

	/// <summary>
	/// Finds the folder on the object's thread. GetLibraryFolderForTrack answers the callback
	/// itself.
	/// </summary>
	public void GetFolder(Api.TrackBase track,ResultCallback<Api.Folder> cb_result) {
		Post((ClientContext clientcx) => GetLibraryFolderForTrack(track,clientcx,cb_result));
	}

	/// <summary>
	/// Album variant of the lookup, resolved through GetLibraryFolderForAlbumCommonParent.
	/// </summary>
	public void GetFolder(Api.AlbumBase album,ResultCallback<Api.Folder> cb_result) {
		Post((ClientContext clientcx) => GetLibraryFolderForAlbumCommonParent(album,clientcx,cb_result));
	}

	/// <summary>
	/// Pairs the autocomplete list with the raw search-service response so that both travel
	/// together.
	/// </summary>
	struct InstantSearchResult
	{
		public DataList<Api.AutocompleteResult> AutocompleteResults { get; set; }
		public ServiceProxies.SearchService.ApiInstantSearchResponse ApiResponse { get; set; }
	}

	public partial class EditState
	{

		private readonly LibraryApi _libraryapi;
		private readonly Library _library;
		/// <summary>
		/// Maps each placeholder id passed into an edit to the tiny id of the Sooid generated for
		/// it. Later lookups of the same placeholder therefore return the same new id for as long
		/// as this EditState lives.
		/// </summary>
		private readonly Dictionary<long, long> _pending_creates = new Dictionary<long, long>();


		public EditState(LibraryApi libraryapi, Library library)
		{
			_libraryapi = libraryapi;
			_library = library;
		}

		/// <summary>
		/// A null id passes through as null. Otherwise the id is resolved like the non-null
		/// overload.
		/// </summary>
		private Sooid? _GetRealSooidForEdit(long? id)
		{
			if (id.HasValue)
				return _GetRealSooidForEdit(id.Value);

			return null;
		}

		/// <summary>
		/// Placeholder ids of types 31, 32, 33 and 30 get a new Sooid the first time they are seen,
		/// of type 49, 116, 117 or 47 respectively with a fresh Guid. That id is stored in
		/// _pending_creates and reused afterwards. Any other id is converted straight to its Sooid.
		/// </summary>
		private Sooid _GetRealSooidForEdit(long id)
		{
			var type = Zalsabex.Broker.Api.Utils.GetSooidType(id);
			if (type == 31)
			{ //Fake Core Library Album Sooid
				long tiny;
				if (_pending_creates.TryGetValue(id, out tiny))
					return TinySooid.Get(tiny);

				var newID = new Sooid(49, Guid.NewGuid());
				_pending_creates[id] = TinySooid.Get(newID);
				return newID;
			}
			else if(type == 32)
			{ //Fake Core Library work Sooid
				long tiny;
				if (_pending_creates.TryGetValue(id, out tiny))
					return TinySooid.Get(tiny);

				var newID = new Sooid(116, Guid.NewGuid());
				_pending_creates[id] = TinySooid.Get(newID);
				return newID;
			}
			else if (type == 33)
			{ //Fake Core Library Composition Sooid
				long tiny;
				if (_pending_creates.TryGetValue(id, out tiny))
					return TinySooid.Get(tiny);

				var newID = new Sooid(117, Guid.NewGuid());
				_pending_creates[id] = TinySooid.Get(newID);
				return newID;
			}
			else if (type == 30)
			{ //Fake Core Library Track Sooid
				long tiny;
				if (_pending_creates.TryGetValue(id, out tiny))
					return TinySooid.Get(tiny);

				var newID = new Sooid(47, Guid.NewGuid());
				_pending_creates[id] = TinySooid.Get(newID);
				return newID;
			}
			else {
				return TinySooid.Get(id);
			}
		}

		/// <summary>
		/// True exactly for the four placeholder types that _GetRealSooidForEdit allocates new ids
		/// for.
		/// </summary>
		public bool _IsCreate(long id)
		{
			var type = Zalsabex.Broker.Api.Utils.GetSooidType(id);

			return type == 31 || type == 30 || type == 32 || type == 33;
		}

		/// <summary>
		/// Returns the tiny id directly, using the same _pending_creates map as
		/// _GetRealSooidForEdit, so both methods agree on a placeholder's id. Only types 31 and 30
		/// are mapped here. Any other id, including types 32 and 33, is returned unchanged.
		/// </summary>
		private long _GetTinySooidForEdit(long id)
		{
			var type = Zalsabex.Broker.Api.Utils.GetSooidType(id);
			if (type == 31)
			{ //Fake Core Library Album Sooid
				long tiny;
				if (_pending_creates.TryGetValue(id, out tiny))
					return tiny;

				return _pending_creates[id] = TinySooid.Get(new Sooid(49, Guid.NewGuid()));
			}
			else if (type == 30)
			{ //Fake Core Library Track Sooid
				long tiny;
				if (_pending_creates.TryGetValue(id, out tiny))
					return tiny;

				return _pending_creates[id] = TinySooid.Get(new Sooid(47, Guid.NewGuid()));
			}
			return id;
		}


	}
}
}
