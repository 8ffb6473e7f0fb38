/*
 * Handles two artist discovery requests for a client, and each reply is delivered through a
 * callback posted to the caller's ClientContext. Both requests reply NotFound when the config
 * turns discovery features off. Remote lookups go through the metadata RecommendationContext and
 * run only when it has collections; otherwise the reply uses an empty list in place of the remote
 * part. Remote results are mapped onto library objects with MapToLibrary, and remote failures are
 * passed on by wrapping the failed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;


using Zalsabex.Concurrency;
using Zalsabex.Metadata;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        /// <summary>
        /// Replies with performers recommended for the profile, and drops any that IsRecommendable
        /// rejects for that profile.
        /// </summary>
        public async void Artist_RecommendedPerformer(
                  ClientContext clientcx
                , Sooid profileid
                , ResultCallback<DataList<PerformerWithExtras>> cb_result
                , IList<string>? languagePreferences = null
        )
        {
            if (_library.State.Config.DiscoveryFeaturesSupported is false)
            {
                clientcx.Post (() => cb_result (Status.NotFound));
            }
            else if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
            {
                // The RecommendationContext is read and passed back into the same metadata object.
                var result = await _library.State.Metadata.Discover_RecommendedPerformers(_library.State.Metadata.RecommendationContext, profileid, languagePreferences);
                if (result.IsSuccess)
                {
                    var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x.Performer))).ToDataList();
                    clientcx.Post(() => cb_result (new Result<DataList<PerformerWithExtras>>(ret)));
                }
                else
                {
                    // Wrapping the failed result passes its failure status on to the caller
                    // instead of an empty success.
                    clientcx.Post (() => cb_result (new Result<DataList<PerformerWithExtras>>(result)));
                }
            }
            else
            {
                // Having no collections is not treated as an error: the caller gets a successful
                // empty list.
                clientcx.Post (() => cb_result (EmptyDataList<PerformerWithExtras>.Instance));
            }
        }

        /// <summary>
        /// Builds two track lists for a performer. InLibrary holds the profile's own library
        /// tracks, ranked. Popular holds the remote top tracks. A remote failure becomes an error
        /// only when InLibrary is also empty.
        /// </summary>
        public async void Artist_TopSongs(
                  ClientContext clientcx
                , Sooid profileid
                , ResultCallback<PerformerTopTracks> cb_result
                , PerformerLite performer
        )
        {
            if (_library.State.Config.DiscoveryFeaturesSupported is false)
            {
                clientcx.Post (() => cb_result (Status.NotFound));
                return;
            }

            var ret = new PerformerTopTracks();
            var libraryperformer = _library.GetPerformerById(performer.PerformerId, true, true);
            // Classical composers and performers not found in the library get an empty InLibrary
            // list.
            if (libraryperformer != null && !libraryperformer.IsClassicalComposer)
            {
                // Ranks tracks by weight. A favourite adds 1e9, which outweighs plays and
                // popularity unless together they pass a million. Example: a favourite with 3
                // plays and popularity 50 scores 1,053,000,000, while a non-favourite with 10
                // plays and popularity 0 scores 10,000.
                double score(LibraryTrack track) => 0
                    + (track.GetIsFavorite(profileid.GuidData) ? 1000000000 : 0)
                    + track.GetPlayCount(profileid.GuidData) * 1000
                    + track.Popularity.GetValueOrDefault() * 1000;
                var all_tracks = new List<LibraryTrack>();
                // Distinct keeps a track from being counted twice if the collection repeats it.
                foreach (var track in _library.Tracks.Distinct())
                {
                    // Tracks without an album, tracks banned for this profile, and hidden tracks
                    // or albums are skipped.
                    if (track.Album is object && !track.GetIsBanned(profileid.GuidData) && !track.IsHidden && !track.Album.IsHidden)
                    {
                        if (track.Album.MainPerformers.Any(x => x == libraryperformer))
                        {
                            all_tracks.Add(track);
                        }
                        else
                        {
                            // When the performer is not a main album performer, only a Performer,
                            // Composer or Conductor credit counts. The break stops the track being
                            // added again for a second matching credit.
                            foreach (var c in track.Credits)
                            {
                                if (c.Performer == libraryperformer)
                                {
                                    if (c.Type == CreditType.Performer || c.Type == CreditType.Composer || c.Type == CreditType.Conductor)
                                    {
                                        all_tracks.Add(track);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                ret.InLibrary = all_tracks.OrderByDescending(x => score(x)).Take(20).Select(x => (TrackLite)x).ToDataList();
            }
            else ret.InLibrary = EmptyDataList<TrackLite>.Instance;
            // The remote lookup id for a library performer is its first source id, which is 0 if
            // it has none. Any other PerformerLite uses its PerformerId.
            long performerid = 0;
            if (performer is LibraryPerformer libperformer)
            {
                performerid = libperformer.SourceIds.FirstOrDefault();
            }
            else
            {
                performerid = performer.PerformerId;
            }
            // An id of 0 skips the remote call, so the reply uses an empty Popular list.
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && performerid != 0)
            {
                var result = await _library.State.Metadata.Discover_PerformerTopTracks(_library.State.Metadata.RecommendationContext, performerid, profileid, ContentPreferencesString, 20);
                if (result.IsSuccess)
                {
                    ret.Popular = _library.MapToLibrary(result.Value!);
                    clientcx.Post (() => cb_result (ret));
                }
                else if (ret.InLibrary.Count > 0) 
                {
                    ret.Popular = EmptyDataList<TrackLite>.Instance;
                    clientcx.Post (() => cb_result (ret));
                }
                else
                {
                    clientcx.Post (() => cb_result (new Result<PerformerTopTracks>(result)));
                }
            }
            else
            {
                ret.Popular = EmptyDataList<TrackLite>.Instance;
                clientcx.Post (() => cb_result (ret));
            }
        }
    }
}
