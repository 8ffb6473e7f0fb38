/*
 * Exposes a Zenvenex broker object to a script layer through static methods that take the Zenvenex
 * instance as their first argument. Most methods forward their arguments to an asynchronous
 * Zenvenex call and hand the script callback two things: the result status cast to a string, and
 * the value on success or null otherwise. Starting OAuth also attaches a handler to the root
 * window's SizeChanged event, which polls OAuth while the window is visible and is detached when
 * the login finisher raises Done. The _onebox variants send the Zenvenex result to a OneBoxPromise
 * built around the script's callback and return that promise at once.
 */
using System;
using Base;
using Zendazo;

using System.Collections.Generic;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    using Zenvenex = Zalsabex.Broker.Api.Zenvenex;
	/// <summary>
	/// Each ExposeProperty or ExposeMethod pair maps a script-side name to the member of Zenvenex with
	/// that name. Renaming either side breaks the script binding.
	/// </summary>
	[Extension(typeof(Zenvenex))]
	[ExposeProperty("login_status", "LoginStatus")]
	[ExposeProperty("username", "Username")]
	[ExposeProperty("supports_desired_stream_format", "SupportsDesiredStreamFormat")]
	[ExposeProperty("available_desired_stream_format", "AvailableDesiredStreamFormat")]
	[ExposeProperty("desired_stream_format", "DesiredStreamFormat")]
	[ExposeMethod("clear_login", "ClearLogin")]
	public static class brooexposure_BROKERZenvenex
	{
		/// <summary>
		/// Starts an OAuth login for the given language. On success the script first gets the login
		/// and account-creation URLs through cb_url, and later gets the finisher's code through
		/// cb_done. On failure only cb_done runs, with the status string, and cb_url is never
		/// called. A script can therefore treat cb_done as the single end signal for both outcomes.
		/// </summary>
		public static
		void
		method_start_oauth(
			Zalsabex.Broker.Api.Zenvenex  zenvenex,
			string                       lang,
			Action<String,String>        cb_url,
			Action<String>               cb_done)
		{
			// Held in a local so that the same delegate instance can be added and later removed.
			// Removing a freshly written lambda would not match the one that was added. While
			// attached it runs on every SizeChanged, but it calls PollOauth only when the window
			// is visible.
			Action ev_visible_changed = delegate {
				if (RootBase.Instance.Window.Visible) {
					zenvenex.PollOauth();
				}
			};

			zenvenex.StartOauth(
				lang,
				res => {
					if (res.IsSuccess) {
						// Subscribed only after a successful start, so a failed start leaves no
						// handler on the window. The handler stays attached until the finisher's
						// Done event fires.
						RootBase.Instance.Window.SizeChanged += ev_visible_changed;
						cb_url(res.Value.LoginUrl, res.Value.CreateUrl);
						// Done detaches the window handler before passing rc on, so cb_done runs
						// with polling already stopped. The finisher argument is ignored.
						res.Value.Done += (finisher, rc) => {
							RootBase.Instance.Window.SizeChanged -= ev_visible_changed;
							cb_done(rc);
						};
					}
					else {
						// Failure path: the status is passed as a string and no URL callback or
						// window subscription happens.
						cb_done((string)res.Status);
					}
				});
		}

		/// <summary>
		/// Retries OAuth and reports only the status string. Unlike method_start_oauth, it attaches
		/// nothing to window events and reports no URLs, so any polling relies on the handler
		/// attached by an earlier start.
		/// </summary>
		public static
		void
		method_retry_oauth(
			Zalsabex.Broker.Api.Zenvenex  zenvenex,
			Action<String>               cb)
		{
			zenvenex.RetryOauth(
				res => {
					cb((string)res.Status);
				});
		}

		/// <summary>
		/// Forwards the disabled flag and reports the outcome status as a string whether or not it
		/// succeeded. No value is returned to the script.
		/// </summary>
		public static
		void
		method_set_disabled(
			Zalsabex.Broker.Api.Zenvenex  zenvenex,
			bool                         disabled,
			Action<String>               cb)
		{
			zenvenex.SetDisabled(
				disabled,
				result => cb((string)result.Status)
			);
		}

		/// <summary>
		/// Forwards the requested stream format unchanged and reports only the status string. The
		/// exposed supports_desired_stream_format and available_desired_stream_format properties
		/// are not consulted here before the call.
		/// </summary>
		public static
		void
		method_set_desired_stream_format(
			Zalsabex.Broker.Api.Zenvenex  zenvenex,
			Zalsabex.Broker.Api.ZenvenexStreamFormat target,
			Action<String>               cb)
		{
			zenvenex.SetDesiredStreamFormat(
				target,
				result => cb((string)result.Status)
			);
		}

		/// <summary>
		/// True only for LoginStatus.LoginSucceeded; every other status, including Disabled, reads as not logged
		/// in.
		/// </summary>
		public static
		bool
		property_get_is_logged_in(
			Zalsabex.Broker.Api.Zenvenex  zenvenex)
		{
			return zenvenex.LoginStatus == LoginStatus.LoginSucceeded;
		}

		/// <summary>
		/// Reports an error only for statuses outside this list. LoginSucceeded, Disabled, NoAccountConfigured and
		/// LoginFailed count as no error, so any status added later to LoginStatus will read as
		/// an error unless it is listed here.
		/// </summary>
		public static
		bool
		property_get_has_error(
			Zalsabex.Broker.Api.Zenvenex  zenvenex)
		{
			switch (zenvenex.LoginStatus) {
			case LoginStatus.LoginSucceeded:
			case LoginStatus.NoAccountConfigured:
			case LoginStatus.LoginFailed:
			case LoginStatus.Disabled:
				return false;
			default:
				return true;
			}
		}

		/// <summary>
		/// First of the paged list wrappers, all built the same way. offset and count go to
		/// Zenvenex untouched: offset 20 with count 10 arrives as exactly 20 and 10, and nothing
		/// here clamps or checks for negative or zero values. The script gets the status string
		/// plus the list, or null when the result is not a success.
		/// </summary>
		public static
		void
		method_get_featured_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetFeaturedReleases(
				offset,
				count,
				result => {
					// The IsSuccess check means Value is read only for successful results, so on
					// failure the script sees null instead of whatever Value holds.
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Same status-plus-list-or-null pattern as the featured releases wrapper, for recently
		/// played releases.
		/// </summary>
		public static
		void
		method_get_recently_played_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetRecentlyPlayedReleases(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static
		void
		method_get_recent_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetRecentReleases(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Same pattern, for popular releases across all artists. The per-artist variant is further
		/// down.
		/// </summary>
		public static
		void
		method_get_popular_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetPopularReleases(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Returns artists rather than albums, so the callback's list type is ZenvenexArtist. Null
		/// still means the call did not succeed.
		/// </summary>
		public static
		void
		method_get_recommended_artists(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<ZenvenexArtist>> cb)
		{
			zenvenex.GetRecommendedArtists(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static
		void
		method_get_recommended_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetRecommendedReleases(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// The performer object is passed through as given. Paging and the null-on-failure rule
		/// match the other list wrappers.
		/// </summary>
		public static
		void
		method_get_artist_recent_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			PerformerLite performer,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetArtistRecentReleases(
				performer,
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Per-artist years come back as a flat list of strings with no paging. On failure the list
		/// is null.
		/// </summary>
		public static
		void
		method_get_artist_performance_years(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			PerformerLite performer,
            Action<String, IList<String>> cb)
        {
            zenvenex.GetArtistPerformanceYears(
                performer,
                result => {
                    cb((string)result.Status, result.IsSuccess ? result.Value : null);
                }
            );
        }

        /// <summary>
        /// The script name uses the word order artist_popular_releases, while the forwarded call is
        /// GetPopularArtistReleases. Keep both in mind when searching for either side.
        /// </summary>
        public static
		void
		method_get_artist_popular_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			PerformerLite performer,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetPopularArtistReleases(
				performer,
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Same forwarding as the other per-artist wrappers, for the artist's release list.
		/// </summary>
		public static
		void
		method_get_artist_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			PerformerLite performer,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetArtistReleases(
				performer,
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Returns years grouped as ZenvenexDecade entries rather than a flat list, unlike the
		/// per-artist variant.
		/// </summary>
		public static
		void
		method_get_all_performance_years(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			Action<String, IList<ZenvenexDecade>> cb)
		{
            zenvenex.GetAllPerformanceYears(
                result => {
                    cb((string)result.Status, result.IsSuccess ? result.Value : null);
                }
            );
        }

        /// <summary>
        /// Takes no offset or count, so whatever page size the Zenvenex call applies is what the script
        /// gets.
        /// </summary>
        public static
		void
		method_get_artists_by_year(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int year,
			Action<String, PartialList<ZenvenexArtist>> cb)
		{
			zenvenex.GetArtistsByYear(
				year,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Favorite artists, paged. Gives the same status string and null-on-failure result as the
		/// other artist lists.
		/// </summary>
		public static
		void
		method_get_favorite_artists(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<ZenvenexArtist>> cb)
		{
			zenvenex.GetFavoriteArtists(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static
		void
		method_get_favorite_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetFavoriteReleases(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// The song title string goes through without trimming or null checks.
		/// </summary>
		public static
		void
		method_get_song_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			string songTitle,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetSongReleases(
				songTitle,
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// The venue id list is passed through as given; an empty or null list is handled by the
		/// Zenvenex call itself.
		/// </summary>
		public static
		void
		method_get_releases_by_venues(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			IList<int> venueIds,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetReleasesByVenues(
				venueIds,
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Unfiltered artist list, paged through offset and count.
		/// </summary>
		public static
		void
		method_get_all_artists(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<ZenvenexArtist>> cb)
		{
			zenvenex.GetAllArtists(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		public static
		void
		method_get_featured_artists(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			int offset,
			int count,
			Action<String, PartialList<ZenvenexArtist>> cb)
		{
			zenvenex.GetFeaturedArtists(
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Finds releases similar to the given album. The album object is forwarded unchanged
		/// together with the paging values.
		/// </summary>
		public static
		void
		method_get_similar_releases(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			AlbumLite album,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetSimilarReleases(
				album,
				offset,
				count,
				result => {
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}

		/// <summary>
		/// Here the year is a string, whereas method_get_artists_by_year takes an int. Callers must
		/// pass the form each one expects.
		/// </summary>
		public static
		void
		method_get_artist_shows_by_year(
			Zalsabex.Broker.Api.Zenvenex zenvenex,
			PerformerLite performer,
			string year,
			int offset,
			int count,
			Action<String, PartialList<AlbumLite>> cb)
		{
			zenvenex.GetArtistShowsByYear(
				performer,
				year,
				offset,
				count,
				result => {
					// Same status-plus-value-or-null delivery as every other list wrapper above.
					cb((string)result.Status, result.IsSuccess ? result.Value : null);
				}
			);
		}
        // OneBox methods:

        public static OneBoxPromise
        method_get_similar_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            AlbumLite album,
            int offset,
            int count,
            Action cb)
        {
            // The promise is built around the script's callback before the request starts, because
            // its HandleResult method is the callback passed to Zenvenex. This method never calls
            // cb directly; when and how it runs is up to OneBoxPromise.
            var promise = new OneBoxPromise(cb);
            // The cast turns the HandleResult method group into the ResultCallback delegate for
            // this result type. The _onebox variants that return artists cast to the
            // ZenvenexArtist form instead.
            zenvenex.GetSimilarReleases(
                album,
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            // Returned right after the request is issued, so the caller gets the promise whether
            // or not the result has arrived yet.
            return promise;
        }

        public static OneBoxPromise
        method_get_featured_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            // Shares its Zenvenex call with method_get_featured_releases. Only the result handling
            // differs: here the promise receives the whole result, not a status string and value.
            zenvenex.GetFeaturedReleases(
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_song_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            string songTitle,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            zenvenex.GetSongReleases(
                songTitle,
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_recently_played_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            // Recently played releases delivered through the promise. The paging values are
            // forwarded unchanged.
            zenvenex.GetRecentlyPlayedReleases(
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_recent_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            zenvenex.GetRecentReleases(
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_popular_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            zenvenex.GetPopularReleases(
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_recommended_artists_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            // Artist results, so the cast targets PartialList of ZenvenexArtist rather than
            // AlbumLite.
            zenvenex.GetRecommendedArtists(
                offset,
                count,
                (ResultCallback<PartialList<ZenvenexArtist>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_recommended_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            zenvenex.GetRecommendedReleases(
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_artist_recent_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            PerformerLite performer,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            // The performer and paging values go through exactly as in
            // method_get_artist_recent_releases.
            zenvenex.GetArtistRecentReleases(
                performer,
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_artist_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            PerformerLite performer,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            zenvenex.GetArtistReleases(
                performer,
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_artist_popular_releases_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            PerformerLite performer,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            // Forwards to GetPopularArtistReleases, matching the non-promise
            // method_get_artist_popular_releases.
            zenvenex.GetPopularArtistReleases(
                performer,
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_favorite_artists_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            // Favorite artists: the cast again uses the ZenvenexArtist list type.
            zenvenex.GetFavoriteArtists(
                offset,
                count,
                (ResultCallback<PartialList<ZenvenexArtist>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_featured_artists_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            zenvenex.GetFeaturedArtists(
                offset,
                count,
                (ResultCallback<PartialList<ZenvenexArtist>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_artists_by_year_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            int year,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            // Takes no offset or count, in line with method_get_artists_by_year, so the page size
            // comes from the Zenvenex call.
            zenvenex.GetArtistsByYear(
                year,
                (ResultCallback<PartialList<ZenvenexArtist>>)promise.HandleResult);
            return promise;
        }

        public static OneBoxPromise
        method_get_artist_shows_by_year_onebox(
            Zalsabex.Broker.Api.Zenvenex zenvenex,
            PerformerLite performer,
            string year,
            int offset,
            int count,
            Action cb)
        {
            var promise = new OneBoxPromise(cb);
            // The year stays a string here, as in the non-promise variant, and the paging values
            // follow it in the same order.
            zenvenex.GetArtistShowsByYear(
                performer,
                year,
                offset,
                count,
                (ResultCallback<PartialList<AlbumLite>>)promise.HandleResult);
            return promise;
        }
    }
}
