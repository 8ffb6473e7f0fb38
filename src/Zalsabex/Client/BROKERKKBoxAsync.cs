/*
 * Provides a second set of KKBox extensions for the same paged lists, each forwarding offset and
 * count and reducing the result to a status plus the page, or null when the request fails. Three
 * of them clamp count before asking: collected playlists to 100, new hits to 10 and session
 * playlists to 20. The other paged methods pass count through unchanged.
 */
using Base;
using Zendazo;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Concurrent;

namespace Zalsabex.Client
{
    using KKBox = Zalsabex.Broker.Api.KKBox;
    [Zendazo.Extension(typeof(KKBox))]
    public static class BROKERKKBoxAsync
    {
        /// <summary>
        /// count and offset go to KKBox unchanged; any bounds checking is left to KKBox.
        /// </summary>
        public static void method_get_favorite_tracks(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<TrackLite>> cb)
        {
            kkbox.GetFavoriteTracks(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_favorite_albums(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<AlbumLite>> cb)
        {
            kkbox.GetFavoriteAlbums(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_favorite_playlists(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<Playlist>> cb)
        {
            // Only an upper bound is applied: a request for 250 becomes 100, while zero or
            // negative counts and any offset pass through as given.
            if (count > 100) count = 100; // Do not ask for more than 100.
            kkbox.GetCollectedPlaylists(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_new_hits_playlists(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<Playlist>> cb)
        {
            // A request for 25 becomes 10; the caller is not told the count was reduced, so page
            // size must be read from the returned list.
            if (count > 10) count = 10; // Do not ask for more than 10.
            kkbox.GetNewHitsPlaylists(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_session_playlists(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<Playlist>> cb)
        {
            // A request for 50 becomes 20; counts of 20 or less are sent as given.
            if (count > 20) count = 20; // Do not ask for more than 20.
            kkbox.GetSessionPlaylists(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_featured_playlists(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<Playlist>> cb)
        {
            // Unlike collected, new hits and session playlists, featured playlists apply no cap
            // here.
            kkbox.GetFeaturedPlaylists(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_genre_playlists(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<Playlist>> cb)
        {
            // Genres come back as playlists, so the page type is PartialList of Playlist.
            kkbox.GetGenres(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_mood_playlists(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<Playlist>> cb)
        {
            kkbox.GetMoods(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_recommended_seeds(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<Playlist>> cb)
        {
            kkbox.GetRecommendedSeeds(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }

        public static void method_get_radio_categories(KKBox kkbox, int offset, int count, Action<string /* result_code */, PartialList<Playlist>> cb)
        {
            // As with the other methods, a failed result yields a null page together with its
            // status.
            kkbox.GetRadioCategories(offset, count, (res) =>
                cb(res.Status, res.IsSuccess ? res.Value : null)
            );
        }
    }
}
