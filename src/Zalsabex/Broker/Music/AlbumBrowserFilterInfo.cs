/*
 * Builds the facet counts for an album browser: how many albums fall under each quality, source,
 * group, genre, role, label and credited person, plus in-library, played, favourite and live
 * totals. Counts supplied in browse_filterinfo are merged in first. Then, when a top filter is
 * given, each album in libraryunfiltered is tested against the top filter and against clones of it
 * that each drop one facet's criteria. Each accepting filter tallies only the facets it is
 * designated for. Items with no library album add to the negative totals, and every tally is
 * finally turned into the exposed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Metadata;
using Zalsabex.Metadata.Credits;
using CreditType = Zalsabex.Broker.Api.CreditType;
using Zalsabex.ServiceProxies.BrowseService;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Every property is set once in this constructor and has a private setter, so the object is a
/// finished snapshot of the counts.
/// </summary>
public class AlbumBrowserFilterInfo : SharedObject<AlbumBrowserFilterInfo, MediaThread>, Zalsabex.Broker.Api.AlbumBrowserFilterInfo
{
    /// <summary>
    /// browse_filterinfo carries counts from the browse service, topfilter selects library albums
    /// out of libraryunfiltered, and items only feeds the not-in-library totals. performer and
    /// groupkey matter only for the role and group facets.
    /// </summary>
    public AlbumBrowserFilterInfo(Library library, AlbumBrowserLibraryFilter topfilter, bool isinlibrary, Api.Profile profile, AlbumFilterInfo? browse_filterinfo, IEnumerable<AlbumBrowserItem> items, HashSet<LibraryAlbum> libraryunfiltered, SortEnv sortEnv, LibraryPerformer? performer = null, PerformerAlbumsGroupKeyComputation? groupkey = null)
    {
        // The profile's id scopes the favourite and last-play lookups to this user; with no
        // profile, the dummy profile's id.
        var per_user_key = (profile?.ProfileId ?? Profile.DummyProfileId).GuidData;
        // Each facet dictionary maps a display key to an album count. Service counts and library
        // counts go into the same dictionary, so a key present in both ends up with their sum.
        var qualities = new Dictionary<string, int>();
        var sources = new Dictionary<MediaSource, int>();
        var groups = new Dictionary<string, int>();
        var genres = new Dictionary<string, int>();
        var genreObjects = new Dictionary<GenreLite, int>();
        var roles = new Dictionary<string, int>();
        var labels = new Dictionary<string, int>();
        var composers = new PerformerHistogramBrowserBuilder(library);
        var conductors = new PerformerHistogramBrowserBuilder(library);
        var producers = new PerformerHistogramBrowserBuilder(library);
        var ensembles = new PerformerHistogramBrowserBuilder(library);
        var performers = new PerformerHistogramBrowserBuilder(library);
        IsInLibrary = isinlibrary;
        if (browse_filterinfo != null)
        {
            // Live counts come only from the service; with no browse_filterinfo both live totals
            // stay zero.
            if (browse_filterinfo.isLive.TryGetValue(true, out var n))
            {
                IsLiveCount = n;
            }

            if (browse_filterinfo.isLive.TryGetValue(false, out n))
            {
                IsNotLiveCount = n;
            }

            foreach (var (g, count) in browse_filterinfo.qualities)
            {
                // Adds to an existing count or starts a new one. For example, Hi-Res already at 4
                // plus a service count of 3 becomes 7.
                qualities[g] = qualities.TryGetValue(g, out n) ? n + count : count;
            }

            foreach (var (g, count) in browse_filterinfo.sources)
            {
                // Source strings become MediaSource values first, so two strings mapping to the
                // same source add into one entry.
                var s = LibraryUtils.StringToMediaSource(g);
                sources[s] = sources.TryGetValue(s, out n) ? n + count : count;
            }

            foreach (var (g, count) in browse_filterinfo.genres)
            {
                genres[g] = genres.TryGetValue(g, out n) ? n + count : count;
            }

            // At this point genres holds only the service counts, so each one is copied onto its
            // GenreLite object. The library pass later increments genreObjects directly alongside
            // genres.
            foreach (var (g, count) in genres)
            {
                var genre = library.GetGenre(g);
                genreObjects[genre] = count;
            }

            foreach (var (g, count) in browse_filterinfo.roles)
            {
                roles[g] = roles.TryGetValue(g, out n) ? n + count : count;
            }

            foreach (var (g, count) in browse_filterinfo.labels)
            {
                labels[g] = labels.TryGetValue(g, out n) ? n + count : count;
            }

            foreach (var (key, count) in browse_filterinfo.groups)
            {
                // Group keys from the service are converted with CamelToPascalCase before merging,
                // so they share one dictionary entry with any key already in that form.
                var ng = key.CamelToPascalCase();
                groups[ng] = groups.TryGetValue(ng, out n) ? n + count : count;
            }

            // The service gives people by id with a count, while the library pass below adds
            // LibraryPerformer objects with a count of 1 per album.
            foreach (var (id, count) in browse_filterinfo.composerIds)
            {
                composers.Add(id, count);
            }

            foreach (var (id, count) in browse_filterinfo.conductorIds)
            {
                conductors.Add(id, count);
            }

            foreach (var (id, count) in browse_filterinfo.producerIds)
            {
                producers.Add(id, count);
            }

            foreach (var (id, count) in browse_filterinfo.ensembleIds)
            {
                ensembles.Add(id, count);
            }

            foreach (var (id, count) in browse_filterinfo.performerIds)
            {
                performers.Add(id, count);
            }
        }

        // Without a top filter no library album is examined; only the service counts and the items
        // loop contribute.
        if (topfilter != null)
        {
            // topfilter comes first, and every album is tested against every filter in this list,
            // so the work grows with albums times filters.
            var filters = new List<AlbumBrowserLibraryFilter> { topfilter };
            // Each facet's designated filter defaults to topfilter and is replaced by a clone only
            // when that facet needs one.
            AlbumBrowserLibraryFilter labelfilter = topfilter, genrefilter = topfilter, rolesfilter = topfilter, composersfilter = topfilter, conductorsfilter = topfilter, producersfilter = topfilter, ensemblesfilter = topfilter, performersfilter = topfilter, groupsfilter = topfilter;
            // These stay null when browse_filterinfo is given. No filter then equals them, and
            // library albums add no source or quality counts, which the service supplies instead.
            AlbumBrowserLibraryFilter? sourcesfilter = null, qualitiesfilter = null;
            // For an Or-mode facet with selections, the clone clears that facet's criteria. Its
            // counts then cover albums passing every other criterion, not only those already
            // matching the selected genres. In And mode the counts come from topfilter itself.
            if (topfilter.Spec.Filter.RequireGenres.Count + topfilter.Spec.Filter.ExcludeGenres.Count > 0 && topfilter.Spec.Filter.GenresMode == CriteriaMode.Or)
            {
                filters.Add(genrefilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequireGenres.Clear();
                    f.Filter.ExcludeGenres.Clear();
                }));
            }

            if (topfilter.Spec.Filter.RequireRoles.Count + topfilter.Spec.Filter.ExcludeRoles.Count > 0 && topfilter.Spec.Filter.RolesMode == CriteriaMode.Or)
            {
                filters.Add(rolesfilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequireRoles.Clear();
                    f.Filter.ExcludeRoles.Clear();
                }));
            }

            if (topfilter.Spec.Filter.RequireLabels.Count + topfilter.Spec.Filter.ExcludeLabels.Count > 0 && topfilter.Spec.Filter.LabelsMode == CriteriaMode.Or)
            {
                filters.Add(labelfilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequireLabels.Clear();
                    f.Filter.ExcludeLabels.Clear();
                }));
            }

            if (topfilter.Spec.Filter.RequireComposers.Count + topfilter.Spec.Filter.ExcludeComposers.Count > 0 && topfilter.Spec.Filter.ComposersMode == CriteriaMode.Or)
            {
                filters.Add(composersfilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequireComposers.Clear();
                    f.Filter.ExcludeComposers.Clear();
                }));
            }

            if (topfilter.Spec.Filter.RequireConductors.Count + topfilter.Spec.Filter.ExcludeConductors.Count > 0 && topfilter.Spec.Filter.ConductorsMode == CriteriaMode.Or)
            {
                filters.Add(conductorsfilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequireConductors.Clear();
                    f.Filter.ExcludeConductors.Clear();
                }));
            }

            if (topfilter.Spec.Filter.RequireProducers.Count + topfilter.Spec.Filter.ExcludeProducers.Count > 0 && topfilter.Spec.Filter.ProducersMode == CriteriaMode.Or)
            {
                filters.Add(producersfilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequireProducers.Clear();
                    f.Filter.ExcludeProducers.Clear();
                }));
            }

            if (topfilter.Spec.Filter.RequireEnsembles.Count + topfilter.Spec.Filter.ExcludeEnsembles.Count > 0 && topfilter.Spec.Filter.EnsemblesMode == CriteriaMode.Or)
            {
                filters.Add(ensemblesfilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequireEnsembles.Clear();
                    f.Filter.ExcludeEnsembles.Clear();
                }));
            }

            if (topfilter.Spec.Filter.RequirePerformers.Count + topfilter.Spec.Filter.ExcludePerformers.Count > 0 && topfilter.Spec.Filter.PerformersMode == CriteriaMode.Or)
            {
                filters.Add(performersfilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequirePerformers.Clear();
                    f.Filter.ExcludePerformers.Clear();
                }));
            }

            // Groups get a clone whenever there are group selections, whatever the mode.
            if (topfilter.Spec.Filter.RequireGroups.Count + topfilter.Spec.Filter.ExcludeGroups.Count > 0)
            {
                filters.Add(groupsfilter = topfilter.CloneWith(f =>
                {
                    f.Filter.RequireGroups.Clear();
                    f.Filter.ExcludeGroups.Clear();
                }));
            }

            // Sources and qualities are counted locally only when there is no service data.
            // Without selections they are tallied from topfilter.
            if (browse_filterinfo == null)
            {
                sourcesfilter = topfilter;
                if (topfilter.Spec.Filter.RequireSources.Count + topfilter.Spec.Filter.ExcludeSources.Count > 0)
                {
                    filters.Add(sourcesfilter = topfilter.CloneWith(f =>
                    {
                        f.Filter.RequireSources.Clear();
                        f.Filter.ExcludeSources.Clear();
                    }));
                }

                qualitiesfilter = topfilter;
                if (topfilter.Spec.Filter.RequireQualities.Count + topfilter.Spec.Filter.ExcludeQualities.Count > 0)
                {
                    filters.Add(qualitiesfilter = topfilter.CloneWith(f =>
                    {
                        f.Filter.RequireQualities.Clear();
                        f.Filter.ExcludeQualities.Clear();
                    }));
                }
            }

            // These sets are shared by join and join2 and reused for every album; join2 clears
            // them before refilling.
            var composerset = new HashSet<LibraryPerformer>();
            var conductorset = new HashSet<LibraryPerformer>();
            var producerset = new HashSet<LibraryPerformer>();
            var ensembleset = new HashSet<LibraryPerformer>();
            var performerset = new HashSet<LibraryPerformer>();

            // Sorts one credit into a person set by credit type, skipping credits that
            // FilterableCredits rejects.
            void join(LibraryCredit credit)
            {
                if (!FilterableCredits.IsFilterableCredit(credit.Type.CreditTypeName(), credit.Role.Name))
                {
                    return;
                }

                if (credit.Type == CreditType.Composer)
                {
                    composerset.Add(credit.Performer);
                }
                else if (credit.Type == CreditType.Conductor)
                {
                    conductorset.Add(credit.Performer);
                }
                else if (credit.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(credit.Role.Name))
                {
                    // Production credits count only for roles that CreditUtil treats as notable.
                    producerset.Add(credit.Performer);
                }
                else if (credit.Type == CreditType.Ensemble)
                {
                    ensembleset.Add(credit.Performer);
                }
                else if (credit.Type == CreditType.Performer || credit.Type == CreditType.Ensemble)
                {
                    performerset.Add(credit.Performer);
                }
            }

            // Fills the person sets for one album at most once. Several facet filters may accept
            // the same album, and the walked flag stops the credits from being walked again for
            // each of them.
            void join2(LibraryAlbum la, ref bool walked)
            {
                if (walked)
                {
                    return;
                }

                walked = true;
                // Clearing here drops the previous album's people so they are not counted again
                // for this album.
                composerset.Clear();
                conductorset.Clear();
                producerset.Clear();
                ensembleset.Clear();
                performerset.Clear();
                foreach (var credit in la.Credits)
                {
                    join(credit);
                }

                foreach (var track in la.Tracks)
                {
                    foreach (var credit in track.Credits)
                    {
                        join(credit);
                    }

                    if (track.Performance != null)
                    {
                        // Composers of performed works are added directly, without the
                        // filterable-credit check applied to credits.
                        foreach (var perf in track.Performance.Work.Composers)
                        {
                            composerset.Add(perf);
                        }
                    }
                }
            }

            // Every album is tried against every filter, and one album can feed different facets
            // through different filters.
            foreach (var libraryalbum in libraryunfiltered)
            {
                // Reset per album, so the first facet filter that accepts the album rebuilds the
                // person sets.
                var walked = false;
                foreach (var filter in filters)
                {
                    if (filter.Accepts(libraryalbum))
                    {
                        int n;
                        // A facet is tallied only when the accepting filter is its designated one.
                        // topfilter is designated for every facet that has no clone, so it can
                        // drive many facets at once.
                        if (filter == labelfilter)
                        {
                            foreach (var label in libraryalbum.Labels)
                            {
                                labels[label.Name] = labels.TryGetValue(label.Name, out n) ? n + 1 : 1;
                            }
                        }

                        if (filter == genrefilter)
                        {
                            foreach (var genre in libraryalbum.Genres)
                            {
                                genres[genre.Name] = genres.TryGetValue(genre.Name, out n) ? n + 1 : 1;
                                genreObjects[genre] = genreObjects.TryGetValue(genre, out n) ? n + 1 : 1;
                            }
                        }

                        // Role counts describe the roles the performer argument holds on this
                        // album, taken from album and track credits.
                        if (filter == rolesfilter)
                        {
                            // The set counts each distinct role once per album. Three tracks
                            // credited as Soloist add 1 to Soloist, not 3.
                            var rs = new HashSet<string>();
                            var compcount = 0;
                            foreach (var credit in libraryalbum.Credits)
                            {
                                if (credit.Performer == performer && FilterableCredits.IsFilterableCredit(credit.Type.CreditTypeName(), credit.Role.Name))
                                {
                                    rs.Add(credit.Role.Name);
                                }
                            }

                            foreach (var track in libraryalbum.Tracks)
                            {
                                foreach (var credit in track.Credits)
                                {
                                    if (credit.Performer == performer && FilterableCredits.IsFilterableCredit(credit.Type.CreditTypeName(), credit.Role.Name))
                                    {
                                        rs.Add(credit.Role.Name);
                                    }
                                }

                                if (track.Performance != null)
                                {
                                    foreach (var c in track.Performance.Work.Composers)
                                    {
                                        if (c == performer)
                                        {
                                            compcount++;
                                        }
                                    }
                                }
                            }

                            foreach (var r in rs)
                            {
                                roles[r] = roles.TryGetValue(r, out n) ? n + 1 : 1;
                            }

                            // Composer is counted per matching composer entry across tracks, not
                            // per album, so three tracks of works by the performer add 3.
                            if (compcount > 0)
                            {
                                roles["Composer"] = roles.TryGetValue("Composer", out n) ? n + compcount : compcount;
                            }
                        }

                        // Groups are counted locally only with no service data and a performer
                        // given. The key comes from groupkey for each accepted album.
                        if (browse_filterinfo == null && performer != null && filter == groupsfilter)
                        {
                            var k = groupkey?.GetGroupKey(libraryalbum);
                            groups[k] = groups.TryGetValue(k, out n) ? n + 1 : 1;
                        }

                        if (filter == composersfilter)
                        {
                            // Ensures the person sets describe this album before they are read;
                            // later facets for the same album reuse them.
                            join2(libraryalbum, ref walked);
                            foreach (var c in composerset)
                            {
                                composers.Add(c, 1);
                            }
                        }

                        if (filter == conductorsfilter)
                        {
                            join2(libraryalbum, ref walked);
                            foreach (var c in conductorset)
                            {
                                conductors.Add(c, 1);
                            }
                        }

                        if (filter == producersfilter)
                        {
                            join2(libraryalbum, ref walked);
                            foreach (var c in producerset)
                            {
                                producers.Add(c, 1);
                            }
                        }

                        if (filter == ensemblesfilter)
                        {
                            join2(libraryalbum, ref walked);
                            foreach (var c in ensembleset)
                            {
                                ensembles.Add(c, 1);
                            }
                        }

                        if (filter == performersfilter)
                        {
                            join2(libraryalbum, ref walked);
                            foreach (var c in performerset)
                            {
                                performers.Add(c, 1);
                            }
                        }

                        // These totals run only for topfilter, so each album is counted at most
                        // once even when facet clones also accept it.
                        if (filter == topfilter)
                        {
                            IsInLibraryCount += 1;
                            if (libraryalbum.GetIsFavorite(per_user_key))
                            {
                                IsFavoriteCount += 1;
                            }
                            else
                            {
                                IsNotFavoriteCount += 1;
                            }

                            if (libraryalbum.GetLastPlay(per_user_key) != null)
                            {
                                IsPlayedCount += 1;
                            }
                            else
                            {
                                IsNotPlayedCount += 1;
                            }
                        }

                        // With browse_filterinfo given, sourcesfilter is null and never equals a
                        // filter, so this adds nothing.
                        if (sourcesfilter == filter)
                        {
                            sources[libraryalbum.ContentSource] = sources.TryGetValue(libraryalbum.ContentSource, out n) ? n + 1 : 1;
                        }

                        if (qualitiesfilter == filter)
                        {
                            // Each album adds 1 under the key from GetBrowserQuality.
                            var f = libraryalbum.GetBrowserQuality();
                            qualities[f] = qualities.TryGetValue(f, out n) ? n + 1 : 1;
                        }
                    }
                }
            }
        }

        // Items without a library album count as not in library, not played and not favourite.
        // This runs even when there is no top filter.
        foreach (var item in items)
        {
            if (item.LibraryAlbum == null)
            {
                IsNotInLibraryCount += 1;
                IsNotPlayedCount += 1;
                IsNotFavoriteCount += 1;
            }
        }

        var localDict = Base.LocalizationDict.Instance;
        var sortLang = sortEnv.Language;
        // Default genres are compared by their localized name in the sort language and other
        // genres by their raw name, both through LanguageStringCompare.
        IComparer<GenreLite> genreComparer = Comparer<GenreLite>.Create((a, b) =>
        {
            // Sort by localized name if this is a default genre
            var aName = a.IsDefaultGenre ? localDict.LookupLocalizedGenre(sortLang, a.Name) : a.Name;
            var bName = b.IsDefaultGenre ? localDict.LookupLocalizedGenre(sortLang, b.Name) : b.Name;
            return sortEnv.LanguageStringCompare(aName, bName);
        });
        // Qualities, sources and groups are finished from counts alone. The later facets also
        // receive topfilter's mode and its required plus excluded values, both null without a top
        // filter.
        Qualities = qualities.Finish<string>();
        Sources = sources.Finish<MediaSource>();
        Groups = groups.Finish<string>();
        Genres = genres.Finish<string>(topfilter?.Spec.Filter.GenresMode, topfilter?.Spec.Filter.RequireGenres.Concat(topfilter.Spec.Filter.ExcludeGenres).Select(x => x.Name));
        // GenreObjects gets the same mode and selections as Genres, but passes GenreLite objects
        // and adds the localized comparer.
        GenreObjects = genreObjects.Finish<GenreLite>(topfilter?.Spec.Filter.GenresMode, topfilter?.Spec.Filter.RequireGenres.Concat(topfilter.Spec.Filter.ExcludeGenres), genreComparer);
        Roles = roles.Finish<string>(topfilter?.Spec.Filter.RolesMode, topfilter?.Spec.Filter.RequireRoles.Concat(topfilter.Spec.Filter.ExcludeRoles));
        Labels = labels.Finish<string>(topfilter?.Spec.Filter.LabelsMode, topfilter?.Spec.Filter.RequireLabels.Concat(topfilter.Spec.Filter.ExcludeLabels));
        // The person builders are finished with their own facet's mode and selections, just like
        // the dictionaries.
        Composers = composers.Finish(topfilter?.Spec.Filter.ComposersMode, topfilter?.Spec.Filter.RequireComposers.Concat(topfilter.Spec.Filter.ExcludeComposers));
        Conductors = conductors.Finish(topfilter?.Spec.Filter.ConductorsMode, topfilter?.Spec.Filter.RequireConductors.Concat(topfilter.Spec.Filter.ExcludeConductors));
        Ensembles = ensembles.Finish(topfilter?.Spec.Filter.EnsemblesMode, topfilter?.Spec.Filter.RequireEnsembles.Concat(topfilter.Spec.Filter.ExcludeEnsembles));
        Performers = performers.Finish(topfilter?.Spec.Filter.PerformersMode, topfilter?.Spec.Filter.RequirePerformers.Concat(topfilter.Spec.Filter.ExcludePerformers));
        Producers = producers.Finish(topfilter?.Spec.Filter.ProducersMode, topfilter?.Spec.Filter.RequireProducers.Concat(topfilter.Spec.Filter.ExcludeProducers));
    }

    /// <summary>
    /// Copied from the constructor argument, not derived from any count.
    /// </summary>
    public bool IsInLibrary { get; private set; }

    /// <summary>
    /// Number of library albums accepted by topfilter; stays zero without one.
    /// </summary>
    public int IsInLibraryCount { get; private set; }

    /// <summary>
    /// Number of items that carry no library album.
    /// </summary>
    public int IsNotInLibraryCount { get; private set; }

    public int IsPlayedCount { get; private set; }

    /// <summary>
    /// Includes both library albums with no last play and every item without a library album.
    /// </summary>
    public int IsNotPlayedCount { get; private set; }

    public int IsFavoriteCount { get; private set; }

    /// <summary>
    /// Like the not-played total, this adds accepted library albums that are not favourites to
    /// items without a library album.
    /// </summary>
    public int IsNotFavoriteCount { get; private set; }

    /// <summary>
    /// Taken only from the service's live counts.
    /// </summary>
    public int IsLiveCount { get; private set; }

    public int IsNotLiveCount { get; private set; }

    public DataList<HistogramItem<string>> Qualities { get; private set; }

    public DataList<HistogramItem<MediaSource>> Sources { get; private set; }

    public DataList<HistogramItem<string>> Groups { get; private set; }

    public DataList<HistogramItem<string>> Genres { get; private set; }

    public DataList<HistogramItem<GenreLite>> GenreObjects { get; private set; }

    public DataList<HistogramItem<string>> Roles { get; private set; }

    public DataList<HistogramItem<string>> Labels { get; private set; }

    /// <summary>
    /// Built from service ids and library credits merged in the same builder.
    /// </summary>
    public Zalsabex.Broker.Api.PerformerHistogramBrowser Composers { get; private set; }

    public Zalsabex.Broker.Api.PerformerHistogramBrowser Conductors { get; private set; }

    public Zalsabex.Broker.Api.PerformerHistogramBrowser Producers { get; private set; }

    public Zalsabex.Broker.Api.PerformerHistogramBrowser Ensembles { get; private set; }

    public Zalsabex.Broker.Api.PerformerHistogramBrowser Performers { get; private set; }
}
