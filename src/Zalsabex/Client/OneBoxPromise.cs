/*
 * Tracks one loaded box: a OneBoxPromise starts in the Loading state with no box, and HandleResult
 * records the outcome and then runs the action given at construction. The DailyPicksBox extension
 * exposes that type's members and list lengths, and converts its string lists to arrays.
 */
using System;
using System.Linq;
using Base;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    public class OneBoxPromise
    {
        object _box;

        public System.Action _resultAction;

        public event System.Action<OneBoxPromise> Changed;

        public LoadState LoadState { get; }

        /// <summary>
        /// The object-typed comparison is by reference, so assigning the instance already held
        /// raises no Changed event.
        /// </summary>
        public object Box { get { return _box; } set { if (_box == value) return; _box = value; Changed?.Invoke(this); } }

        public OneBoxPromise(System.Action resultAction)
        {
            _box = null;
            _resultAction = resultAction;
            LoadState = new LoadState { LoadStatusEnum = LoadState.StatusEnum.Loading };
        }

        /// <summary>
        /// On success Box is assigned before the state turns Loaded, so Changed handlers still see
        /// Loading; on failure Box keeps its earlier value. The result action runs last, after the
        /// status string is written, so it sees the final state.
        /// </summary>
        public void HandleResult<T>(Result<T> result)
        {
            if (result.IsSuccess)
            {
                Box = result.Value;
                LoadState.LoadStatusEnum = LoadState.StatusEnum.Loaded;
            }
            else
            {
                LoadState.LoadStatusEnum = LoadState.StatusEnum.ErrorUnknown;
            }
            LoadState.StatusString = (string)result.Status;
            _resultAction?.Invoke();
        }
    }

    [Extension(typeof(DailyPicksBox))]
    [ExposeProperty(@"object_id", @"ObjectId")]
    [ExposeProperty(@"onebox_type", @"OneBoxType")]
    [ExposeProperty(@"reason", @"Reason")]
    [ExposeProperty(@"item_type", @"ItemType")]
    [ExposeProperty(@"albums", @"Albums")]
    [ExposeProperty(@"performers", @"Performers")]
    [ExposeProperty(@"tracks", @"Tracks")]
    [ExposeProperty(@"seed_album", @"SeedAlbum")]
    [ExposeProperty(@"seed_performer", @"SeedPerformer")]
    [ExposeProperty(@"generated_for_date", @"GeneratedForDate")]
    [ExposeProperty(@"display_albums", @"DisplayAlbums")]
    public static class brooexposure_BROKERDailyPicksBox
    {
        public static int property_get_album_count(DailyPicksBox box)
        {
            return box.Albums.Count;
        }

        public static int property_get_performer_count(DailyPicksBox box)
        {
            return box.Performers.Count;
        }

        public static int property_get_track_count(DailyPicksBox box)
        {
            return box.Tracks.Count;
        }

        public static string[] property_get_genres(DailyPicksBox box)
        {
            return box.Genres is null ? Array.Empty<string>() : box.Genres.ToArray();
        }

        public static string[] property_get_display_artists(DailyPicksBox box)
        {
            DataList<string> result;
            result = box.DisplayArtists;
            // Unlike the genres getter, which turns a missing list into an empty array, this
            // getter returns null when the display-artist list is missing.
            if (result is null)
            {
                return null;
            }

            return result.ToArray();
        }
    }
}
