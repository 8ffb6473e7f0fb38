using System;
using Base;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client {
	using Tidal = Zalsabex.Broker.Api.Tidal;
	/// <summary>
	/// Script-facing extension of Tidal: each attribute pairs a script name with a member of Tidal,
	/// and each method_ or property_get_ method takes the Tidal instance as its first argument.
	/// </summary>
	[ExtensionAttribute(typeof(Tidal))]
	[ExposePropertyAttribute("username", "Username")]
	[ExposePropertyAttribute("login_status", "LoginStatus")]
	[ExposePropertyAttribute("favorites_limit_bump", "FavoritesLimitBump")]
	[ExposePropertyAttribute("favorites_limit_item_type", "FavoritesLimitItemType")]
	[ExposePropertyAttribute("supports_desired_stream_format", "SupportsDesiredStreamFormat")]
	[ExposePropertyAttribute("available_desired_stream_format", "AvailableDesiredStreamFormat")]
	[ExposePropertyAttribute("desired_stream_format", "DesiredStreamFormat")]
	[ExposePropertyAttribute("supports_genre_browsing", "SupportsGenreBrowsing")]
	[ExposePropertyAttribute("supports_masters", "SupportsMasters")]
	[ExposePropertyAttribute("tidal_max_enabled", "TidalMaxEnabled")]
	[ExposeMethodAttribute("clear_login", "ClearLogin")]
	[ExposeMethodAttribute("sync_library", "SyncLibrary")]
	[ExposeMethodAttribute("sync_playlists", "SyncPlaylists")]
	[ExposeMethodAttribute("clear_userfeed_cache", "ClearUserFeedCache")]
	public static class brooexposure_BROKERTidal
	{
		/// <summary>
		/// cb_url is called once with the login and create-account URLs; cb_done receives the final
		/// status, whether start fails or the flow finishes.
		/// </summary>
		public static void method_start_oauth(Tidal tidal, string lang, Action<string, string> cb_url, Action<string> cb_done)
		{
			// Re-polls the sign-in flow whenever the window changes size while visible, so a
			// sign-in finished outside the app is picked up on return.
			Action ev_visible_changed = delegate {
				if(RootBase.Instance.Window.Visible)
				{
					tidal.PollOauth();
				}
			};

			tidal.StartOauth(lang, res => {
				if(res.IsSuccess)
				{
					// Subscribed only after a successful start, so a failed start leaves no
					// handler on the window.
					RootBase.Instance.Window.SizeChanged += ev_visible_changed;
					cb_url(res.Value.LoginUrl, res.Value.CreateUrl);
					// The handler is removed before cb_done runs, so polling stops once the flow
					// reports completion.
					res.Value.Done += (_, rc) => {
						RootBase.Instance.Window.SizeChanged -= ev_visible_changed;
						cb_done(rc);
					};
				}
				else
				{
					// On failure cb_url is never called; the script gets only the status.
					cb_done(res.Status);
				}
			});
		}
		
		public static void method_retry_oauth(Tidal tidal, Action<string> cb)
		{
			tidal.RetryOauth(result => {
				cb(result.Status);
			});
		}
		
		public static void method_set_disabled(Tidal tidal, bool disabled, Action<string> cb)
		{
			tidal.SetDisabled(disabled, result => {
				cb(result.Status);
			});
		}
		
		public static void method_set_desired_stream_format(Tidal tidal, TidalStreamFormat target, Action<string> cb)
		{
			tidal.SetDesiredStreamFormat(target, result => {
				cb(result.Status);
			});
		}

		/// <summary>
		/// All paged getters below share one shape: the status is always passed, and the list is
		/// null unless the call succeeded.
		/// </summary>
		public static void method_get_favorite_artists(Tidal o, int offset, int count, Action<string, PartialList<PerformerLite>> cb)
		{
			o.GetFavoriteArtists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_favorite_albums(Tidal o, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
		{
			o.GetFavoriteAlbums(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_favorite_tracks(Tidal o, int offset, int count, Action<string, PartialList<TrackLite>> cb)
		{
			o.GetFavoriteTracks(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_new_playlists(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetNewPlaylists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_recommended_playlists(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetRecommendedPlaylists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_exclusive_playlists(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetExclusivePlaylists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_popular_playlists(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetPopularPlaylists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_essential_playlists(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetEssentialPlaylists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_daily_mixes(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetDailyMixes(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_history_mixes(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetHistoryMixes(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_moods(Tidal o, Action<string, ListDataSource<TidalMood>> cb)
		{
			// Moods arrive as a plain list and are wrapped for the script's list binding; null on
			// failure.
			o.GetMoods(res => cb(res.Status, res.IsSuccess ? new ListDataSource<TidalMood>(res.Value) : null));
		}

		public static void method_get_mood_playlists(Tidal o, TidalMood mood, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetMoodPlaylists(mood, offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_hires_headphone_playlists(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			// Script name and Tidal member differ here, as they do for the next two getters.
			o.GetHiResHeadphoneClassicsPlaylists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_justupdated_playlists(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetRecentlyUpdatedPlaylists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_forgotten_playlists(Tidal o, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetForgottenFavoritePlaylists(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_genres(Tidal o, Action<string, ListDataSource<TidalGenre>> cb)
		{
			o.GetGenres(res => cb(res.Status, res.IsSuccess ? new ListDataSource<TidalGenre>(res.Value) : null));
		}

		public static void method_get_genre_playlists(Tidal o, TidalGenre genre, int offset, int count, Action<string, PartialList<Playlist>> cb)
		{
			o.GetGenrePlaylists(genre, offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_genre_albums(Tidal o, TidalGenre genre, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
		{
			o.GetGenreAlbums(genre, offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_genre_tracks(Tidal o, TidalGenre genre, int offset, int count, Action<string, PartialList<TrackLite>> cb)
		{
			o.GetGenreTracks(genre, offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_new_albums(Tidal o, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
		{
			o.GetNewAlbums(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_new_tracks(Tidal o, int offset, int count, Action<string, PartialList<TrackLite>> cb)
		{
			o.GetNewTracks(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_recommended_albums(Tidal o, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
		{
			o.GetRecommendedAlbums(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_recommended_tracks(Tidal o, int offset, int count, Action<string, PartialList<TrackLite>> cb)
		{
			o.GetRecommendedTracks(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_top_albums(Tidal o, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
		{
			o.GetTopAlbums(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_top_tracks(Tidal o, int offset, int count, Action<string, PartialList<TrackLite>> cb)
		{
			o.GetTopTracks(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_rising_albums(Tidal o, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
		{
			o.GetRisingAlbums(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static void method_get_rising_tracks(Tidal o, int offset, int count, Action<string, PartialList<TrackLite>> cb)
		{
			o.GetRisingTracks(offset, count, res => cb(res.Status, res.IsSuccess ? res.Value : null));
		}

		public static bool property_get_is_logged_in(Tidal tidal)
		{
			// Only LoginSucceeded counts as logged in; AttemptingLogin and the other states return false.
			return tidal.LoginStatus == LoginStatus.LoginSucceeded;
		}

		public static bool property_get_has_error(Tidal o)
		{
			// True for any status outside the six listed, so a new LoginStatus value counts as an
			// error until it is added here.
			return o.LoginStatus != LoginStatus.AttemptingLogin && o.LoginStatus != LoginStatus.LoginSucceeded && o.LoginStatus != LoginStatus.NoAccountConfigured && o.LoginStatus != LoginStatus.LoginFailed && o.LoginStatus != LoginStatus.AttemptExpired && o.LoginStatus != LoginStatus.Disabled;
		}
		
		public static bool property_get_is_trial(Tidal o)
		{
			return true;
		}
		
		public static int property_get_trial_days_left(Tidal o)
		{
			return 4;
		}
	}
}
