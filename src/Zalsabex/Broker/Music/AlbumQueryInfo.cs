/*
 * Builds facet statistics for a filtered album list: yes/no flag counts, plus histograms of values
 * such as genres, performers, formats, years and ratings. The constructor starts one live query
 * for the full criteria. For each facet the criteria filter on, it also starts a second live query
 * with that facet's own filter removed, so the facet still shows the values a user could switch
 * to; facets without such a filter reuse the main query. Each query's Changed event reruns
 * _Compute for just that query, which rebuilds only the facets tied to it, writes them into shared
 * lists and count fields, and fires Changed. The Get* methods answer on demand with one-shot
 * queries and post results back to the caller's context.
 */
namespace Zalsabex.Broker.Music {
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Concurrency;
using Zalsabex;
using BrokerApiProxy = Zalsabex.Broker.Api;

/// <summary>
/// Exposes the facet results through the broker API interface. Flag counts are read through the
/// SharedObject Read accessor, while the histogram properties hand out the SharedList fields
/// directly, which _Compute refills with Replace.
/// </summary>
public class AlbumQueryInfo : SharedObject<AlbumQueryInfo,MediaThread>, BrokerApiProxy.AlbumQueryInfo, IDisposable, IChanged<BrokerApiProxy.AlbumQueryInfo> {
    /// <summary>
    /// Each flag facet comes as a pair: the Is count plus the Not count equals the number of rows
    /// in the main query at its last compute. For example, 10 albums with 3 picks give 3 and 7.
    /// </summary>
    public int IsPickCount { get { return Read(self => self._ispickcount); } }
    public int NotIsPickCount { get { return Read(self => self._notispickcount); } }
    /// <summary>
    /// Read live from the main query's Count rather than a stored field, so it does not wait for
    /// _Compute.
    /// </summary>
    public int FilteredTotalCount { get { return Read(self => self._client_query.Count); } }
    public int IsMQACount { get { return Read(self => self._ismqacount); } }
    public int NotIsMQACount { get { return Read(self => self._notismqacount); } }
    public int IsLiveCount { get { return Read(self => self._islivecount); } }
    public int NotIsLiveCount { get { return Read(self => self._notislivecount); } }
    public int IsCompilationCount { get { return Read(self => self._iscompilationcount); } }
    public int NotIsCompilationCount { get { return Read(self => self._notiscompilationcount); } }
    public int IsBootlegCount { get { return Read(self => self._isbootlegcount); } }
    public int NotIsBootlegCount { get { return Read(self => self._notisbootlegcount); } }
    public int HasBackCoverCount { get { return Read(self => self._hasbackcovercount); } }
    public int NotHasBackCoverCount { get { return Read(self => self._nothasbackcovercount); } }
    public int HasLinerNotesCount { get { return Read(self => self._haslinernotescount); } }
    public int NotHasLinerNotesCount { get { return Read(self => self._nothaslinernotescount); } }
    public int HasAdditionalImagesCount { get { return Read(self => self._hasadditionalimagescount); } }
    public int NotHasAdditionalImagesCount { get { return Read(self => self._nothasadditionalimagescount); } }
    public int HasPdfCount { get { return Read(self => self._haspdfcount); } }
    public int NotHasPdfCount { get { return Read(self => self._nothaspdfcount); } }
    /// <summary>
    /// Histogram properties return the shared list objects themselves; the same instance stays in
    /// place across recomputes and only its contents are replaced.
    /// </summary>
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Int32>> Ratings { get { return _ratings; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Double>> LoudnessRange { get { return _loudness_range; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.AlbumType>> Types { get { return _types; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.ImageSize>> MainImageSizes { get { return _mainimagesizes; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.GenreLite>> ToplevelGenres { get { return _toplevelgenres; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.GenreLite>> AllGenres { get { return _allgenres; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Int32>> ImageCount { get { return _imagecount; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Int32>> MediaCount { get { return _mediacount; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Int32>> TrackCount { get { return _trackcount; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Int32>> SampleRate { get { return _samplerate; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Int32>> LossyBitRate { get { return _lossybitrate; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Int32>> BitsPerSample{ get { return _bitspersample; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<String>> ChannelLayout{ get { return _channellayout; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.FileFormat>> FileFormat{ get { return _fileformat; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<Int32>> Years { get { return _years; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<NullDate>> ImportDate { get { return _importdate; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<NullDate>> PlayDate { get { return _playdate; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.Location>> Locations { get { return _locations; } }
    /// <summary>
    /// Composers, Performers, Production and Labels hold at most 20 entries each, trimmed in
    /// _Compute; GetComposers, GetPerformers, GetProduction and GetLabels return untrimmed lists.
    /// </summary>
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>> Composers { get { return _firstcomposers; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>> Performers { get { return _firstperformers; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>> Production { get { return _firstproduction; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<BrokerApiProxy.TagLite>> Tags { get { return _tags; } }
    public BrokerApiProxy.DataList<BrokerApiProxy.HistogramItem<String>> Labels { get { return _firstlabels; } }

    /// <summary>
    /// Builds the composer histogram on demand, optionally narrowed by text. In Or mode the albums
    /// come from the full criteria and the selected composers seed the histogram as priority items.
    /// In any other mode the composer filters are removed from a clone, so the histogram covers
    /// albums reachable by changing the composer selection.
    /// </summary>
    public void GetComposers(String textfilter, Base.ResultCallback<IList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>>> cb_result) {
        Post(clientcx => {
            List<LibraryAlbum> rs;
            if (_criteria.ComposersMode == BrokerApiProxy.CriteriaMode.Or) {
                rs = _OneShotQuery(_criteria);
            } else {
                // Cloning leaves _criteria untouched; the constructor also passed that object to
                // the main query.
                var criteria2 = _criteria.Clone();
                criteria2.RequireComposers.Clear();
                criteria2.ExcludeComposers.Clear();
                rs = _OneShotQuery(criteria2);
            }

            // Null means no priority items; in Or mode the required and the excluded composers are
            // both passed as priority items.
            var histo = new HistogramHelper<BrokerApiProxy.PerformerLite>(_criteria.ComposersMode == BrokerApiProxy.CriteriaMode.Or ? _criteria.RequireComposers.Concat(_criteria.ExcludeComposers) : null);

            // Every call writes the mode, the selected composers and later the whole histogram to
            // the info log.
            Base.Log.WriteInfo("GetComposers " + _criteria.ComposersMode.ToString());
            foreach (var p in _criteria.RequireComposers.Concat(_criteria.ExcludeComposers)) {
                Base.Log.WriteInfo("    " + p);
            }
            foreach (var a in rs) {
                // Composer credits come from the album and from every track, so a performer
                // credited on several tracks appears several times in this sequence before
                // Distinct.
                var perfs =
                    a.Credits.Where(x => x.Type == BrokerApiProxy.CreditType.Composer)
                    .Select(x => x.Performer)
                    .Concat(a.Tracks.SelectMany(x => x.Credits.Where(y => y.Type == BrokerApiProxy.CreditType.Composer).Select(z => z.Performer)))
                    ;
                // Also takes the composers of each track's performed work; tracks whose
                // Performance is null are skipped.
                var comps =
                    a.Tracks.Select(x => x.Performance)
                    .Where(x => x != null)
                    .SelectMany(x => x.Work.Composers)
                    ;
                // Distinct makes each album count a composer once: one credited on the album, on 5
                // tracks and as work composer adds 1, as long as those entries compare equal.
                // Name-only entries are left out.
                foreach (var p in perfs.Concat(comps).Where(x => !x.IsNameOnly).Distinct()) {
                               histo.Add(p);
                }
            }

            Base.Log.WriteInfo("Histo");
            foreach (var x in histo) {
                Base.Log.WriteInfo($"    {x.Value} => {x.Count} (priority={x.IsPriority})");
            }
            // The filter result is tested for null below, and a null filter keeps every entry, so
            // the text filter is optional.
            var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
            // Values are cast to LibraryPerformer so they can be matched with the sort environment
            // _env; the list is not re-sorted here.
            var result = histo.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, (LibraryPerformer)x.Value, _env)).ToList();
            // The callback is posted to clientcx, the context handed in by Post, instead of being
            // called on the thread that built the list.
            clientcx.Post(() => cb_result(result));
        });
    }

    /// <summary>
    /// Same flow as GetComposers for producers. Only Producer credits whose role name passes
    /// IsNotableProductionRole count, taken from the album and its tracks.
    /// </summary>
    public void GetProduction(String textfilter, Base.ResultCallback<IList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>>> cb_result) {
        Post(clientcx => {
            List<LibraryAlbum> rs;
            if (_criteria.ProductionMode == BrokerApiProxy.CriteriaMode.Or) {
                rs = _OneShotQuery(_criteria);
            } else {
                var criteria2 = _criteria.Clone();
                criteria2.RequireProduction.Clear();
                criteria2.ExcludeProduction.Clear();
                rs = _OneShotQuery(criteria2);
            }
            var histo = new HistogramHelper<BrokerApiProxy.PerformerLite>(_criteria.ProductionMode == BrokerApiProxy.CriteriaMode.Or ? _criteria.RequireProduction.Concat(_criteria.ExcludeProduction) : null);
            foreach (var a in rs) {
                // Here the IsNameOnly test sits inside each credit filter before Select, rather
                // than after the sequence is built as in the composer and performer paths.
                var perfs = a.Credits.Where(x => !x.Performer.IsNameOnly && x.Type == BrokerApiProxy.CreditType.Producer && Zalsabex.Metadata.Credits.CreditUtil.IsNotableProductionRole(x.Role.Name)).Select(x => x.Performer).Concat(a.Tracks.SelectMany(x => x.Credits.Where(y => !y.Performer.IsNameOnly &&
                  y.Type == BrokerApiProxy.CreditType.Producer && Zalsabex.Metadata.Credits.CreditUtil.IsNotableProductionRole(y.Role.Name)).Select(z => z.Performer)));
                // Distinct so each album adds a producer at most once.
                foreach (var p in perfs.Distinct()) {
                    histo.Add(p);
                }
            }
            var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
            var result = histo.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, (LibraryPerformer)x.Value, _env)).ToList();
            clientcx.Post(() => cb_result(result));
        });
    }

    /// <summary>
    /// Same flow for performers: main performer, conductor, ensemble and Other credits from the
    /// album and its tracks, plus the album's MainPerformers list.
    /// </summary>
    public void GetPerformers(String textfilter, Base.ResultCallback<IList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>>> cb_result) {
        Post(clientcx => {
            List<LibraryAlbum> rs;
            if (_criteria.PerformersMode == BrokerApiProxy.CriteriaMode.Or) {
                rs = _OneShotQuery(_criteria);
            } else {
                var criteria2 = _criteria.Clone();
                criteria2.RequirePerformers.Clear();
                criteria2.ExcludePerformers.Clear();
                rs = _OneShotQuery(criteria2);
            }
            var histo = new HistogramHelper<BrokerApiProxy.PerformerLite>(_criteria.PerformersMode == BrokerApiProxy.CriteriaMode.Or ? _criteria.RequirePerformers.Concat(_criteria.ExcludePerformers) : null);
            foreach (var a in rs) {
                // The credit type test is written twice, once for album credits and once for track
                // credits; a type added to one should be added to the other to count both.
                var ps = a.Credits.Where(x => x.Type == BrokerApiProxy.CreditType.MainPerformer || x.Type == BrokerApiProxy.CreditType.Conductor || x.Type == BrokerApiProxy.CreditType.Ensemble || x.Type == BrokerApiProxy.CreditType.Other)
                  .Select(x => x.Performer)
                  .Concat(a.Tracks.SelectMany(x => x.Credits.Where(y => y.Type == BrokerApiProxy.CreditType.MainPerformer || y.Type == BrokerApiProxy.CreditType.Conductor || y.Type == BrokerApiProxy.CreditType.Ensemble || y.Type == BrokerApiProxy.CreditType.Other)
                  .Select(z => z.Performer))).Concat(a.MainPerformers);
                // Name-only performers are dropped, and each album counts a performer once.
                foreach (var p in ps.Where(x => !x.IsNameOnly).Distinct()) {
                               histo.Add(p);
                }
            }
            var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
            var result = histo.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, (LibraryPerformer)x.Value, _env)).ToList();
            clientcx.Post(() => cb_result(result));
        });
    }

    /// <summary>
    /// Builds the genre histogram on demand. In non-Or mode, both the genre-object and the
    /// genre-name filters are cleared in the clone; in Or mode the selected genre objects are the
    /// priority items.
    /// </summary>
    public void GetGenres(String textfilter, Base.ResultCallback<IList<BrokerApiProxy.HistogramItem<BrokerApiProxy.GenreLite>>> cb_result) {
        Post(clientcx => {
            List<LibraryAlbum> rs;
            if (_criteria.GenresMode == BrokerApiProxy.CriteriaMode.Or) {
                rs = _OneShotQuery(_criteria);
            } else {
                var criteria2 = _criteria.Clone();
                criteria2.RequireGenres.Clear();
                criteria2.ExcludeGenres.Clear();
                criteria2.RequireGenreObjects.Clear();
                criteria2.ExcludeGenreObjects.Clear();
                rs = _OneShotQuery(criteria2);
            }
            var histo = new HistogramHelper<BrokerApiProxy.GenreLite>(_criteria.GenresMode == BrokerApiProxy.CriteriaMode.Or ? _criteria.RequireGenreObjects.Concat(_criteria.ExcludeGenreObjects) : null);
            foreach (var a in rs) {
                // Each genre yielded by WithAncestry adds one; _Compute uses WithAncestry for
                // AllGenres too, so both paths count genres the same way.
                foreach (var g in a.Genres.WithAncestry()) {
                               histo.Add(g);
                }
            }
            var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
            // Genre names are matched as plain strings. Of the Get* methods, only this one sorts
            // its result, by count descending.
            var result = histo.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, x.Value.Name)).OrderByDescending(x => x.Count).ToList();

            clientcx.Post(() => cb_result(result));
        });
    }


    /// <summary>
    /// Unlike the other Get* methods, this always runs the full criteria, tag filters included,
    /// with no priority items. So it lists only tags found on albums that already match.
    /// </summary>
    public void GetTags(String textfilter, Base.ResultCallback<IList<BrokerApiProxy.HistogramItem<BrokerApiProxy.TagLite>>> cb_result) {
        Post(clientcx => {
            var rs = _OneShotQuery(_criteria);
            var histo = new HistogramHelper<BrokerApiProxy.TagLite>(null);
            foreach (var a in rs) {
                // Every tag on an album adds one.
                foreach (var t in a.Tags) {
                               histo.Add(t);
                }
            }
            var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
            // Values are cast to LibraryTag for matching.
            var result = histo.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, (LibraryTag)x.Value)).ToList();
            clientcx.Post(() => cb_result(result));
        });
    }

    /// <summary>
    /// Histogram of label names, keyed by string. In Or mode the selected label names are priority
    /// items; otherwise the label filters are cleared in a clone.
    /// </summary>
    public void GetLabels(String textfilter, Base.ResultCallback<IList<BrokerApiProxy.HistogramItem<String>>> cb_result) {
        Post(clientcx => {
            List<LibraryAlbum> rs;
            if (_criteria.LabelsMode == BrokerApiProxy.CriteriaMode.Or) {
                rs = _OneShotQuery(_criteria);
            } else {
                var criteria2 = _criteria.Clone();
                criteria2.RequireLabels.Clear();
                criteria2.ExcludeLabels.Clear();
                rs = _OneShotQuery(criteria2);
            }
            var histo = new HistogramHelper<String>(_criteria.LabelsMode == BrokerApiProxy.CriteriaMode.Or ? _criteria.RequireLabels.Concat(_criteria.ExcludeLabels) : null);
            foreach (var a in rs) {
                // Each label entry adds one by name, with no per-album Distinct as in the
                // performer paths.
                foreach (var l in a.Labels) {
                               histo.Add(l.Name);
                }
            }
            var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
            var result = histo.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, x.Value)).ToList();
            clientcx.Post(() => cb_result(result));
        });
    }



    /// <summary>
    /// Creates the histogram the first time a facet is needed in a pass and returns it. Priority
    /// items are used only at creation; a later call with other items keeps the first histogram.
    /// </summary>
    private HistogramHelper<TItem> _Ensure<TItem>(ref HistogramHelper<TItem> x, IEnumerable<TItem> priorityitems = null) {
        if (x == null) {
            x = new HistogramHelper<TItem>(priorityitems);
        }
        return x;
    }
    /// <summary>
    /// Recomputes only the facets whose query field refers to the given query. When several fields
    /// share _client_query, one pass fills all of them; a separate facet query fills only its own
    /// facet. Local histograms and counters start as null, and null at the end means the facet was
    /// not part of this pass, so its shared list or count field keeps its earlier value.
    /// </summary>
    private void _Compute(BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> query) {
        PT.Start("[albumqueryinfo] computing query");
        WriteBarrier(false);
        // A histogram still null after the setup checks below is skipped in the row loop and in
        // publishing.
        HistogramHelper<BrokerApiProxy.Location> locations_histogram = null;
        HistogramHelper<Int32> samplerate_histogram = null;
        HistogramHelper<Int32> lossybitrate_histogram = null;
        HistogramHelper<Int32> bitspersample_histogram = null;
        HistogramHelper<String> channellayout_histogram = null;
        HistogramHelper<BrokerApiProxy.FileFormat> fileformat_histogram = null;
        HistogramHelper<BrokerApiProxy.AlbumType> types_histogram = null;
        HistogramHelper<Int32> ratings = null;
        HistogramHelper<Int32> trackcount_histogram = null;
        HistogramHelper<Int32> mediacount_histogram = null;
        HistogramHelper<Int32> imagecount_histogram = null;
        HistogramHelper<Int32> years_histogram = null;
        HistogramHelper<NullDate> importdate_histogram = null;
        HistogramHelper<NullDate> playdate_histogram = null;
        // default for int? is null, not 0. Lifted ++ on null stays null, which is why the counters
        // are set to 0 before the loop on the main query's pass.
        int? ispickcount = default;
        int? notispickcount = default;
        int? iscompilationcount = default;
        int? notiscompilationcount = default;
        int? islivecount = default;
        int? notislivecount = default;
        int? ismqacount = default;
        int? notismqacount = default;
        int? isbootlegcount = default;
        int? notisbootlegcount = default;
        int? hasbackcovercount = default;
        int? nothasbackcovercount = default;
        int? haspdfcount = default;
        int? nothaspdfcount = default;
        int? hasadditionalimagescount = default;
        int? nothasadditionalimagescount = default;
        int? haslinernotescount = default;
        int? nothaslinernotescount = default;
        HistogramHelper<BrokerApiProxy.ImageSize> mainimagesizes_histogram = null;
        // Two declarations share this line: the all-genres and the top-level-genres histograms.
        HistogramHelper<BrokerApiProxy.GenreLite> allgenres_histogram = null;              HistogramHelper<BrokerApiProxy.GenreLite> toplevelgenres_histogram = null;
        HistogramHelper<double> loudness_range_histogram = null;
        HistogramHelper<BrokerApiProxy.PerformerLite> firstcomposers_histogram = null;
        HistogramHelper<BrokerApiProxy.PerformerLite> firstperformers_histogram = null;
        HistogramHelper<BrokerApiProxy.PerformerLite> firstproduction_histogram = null;
        HistogramHelper<BrokerApiProxy.TagLite> tags_histogram = null;
        HistogramHelper<String> firstlabels_histogram = null;
        // Maps each storage location id to its API location so tracks can be matched by
        // StorageBackendId; ToDictionary throws if two locations share an id.
        var local_by_key = _library.State.Locations.Locations.ToDictionary(x => x.LocationId, x => (BrokerApiProxy.Location)x);
        // Each facet gets a histogram only when this pass is for the query assigned to that facet.
        if (_locations_query == query) {
            _Ensure(ref locations_histogram);
        }
        if (_bitspersample_query == query) {
            _Ensure(ref bitspersample_histogram);
        }
        if (_channellayout_query == query) {
            _Ensure(ref channellayout_histogram);
        }
        if (_samplerate_query == query) {
            _Ensure(ref samplerate_histogram);
        }
        if (_lossybitrate_query == query) {
            _Ensure(ref lossybitrate_histogram);
        }
        if (_fileformat_query == query) {
            _Ensure(ref fileformat_histogram);
        }
        if (_types_query == query) {
            _Ensure(ref types_histogram);
        }
        // Track, media and image counts, years, dates, ratings, image sizes and loudness range
        // have no filter-removed query, so they are filled only from the main query.
        if (_client_query == query) {
            _Ensure(ref trackcount_histogram);
        }
        if (_client_query == query) {
            _Ensure(ref mediacount_histogram);
        }
        if (_client_query == query) {
            _Ensure(ref imagecount_histogram);
        }
        if (_client_query == query) {
            _Ensure(ref years_histogram);
        }
        if (_client_query == query) {
            _Ensure(ref playdate_histogram);
        }
        if (_client_query == query) {
            _Ensure(ref importdate_histogram);
        }
        if (_client_query == query) {
            _Ensure(ref ratings);
        }
        if (_client_query == query) {
            _Ensure(ref mainimagesizes_histogram);
        }
        if (_client_query == query) {
            _Ensure(ref loudness_range_histogram);
        }
        // The counters become 0 only on the main query's pass; on other passes they stay null and
        // the stored counts are left alone.
        if (_client_query == query) {
            ispickcount = 0;
            notispickcount = 0;
        }
        if (_client_query == query) {
            ismqacount = 0;
            notismqacount = 0;
        }
        if (_client_query == query) {
            islivecount = 0;
            notislivecount = 0;
        }
        if (_client_query == query) {
            iscompilationcount = 0;
            notiscompilationcount = 0;
        }
        if (_client_query == query) {
            isbootlegcount = 0;
            notisbootlegcount = 0;
        }
        if (_client_query == query) {
            hasbackcovercount = 0;
            nothasbackcovercount = 0;
        }
        if (_client_query == query) {
            haspdfcount = 0;
            nothaspdfcount = 0;
        }
        if (_client_query == query) {
            hasadditionalimagescount = 0;
            nothasadditionalimagescount = 0;
        }
        if (_client_query == query) {
            haslinernotescount = 0;
            nothaslinernotescount = 0;
        }
        if (_tags_query == query) {
            _Ensure(ref tags_histogram);
        }
        // In Or mode the selected composers, required and excluded, seed the histogram as priority
        // items. Performers, production and labels below follow the same pattern.
        if (_composers_query == query) {
            _Ensure(ref firstcomposers_histogram, _criteria.ComposersMode == BrokerApiProxy.CriteriaMode.Or 
                ? _criteria.RequireComposers.Concat(_criteria.ExcludeComposers) 
                : null);
        }
        if (_performers_query == query) {
            _Ensure(ref firstperformers_histogram, _criteria.PerformersMode == BrokerApiProxy.CriteriaMode.Or ? _criteria.RequirePerformers.Concat(_criteria.ExcludePerformers) : null);
        }
        if (_production_query == query) {
            _Ensure(ref firstproduction_histogram, _criteria.ProductionMode == BrokerApiProxy.CriteriaMode.Or ? _criteria.RequireProduction.Concat(_criteria.ExcludeProduction) : null);
        }
        if (_labels_query == query) {
            _Ensure(ref firstlabels_histogram, _criteria.LabelsMode == BrokerApiProxy.CriteriaMode.Or ? _criteria.RequireLabels.Concat(_criteria.ExcludeLabels) : null);
        }
        // Both genre histograms take the same priority genres from _PriorityGenres, which is null
        // outside Or mode.
        if (_genres_query == query) {
            _Ensure(ref allgenres_histogram, _PriorityGenres());
            _Ensure(ref toplevelgenres_histogram, _PriorityGenres());
        }
        // One walk over the query's rows feeds every histogram enabled above, with each row cast
        // to LibraryAlbum.
        foreach (var row in query) {
            var a = (LibraryAlbum)row;
            // The HashSet makes each album count once per location however many of its tracks are
            // stored there. For example, 12 tracks on one backend and 2 on another add 1 to each
            // location. Tracks whose backend id is not a known location are skipped.
            if (_locations_query == query) {
                var local_locs = new HashSet<BrokerApiProxy.Location>();
                foreach (var s in a.Tracks.Where(track => local_by_key.ContainsKey(track.StorageBackendId))) {
                    local_locs.Add(local_by_key[s.StorageBackendId]);
                }
                foreach (var loc in local_locs) {
                    locations_histogram.Add(loc);
                }
            }
            // Top-level genres come from GetToplevelGenres and all genres from WithAncestry; the
            // two lists are counted independently from the same album.
            if (_genres_query == query) {
                foreach(var g in a.GetToplevelGenres()) {
                    toplevelgenres_histogram.Add(g);
                }
                foreach (var g in a.Genres.WithAncestry()) {
                    allgenres_histogram.Add(g);
                }
            }
            // Composers, performers and production here come from the album's own getters rather
            // than the credit walks in the Get* methods; name-only entries are skipped.
            if (_composers_query == query) {
                var comps = a.GetComposers();
                foreach (var p in comps.Where(x => !x.IsNameOnly)) {
                    firstcomposers_histogram.Add(p);
                }
            }
            if (_performers_query == query) {
                var perfs = a.GetPerformers();
                foreach (var p in perfs.Where(x => !x.IsNameOnly)) {
                    firstperformers_histogram.Add(p);
                }
            }
            if (_production_query == query) {
                var prodits = a.GetProduction();
                foreach (var p in prodits.Where(x => !x.IsNameOnly)) {
                    firstproduction_histogram.Add(p);
                }
            }
            // Label names and tags each add one per entry on the album.
            if (_labels_query == query) {
                foreach (var l in a.Labels) {
                    firstlabels_histogram.Add(l.Name);
                }
            }
            if (_tags_query == query) {
                foreach (var l in a.Tags) {
                    tags_histogram.Add(l);
                }
            }
            // One entry per album in each count histogram. For example, an album with 2 media and
            // 24 tracks adds to 2 in MediaCount and 24 in TrackCount.
            if (_client_query == query) {
                imagecount_histogram.Add(a.ImageCount);
                mediacount_histogram.Add(a.MediaCount.Value);
                trackcount_histogram.Add(a.Tracks.Count);
            }
            // Values are made distinct per album. An album with tracks at 44100, 44100 and 96000
            // adds one to 44100 and one to 96000; tracks without a value add nothing. Bit rate and
            // bits per sample below work the same way.
            if (_samplerate_query == query) {
                foreach (var i in a.Tracks.Where(x => x.SampleRate.HasValue).Select(x => x.SampleRate.Value).Distinct()) {
                    samplerate_histogram.Add(i);
                }
            }
            if (_lossybitrate_query == query) {
                foreach (var i in a.Tracks.Where(x => x.LossyBitRate.HasValue).Select(x => x.LossyBitRate.Value).Distinct()) {
                    lossybitrate_histogram.Add(i);
                }
            }
            if (_bitspersample_query == query) {
                foreach (var i in a.Tracks.Where(x => x.BitsPerSample.HasValue).Select(x => x.BitsPerSample.Value).Distinct()) {
                    bitspersample_histogram.Add(i);
                }
            }
            // Layouts are turned into display strings first, so layouts with the same text count
            // as one. Every track contributes here, with no HasValue check.
            if (_channellayout_query == query) {
                foreach (var s in a.Tracks.Select(x => Zalsabex.Audio.StreamChannelLayoutUtils.ToDisplayString(x.ChannelLayout)).Distinct()) {
                    channellayout_histogram.Add(s);
                }
            }
            // Tracks from a streaming service are skipped in the track loop. Instead, when the
            // album's own content source is a service, the album adds one file format derived from
            // that source.
            if (_fileformat_query == query) {
                foreach (var f in a.Tracks.Where(x => x.FileFormat.HasValue && !Zalsabex.Broker.Api.Utils.IsServiceMedia(x.ContentSource)).Select(x => x.ApiFileFormat.Value).Distinct()) {
                    fileformat_histogram.Add(f);
                }
                if (Zalsabex.Broker.Api.Utils.IsServiceMedia(a.ContentSource)) {
                    fileformat_histogram.Add(Zalsabex.Broker.Api.Utils.StreamingSourceToFileFormat(a.ContentSource));
                }
            }
            // The year comes from the date picked by the criteria's ordering preference; albums
            // without such a date are left out of Years.
            if (_client_query == query) {
                var release_date = a.GetDate(_criteria.Ordering.AlbumDatePreference);
                if (release_date.HasValue) {
                    years_histogram.Add(release_date.Year);
                }
            }
            // Last play date for the current profile; albums with none are left out of PlayDate.
            if (_client_query == query) {
                var d = a.GetLastPlayAggregated(_profileidguid);
                if (d != null) {
                    playdate_histogram.Add(new NullDate(d.Value));
                }
            }
            // ImportDate is read from the query row itself, not from the cast album variable.
            if (_client_query == query) {
                var d = row.ImportDate;
                if (d != null) {
                    importdate_histogram.Add(new NullDate(d.Value));
                }
            }
            // The profile's own rating is used when present, otherwise the album's Rating, so
            // every album adds exactly one rating entry.
            if (_client_query == query) {
                ratings.Add(a.GetRating(_profileidguid) ?? a.Rating);
            }
            // Each flag adds to exactly one of its two counters per album, which keeps each pair's
            // sum equal to the row count.
            if (_client_query == query) {
                if (a.IsPick) ispickcount++;
                else notispickcount++;
            }
            // An album counts as MQA when its MQASampleRate is set.
            if (_client_query == query) {
                if (a.MQASampleRate != null) ismqacount++;
                else notismqacount++;
            }
            // An album counts as live if it or any one of its tracks is marked live.
            if (_client_query == query) {
                if (a.IsLive
                     || a.Tracks.Any(x => x.IsLive)) islivecount++;
                else notislivecount++;
            }
            if (_client_query == query) {
                if (a.IsCompilation) iscompilationcount++;
                else notiscompilationcount++;
            }
            if (_client_query == query) {
                if (a.IsBootleg) isbootlegcount++;
                else notisbootlegcount++;
            }
            if (_client_query == query) {
                if (a.HasBackCover) hasbackcovercount++;
                else nothasbackcovercount++;
            }
            if (_client_query == query) {
                if (a.HasLinerNotes) haslinernotescount++;
                else nothaslinernotescount++;
            }
            if (_client_query == query) {
                if (a.HasAdditionalImages) hasadditionalimagescount++;
                else nothasadditionalimagescount++;
            }
            if (_client_query == query) {
                if (a.HasPdf) haspdfcount++;
                else nothaspdfcount++;
            }
            // Album type is counted only on the pass for _types_query, the same test that created
            // types_histogram above.
            if (query == _types_query)
            {
              types_histogram.Add(a.Type);
            }
            // Only albums with a main image whose Size has a value are counted; the is { } x
            // pattern unwraps the nullable.
            if (_client_query == query && a.MainImage != null) {
                if (a.MainImage.Size is { } x) mainimagesizes_histogram.Add(x);
            }
            if (_client_query == query) {
                // Loudness range is rounded to a whole number before counting. Math.Round rounds
                // halves to even, so 7.5 and 8.5 both give 8, while 7.6 gives 8.
                if (a.LoudnessRange is { } x) loudness_range_histogram.Add(Math.Round(x));
            }
        }
        // Publishing step: each histogram built in this pass replaces its shared list's contents,
        // and lists whose histogram is null keep their contents.
        if (locations_histogram != null) {
            // Sorted by count descending, ties broken by name.
            _locations.Replace(locations_histogram.OrderByDescending(x => x.Count).ThenBy(x => x.Value.Name));
        }
        if (toplevelgenres_histogram != null) {
            _toplevelgenres.Replace(toplevelgenres_histogram.OrderByDescending(x => x.Count).ThenBy(x => x.Value.Name));
        }
        if (allgenres_histogram != null) {
            _allgenres.Replace(allgenres_histogram.OrderByDescending(x => x.Count).ThenBy(x => x.Value.Name));
        }
        // Ratings, loudness range, years, item counts and dates are published in the histogram's
        // own order, without sorting here.
        if (ratings != null) {
            _ratings.Replace(ratings);
        }
        if (loudness_range_histogram != null) {
            _loudness_range.Replace(loudness_range_histogram);
        }
        if (years_histogram != null) {
            _years.Replace(years_histogram);
        }
        if (imagecount_histogram != null) {
            _imagecount.Replace(imagecount_histogram);
        }
        if (mediacount_histogram != null) {
            _mediacount.Replace(mediacount_histogram);
        }
        if (trackcount_histogram != null) {
            _trackcount.Replace(trackcount_histogram);
        }
        if (samplerate_histogram != null) {
            // Sample rate, bit rate, bits per sample and channel layout are sorted by value
            // ascending, so 44100 comes before 96000.
            _samplerate.Replace(samplerate_histogram.OrderBy(x => x.Value));
        }
        if (lossybitrate_histogram != null) {
            _lossybitrate.Replace(lossybitrate_histogram.OrderBy(x => x.Value));
        }
        if (bitspersample_histogram != null) {
            _bitspersample.Replace(bitspersample_histogram.OrderBy(x => x.Value));
        }
        if (channellayout_histogram != null) {
            _channellayout.Replace(channellayout_histogram.OrderBy(x => x.Value));
        }
        if (fileformat_histogram != null) {
            // File formats, and album types further down, sort by count and then by the enum
            // value.
            _fileformat.Replace(fileformat_histogram.OrderByDescending(x => x.Count).ThenBy(x => x.Value));
        }
        if (importdate_histogram != null) {
            _importdate.Replace(importdate_histogram);
        }
        if (playdate_histogram != null) {
            _playdate.Replace(playdate_histogram);
        }
        // Counters are written only when computed in this pass; on passes for other queries the
        // earlier values remain.
        if (ispickcount != null) {
            _ispickcount = ispickcount.Value;
        }
        if (notispickcount != null) {
            _notispickcount = notispickcount.Value;
        }
        if (ismqacount != null) {
            _ismqacount = ismqacount.Value;
        }
        if (notismqacount != null) {
            _notismqacount = notismqacount.Value;
        }
        if (islivecount != null) {
            _islivecount = islivecount.Value;
        }
        if (notislivecount != null) {
            _notislivecount = notislivecount.Value;
        }
        if (iscompilationcount != null) {
            _iscompilationcount = iscompilationcount.Value;
        }
        if (notiscompilationcount != null) {
            _notiscompilationcount = notiscompilationcount.Value;
        }
        if (isbootlegcount != null) {
            _isbootlegcount = isbootlegcount.Value;
        }
        if (notisbootlegcount != null) {
            _notisbootlegcount = notisbootlegcount.Value;
        }
        if (types_histogram != null) {
            _types.Replace(types_histogram.OrderByDescending(x => x.Count).ThenBy(x => x.Value));
        }
        if (mainimagesizes_histogram != null) {
            _mainimagesizes.Replace(mainimagesizes_histogram);
        }
        if (haslinernotescount != null) {
            _haslinernotescount = haslinernotescount.Value;
        }
        if (nothaslinernotescount != null) {
            _nothaslinernotescount = nothaslinernotescount.Value;
        }
        if (hasbackcovercount != null) {
            _hasbackcovercount = hasbackcovercount.Value;
        }
        if (nothasbackcovercount != null) {
            _nothasbackcovercount = nothasbackcovercount.Value;
        }
        if (haspdfcount != null) {
            _haspdfcount = haspdfcount.Value;
        }
        if (nothaspdfcount != null) {
            _nothaspdfcount = nothaspdfcount.Value;
        }
        if (hasadditionalimagescount != null) {
            _hasadditionalimagescount = hasadditionalimagescount.Value;
        }
        if (nothasadditionalimagescount != null) {
            _nothasadditionalimagescount = nothasadditionalimagescount.Value;
        }
        if (firstcomposers_histogram != null) {
            // Zero-count entries are dropped, the rest sorted by count then name, and only the
            // first 20 kept, so 25 composers leave the 20 most frequent. Performers, production
            // and labels follow the same rule.
            _firstcomposers.Replace(firstcomposers_histogram.Where(x => x.Count > 0).OrderByDescending(x => x.Count).ThenBy(x => x.Value.Name).Take(20));
        }
        if (firstperformers_histogram != null) {
            _firstperformers.Replace(firstperformers_histogram.Where(x => x.Count > 0).OrderByDescending(x => x.Count).ThenBy(x => x.Value.Name).Take(20));
        }
        if (firstproduction_histogram != null) {
            _firstproduction.Replace(firstproduction_histogram.Where(x => x.Count > 0).OrderByDescending(x => x.Count).ThenBy(x => x.Value.Name).Take(20));
        }
        if (firstlabels_histogram != null) {
            _firstlabels.Replace(firstlabels_histogram.Where(x => x.Count > 0).OrderByDescending(x => x.Count).ThenBy(x => x.Value).Take(20));
        }

        if (tags_histogram != null) {
            // Tags also drop zero-count entries, after sorting, but are not limited to 20.
            _tags.Replace(tags_histogram.OrderByDescending(x => x.Count).ThenBy(x => x.Value.Name).Where(x => x.Count > 0));
        }
        // Fires Changed at the end of each compute; the handler in _Query and the constructor each
        // call OnChanged once more after _Compute returns.
        OnChanged();
        PT.End();
    }
    /// <summary>
    /// Runs a one-off query for the Get* methods; the result is a plain list that is not registered
    /// with the query manager or watched.
    /// </summary>
    private List<LibraryAlbum> _OneShotQuery(BrokerApiProxy.AlbumQueryCriteria criteria) {
        return new LibraryAlbumFocusQuery(_library, _profileid, criteria).Perform();
    }
    /// <summary>
    /// Creates a live query, registers it with the library's query manager, records it in _queries
    /// for the first compute and Dispose, and subscribes to its Changed event.
    /// </summary>
    private Query<LibraryAlbum, BrokerApiProxy.AlbumLite, MediaThread> _Query(BrokerApiProxy.AlbumQueryCriteria criteria) {
        var qc = new LibraryAlbumFocusQuery(_library, _profileid, criteria);

        // The query is bound to the current owner token of the MediaThread shared state at
        // creation.
        var query = new Query<LibraryAlbum, BrokerApiProxy.AlbumLite, MediaThread>(qc, SharedState<MediaThread>.CurrentOwnerToken);
        _library.QueryManager.Manage(query);
        _queries.Add(query);
        ((BrokerApiProxy.Query<BrokerApiProxy.AlbumLite>)query).Changed += b => {
            WriteBarrier(false);
            _Compute(query);
            OnChanged();
        };
        return query;
    }

    /// <summary>
    /// In Or mode, returns the names of the selected genre objects plus the name-based genre
    /// criteria, resolved through the library. In any other mode it returns null, meaning no
    /// priority items.
    /// </summary>
    private IEnumerable<LibraryGenre> _PriorityGenres() {
        if (_criteria.GenresMode != BrokerApiProxy.CriteriaMode.Or) {
            return null;
        }
        return _library.GetGenres(_criteria.RequireGenreObjects.Concat(_criteria.ExcludeGenreObjects).Select(x => x.Name).Concat(_criteria.RequireGenres).Concat(_criteria.ExcludeGenres));
    }
    /// <summary>
    /// Every live query this object created, the main query first; used for the first compute in
    /// the constructor and for Dispose.
    /// </summary>
    private readonly List<BrokerApiProxy.Query<BrokerApiProxy.AlbumLite>> _queries = new List<BrokerApiProxy.Query<BrokerApiProxy.AlbumLite>>();
    /// <summary>
    /// Published facet results; these instances are never reassigned, only refilled by Replace in
    /// _Compute.
    /// </summary>
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.Location>> _locations = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.Location>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.GenreLite>> _toplevelgenres = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.GenreLite>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.GenreLite>> _allgenres = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.GenreLite>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Int32>> _imagecount = new SharedList<BrokerApiProxy.HistogramItem<Int32>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Int32>> _mediacount = new SharedList<BrokerApiProxy.HistogramItem<Int32>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Int32>> _trackcount = new SharedList<BrokerApiProxy.HistogramItem<Int32>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Int32>> _samplerate = new SharedList<BrokerApiProxy.HistogramItem<Int32>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Int32>> _lossybitrate = new SharedList<BrokerApiProxy.HistogramItem<Int32>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Int32>> _bitspersample = new SharedList<BrokerApiProxy.HistogramItem<Int32>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<String>> _channellayout = new SharedList<BrokerApiProxy.HistogramItem<String>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.FileFormat>> _fileformat = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.FileFormat>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<NullDate>> _importdate = new SharedList<BrokerApiProxy.HistogramItem<NullDate>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<NullDate>> _playdate = new SharedList<BrokerApiProxy.HistogramItem<NullDate>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Int32>> _years = new SharedList<BrokerApiProxy.HistogramItem<Int32>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.AlbumType>> _types = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.AlbumType>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.ImageSize>> _mainimagesizes = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.ImageSize>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Int32>> _ratings = new SharedList<BrokerApiProxy.HistogramItem<Int32>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<Double>> _loudness_range = new SharedList<BrokerApiProxy.HistogramItem<Double>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>> _firstcomposers = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>> _firstperformers = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>> _firstproduction = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.PerformerLite>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.TagLite>> _tags = new SharedList<BrokerApiProxy.HistogramItem<BrokerApiProxy.TagLite>>();
    private readonly SharedList<BrokerApiProxy.HistogramItem<String>> _firstlabels = new SharedList<BrokerApiProxy.HistogramItem<String>>();
    private readonly Library _library;
    private readonly Sooid _profileid;
    /// <summary>
    /// Profile id as a Guid, used to look up per-profile ratings and last play dates.
    /// </summary>
    private readonly Guid _profileidguid;
    /// <summary>
    /// The criteria as given; the Get* methods and _Compute read its modes and selections at call
    /// time.
    /// </summary>
    private readonly BrokerApiProxy.AlbumQueryCriteria _criteria;
    /// <summary>
    /// Sort environment used when matching performer values against a text filter.
    /// </summary>
    private readonly SortEnv _env;
    /// <summary>
    /// Last computed flag counts, written only by _Compute on the main query's pass.
    /// </summary>
    private int _ispickcount;
    private int _notispickcount;
    private int _ismqacount;
    private int _notismqacount;
    private int _islivecount;
    private int _notislivecount;
    private int _iscompilationcount;
    private int _notiscompilationcount;
    private int _isbootlegcount;
    private int _notisbootlegcount;
    private int _hasbackcovercount;
    private int _nothasbackcovercount;
    private int _haslinernotescount;
    private int _nothaslinernotescount;
    private int _hasadditionalimagescount;
    private int _nothasadditionalimagescount;
    private int _haspdfcount;
    private int _nothaspdfcount;
    /// <summary>
    /// The live query over the full criteria; it backs FilteredTotalCount and every facet without a
    /// query of its own.
    /// </summary>
    private Query<LibraryAlbum, BrokerApiProxy.AlbumLite, MediaThread> _client_query;
    /// <summary>
    /// Per-facet queries: each is either a separate query with that facet's filter removed or the
    /// same object as _client_query. _Compute compares by reference to choose which facets to
    /// refresh.
    /// </summary>
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _locations_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _bitspersample_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _channellayout_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _samplerate_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _lossybitrate_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _fileformat_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _types_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _composers_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _performers_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _production_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _labels_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _genres_query;
    private BrokerApiProxy.Query<BrokerApiProxy.AlbumLite> _tags_query;

    /// <summary>
    /// Sets up the main query, then a filter-removed query for each facet that needs one, then
    /// computes every query once and fires Changed.
    /// </summary>
    public AlbumQueryInfo(Library library, Sooid profileid, BrokerApiProxy.AlbumQueryCriteria criteria) {
        _library = library;
        _profileid = profileid;
        _profileidguid = profileid.ToProfileGuid();
        _criteria = criteria;
        // The environment needs _library and the criteria's language preferences, so it is built
        // after those are set.
        _env = new SortEnv { Library = _library, LanguagePreferences = _criteria.LanguagePreferences };
        // The main query is created first so every facet can fall back to it.
        _client_query = _Query(criteria);
        // Genre facet in And mode: when genre objects are selected, only the object lists are
        // cleared. The name lists are cleared only when no objects are selected. Other modes reuse
        // the main query and rely on priority genres.
        if ((criteria.RequireGenreObjects.Count > 0 || criteria.ExcludeGenreObjects.Count > 0) && criteria.GenresMode == BrokerApiProxy.CriteriaMode.And) {
            var criteria2 = criteria.Clone();
            criteria2.RequireGenreObjects.Clear();
            criteria2.ExcludeGenreObjects.Clear();
            _genres_query = _Query(criteria2);
        } else if ((criteria.RequireGenres.Count > 0 || criteria.ExcludeGenres.Count > 0) && criteria.GenresMode == BrokerApiProxy.CriteriaMode.And) {
            var criteria2 = criteria.Clone();
            criteria2.RequireGenres.Clear();
            criteria2.ExcludeGenres.Clear();
            _genres_query = _Query(criteria2);
        } else {
            _genres_query = _client_query;
        }
        // Labels, performers, production and composers follow one rule: a separate query only in
        // And mode and only with a selection or exclusion present.
        if ((criteria.RequireLabels.Count > 0 || criteria.ExcludeLabels.Count > 0) && criteria.LabelsMode == BrokerApiProxy.CriteriaMode.And) {
            var criteria2 = criteria.Clone();
            criteria2.RequireLabels.Clear();
            criteria2.ExcludeLabels.Clear();
            _labels_query = _Query(criteria2);
        } else {
            _labels_query = _client_query;
        }
        if ((criteria.RequirePerformers.Count > 0 || criteria.ExcludePerformers.Count > 0) && criteria.PerformersMode == BrokerApiProxy.CriteriaMode.And) {
            var criteria2 = criteria.Clone();
            criteria2.RequirePerformers.Clear();
            criteria2.ExcludePerformers.Clear();
            _performers_query = _Query(criteria2);
        } else {
            _performers_query = _client_query;
        }
        if ((criteria.RequireProduction.Count > 0 || criteria.ExcludeProduction.Count > 0) && criteria.ProductionMode == BrokerApiProxy.CriteriaMode.And) {
            var criteria2 = criteria.Clone();
            criteria2.RequireProduction.Clear();
            criteria2.ExcludeProduction.Clear();
            _production_query = _Query(criteria2);
        } else {
            _production_query = _client_query;
        }
        if ((criteria.RequireComposers.Count > 0 || criteria.ExcludeComposers.Count > 0) && criteria.ComposersMode == BrokerApiProxy.CriteriaMode.And) {
            var criteria2 = criteria.Clone();
            criteria2.RequireComposers.Clear();
            criteria2.ExcludeComposers.Clear();
            _composers_query = _Query(criteria2);
        } else {
            _composers_query = _client_query;
        }
        // Tags, locations, sample rates, lossy bit rates, bits per sample, channel layouts, file
        // formats and types get a separate query whenever they are filtered, in any mode.
        if (criteria.RequireTags.Count > 0 || criteria.ExcludeTags.Count > 0) {
            var criteria2 = criteria.Clone();
            criteria2.RequireTags.Clear();
            criteria2.ExcludeTags.Clear();
            _tags_query = _Query(criteria2);
        } else {
            _tags_query = _client_query;
        }
        if (criteria.RequireLocations.Count > 0 || criteria.ExcludeLocations.Count > 0) {
            var criteria2 = criteria.Clone();
            criteria2.RequireLocations.Clear();
            criteria2.ExcludeLocations.Clear();
            _locations_query = _Query(criteria2);
        } else {
            _locations_query = _client_query;
        }
        if (criteria.RequireSampleRates.Count > 0 || criteria.ExcludeSampleRates.Count > 0) {
            var criteria2 = criteria.Clone();
            criteria2.RequireSampleRates.Clear();
            criteria2.ExcludeSampleRates.Clear();
            _samplerate_query = _Query(criteria2);
        } else {
            _samplerate_query = _client_query;
        }
        // Lossy bit rate is filtered by a range rather than lists, so both bounds are reset to
        // their default to remove it.
        if (criteria.MinLossyBitRate != null || criteria.MaxLossyBitRate != null) {
            var criteria2 = criteria.Clone();
            criteria2.MinLossyBitRate = default;
            criteria2.MaxLossyBitRate = default;
            _lossybitrate_query = _Query(criteria2);
        } else {
            _lossybitrate_query = _client_query;
        }
        if (criteria.RequireBitsPerSample.Count > 0 || criteria.ExcludeBitsPerSample.Count > 0) {
            var criteria2 = criteria.Clone();
            criteria2.RequireBitsPerSample.Clear();
            criteria2.ExcludeBitsPerSample.Clear();
            _bitspersample_query = _Query(criteria2);
        } else {
            _bitspersample_query = _client_query;
        }
        if (criteria.RequireChannelLayout.Count > 0 || criteria.ExcludeChannelLayout.Count > 0) {
            var criteria2 = criteria.Clone();
            criteria2.RequireChannelLayout.Clear();
            criteria2.ExcludeChannelLayout.Clear();
            _channellayout_query = _Query(criteria2);
        } else {
            _channellayout_query = _client_query;
        }
        if (criteria.RequireFileFormats.Count > 0 || criteria.ExcludeFileFormats.Count > 0) {
            var criteria2 = criteria.Clone();
            criteria2.RequireFileFormats.Clear();
            criteria2.ExcludeFileFormats.Clear();
            _fileformat_query = _Query(criteria2);
        } else {
            _fileformat_query = _client_query;
        }
        if (criteria.RequireTypes.Count > 0 || criteria.ExcludeTypes.Count > 0)
        {
            var criteria2 = criteria.Clone();
            criteria2.RequireTypes.Clear();
            criteria2.ExcludeTypes.Clear();
            _types_query = _Query(criteria2);
        }
        else
        {
            _types_query = _client_query;
        }
        // Each query in _queries, the main one included, is computed once here, so every facet has
        // values before the first Changed.
        WriteBarrier(false);
        foreach (var q in _queries) {
            _Compute(q);
        }
        OnChanged();
    }
    /// <summary>
    /// MemberwiseClone is shallow: the copy shares the lists, criteria, queries and library with
    /// this instance.
    /// </summary>
    protected override AlbumQueryInfo Copy() { return (AlbumQueryInfo)MemberwiseClone(); }
    /// <summary>
    /// Disposal is posted rather than done inline. Each live query is disposed and the list
    /// cleared, so a second Dispose finds nothing left to dispose.
    /// </summary>
    public void Dispose() {
        Post(clientcx => {
            foreach (var query in _queries) {
                query.Dispose();
            }
            _queries.Clear();
        });
    }
    /// <summary>
    /// Handlers are kept through the shared-object AddHandler and RemoveHandler under the static
    /// ChangedEvent key.
    /// </summary>
    public event Action<BrokerApiProxy.AlbumQueryInfo> Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// Calls each handler with this object cast to the API interface type.
    /// </summary>
    internal void OnChanged() { FireEvent(ChangedEvent, h => h((BrokerApiProxy.AlbumQueryInfo)this)); }
    /// <summary>
    /// One static key shared by every instance of the class.
    /// </summary>
    private static Zalsabex.Concurrency.Event<Action<BrokerApiProxy.AlbumQueryInfo>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<BrokerApiProxy.AlbumQueryInfo>>();
}
}
