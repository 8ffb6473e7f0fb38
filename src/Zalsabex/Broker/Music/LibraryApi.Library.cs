/*
 * Moves each discovery, drops, dismissal and maintenance call onto the media queue with Post, and
 * nearly every call answers its caller through clientcx.Post on the client context. Most discovery
 * calls forward to the shared discography or drops handlers. Similar performers are fetched from
 * the metadata module here, then banned entries are removed with the IsRecommendable overloads and
 * the rest are mapped into the library. Calls the metadata module cannot back are paired with
 * constant false flags and answered NotSupported. Dismissals are written to the database first,
 * and only then told to the in-memory recommendation lists that share the same rectype.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The members of Api.Library that the other partials hold under other names or not at all:
    /// the discovery and drops calls that LibraryApi.Discover.Discography.cs and
    /// LibraryApi.LookupsAndDrops.cs answer with the client's context first, the
    /// similar-performers call, the dismissal of recommendations, the corrupt-database simulation,
    /// and the support flags of each.
    /// </summary>
    public partial class LibraryApi
    {
        /// <summary>
        /// These flags are constant, so the calls they cover are always posted and never refused up
        /// front.
        /// </summary>
        public bool IsSkippedFilesSupported => true;
        public bool SupportsSetMainImage => true;
        public bool SupportsOneBoxPerformerNewReleases => true;

        public void GetArtistDrops(long performerId, Sooid profileId, ResultCallback<ArtistDrops> cb_result)
        {
            // The drops handler takes the profile id as a string, so the Sooid is converted here
            // before the job is posted.
            Post(clientcx => ProcessDropsForPerformer(clientcx, cb_result, performerId, profileId.ToString()));
        }

        public bool SupportsOneBoxAlbumRecommendedForYou => true;
        public void GetOneBoxAlbumRecommendedForYou(AlbumLite album, Sooid profileid, ResultCallback<DataList<AlbumLite>> cb_result)
        {
            Post(clientcx => Discover_DiscoographyAlbums(clientcx, album, profileid, cb_result));
        }

        public bool SupportsOneBoxSimilarComposers => true;
        public void GetOneBoxSimilarComposers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            Post(clientcx => Discover_DiscographyPerformers(clientcx, performer, profileid, cb_result));
        }

        public bool SupportsOneBoxAlbumSimilarPerformers => true;
        public void GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            // Null language preferences are passed to the four-argument overload, which sends them
            // on to the discography handler unchanged.
            GetOneBoxAlbumSimilarPerformers(album, profileid, null, cb_result);
        }

        public void GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            Post(clientcx => Discover_DiscographyPerformers(clientcx, album, profileid, languagePreferences, cb_result));
        }

        public bool SupportsOneBoxSimilarPerformers => true;
        public void GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            // Same null-preferences forwarding as above, into the overload that queries the
            // metadata module directly.
            GetOneBoxSimilarPerformers(performer, profileid, null, cb_result);
        }

        /// <summary>
        /// As Discover_DiscographyPerformers does for similar composers: NotFound while discovery
        /// is off, an empty list for a performer with no source id.
        /// </summary>
        public void GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            // The lambda is async. The early exits answer at once, but the main path answers only
            // after the metadata query completes.
            Post(async clientcx =>
            {
                // With discovery switched off the answer is NotFound rather than an empty list, so
                // a caller can tell the feature is off from a performer with no matches.
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                // A library performer is queried by its first source id, and FirstOrDefault gives
                // 0 when it has none. Any other performer is queried by its own PerformerId.
                long performerid = performer is LibraryPerformer libraryperformer ? libraryperformer.SourceIds.FirstOrDefault() : performer.PerformerId;
                // A 0 id gives nothing to query, so a successful empty list is returned without
                // contacting the metadata module.
                if (performerid == 0)
                {
                    var empty = Array.Empty<PerformerWithExtras>().ToDataList();
                    clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(empty)));
                    return;
                }

                var result = await _library.State.Metadata.Discover_PerformerSimilarPerformers(_library.State.Metadata.RecommendationContext, performerid, profileid, languagePreferences);
                if (!result.IsSuccess)
                {
                    // The cast keeps the failure status of the typed result and rewraps it as a
                    // list result.
                    clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
                    return;
                }

                // With collections in the recommendation context, every recommendable mapped
                // performer is returned. Without collections, only those that map to a
                // LibraryPerformer are kept. For example, take three results where one is banned
                // and one is in the library: the first branch returns two and the second returns
                // one.
                DataList<PerformerWithExtras> ret = _library.State.Metadata.RecommendationContext.Collections.Count > 0
                    ? _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p)))
                    : _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p))).Where(x => x.Performer is LibraryPerformer).ToDataList();
                clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
            });
        }

        // The metadata module has no call behind these: the flags say so, and a call that comes
        // anyway is answered NotSupported.
        public bool SupportsGetNewReleasesForYou => false;
        public bool SupportsGetNewReleasesForYouLocalized => false;
        public bool SupportsOneBoxHeydayAlbums => false;
        public bool SupportsOneBoxHeydayAlbumsLocalized => false;
        public bool SupportsOneBoxPerformerRecommendedAlbums => false;

        public void GetNewReleasesForYou(Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result)
        {
            // Even a refusal goes through the media queue and back to the client context, so the
            // callback is never invoked synchronously.
            Post(clientcx => clientcx.Post(() => cb_result(Status.NotSupported)));
        }

        public void GetNewReleasesForYouLocalized(Sooid profileid, string textsources, ResultCallback<DataList<AlbumWithExtras>> cb_result)
        {
            Post(clientcx => clientcx.Post(() => cb_result(Status.NotSupported)));
        }

        public void GetOneBoxHeydayAlbums(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_HeydayAlbums> cb_result)
        {
            Post(clientcx => clientcx.Post(() => cb_result(Status.NotSupported)));
        }

        public void GetOneBoxHeydayAlbumsLocalized(PerformerLite performer, Sooid profileid, string textsources, ResultCallback<OneBox_HeydayAlbums> cb_result)
        {
            Post(clientcx => clientcx.Post(() => cb_result(Status.NotSupported)));
        }

        public void GetOneBoxPerformerRecommendedAlbums(PerformerLite performer, Sooid profileid, ResultCallback<PerformerRecommendedAlbums> cb_result)
        {
            Post(clientcx => clientcx.Post(() => cb_result(Status.NotSupported)));
        }

        /// <summary>
        /// Records each dismissed album or performer under rectype for good, and tells the
        /// recommendation lists of that key, which drop it at their next update.
        /// </summary>
        public void DismissRecommendations(string rectype, IList<object> objs, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // Ids are gathered before anything is written, so one unsupported object cancels
                // the whole call. For example, [AlbumLite, string] gives InvalidArgument and
                // dismisses nothing.
                var ids = new List<long>();
                foreach (var obj in objs)
                {
                    switch (obj)
                    {
                    case AlbumWithExtras a:        ids.Add(a.Album.AlbumId); break;
                    case AlbumLite a:              ids.Add(a.AlbumId); break;
                    case PerformerWithExtras p:    ids.Add(p.Performer.PerformerId); break;
                    case PerformerLite p:          ids.Add(p.PerformerId); break;
                    // A null element also lands here, because it matches no typed case, and the
                    // message then ends without a type name.
                    default:
                        clientcx.Post(() => cb_result(new Result(Status.InvalidArgument, "cannot dismiss a " + obj?.GetType().Name)));
                        return;
                    }
                }

                // Every id is stored before any list is notified, so the lists are updated only
                // after all the dismissals are recorded.
                foreach (var id in ids)
                    _library.Database.DismissRecommendation(rectype, id, DateTime.MaxValue);

                // Only lists whose Key equals rectype are touched. Each list gets every id and
                // then a single Update, rather than one update per id.
                foreach (var list in _recc_lists.Where(x => x.Key == rectype))
                {
                    foreach (var id in ids)
                        list.NotifyDismissed(id);
                    list.Update();
                }

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// No database call deletes file key records, so the clean-up is not done here.
        /// </summary>
        public void PerformMaintenance(LibraryMaintenance maintenance, ResultCallback cb_result)
        {
            // The answer is NotImplemented whatever maintenance is requested.
            Post(clientcx => clientcx.Post(() => cb_result(Status.NotImplemented)));
        }

        /// <summary>
        /// A recommendation is made only of what the profile has not banned, in the library or in
        /// the metadata.
        /// </summary>
        bool IsRecommendable(Sooid profileid, PerformerWithExtras performer)
        {
            return IsRecommendable(profileid, performer.Performer);
        }

        bool IsRecommendable(Sooid profileid, PerformerLite performer)
        {
            // Bans are stored per profile and checked against the profile's guid.
            var guid = profileid.GuidData;
            // A performer that is neither a library nor a metadata performer counts as
            // recommendable, because no ban can be read from it.
            return performer is LibraryPerformer lp ? !lp.GetIsBanned(guid)
                 : !(performer is Metadata.MetadataPerformerLite mp && mp.GetIsBanned(guid));
        }

        bool IsRecommendable(Sooid profileid, TrackLite track)
        {
            var guid = profileid.GuidData;
            // Tracks follow the same rule: an unknown track type is never treated as banned.
            return track is LibraryTrack lt ? !lt.GetIsBanned(guid)
                 : !(track is Metadata.MetadataTrackLite mt && mt.GetIsBanned(guid));
        }

        bool IsRecommendable(Sooid profileid, AlbumLite album)
        {
            var guid = profileid.GuidData;
            // Albums follow the same rule: only library and metadata albums carry a ban flag.
            return album is LibraryAlbum la ? !la.GetIsBanned(guid)
                 : !(album is Metadata.MetadataAlbumLite ma && ma.GetIsBanned(guid));
        }

        /// <summary>An album linked to a library album, which the recommendation lists leave out.</summary>
        static bool IsInLibrary(AlbumLite album) => album.LibraryAlbumId != null;

        /// <summary>
        /// Checks the wrapped album, so the extras play no part in the decision.
        /// </summary>
        bool IsRecommendable(Sooid profileid, AlbumWithExtras album) => IsRecommendable(profileid, album.Album);

        /// <summary>
        /// The wrapper counts as in the library exactly when its inner album is linked to a library
        /// album.
        /// </summary>
        static bool IsInLibrary(AlbumWithExtras album) => IsInLibrary(album.Album);

        /// <summary>A performer the library holds, which the recommendation lists leave out.</summary>
        bool IsInLibrary(PerformerWithExtras performer) => _library.MapToLibrary(performer.Performer) is LibraryPerformer;

        public void SimulateCorruptDatabase()
        {
            // Runs directly on the calling thread rather than being posted, and only notifies the
            // shared state that the database is corrupt.
            _state.NotifyIsDatabaseCorrupt();
        }
    }
}
