/*
 * Searches an online streaming catalogue and the local library for the same terms, then merges the
 * two result streams into sets of versions of one track, rescores those sets, and publishes them
 * through a shared list. Compute starts the library search first and runs the streaming search
 * only when there are streaming collections and the query is valid; either search may fail and is
 * then treated as empty. BuildTrackSets groups tracks by overlapping source ids, and each set
 * becomes a RescoreTracksDocument whose fields and Feature properties feed Rescorer. The results
 * are exposed through Tracks, and Dispose clears them on the object's own thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Base;
using PetitSearch;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Search;
using Zalsabex.Search.Utils;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public class InternetRadioSearchResults : SharedObject<InternetRadioSearchResults, MediaThread>, IInternetRadioSearchResults
    {
        /// <summary>
        /// Trace output only appears when the named bit gate is enabled.
        /// </summary>
        readonly Logger Log = new Logger("music/search", "searchdebug", Bits.Gate("zalsabex.broker.music.search.debug"));


        public InternetRadioSearchResults(Library library, SearchParameters p)
        {
            _library = library;
            _params = p;
        }

        /// <summary>
        /// Turns each grouped track set into one rescoring document, ranks them against the search
        /// terms, and keeps the hit order when wrapping each document's tracks as a
        /// TrackLiteVersions.
        /// </summary>
        async Task<List<TrackLiteVersions>> ComputeResults()
        {
            var documents = BuildTrackSets().Select(x => new RescoreTracksDocument(x)).ToList();

            var trackSetsRescored = await Rescorer.Rescore(documents, _params.Terms);

            return trackSetsRescored.Hits.Select (x => (TrackLiteVersions)new Eldelin.Broker.TrackLiteVersions (x.Document.Tracks)).ToList();
        }

        /// <summary>
        /// Groups tracks that share any source id into one set. For example, A with ids {1,2}
        /// starts a set and maps 1 and 2 to it; B with {2,3} finds id 2, joins that set and maps 2
        /// and 3 to it; a later C with only {3} joins the same set.
        /// </summary>
        List<List<TrackLite>> BuildTrackSets()
        {
            var orgilib = new Dictionary <long, List<TrackLite>> ();
            List<List <TrackLite>> resultSets = new List <List <TrackLite>> ();

            // Library hit ids must parse as Int64, or Int64.Parse throws; hits the library cannot
            // resolve are dropped, and a null library result contributes nothing.
            var foundOnStreamingAndLocal = _library_results?.Tracks.Hits.Select(x => _library.GetTrackById(Int64.Parse(x.DocumentId))).Where(x => x != null) ?? Enumerable.Empty<TrackLite>();
            // Streaming tracks come first, so they open the sets that later library hits join.
            var searchResults = _meta_tracks.Concat (foundOnStreamingAndLocal);

            foreach (var i in searchResults)
            {
                var found = false;
                foreach (var id in i.GetSourceIds())
                {
                    if (orgilib.TryGetValue (id, out var trackset))
                    {
                        trackset.Add(i);
                        // All of the joining track's ids are pointed at this set, so later tracks
                        // that match only through its other ids land in the same set.
                        foreach (var ids in i.GetSourceIds())
                            orgilib [ids] = trackset;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    var tmp = new List < TrackLite > { i };
                    foreach (var id in i.GetSourceIds())
                        orgilib [id] = tmp;
                    resultSets.Add(tmp);
                }
            }

            // Second pass: each streaming track's service ids are used to look up a referenced
            // local copy, which is added to its set at most once.
            foreach (var trackset in resultSets)
            {
                // The set is copied to an array because tracks are appended to it inside the loop.
                foreach(var tl in trackset.ToArray())
                    if (tl is MetadataTrackLite metadata)
                        foreach (var sourceid in metadata.GetSourceIds())
                        {
                            var localTrack = _library.GetTrackByServiceId(sourceid, false);
                            if (localTrack != null && localTrack.HasReferences && !trackset.Contains (localTrack))
                                trackset.Add(localTrack);
                        }

                // Sorting puts versions in order of quality for the rest of the pipeline.
                trackset.Sort(TrackLiteQualityComparer.Instance);
            }

            return resultSets;
        }

        readonly SearchParameters _params;
        readonly Library _library;
        bool _isdisposed;


        /// <summary>
        /// Stays null when the library search throws.
        /// </summary>
        LibrarySearchResults  _library_results;
        /// <summary>
        /// Results shared with consumers; replaced as a whole on each Compute and cleared on
        /// Dispose.
        /// </summary>
        readonly SharedList <TrackLiteVersions> _trackversions = new SharedList<TrackLiteVersions> ();

        readonly List <TrackLite> _meta_tracks = new List <TrackLite> ();
        /// <summary>
        /// Keyed by the streaming track object and filled with the streaming search score for each
        /// track.
        /// </summary>
        readonly Dictionary <Object, double> _meta_scores = new Dictionary<object, double> ();

        /// <summary>
        /// Being async void, exceptions thrown after the first await are not returned to the
        /// caller; the callback is reached only after both searches have been awaited and the
        /// results published.
        /// </summary>
        public async void Compute(ResultCallback cb_result)
        {
            Log.WriteTrace($"starting internet radio search. terms: '{_params.Terms}', maxcount: {_params.MaxCount}");

            var sw = Stopwatch.StartNew();

            // Clears earlier streaming tracks so a repeated Compute does not merge stale results.
            _meta_tracks.Clear ();

            // Starting the Library search first as we will need it later to instanciate a library LibraryTrack from a remote track
            var librarysearchtask = _library.Index.SearchIndex.SearchLibrary2(_params.Terms, _params.MaxCount, SearchTrace.Start(), System.Threading.CancellationToken.None);

            Task<Result<IList<MetadataSearchResult<TrackLite>>>> streamingsearchtask = null;

            //just don't search if there's nothing to search on, the streaming search query will fail and 
            //generate an error log even thoug nothing is actually wrong and it is an empty result set
            if (_library.State.Metadata.StreamingContext.Collections.Count > 0 && QueryValidator.IsValidQuery(_params.Terms))
                streamingsearchtask = _library.State.Metadata.InternetRadioSearch(_library.State.Metadata.StreamingContext, _params.Terms, _params.MaxCount);

            if (streamingsearchtask != null)
            {
                try
                {
                    // Awaiting the streaming search first is fine because the library search is
                    // already running.
                    var metatracks = await streamingsearchtask;

                    if (metatracks.IsSuccess)
                        foreach (var metatrack in metatracks.Value)
                        {
                            _meta_tracks.Add(metatrack.Value);
                            _meta_scores[metatrack.Value] = metatrack.Score;
                        }
                    else
                        Eldelin.Debug.WriteError("search service failed: " + metatracks);
                }
                catch (Exception e)
                {
                    Eldelin.Debug.WriteError("search service failed: " + e);
                }
            }

            //now wait for the library search task
            try
            {
                _library_results = await librarysearchtask;
            }
            catch (Exception e)
            {
                _library_results = null;
                Eldelin.Debug.WriteError("library search failed: " + e);
            }

            //make track sets using meta track and library search results, rescore and send
            var new_versions = await ComputeResults();

            // Results are published and the barrier written before the callback runs, so the
            // callback sees the new list.
            _trackversions.Replace(new_versions);
            WriteBarrier(false);

            cb_result(Status.Success);
            Log.WriteTrace($"[performance][internetradio] end-to-end search took {sw.ElapsedMilliseconds}ms");
        }

        public DataList<TrackLiteVersions> Tracks => _trackversions;

        public void Dispose()
        {
            // Clearing is posted to the object's thread, and the flag turns repeated Dispose calls
            // into no-ops.
            Post(() =>
                     {
                         if (_isdisposed)
                             return;
                         _isdisposed = true;
                         _trackversions.Clear();
                     });
        }
    }

    /// <summary>
    /// One rescoring document per track set. Its fields come from a representative track, which is
    /// the first library track if the set has one and otherwise the first track.
    /// </summary>
    public class RescoreTracksDocument
    {
        public RescoreTracksDocument(IEnumerable<TrackLite> tracks)
        {
            var tracksResult = tracks.ToList();

            // First throws on an empty sequence; sets built by BuildTrackSets always hold at least
            // one track.
            var tracksResultWithPerformance = tracksResult.FirstOrDefault(x => x is LibraryTrack) ?? tracksResult.First ();

            Tracks = tracksResult.ToArray();
            TrackId = tracksResultWithPerformance.TrackId.ToString();
            var titles = new List<string>() {
                tracksResultWithPerformance.Title
            };
            Title = titles;
            AlbumTitle = tracksResultWithPerformance.Album.Title;

            var composers = tracksResultWithPerformance.Credits.Where(x => x.Type == CreditType.Composer)
                .Select(x => x.Performer).Where(x => x.IsClassicalComposer).ToList();

            // Catalog numbers are parsed from the title only when a composer credit is a classical
            // composer, with their distinct names as context.
            if (composers.Count > 0)
            {
                var catalogNumberResults = CatalogNumberParser.Instance.Parse(tracksResultWithPerformance.Title, new CatalogNumberParseContext()
                {
                    ComposerNames = composers.Select(x => x.Name).Distinct().ToArray()
                });

                CatalogNumbers = catalogNumberResults
                    .Select(x => x.NormalizedForm).Distinct().ToList();

                ClassicalComposers = composers
                    .Select(x => x.Name).ToList();
            }

            // The work title is added as a second title, so a search can match either the track
            // title or the work title.
            if(!string.IsNullOrWhiteSpace(tracksResultWithPerformance.Performance?.Work?.Title))
            {
                titles.Add(tracksResultWithPerformance.Performance.Work.Title);
            }

            // Secondary performers exclude the album's main performer and list each name once.
            MainPerformer = tracksResultWithPerformance.Album.PerformedBy;
            SecondaryPerformers = tracksResultWithPerformance.Credits
                .Where(x =>
                       x.Type == CreditType.MainPerformer ||
                       x.Type == CreditType.Performer ||
                       x.Type == CreditType.Conductor)
                .Select(x => x.Performer.Name)
                .Concat(tracksResultWithPerformance.Album.MainPerformers.Select(x => x.Name))
                .Distinct()
                .Where(secondaryPerformerName => secondaryPerformerName != MainPerformer).ToArray();

            var avgAlbumPerf = tracksResultWithPerformance.Album?.MainPerformers?.Average(x => x.PerformerPopularity) ?? 0;

            // Sets with no library track keep LibraryBoost and FavoriteBoost at their default of
            // 0.
            if (tracksResultWithPerformance is LibraryTrack)
            {
                LibraryBoost = 2;
                if (((LibraryTrack) tracksResultWithPerformance).GetIsFavoriteAnyProfile())
                {
                    FavoriteBoost = 1;
                }
                else
                {
                    // A library track that is not a favourite in any profile gets a FavoriteBoost
                    // of 0.
                    FavoriteBoost = 0;
                }
            }
            
            // Adds the average popularity of the album's main performers to the highest track
            // popularity in the set, for example 0.4 + 0.5 = 0.9; a null sum becomes 0.
            Popularity = (avgAlbumPerf + tracksResult.Max(x => x.Popularity)) ?? 0;
        }

        public IEnumerable<string> CatalogNumbers { get; set; }

        public IList<TrackLite> Tracks { get; set; }

        public string TrackId { get; set; }

        public IEnumerable<string> Title { get; set; }

        public string AlbumTitle { get; set; }

        public string MainPerformer { get; set; }

        public IEnumerable<string> SecondaryPerformers { get; set; }

        public IEnumerable<string> ClassicalComposers { get; set; }

        /// <summary>
        /// Popularity, LibraryBoost and FavoriteBoost are marked with the Feature attribute, and
        /// Popularity passes 0.1 to it.
        /// </summary>
        [Feature(0.1)]
        public double Popularity { get; set; }

        [Feature()]
        public double LibraryBoost { get; set; }

        [Feature()]
        public double FavoriteBoost { get; set; }
    }

    /// <summary>
    /// Rescoring document for a playlist; ItemCountScore is its only Feature-marked property.
    /// </summary>
    public class RescorePlaylistDocument
    {
        public string Id { get; set; }

        public string Name { get; set; }

        [Feature()]
        public double ItemCountScore { get; set; }

        public Zalsabex.Broker.Api.Playlist Playlist { get; set; }
    }

    /// <summary>
    /// Rescoring document for a library tag; it has no Feature-marked properties.
    /// </summary>
    public class RescoreTagDocument
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public LibraryTag Tag { get; set; }
    }
}
