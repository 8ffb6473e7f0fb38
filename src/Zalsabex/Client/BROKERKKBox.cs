/*
 * Adapts KKBox for script callers: the attributes pair snake_case names with KKBox properties and
 * methods, and the static methods wrap KKBox's result callbacks so that callers get plain status
 * strings. Login runs through method_start_oauth, which hands the caller the login and create URLs
 * and then polls for completion on window size changes while the flow is pending. Paged list
 * methods all share Page, which turns a result into a status plus a page or null. The two property
 * getters sort LoginStatus into "logged in" and "error" flags.
 */
using Zendazo;
using Zalsabex.Broker.Api;
using System;
using Base;

namespace Zalsabex.Client
{
    using KKBox = Zalsabex.Broker.Api.KKBox;
    [Zendazo.Extension(typeof(KKBox))]
    [ExposeProperty("login_status", nameof(KKBox.LoginStatus))]
    [ExposeProperty("username", nameof(KKBox.Username))]
    [ExposeProperty("supports_desired_stream_format", nameof(KKBox.SupportsDesiredStreamFormat))]
    [ExposeProperty("available_desired_stream_format", nameof(KKBox.AvailableDesiredStreamFormat))]
    [ExposeProperty("desired_stream_format", nameof(KKBox.DesiredStreamFormat))]
    [ExposeMethod("clear_login", nameof(KKBox.ClearLogin))]
    [ExposeMethod("sync_library", nameof(KKBox.SyncLibrary))]
    [ExposeMethod("sync_playlists", nameof(KKBox.SyncPlaylists))]
    public static class BROKERKKBox
    {
        /// <summary>
        /// cb_url fires only when starting succeeds, and cb_done fires exactly once per path:
        /// either at once with the failure status or later from the flow's Done event.
        /// </summary>
        public static void method_start_oauth(KKBox kkbox, string lang, Action<string /* login_url */, string /* create_url */> cb_url, Action<string /* result_code */> cb_done)
        {
            // Size changes serve as the trigger for polling, and PollOauth is skipped while the
            // window is hidden, so a user returning to a visible window after logging in elsewhere
            // prompts a check.
            var ev_visible_changed = new Action(
                () =>
                {
                    if (RootBase.Instance.Window.Visible)
                    {
                        kkbox.PollOauth();
                    }
                }
            );

            kkbox.StartOauth(lang, (res) =>
            {
                // On failure no handler has been attached yet, so there is nothing to detach
                // before reporting.
                if (!res.IsSuccess)
                {
                    cb_done(res.Status);
                    return;
                }

                // The handler is attached before the URLs go out, so size changes caused by
                // opening them are already seen.
                RootBase.Instance.Window.SizeChanged += ev_visible_changed;

                cb_url(res.Value.LoginUrl, res.Value.CreateUrl);

                res.Value.Done += (_, rc) =>
                {
                    // Detaching here stops polling after the flow ends; without it every later
                    // size change would keep calling PollOauth on a finished flow.
                    RootBase.Instance.Window.SizeChanged -= ev_visible_changed;

                    cb_done(rc);
                };
            });
        }

        /// <summary>
        /// Forwards only the result's status; any value the result carries is dropped.
        /// </summary>
        public static void method_retry_oauth(KKBox kkbox, Action<string /* result_code */> cb)
        {
            kkbox.RetryOauth((result) =>
            {
                cb(result.Status);
            });
        }

        public static void method_set_desired_stream_format(KKBox kkbox, KKBoxStreamFormat target, Action<string /* result_code */> cb)
        {
            kkbox.SetDesiredStreamFormat(target, (result) =>
            {
                cb(result.Status);
            });
        }

        public static void method_set_disabled(KKBox kkbox, bool disabled, Action<string /* result_code */> cb)
        {
            kkbox.SetDisabled(disabled, (result) =>
            {
                cb(result.Status);
            });
        }

        /// <summary>
        /// The paged lists: cb gets the result's status and, on success, the page (else null).
        /// Genres, moods and radio categories come as playlists; the favorite playlists are the
        /// collected ones.
        /// </summary>
        public static void method_get_favorite_tracks(KKBox kkbox, int offset, int count, Action<string, PartialList<TrackLite>> cb) { kkbox.GetFavoriteTracks(offset, count, Page(cb)); }
        public static void method_get_favorite_albums(KKBox kkbox, int offset, int count, Action<string, PartialList<AlbumLite>> cb) { kkbox.GetFavoriteAlbums(offset, count, Page(cb)); }
        public static void method_get_favorite_playlists(KKBox kkbox, int offset, int count, Action<string, PartialList<Playlist>> cb) { kkbox.GetCollectedPlaylists(offset, count, Page(cb)); }
        public static void method_get_new_hits_playlists(KKBox kkbox, int offset, int count, Action<string, PartialList<Playlist>> cb) { kkbox.GetNewHitsPlaylists(offset, count, Page(cb)); }
        public static void method_get_featured_playlists(KKBox kkbox, int offset, int count, Action<string, PartialList<Playlist>> cb) { kkbox.GetFeaturedPlaylists(offset, count, Page(cb)); }
        public static void method_get_session_playlists(KKBox kkbox, int offset, int count, Action<string, PartialList<Playlist>> cb) { kkbox.GetSessionPlaylists(offset, count, Page(cb)); }
        public static void method_get_recommended_seeds(KKBox kkbox, int offset, int count, Action<string, PartialList<Playlist>> cb) { kkbox.GetRecommendedSeeds(offset, count, Page(cb)); }
        public static void method_get_genre_playlists(KKBox kkbox, int offset, int count, Action<string, PartialList<Playlist>> cb) { kkbox.GetGenres(offset, count, Page(cb)); }
        public static void method_get_mood_playlists(KKBox kkbox, int offset, int count, Action<string, PartialList<Playlist>> cb) { kkbox.GetMoods(offset, count, Page(cb)); }
        public static void method_get_radio_categories(KKBox kkbox, int offset, int count, Action<string, PartialList<Playlist>> cb) { kkbox.GetRadioCategories(offset, count, Page(cb)); }

        /// <summary>
        /// Shared by every paged method: a failed result yields (status, null), so callers must
        /// check the status or null before reading the page.
        /// </summary>
        static ResultCallback<PartialList<T>> Page<T>(Action<string, PartialList<T>> cb)
        {
            return result => cb(result.Status, result.IsSuccess ? result.Value : null);
        }

        public static bool property_get_is_logged_in(KKBox kkbox)
        {
            // Only LoginSucceeded counts; AttemptingLogin gives false even though it is not an
            // error either.
            return kkbox.LoginStatus == LoginStatus.LoginSucceeded;
        }

        /// <summary>
        /// True for any status outside the four listed normal states, so any other LoginStatus
        /// value, including one added to the enum, counts as an error.
        /// </summary>
        public static bool property_get_has_error(KKBox kkbox)
        {
            // Example: Disabled and NoAccountConfigured give false here and false from
            // property_get_is_logged_in, so both flags can be false at once.
            return
                kkbox.LoginStatus != LoginStatus.Disabled &&
                kkbox.LoginStatus != LoginStatus.LoginSucceeded &&
                kkbox.LoginStatus != LoginStatus.AttemptingLogin &&
                kkbox.LoginStatus != LoginStatus.NoAccountConfigured;
        }
    }
}
